/*
 * Forwards progress, measurement, saving and quantification events from other engines to the
 * shared ActiveControllers. Each Handle overload logs the CorrelationId at debug level and passes
 * the whole message to Receive. Unlike the commands handler, no controller name is given here, so
 * choosing which running controller gets an event is left to ActiveControllers. Every handler
 * returns an already completed task, and an exception from Receive surfaces directly from Handle.
 */
using Microsoft.Extensions.Logging;
using Pegasus.Backend.Engines.MeasureEngine.Controllers;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.MessagingInterfaces;
using Pegasus.Common.Utilities;
using System.Threading.Tasks;
using NanoDropQC.Common.Contracts.InstrumentEngine;

namespace Pegasus.Backend.Engines.MeasureEngine
{
    /// <summary>
    /// One IHandle&lt;T&gt; per event contract, each met by a Handle overload with that parameter
    /// type. A new event kind needs both an entry here and an overload, or it never reaches
    /// ActiveControllers through this class.
    /// </summary>
    public class MeasureEventsHandler : IHandle<IWorkflowProgressEvent>,
                                        IHandle<IMeasurementEvent>,                                        
                                        IHandle<IMeasurementSavingResultsEvent>,
                                        IHandle<IChemometricQuantificationResultsEvent>,
                                        IHandle<ICustomMethodQuantificationResultsEvent>,
                                        IHandle<INucleicAcidQuantificationResultsEvent>,
                                        IHandle<IProteinA280QuantificationResultsEvent>,
                                        IHandle<IProteinA205QuantificationResultsEvent>,
                                        IHandle<IMicroArrayQuantificationResultsEvent>,
                                        IHandle<IProteinsAndLabelsQuantificationResultsEvent>,
                                        IHandle<IColorimetricsQuantificationResultsEvent>,
                                        IHandle<IColorimetricsInitialStandardsResultEvent>,
                                        IHandle<IAddOrUpdateColorimetricsStandardMeasurementsEvent>
    {
        private readonly ILogger _log;
        /// <summary>
        /// The same instance the commands handler uses to start controllers; sharing it is what
        /// lets these events reach the controllers those commands started.
        /// </summary>
        private readonly ActiveControllers _activeControllers;

        /// <summary>
        /// Resolved by the container in MeasureEngineModule after ActiveControllers has been
        /// registered.
        /// </summary>
        public MeasureEventsHandler(ActiveControllers activeControllers)
        {
            _activeControllers = activeControllers;
            _log = CommonLogger.GetCurrent<MeasureEventsHandler>();
        }
        /// <summary>
        /// Apart from CorrelationId for the log line, no field of the saving event is read here;
        /// the message is passed on as is.
        /// </summary>
        public Task Handle(IMeasurementSavingResultsEvent message)
        {
            _log.LogDebug($"Receive MeasurementSavedResponseEvent message. Message Id: {message.CorrelationId}");
            _activeControllers.Receive(message);
            return Task.CompletedTask;
        }

        public Task Handle(IChemometricQuantificationResultsEvent message)
        {
            _log.LogDebug($"Receive ChemometricQuantificationResultsEvent message. Message Id: {message.CorrelationId}");
            _activeControllers.Receive(message);
            return Task.CompletedTask;
        }

        public Task Handle(ICustomMethodQuantificationResultsEvent message)
        {
            _log.LogDebug($"Receive CustomMethodQuantificationResultsEvent message. Message Id: {message.CorrelationId}");
            _activeControllers.Receive(message);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Workflow progress takes the same path as final results; this handler draws no
        /// distinction between progress and outcomes.
        /// </summary>
        public Task Handle(IWorkflowProgressEvent message)
        {           
            _log.LogDebug($"Receive WorkflowProgressEvent message. Message Id: {message.CorrelationId}");
            _activeControllers.Receive(message);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Measurement events are forwarded unchanged, like every other event type in this class.
        /// </summary>
        public Task Handle(IMeasurementEvent message)
        {
            _log.LogDebug($"Receive MeasurementEvent message. Message Id: {message.CorrelationId}");
            _activeControllers.Receive(message);
            return Task.CompletedTask;
        }

        public Task Handle(INucleicAcidQuantificationResultsEvent message)
        {
            _log.LogDebug($"Receive NucleicAcidQuantificationResultsEvent message. Message Id: {message.CorrelationId}");
            _activeControllers.Receive(message);
            return Task.CompletedTask;
        }
        public Task Handle(IProteinA280QuantificationResultsEvent message)
        {
            _log.LogDebug($"Receive ProteinA280QuantificationResultsEvent message. Message Id: {message.CorrelationId}");
            _activeControllers.Receive(message);
            return Task.CompletedTask;
        }
        public Task Handle(IProteinA205QuantificationResultsEvent message)
        {
            _log.LogDebug($"Receive ProteinA205QuantificationResultsEvent message. Message Id: {message.CorrelationId}");
            _activeControllers.Receive(message);
            return Task.CompletedTask;
        }
        public Task Handle(IMicroArrayQuantificationResultsEvent message)
        {
            _log.LogDebug($"Receive MicroArrayQuantificationResultsEvent message. Message Id: {message.CorrelationId}");
            _activeControllers.Receive(message);
            return Task.CompletedTask;
        }
        public Task Handle(IProteinsAndLabelsQuantificationResultsEvent message)
        {
            _log.LogDebug($"Receive ProteinsAndLabelsQuantificationResultsEvent message. Message Id: {message.CorrelationId}");
            _activeControllers.Receive(message);
            return Task.CompletedTask;
        }
        /// <summary>
        /// Colorimetrics has three event types: quantification results, initial standards and
        /// standard measurement updates. This handler imposes no order among them and passes each
        /// to Receive as it is handled.
        /// </summary>
        public Task Handle(IColorimetricsQuantificationResultsEvent message)
        {
            _log.LogDebug($"Receive ColorimetricsQuantificationResultsEvent message. Message Id: {message.CorrelationId}");
            _activeControllers.Receive(message);
            return Task.CompletedTask;
        }
        public Task Handle(IColorimetricsInitialStandardsResultEvent message)
        {
            _log.LogDebug($"Receive ColorimetricsInitialStandardsResultEvent message. Message Id: {message.CorrelationId}");
            _activeControllers.Receive(message);
            return Task.CompletedTask;
        }
        public Task Handle(IAddOrUpdateColorimetricsStandardMeasurementsEvent message)
        {
            _log.LogDebug($"Receive IAddOrUpdateColorimetricsStandardMeasurementsEvent message. Message Id: {message.CorrelationId}");
            _activeControllers.Receive(message);
            // Returns as soon as Receive returns; nothing is awaited.
            return Task.CompletedTask;
        }

    }
}
