// Stand-in for the instrument engine: the NanoDrop One device and the server that runs its workflows.
// It answers each workflow request with progress (Started, then Completed echoing the input arguments, or
// Failed with the reason), sends the measurement of blank and sample workflows, and completes diagnostics
// workflows with a results dictionary. The spectrum it measures follows from the sample name; a blank is zero.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using NanoDropQC.Common.Contracts.InstrumentEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.MessagingInterfaces;
using Pegasus.Common.Utilities;

namespace Pegasus.Stubs
{
    /// <summary>
    /// Runs the workflows that the measure engine requests.
    /// </summary>
    public class InstrumentEngineStub : IHandle<IWorkflowRequestCommand>
    {
        private readonly IPublishEndpoint _bus;
        private readonly HashSet<string> _blankedApplications = new HashSet<string>();

        public InstrumentEngineStub(IPublishEndpoint bus)
        {
            _bus = bus;
        }

        public Task Handle(IWorkflowRequestCommand message)
        {
            var workflow = message.WorkflowRequest.WorkflowName;
            var args = new Dictionary<string, string>(message.WorkflowRequest.InputArgs);
            args.TryGetValue("applicationtype", out var application);
            args.TryGetValue("searchableappname", out var searchableAppName);
            Progress(message, WorkflowState.Started, null, null);

            if (workflow == "PcModeMeasureSample" && !_blankedApplications.Contains(application))
                return Progress(message, WorkflowState.Failed,
                    $"No blank has been measured for {application}. Please measure a blank first.", null);

            Dictionary<string, object> results = null;
            switch (workflow)
            {
                case "PcModeBlank":
                case "PcModeMeasureSample":
                    var isBlank = workflow == "PcModeBlank";
                    if (isBlank) _blankedApplications.Add(application);
                    _bus.Publish<IMeasurementEvent>(new
                    {
                        message.CorrelationId,
                        Measurement = new MeasurementTO
                        {
                            MeasurementType = isBlank ? "Blank" : "Sample",
                            BlankId = isBlank ? Guid.NewGuid() : Guid.Empty,
                            AppType = application + "^" + searchableAppName,
                            AppTypeSearchable = searchableAppName,
                            Blob = new Dictionary<string, object>
                            {
                                { "WorkflowArgs", args.SerializeToString() },
                                { "spectrum", Spectrum(args) }
                            }.SerializeToBytes()
                        }
                    });
                    break;
                case "InitializeInstrument":
                    break;
                default:
                    results = new Dictionary<string, object> { { "spectrum", Spectrum(args) } };
                    break;
            }

            return Progress(message, WorkflowState.Completed, null, results);
        }

        private Task Progress(IWorkflowRequestCommand request, WorkflowState state, string reason, Dictionary<string, object> results)
        {
            return _bus.Publish<IWorkflowProgressEvent>(new
            {
                request.CorrelationId,
                WorkflowProgress = new WorkflowProgressTO
                {
                    WorkflowName = request.WorkflowRequest.WorkflowName,
                    State = state,
                    ReasonForFailure = reason,
                    InputArgs = new Dictionary<string, string>(request.WorkflowRequest.InputArgs),
                    Results = results
                }
            });
        }

        /// <summary>
        /// The absorbance at each wavelength (1 nm steps) of the range the measurement settings ask for:
        /// bands at 200, 260 and 560 nm whose height follows from the sample name.
        /// </summary>
        private static Dictionary<int, double> Spectrum(Dictionary<string, string> args)
        {
            var settings = args.TryGetValue("measurementsettings", out var serialized)
                ? serialized.DeserializeFromString<Dictionary<string, string>>()
                : new Dictionary<string, string>();
            var start = Wavelength(settings, "StartWavelength", args, "startwavelength", 190);
            var stop = Wavelength(settings, "StopWavelength", args, "endwavelength", 850);
            var height = args.TryGetValue("samplename", out var name) ? 0.5 + name.Sum(c => c) % 100 / 20.0 : 0;

            return Enumerable.Range(start, stop - start + 1).ToDictionary(l => l, l => Math.Round(height * (
                Math.Exp(-Math.Pow((l - 260) / 30.0, 2)) +
                2 * Math.Exp(-Math.Pow((l - 200) / 15.0, 2)) +
                0.3 * Math.Exp(-Math.Pow((l - 560) / 60.0, 2))), 4));
        }

        private static int Wavelength(Dictionary<string, string> settings, string key, Dictionary<string, string> args,
            string argKey, int fallback)
        {
            var value = settings.TryGetValue(key, out var setting) ? setting : args.GetValueOrDefault(argKey);
            return value == null ? fallback : (int)double.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
