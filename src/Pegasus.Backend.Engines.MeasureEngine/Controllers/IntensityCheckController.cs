/*
 * Starts the diagnostics intensity check workflow and handles its progress. Each request gets a
 * new replicate group id and a fixed path length chosen from the beam path. On success the shared
 * diagnostics step builds the measurement and requests a save that removes earlier measurements of
 * the same type. The other states listed are forwarded as sample progress events.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Pegasus.Common.MessagingInterfaces;
using Pegasus.Common.Utilities;
using System;

namespace Pegasus.Backend.Engines.MeasureEngine.Controllers
{
    /// <inheritdoc />
    /// <summary>
    /// The intensity check controller will handle all the commands related to intensity check measurement, including measurement, recalibration and result saving.
    /// </summary>
    /// <seealso cref="T:Pegasus.Backend.Engines.MeasureEngine.Controllers.MeasureControllerBase" />
    public class IntensityCheckController : DiagnosticsControllerBase
    {
        public const string Name = "IntensityCheckController";

        public IntensityCheckController(IPublishEndpoint publisher)
            : base(publisher)
        {
            // Saves from this controller replace earlier intensity check measurements on the data
            // server.
            IsRemoveOldMeasurementsRequired = true;
        }

        public override void Start(IUserCommand command)
        {
            base.Start(command);
            if (command is IIntensityCheckMeasureCommand sampleMeasureCommand)
            {
                this.StartSampleMeasure(sampleMeasureCommand);
            }
        }



        /// <summary>
        /// The path length is fixed rather than taken from the command: "10" when the beam path
        /// reads "cuvette" in any letter case, else "0". A new replicate group id is generated on
        /// every request, and wavelength correction reset is always "false".
        /// </summary>
        private void StartSampleMeasure(IIntensityCheckMeasureCommand sampleCommand)
        {
            WorkflowRequestTO requestTO = new WorkflowRequestTO
            {
                WorkflowName = "PcMeasureDiagnosticsIntensityCheck",
                InputArgs = new Dictionary<string, string>
                    {
                        { "applicationtype", "Diagnostics" },
                        { "sampletype", "DiagnosticsIntensityCheck" },
                        { "searchableappname", "DiagnosticsIntensityCheck" },
                        { "experimentid", sampleCommand.ExperimentId.ToString() },
                        { "beampath", sampleCommand.BeamPath },
                        { "pathlength", sampleCommand.BeamPath.ToLower() == "cuvette" ? 10.ToString() : "0" },
                        { "replicategroupid", Guid.NewGuid().ToString() },
                        { "resetwlcorr", "false" }
                    }
            };
            this.SendWorkflowRequest(requestTO);
        }

        public override void HandleWorkflowProgressTO(WorkflowProgressTO progressTO)
        {
            // CurrentProgress is set before dispatch so the base-class saving and event methods
            // work on this update.
            CurrentProgress = progressTO;

            //when current workflow is finished, need to extract result for saving
            if (progressTO.WorkflowName == "PcMeasureDiagnosticsIntensityCheck")
            {
                switch (progressTO.State)
                {
                    // On success the measurement is built and saved instead of being forwarded.
                    // States not listed, and other workflow names, produce nothing.
                    case WorkflowState.Success:
                        this.ExtractAndSendMeasurementSavingRequest(progressTO);
                        break;
                    case WorkflowState.Unknown:
                    case WorkflowState.Created:
                    case WorkflowState.InProgress:
                    case WorkflowState.Failure:
                        SendSampleMeasurementProgressEvent(progressTO);
                        break;
                }
            }
        }
    }
}
