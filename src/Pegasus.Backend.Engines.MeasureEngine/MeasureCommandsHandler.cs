/*
 * Routes instrument and measurement command messages to named controllers. Each Handle overload
 * logs the message's CorrelationId at debug level, then asks the shared ActiveControllers to Start
 * the controller named for that kind of command, passing the command itself. Blank and sample
 * commands of one method share a controller name, and so do image check and image recalibration.
 * No handler awaits anything or looks at what Start does, and each returns an already completed
 * task. Results coming back from other engines arrive through MeasureEventsHandler, which holds
 * the same ActiveControllers instance.
 */
using Microsoft.Extensions.Logging;
using Pegasus.Backend.Engines.MeasureEngine.Controllers;
using Pegasus.Common.Contracts.MeasureEngine;
using Pegasus.Common.MessagingInterfaces;
using Pegasus.Common.Utilities;
using System.Threading.Tasks;

namespace Pegasus.Backend.Engines.MeasureEngine
{
    /// <summary>
    /// Each IHandle&lt;T&gt; in this list is met by exactly one Handle overload below that takes a
    /// T. Supporting a new command kind therefore needs both an entry here and a matching overload.
    /// </summary>
    public class MeasureCommandsHandler : IHandle<IInstrumentInitCommand>,
                                          IHandle<IBlankMeasurementCommand>,
                                          IHandle<ISampleMeasurementCommand>,
                                          IHandle<IChemometricBlankMeasureCommand>,
                                          IHandle<IChemometricSampleMeasureCommand>,
                                          IHandle<ICustomMethodBlankMeasureCommand>,
                                          IHandle<ICustomMethodSampleMeasureCommand>,
                                          IHandle<IPVBlankMeasurementCommand>,
                                          IHandle<IPVSampleMeasurementCommand>,
                                          IHandle<IIntensityCheckMeasureCommand>,
                                          IHandle<IImageCheckMeasureCommand>,
                                          IHandle<IImageRecalibrationCommand>,
                                          IHandle<INucleicAcidBlankMeasureCommand>,
                                          IHandle<INucleicAcidSampleMeasureCommand>,
                                          IHandle<IProteinA280BlankMeasureCommand>,
                                          IHandle<IProteinA280SampleMeasureCommand>,
                                          IHandle<IProteinA205BlankMeasureCommand>,
                                          IHandle<IProteinA205SampleMeasureCommand>,
                                          IHandle<IMicroArrayBlankMeasureCommand>,
                                          IHandle<IMicroArraySampleMeasureCommand>,
                                          IHandle<IProteinsAndLabelsBlankMeasureCommand>,
                                          IHandle<IProteinsAndLabelsSampleMeasureCommand>,
                                          IHandle<IColorimetricBlankMeasureCommand>,
                                          IHandle<IColorimetricsSampleMeasureCommand>
    {
        // Taken from CommonLogger for this type and used only for debug traces of incoming
        // commands.
        private readonly ILogger _log;
        // Shared controller registry. MeasureEngineModule registers one instance in the container
        // before it resolves this class, so this handler and MeasureEventsHandler hold the same
        // object.
        private readonly ActiveControllers _activeControllers;

        // Built by the container during module initialization, which supplies the registered
        // ActiveControllers instance.
        public MeasureCommandsHandler(ActiveControllers activeControllers)
        {
            _activeControllers = activeControllers;
            _log = CommonLogger.GetCurrent<MeasureCommandsHandler>();
        }

        // Instrument initialization starts its own controller, separate from every measurement
        // controller.
        public Task Handle(IInstrumentInitCommand message)
        {
            _log.LogDebug($"Receive InstrumentInitCommand message. Message Id: {message.CorrelationId}");
            // The controller is chosen only by this string literal together with the message.
            // Renaming a controller means changing every literal in this class that refers to it.
            _activeControllers.Start("InstrumentInitController", message);
            return Task.CompletedTask;
        }

        #region WCC PV

        // Performance verification blanks and samples both start
        // PerformanceVerificationController. Only the sample variant adds the sample name to its
        // log line.
        public Task Handle(IPVBlankMeasurementCommand message)
        {
            _log.LogDebug($"Receive PVBlankMeasurementCommand message. Message Id: {message.CorrelationId}");
            _activeControllers.Start("PerformanceVerificationController", message);
            return Task.CompletedTask;

        }
        public Task Handle(IPVSampleMeasurementCommand message)
        {
            // SampleName sits inside square brackets, so an empty or null name still shows in the
            // log as [].
            _log.LogDebug($"Receive PVSampleMeasurementCommand message. Message Id: {message.CorrelationId}, Sample Name: [{message.SampleName}].");
            _activeControllers.Start("PerformanceVerificationController", message);
            return Task.CompletedTask;
        }

        #endregion

        public Task Handle(IIntensityCheckMeasureCommand message)
        {
            _log.LogDebug($"Receive IntensityCheckMeasureCommand message. Message Id: {message.CorrelationId}");
            _activeControllers.Start("IntensityCheckController", message);
            return Task.CompletedTask;
        }

        // Image check and image recalibration (next handler) both start ImageCheckController with
        // different message types, so that controller name is used for either contract.
        public Task Handle(IImageCheckMeasureCommand message)
        {
            _log.LogDebug($"Receive ImageCheckMeasureCommand message. Message Id: {message.CorrelationId}");
            _activeControllers.Start("ImageCheckController", message);
            return Task.CompletedTask;
        }

        public Task Handle(IImageRecalibrationCommand message)
        {
            _log.LogDebug($"Receive ImageRecalibrationCommand message. Message Id: {message.CorrelationId}");
            _activeControllers.Start("ImageCheckController", message);
            return Task.CompletedTask;
        }

        // Plain UV-Vis blank and sample commands share UvVisMeasureController.
        public Task Handle(IBlankMeasurementCommand message)
        {
            _log.LogDebug($"Receive BlankMeasurementCommand message. Message Id: {message.CorrelationId}");
            _activeControllers.Start("UvVisMeasureController", message);
            return Task.CompletedTask;
        }

        public Task Handle(ISampleMeasurementCommand message)
        {
            _log.LogDebug($"Receive SampleMeasurementCommand message. Message Id: {message.CorrelationId}, Sample Name: [{message.SampleName}].");
            _activeControllers.Start("UvVisMeasureController", message);
            return Task.CompletedTask;
        }

        public Task Handle(IChemometricBlankMeasureCommand message)
        {
            _log.LogDebug($"Receive ChemometricBlankMeasureCommand message. Message Id: {message.CorrelationId}");
            _activeControllers.Start("ChemometricMeasureController", message);
            return Task.CompletedTask;
        }

        public Task Handle(IChemometricSampleMeasureCommand message)
        {
            _log.LogDebug($"Receive ChemometricSampleMeasureCommand message. Message Id: {message.CorrelationId}, Sample Name: [{message.SampleName}].");
            _activeControllers.Start("ChemometricMeasureController", message);
            return Task.CompletedTask;
        }

        // Custom-method blanks and samples both go to CustomMeasureController.
        public Task Handle(ICustomMethodBlankMeasureCommand message)
        {
            _log.LogDebug($"Receive CustomMethodBlankMeasureCommand message. Message Id: {message.CorrelationId}");
            _activeControllers.Start("CustomMeasureController", message);
            return Task.CompletedTask;
        }

        public Task Handle(ICustomMethodSampleMeasureCommand message)
        {
            _log.LogDebug($"Receive CustomMethodSampleMeasureCommand message. Message Id: {message.CorrelationId}, Sample Name: [{message.SampleName}].");
            _activeControllers.Start("CustomMeasureController", message);
            return Task.CompletedTask;
        }

        public Task Handle(INucleicAcidBlankMeasureCommand message)
        {
            _log.LogDebug($"Receive NucleicAcidBlankMeasureCommand message. Message Id: {message.CorrelationId}");
            _activeControllers.Start("NucleicAcidMeasureController", message);
            return Task.CompletedTask;
        }

        public Task Handle(INucleicAcidSampleMeasureCommand message)
        {
            _log.LogDebug($"Receive NucleicAcidSampleMeasureCommand message. Message Id: {message.CorrelationId}, Sample Name: [{message.SampleName}].");
            _activeControllers.Start("NucleicAcidMeasureController", message);
            return Task.CompletedTask;
        }

        // Protein A280 and Protein A205 (below) each get their own controller name, even though
        // both are protein methods.
        public Task Handle(IProteinA280BlankMeasureCommand message)
        {
            _log.LogDebug($"Receive NucleicAcidBlankMeasureCommand message. Message Id: {message.CorrelationId}");
            _activeControllers.Start("ProteinA280MeasureController", message);
            return Task.CompletedTask;
        }

        public Task Handle(IProteinA280SampleMeasureCommand message)
        {
            _log.LogDebug($"Receive NucleicAcidSampleMeasureCommand message. Message Id: {message.CorrelationId}, Sample Name: [{message.SampleName}].");
            _activeControllers.Start("ProteinA280MeasureController", message);
            return Task.CompletedTask;
        }

        public Task Handle(IProteinA205BlankMeasureCommand message)
        {
            _log.LogDebug($"Receive ProteinA205BlankMeasureCommand message. Message Id: {message.CorrelationId}");
            _activeControllers.Start("ProteinA205MeasureController", message);
            return Task.CompletedTask;
        }

        public Task Handle(IProteinA205SampleMeasureCommand message)
        {
            _log.LogDebug($"Receive ProteinA205SampleMeasureCommand message. Message Id: {message.CorrelationId}, Sample Name: [{message.SampleName}].");
            _activeControllers.Start("ProteinA205MeasureController", message);
            return Task.CompletedTask;
        }

        // Microarray blanks and samples share MicroArrayMeasureController.
        public Task Handle(IMicroArrayBlankMeasureCommand message)
        {
            _log.LogDebug($"Receive MicroArrayBlankMeasureCommand message. Message Id: {message.CorrelationId}.");
            _activeControllers.Start("MicroArrayMeasureController", message);
            return Task.CompletedTask;
        }

        public Task Handle(IMicroArraySampleMeasureCommand message)
        {
            _log.LogDebug($"Receive MicroArraySampleMeasureCommand message. Message Id: {message.CorrelationId}, Sample Name: [{message.SampleName}].");
            _activeControllers.Start("MicroArrayMeasureController", message);
            return Task.CompletedTask;
        }

        public Task Handle(IProteinsAndLabelsBlankMeasureCommand message)
        {
            _log.LogDebug($"Receive ProteinsAndLabelsBlankMeasureCommand message. Message Id: {message.CorrelationId}.");
            _activeControllers.Start("ProteinsAndLabelsMeasureController", message);
            return Task.CompletedTask;
        }

        // This sample handler logs only the correlation id, with no sample name.
        public Task Handle(IProteinsAndLabelsSampleMeasureCommand message)
        {
            _log.LogDebug($"Receive ProteinsAndLabelsSampleMeasureCommand message. Message Id: {message.CorrelationId}.");
            _activeControllers.Start("ProteinsAndLabelsMeasureController", message);
            return Task.CompletedTask;
        }
        // Colorimetric blank and sample commands start ColorimetricsMeasureController. The
        // matching results and standards events reach it through MeasureEventsHandler.
        public Task Handle(IColorimetricBlankMeasureCommand message)
        {
            _log.LogDebug($"Receive ProteinBCABlankMeasureCommand message. Message Id: {message.CorrelationId}.");
            _activeControllers.Start("ColorimetricsMeasureController", message);
            return Task.CompletedTask;
        }
        public Task Handle(IColorimetricsSampleMeasureCommand message)
        {
            _log.LogDebug($"Receive ProteinBCASampleMeasureCommand message. Message Id: {message.CorrelationId}.");
            _activeControllers.Start("ColorimetricsMeasureController", message);
            // Handle is not async, so an exception thrown by Start leaves Handle directly instead
            // of being returned inside a faulted task.
            return Task.CompletedTask;
        }
    }
}
