/*
 * Turns NucleicAcid blank and sample commands into instrument workflow requests, and carries a
 * sample measurement through quantification to the analysis engine. Start dispatches on the
 * command type. A blank only sends the "PcModeBlank" workflow. A sample sends
 * "PcModeMeasureSample"; when its measurement arrives in HandleMeasurementTo, a quantification
 * request is published and a timer starts. Receive takes the matching results event, stops the
 * timer, stores CurrentQuantResults, merges them into the measurement blob and asks the base to
 * save the data. Once the base reports results deliverable, the progress event and an
 * identification request go out a single time, guarded by IsAllCompleted, while CheckOnTimeExpiry
 * fails the workflow if results never arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using NServiceKit.Text;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Pegasus.Common.MessagingInterfaces;
using Pegasus.Common.Utilities;

namespace Pegasus.Backend.Engines.MeasureEngine.Controllers
{
    /// <summary>
    /// NucleicAcidMeasureController handles the NucleicAcid blank and sample measure commands.
    /// </summary>
    public class NucleicAcidMeasureController : MeasureControllerBase
    {
        #region constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="publisher">Publisher endpoint</param>
        public NucleicAcidMeasureController(IPublishEndpoint publisher) : base(publisher)
        {
        }

        /// <summary>
        /// Name of the controller
        /// </summary>
        public const string Name = nameof(NucleicAcidMeasureController);

        #endregion


        #region IPrivateController implementation

        /// <summary>
        /// IUserCommand is a message implementation and triggers
        /// NucleicAcidMeasureController to start a user command.
        /// </summary>
        public override void Start(IUserCommand command)
        {
            base.Start(command);

            // Commands of any other type get only the base handling, because the switch has no
            // default branch and sends no workflow for them.
            switch (command)
            {
                case INucleicAcidBlankMeasureCommand blankCommand:
                    StartBlankMeasure(blankCommand);
                    break;
                case INucleicAcidSampleMeasureCommand sampleCommand:
                    StartSampleMeasure(sampleCommand);
                    break;
            }
        }

        /// <summary>
        /// Start a NucleicAcid blank measure operation by sending a blank measure request
        /// to the Instrument server.
        /// </summary>
        private void StartBlankMeasure(INucleicAcidBlankMeasureCommand blankCommand)
        {
            // The searchable application name doubles as the sample type, so both input arguments
            // carry the same value.
            var sampleType = blankCommand.SearchableAppName;
            // Path length is sent only for the cuvette beam path, matched case-insensitively
            // through ToLower: a BeamPath of "Cuvette" with CuvettePathLength 10 gives "10", while
            // any other beam path gives "0". Absorbance is read at the fixed analytical wavelength
            // 260.
            var workflowRequest = new WorkflowRequestTO
            {
                WorkflowName = "PcModeBlank",
                InputArgs = new Dictionary<string, string>
                {
                    {"applicationtype", "NucleicAcid"},
                    {"sampletype", sampleType},
                    {"searchableappname", sampleType},
                    {"beampath", blankCommand.BeamPath},
                    {"pathlength", blankCommand.BeamPath.ToLower() == "cuvette" ? blankCommand.CuvettePathLength.ToString() : "0"},
                    {"useanalyticalwavelength", "true"},
                    {"analyticalwavelength", "260"}
                }
            };

            SendWorkflowRequest(workflowRequest);
        }

        /// <summary>
        /// Builds the sample workflow request from the command's NucleicAcid settings and sends it;
        /// quantification does not start here but waits until the measurement comes back.
        /// </summary>
        private void StartSampleMeasure(INucleicAcidSampleMeasureCommand sampleCommand)
        {
            // The settings are flattened into a keyed map. The whole map is serialized into the
            // "measurementsettings" argument, and its "Beampath" and "Pathlength" entries are also
            // passed as separate arguments, so those two keys must be present in the map.
            var serializedMeasurementSettings =
                MeasureSettingsConfig.GetSerializedNucleicAcidSettings(sampleCommand.NucleicAcidSettings);
            var jsonString = TypeSerializer.SerializeToString(serializedMeasurementSettings);

            var sampleType = sampleCommand.NucleicAcidSettings.SearchableAppName;
            // Stores the application name in controller state shared with the base class.
            SearchableAppName = sampleType;
            var workflowRequest = new WorkflowRequestTO
            {
                WorkflowName = "PcModeMeasureSample",
                InputArgs = new Dictionary<string, string>
                {
                    {"applicationtype", "NucleicAcid"},
                    {"sampletype", sampleType},
                    {"searchableappname", sampleType},
                    {"samplename", sampleCommand.SampleName},
                    {"measurementsettings", jsonString},
                    {"beampath", serializedMeasurementSettings["Beampath"]},
                    {"pathlength", serializedMeasurementSettings["Pathlength"]},
                    {
                        "usebaselinecorrection",
                        sampleCommand.NucleicAcidSettings.BaselineCorrectionIsChecked.ToString()
                    },
                    {
                        "baselinept1",
                        sampleCommand.NucleicAcidSettings.BaseLineCorrectionWavelength.ToString()
                    },
                    {
                       "OligoSequence",
                       sampleCommand.NucleicAcidSettings.OligoSequence
                    },
                    {
                       "Species",
                       sampleCommand.NucleicAcidSettings.Species
                    }
                }
            };
            // DynamicColumns is added only when the list is non-null and non-empty; an empty list
            // leaves the key out entirely rather than sending an empty serialized list.
            if (sampleCommand.NucleicAcidSettings.DynamicColumns != null &&
                sampleCommand.NucleicAcidSettings.DynamicColumns.Count != 0)
            {
                workflowRequest.InputArgs.Add("DynamicColumns",
                    sampleCommand.NucleicAcidSettings.DynamicColumns.SerializeToString());
            }

            SendWorkflowRequest(workflowRequest);
        }

        #endregion


        #region IMeasureController implementation

        /// <summary>
        /// This method is invoked when the measurement data packet is sent over from the Instrument server.
        /// </summary>
        public override void HandleMeasurementTo(MeasurementTO measurementTO)
        {
            base.HandleMeasurementTo(measurementTO);

            //The measurement is done successfully and data is sent back from the instrument server.
            if (CurrentCommand is INucleicAcidSampleMeasureCommand sampleCommand)
            {
                // Only sample commands are quantified; for a blank the base handling is all that
                // runs, so no quantification request or timer is started.
                SendQuantificationRequest(sampleCommand);
            }
        }

        /// <summary>
        /// The request carries the command's CorrelationId, the measurement just received and the
        /// Factor taken from the sample settings.
        /// </summary>
        private void SendQuantificationRequest(INucleicAcidSampleMeasureCommand sampleCommand)
        {
            Logger.LogInformation("Send NucleicAcid Method quantification request to Analysis Server.");

            var request = new NucleicAcidQuantificationRequestCommand()
            {
                CorrelationId = sampleCommand.CorrelationId,
                MeasurementTO = CurrentMeasurement,
                Factor = sampleCommand.NucleicAcidSettings.Factor
            };

            // CurrentRequest is set before publishing so that CheckOnTimeExpiry can recognise a
            // pending quantification. The timer with QuantifyingDueTime starts after the publish,
            // and Receive stops it when results arrive.
            CurrentRequest = request;
            Publisher.Publish<INucleicAcidQuantificationRequestCommand>(CurrentRequest);

            StartCheckingTimer(QuantifyingDueTime);
        }

        /// <summary>
        /// For a sample, saving also waits for quantification: the base readiness must hold and
        /// CurrentQuantResults must be non-null. Blanks use the base rule unchanged.
        /// </summary>
        protected override bool IsReadyToSendDataSavingRequest()
        {
            var isReady = base.IsReadyToSendDataSavingRequest();
            if (CurrentCommand is INucleicAcidSampleMeasureCommand)
            {
                isReady = isReady && CurrentQuantResults != null;
            }

            return isReady;
        }

        protected override void SendBackCompleteResultsIfAllReady()
        {
            // IsAllCompleted makes delivery happen at most once, so any later call returns here.
            if (!IsReadyToDeliverResults() || IsAllCompleted) return;

            Logger.LogInformation("The measurement data has been saved successfully.");

            SendBackMeasurementProgressEvent();
            // The flag is set before the identification request is published, so even if
            // publishing throws, a later call still stops at the guard.
            IsAllCompleted = true;

            SendMeasureResultsForDeconvolution();
        }

        private void SendMeasureResultsForDeconvolution()
        {
            // Only the plain blank and sample workflows are forwarded, and progress from any other
            // workflow name sends nothing. For a blank this controller requests no quantification.
            var workflowName = CurrentProgress.WorkflowName;
            if (workflowName != "PcModeMeasureSample" &&
                workflowName != "PcModeBlank") return;

            Logger.LogInformation("Send sample measure results to Analysis Engine. ");

            // The null-conditional call skips publishing when Publisher is null.
            Publisher?.Publish<INucleicAcidIdentificationRequestCommand>(new NucleicAcidIdentificationRequestCommand()
            {
                CorrelationId = CurrentCommand.CorrelationId,
                WorkflowProgress = CurrentProgress,
                Measurement = CurrentMeasurement,
                QuantResults = CurrentQuantResults
            });
        }

        public override void Receive(IMessage message)
        {
            // The base sees every message first; only a NucleicAcid quantification results event
            // is handled further here.
            base.Receive(message);

            try
            {
                var response = message as INucleicAcidQuantificationResultsEvent;

                if (response != null)
                {
                    // The timer is stopped and CurrentQuantResults set before the blob is
                    // rewritten, so a timer firing from now on no longer treats the quantification
                    // as missing.
                    StopCheckingTimer();
                    CurrentQuantResults = response.QuantResults;
                    HandleQuantificationResults(response);
                    // Saving can only succeed from this point, since
                    // IsReadyToSendDataSavingRequest requires quant results for a sample.
                    SendMeasurementDataSavingRequestIfReady(false);
                }
            }
            catch (Exception e)
            {
                // Any failure while parsing or merging is only logged; the workflow progress is
                // not marked failed here.
                Logger.LogError("Error occured when receiving and parsing quantification results. Error: " + e.Message);
            }
        }

        /// <summary>
        /// Rewrites the measurement blob: the serialized quant results go under "quant", and
        /// "WorkflowArgs" with its nested "MethodParams" end up as serialized strings. Example: a
        /// blob with no "WorkflowArgs" yields an empty args map. An empty "MethodParams" entry is
        /// added to it, then replaced by an empty serialized map, and the args map is serialized
        /// back under "WorkflowArgs".
        /// </summary>
        private void HandleQuantificationResults(INucleicAcidQuantificationResultsEvent message)
        {
            Logger.LogInformation(
                "Handle and extract NucleicAcid quantification results from Analysis Server.");

            var dict = CurrentMeasurement.Blob.DeserializeDictionaryFromBytes();
            var jsonString = message.QuantResults.SerializeToString();

            dict["quant"] = jsonString;

            var wfParams = new Dictionary<string, string>();
            if (dict.TryGetValue("WorkflowArgs", out var wfRawArgs))
            {
                // A null or empty value leaves wfParams as an empty map instead of being parsed.
                wfParams = !string.IsNullOrEmpty(wfRawArgs?.ToString()) ?
                    wfRawArgs.ToString().DeserializeFromString<Dictionary<string, string>>() : wfParams;
            }
            else
            {
                dict.Add("WorkflowArgs", "");
            }

            var methodParams = new Dictionary<string, object>();
            if (wfParams.TryGetValue("MethodParams", out var rawParams))
            {
                // Existing method parameters are parsed and then serialized again below, while an
                // empty value becomes an empty serialized map.
                methodParams = !string.IsNullOrEmpty(rawParams) ? 
                    rawParams.DeserializeFromString<Dictionary<string, object>>() : methodParams;
            }
            else
            {
                wfParams.Add("MethodParams", "");
            }

            rawParams = methodParams.SerializeToString();
            wfParams["MethodParams"] = rawParams ?? "";

            dict["WorkflowArgs"] = wfParams.SerializeToString() ?? "";

            // The updated map replaces the blob on CurrentMeasurement before Receive asks for
            // saving.
            CurrentMeasurement.Blob = dict.SerializeToBytes();

            Logger.LogInformation("Finish extracting Custom Method quantification results from Analysis Server.");
        }

        protected override void CheckOnTimeExpiry(object state)
        {
            base.CheckOnTimeExpiry(state);

            // Failure is reported only while a NucleicAcid quantification request is pending
            // without results; timeouts of other requests are left to the base. The workflow is
            // marked Failed with a reason and the progress event is sent.
            if (CurrentQuantResults == null && CurrentRequest is NucleicAcidQuantificationRequestCommand)
            {
                const string reason = "NucleicAcid Method data quantification timed out. There has been a software communication error. " +
                                      "Please restart your computer.";
                CurrentProgress.State = WorkflowState.Failed;
                CurrentProgress.ReasonForFailure = reason;

                Logger.LogWarning("NucleicAcid Method data quantification is timed out. " +
                                  "Please check and make sure the Analysis Server is still running.");

                SendBackMeasurementProgressEvent();
            }
        }

        #endregion
    }
}
