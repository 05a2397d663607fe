/*
 * Serves as the shared base for diagnostics controllers. For the three diagnostics sample
 * workflows, it forwards progress as sample-level events. From a finished workflow's input
 * arguments and results it builds a new MeasurementTO and requests the save. Subclasses set
 * IsRemoveOldMeasurementsRequired in their constructors, and that flag is passed with every save
 * request made here.
 */
using System;
using Microsoft.Extensions.Logging;
using Pegasus.Common.Utilities;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.MessagingInterfaces;

namespace Pegasus.Backend.Engines.MeasureEngine.Controllers
{
    /// <inheritdoc />
    /// <summary>
    /// The controller base class for diagnostics measurements (including intensity check, image check, verification and recalibration check)
    /// </summary>
    public abstract class DiagnosticsControllerBase : MeasureControllerBase
    {
        /// <summary>
        /// Indicates whether need to remove all old same measurement type in the data server
        /// </summary>
        public bool IsRemoveOldMeasurementsRequired { get; protected set; }


        protected DiagnosticsControllerBase(IPublishEndpoint publisher) : base(publisher)
        {
        }

        /// <summary>
        /// After the base progress event, a sample-level event is sent as well, but only for the
        /// PV, intensity check and image check workflow names.
        /// </summary>
        protected override void SendBackMeasurementProgressEvent()
        {
            base.SendBackMeasurementProgressEvent();

            //only send the sample-level measure event
            if (CurrentProgress.WorkflowName == "PcMeasureDiagnosticsPV" ||
                CurrentProgress.WorkflowName == "PcMeasureDiagnosticsIntensityCheck" ||
                CurrentProgress.WorkflowName == "PcModeDiagnosticsImageCheck")
            {
                SendSampleMeasurementProgressEvent(CurrentProgress);
                Logger.LogInformation("Send back all sample measure results to NanoDrop One Client.");
            }
        }


        /// <summary>
        ///  Extract the measurement data and save it to the data server
        /// </summary>
        /// <param name="progressTO"></param>
        protected void ExtractAndSendMeasurementSavingRequest(WorkflowProgressTO progressTO)
        {
            Logger.LogInformation("Extract measurement data from workflow progress results and send saving request to data server.");
            // A missing input key leaves its default in place: an empty string or Guid.Empty.
            var appType = string.Empty;
            var appTypeSearcable = string.Empty;
            var serialNumber = string.Empty;
            var experimentId = Guid.Empty;

            var inputDic = progressTO.InputArgs;
            // The experiment id text must be in a GUID format, since the Guid constructor throws
            // otherwise.
            if (inputDic.ContainsKey("experimentid"))
                experimentId = new Guid(inputDic["experimentid"]);
            if (inputDic.ContainsKey("searchableappname"))
                appTypeSearcable = inputDic["searchableappname"];
            // The app type joins the application type and the searchable name with "^", for
            // example "Diagnostics^DiagnosticsCamera". It depends on searchableappname having been
            // read first, and without that key it ends as "Diagnostics^".
            if (inputDic.ContainsKey("applicationtype"))
                appType = inputDic["applicationtype"] + "^" + appTypeSearcable;
            if (inputDic.ContainsKey("serialnumber"))
                serialNumber = inputDic["serialnumber"];

            var results = progressTO.Results;
            // The serialized input arguments are stored under WorkflowArgs so the saved blob
            // carries the workflow's inputs. CustomMeasureController reads this same key back when
            // adding method parameters.
            results["WorkflowArgs"] = progressTO.InputArgs.SerializeToString();

            // Each call creates a measurement with a fresh Id and a local-time timestamp. The
            // experiment name is the searchable name followed by the current local time.
            CurrentMeasurement = new MeasurementTO
            {
                Id = Guid.NewGuid(),
                ExperimentId = experimentId,
                BlankId = Guid.Empty,
                AppType = appType,
                AppTypeSearchable = appTypeSearcable,
                DateTime = DateTime.Now.Ticks,
                MeasurementType = "Sample",
                WibStatus = string.Empty,
                WibTypes = 0,
                ExperimentSetupId = Guid.Empty,
                ExperimentName = appTypeSearcable + " " + DateTime.Now.ToString(),
                BenchSerialNumber = serialNumber,
                Blob = results.SerializeToBytes()
            };

            SendMeasurementDataSavingRequestIfReady(IsRemoveOldMeasurementsRequired);
        }
    }
}
