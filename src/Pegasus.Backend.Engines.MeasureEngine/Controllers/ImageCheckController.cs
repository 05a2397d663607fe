/*
 * Starts the diagnostics camera image check workflow and the image recalibration workflow, both on
 * the pedestal with a zero path length. For an image check, success triggers the shared
 * extract-and-save step, with old measurements of the same kind set to be removed. Other states
 * are forwarded as sample progress events. Recalibration progress is always forwarded and never
 * saved.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Pegasus.Common.MessagingInterfaces;
using Pegasus.Common.Utilities;

namespace Pegasus.Backend.Engines.MeasureEngine.Controllers
{
    /// <inheritdoc />
    /// <summary>
    /// The image check controller will handle all the image checking and recalibration related commands. 
    /// If Diagnostics process with image check, then it is diagnostics sample measurement, which will also do the data saving.
    /// </summary>
    /// <seealso cref="T:Pegasus.Backend.Engines.MeasureEngine.Controllers.MeasureControllerBase" />
    public class ImageCheckController : DiagnosticsControllerBase
    {
        public const string Name = "ImageCheckController";

        public ImageCheckController(IPublishEndpoint publisher) : base(publisher)
        {
            // Saves from this controller ask the data server to remove earlier measurements of the
            // same type.
            IsRemoveOldMeasurementsRequired = true;
        }

        public override void Start(IUserCommand command)
        {
            base.Start(command);

            // After the base start, image check and recalibration commands each launch their own
            // workflow. Other command types launch nothing.
            if (command is IImageCheckMeasureCommand imageCheckCommand)
                StartImageCheck(imageCheckCommand);
            else if (command is IImageRecalibrationCommand recalibrationCommand)
                StartImageRecalibration(recalibrationCommand);
        }

        private void StartImageCheck(IImageCheckMeasureCommand imageCheckCommand)
        {
            // The experiment id is passed so that ExtractAndSendMeasurementSavingRequest can
            // attach the saved measurement to that experiment.
            var workflowRequestTo = new WorkflowRequestTO
            {
                WorkflowName = "PcModeDiagnosticsImageCheck",
                InputArgs = new Dictionary<string, string>
                {
                    {"applicationtype", "Diagnostics"},
                    {"sampletype", "DiagnosticsCamera"},
                    {"searchableappname", "DiagnosticsCamera"},
                    { "experimentid",  imageCheckCommand.ExperimentId.ToString()},
                    {"beampath", "pedestal"},
                    {"pathlength", "0"}
                }
            };
            SendWorkflowRequest(workflowRequestTo);
        }

        private void StartImageRecalibration(IImageRecalibrationCommand recalibrationCommand)
        {
            // This request has no experiment id. Recalibration progress is only forwarded, never
            // extracted for saving.
            var workflowRequestTo = new WorkflowRequestTO
            {
                WorkflowName = "PcModeDiagnosticsImageRecalibration",
                InputArgs = new Dictionary<string, string>
                {
                    {"applicationtype", "Diagnostics"},
                    {"sampletype", "DiagnosticsCamera"},
                    {"searchableappname", "DiagnosticsCamera"},
                    {"beampath", "pedestal"},
                    {"pathlength", "0"}
                }
            };
            SendWorkflowRequest(workflowRequestTo);
        }

        /// <summary>
        /// Handles any progress updates from the instrument service. 
        /// </summary>
        /// <param name="progressTO"></param>
        public override void HandleWorkflowProgressTO(WorkflowProgressTO progressTO)
        {
            // CurrentProgress is set first so that the base-class methods called below see this
            // update.
            CurrentProgress = progressTO;

            switch (progressTO.WorkflowName)
            {
                case "PcModeDiagnosticsImageCheck":
                    switch (progressTO.State)
                    {
                        // On success the measurement is built and a save is requested instead of
                        // the progress being forwarded here.
                        case WorkflowState.Success:
                            ExtractAndSendMeasurementSavingRequest(progressTO);
                            break;
                        case WorkflowState.Unknown:
                        case WorkflowState.Created:
                        case WorkflowState.InProgress:
                        case WorkflowState.Failure:
                            SendSampleMeasurementProgressEvent(progressTO);
                            break;
                    }
                    break;
                // Every recalibration update, whatever its state, is passed straight on as a
                // sample progress event.
                case "PcModeDiagnosticsImageRecalibration":
                    Logger.LogInformation("The current workflow is for image recalibration.");
                    SendSampleMeasurementProgressEvent(progressTO);
                    break;
            }
        }
    }
}
