/*
 * Runs the performance-verification blank and sample measurements as diagnostics workflows on the
 * instrument. Start picks the workflow by command type. Both requests use the fixed
 * "DiagnosticsPV" sample type, the pedestal beam path with path length "0", and the two
 * calibration target absorbances from the command. Progress of the sample workflow
 * "PcMeasureDiagnosticsPV" is then routed by HandleWorkflowProgressTO: completion leads to a
 * saving request and any other state to a progress event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Extensions.Logging;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Pegasus.Common.MessagingInterfaces;

namespace Pegasus.Backend.Engines.MeasureEngine.Controllers
{
    /// <summary>
    /// PerformanceVerificationController is used to perform the PV blank and sample measurements.
    /// </summary>
    public class PerformanceVerificationController : DiagnosticsControllerBase
    {
        #region constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="publisher">Publisher end point</param>
        public PerformanceVerificationController(IPublishEndpoint publisher) : base(publisher) { }

        /// <summary>
        /// Name
        /// </summary>
        public const string Name = nameof(PerformanceVerificationController);

        #endregion

        #region IPrivateController implementation

        /// <summary>
        /// Start the PV Blank or PV Sample Workflows.
        /// </summary>
        public override void Start(IUserCommand command)
        {
            base.Start(command);

            // Commands of other types get only the base handling, because the switch has no
            // default branch.
            switch (command)
            {
                case IPVBlankMeasurementCommand blankCommand:
                    StartBlankMeasure(blankCommand);
                    break;
                case IPVSampleMeasurementCommand sampleCommand:
                    StartSampleMeasure(sampleCommand);
                    break;
            }
        }

        private void StartBlankMeasure(IPVBlankMeasurementCommand blankCommand)
        {
            // A new GUID per request gives every blank its own replicate group id.
            var replicateGroupGuid = Guid.NewGuid();
            var sampletype = "DiagnosticsPV";
            // The calibration targets are formatted with the invariant culture, so a value such as
            // 1.5 is sent as "1.5" whatever the system locale.
            var workflowRequest = new WorkflowRequestTO
            {
                WorkflowName = "PcModeBlank",
                InputArgs = new Dictionary<string, string>
                {
                    {"applicationtype", "Diagnostics"},
                    {"sampletype", sampletype},
                    {"searchableappname", sampletype},
                    {"replicategroupid", replicateGroupGuid.ToString()},
                    {"beampath", "pedestal"},
                    {"pathlength", "0"},
                    {"CalTargetAbs260WL", blankCommand.CalTargetAbs260WL.ToString(CultureInfo.InvariantCulture)},
                    {"CalTargetAbs302WL", blankCommand.CalTargetAbs302WL.ToString(CultureInfo.InvariantCulture)}
                }
            };

            SendWorkflowRequest(workflowRequest);
        }

        /// <summary>
        /// Sends the same arguments as the blank plus the sample name, under the PV sample workflow
        /// and with a fresh replicate group id.
        /// </summary>
        private void StartSampleMeasure(IPVSampleMeasurementCommand sampleCommand)
        {
            var replicateGroupGuid = Guid.NewGuid();
            var sampletype = "DiagnosticsPV";
            var workflowRequest = new WorkflowRequestTO
            {
                WorkflowName = "PcMeasureDiagnosticsPV",
                InputArgs = new Dictionary<string, string>
                {
                    {"applicationtype", "Diagnostics"},
                    {"sampletype", sampletype},
                    {"searchableappname", sampletype},
                    {"replicategroupid", replicateGroupGuid.ToString()},
                    {"beampath", "pedestal"},
                    {"pathlength", "0"},
                    {"samplename", sampleCommand.SampleName},
                    {"CalTargetAbs260WL", sampleCommand.CalTargetAbs260WL.ToString(CultureInfo.InvariantCulture)},
                    {"CalTargetAbs302WL", sampleCommand.CalTargetAbs302WL.ToString(CultureInfo.InvariantCulture)}
                },
            };

            SendWorkflowRequest(workflowRequest);
        }

        public override void HandleWorkflowProgressTO(WorkflowProgressTO progressTO)
        {
            // A null progress is dropped before the base sees it.
            if (progressTO == null) return;
            base.HandleWorkflowProgressTO(progressTO);

            // Progress of other workflows, the PV blank included, gets only the base handling.
            if (progressTO.WorkflowName == "PcMeasureDiagnosticsPV")
            {
                switch (progressTO.State)
                {
                    // A completed PV sample goes straight to extracting and saving the measurement
                    // instead of emitting a plain progress event.
                    case WorkflowState.Completed:
                        ExtractAndSendMeasurementSavingRequest(progressTO);
                        break;
                    default:
                        SendSampleMeasurementProgressEvent(progressTO);
                        break;
                }
            }
        }

        #endregion
    }
}
