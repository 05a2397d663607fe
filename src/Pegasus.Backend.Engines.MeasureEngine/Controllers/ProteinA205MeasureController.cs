/*
 * Turns ProteinA205 blank and sample commands into instrument workflow requests, and carries a
 * sample measurement through quantification to the analysis engine. A blank sends the
 * "PcModeBlank" workflow. A sample sends "PcModeMeasureSample" with absorbance read at 205; once
 * its measurement arrives, a quantification request with sample type and extinction coefficient is
 * published under a timer. Receive stops the timer, stores the results, merges them into the
 * measurement blob and asks the base to save. When the base reports results deliverable, the
 * progress event and identification request are sent a single time, and CheckOnTimeExpiry fails
 * the workflow if quantification never answers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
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
    /// ProteinA205MeasureController handles the ProteinA205 blank and sample measure commands.
    /// </summary>
    public class ProteinA205MeasureController : MeasureControllerBase
    {
        #region constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="publisher">Publisher endpoint</param>
        public ProteinA205MeasureController(IPublishEndpoint publisher) : base(publisher) { }

        /// <summary>
        /// Name of the controller
        /// </summary>
        public const string Name = nameof(ProteinA205MeasureController);

        #endregion


        #region IPrivateController implementation

        /// <summary>
        /// IUserCommand is a message implementation and triggers
        /// ProteinA205MeasureController API to start a user command.
        /// </summary>
        public override void Start(IUserCommand command)
        {
            base.Start(command);

            // Commands of any other type get only the base handling, because the switch has no
            // default branch.
            switch (command)
            {
                case IProteinA205BlankMeasureCommand blankCommand:
                    StartBlankMeasure(blankCommand);
                    break;
                case IProteinA205SampleMeasureCommand sampleCommand:
                    StartSampleMeasure(sampleCommand);
                    break;
            }
        }

        /// <summary>
        /// Start a ProteinA205 blank measure operation by sending a blank measure request
        /// to the Instrument server.
        /// </summary>
        private void StartBlankMeasure(IProteinA205BlankMeasureCommand blankCommand)
        {
            // Sample type and searchable application name are separate fields here, so each
            // argument gets its own value.
            var sampleType = blankCommand.SampleType;
            var searchableAppName = blankCommand.SearchableAppName;
            // Path length is sent only when the beam path lowers to "cuvette": "Cuvette" with
            // CuvettePathLength 10 gives "10", while "Pedestal" gives "0". Unlike the sample
            // request, no analytical wavelength is set for the blank.
            var workflowRequest = new WorkflowRequestTO
            {
                WorkflowName = "PcModeBlank",
                InputArgs = new Dictionary<string, string>
                {
                    {"applicationtype", "ProteinA205"},
                    {"sampletype", sampleType},
                    {"searchableappname", searchableAppName},
                    {"beampath", blankCommand.BeamPath},
                    {"pathlength", blankCommand.BeamPath.ToLower() == "cuvette" ? blankCommand.CuvettePathLength.ToString() : "0"}
                }
            };

            SendWorkflowRequest(workflowRequest);
        }

        /// <summary>
        /// Builds the sample workflow request from the command's ProteinA205 settings and sends it;
        /// quantification waits until the measurement comes back.
        /// </summary>
        private void StartSampleMeasure(IProteinA205SampleMeasureCommand sampleCommand)
        {
            // The settings are flattened into a keyed map that is serialized whole into
            // "measurementsettings". Its "Beampath" and "Pathlength" entries are also read by key
            // as separate arguments, so both must be present.
            var serializedMeasurementSettings =
                MeasureSettingsConfig.GetSerializedProteinA205Settings(sampleCommand.ProteinA205AcidSettings);
            var jsonString = TypeSerializer.SerializeToString(serializedMeasurementSettings);

            var searchableAppName = sampleCommand.ProteinA205AcidSettings.SearchableAppName;
            var sampleType = sampleCommand.ProteinA205AcidSettings.SampleType;
            // Stores the application name in controller state shared with the base class.
            SearchableAppName = searchableAppName;
            var workflowRequest = new WorkflowRequestTO
            {
                WorkflowName = "PcModeMeasureSample",
                InputArgs = new Dictionary<string, string>
                {
                    {"applicationtype", "ProteinA205"},
                    {"sampletype", sampleType},
                    {"searchableappname", searchableAppName},
                    {"samplename", sampleCommand.SampleName},
                    {"measurementsettings", jsonString},
                    {"beampath", serializedMeasurementSettings["Beampath"]},
                    {"pathlength", serializedMeasurementSettings["Pathlength"]},
                    {
                        "usebaselinecorrection",
                        sampleCommand.ProteinA205AcidSettings.BaselineCorrectionIsChecked.ToString()
                    },
                    {
                        "baselinept1",
                        sampleCommand.ProteinA205AcidSettings.BaseLineCorrectionWavelength.ToString(CultureInfo.InvariantCulture)
                    },
                    {
                        "extcoef",
                        sampleCommand.ProteinA205AcidSettings.ExtCoef
                    },
                    {"useanalyticalwavelength", "true"},
                    {"analyticalwavelength", "205"}
                }
            };
            // DynamicColumns is added only for a non-null, non-empty list; otherwise the key is
            // absent from the request.
            if (sampleCommand.ProteinA205AcidSettings.DynamicColumns != null &&
                sampleCommand.ProteinA205AcidSettings.DynamicColumns.Count != 0)
            {
                workflowRequest.InputArgs.Add("DynamicColumns", sampleCommand.ProteinA205AcidSettings.DynamicColumns.SerializeToString());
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
            if (CurrentCommand is IProteinA205SampleMeasureCommand sampleCommand)
            {
                // Only sample commands are quantified; a blank ends with the base handling and
                // starts no timer.
                SendQuantificationRequest(sampleCommand);
            }
        }

        private void SendQuantificationRequest(IProteinA205SampleMeasureCommand sampleCommand)
        {
            Logger.LogInformation("Send Protein A280 Method quantification request to Analysis Server.");

            // The request carries the command's CorrelationId, the received measurement, and the
            // sample type and extinction coefficient from the settings.
            var request = new ProteinA205QuantificationRequestCommand()
            {
                CorrelationId = sampleCommand.CorrelationId,
                MeasurementTO = CurrentMeasurement,
                SampleType = sampleCommand.ProteinA205AcidSettings.SampleType,
                ExtCoef = sampleCommand.ProteinA205AcidSettings.ExtCoef
            };

            // CurrentRequest is set before publishing so CheckOnTimeExpiry can recognise the
            // pending quantification, and the timer starts after the publish until Receive stops
            // it.
            CurrentRequest = request;
            Publisher.Publish<IProteinA205QuantificationRequestCommand>(CurrentRequest);

            StartCheckingTimer(QuantifyingDueTime);
        }

        /// <summary>
        /// A sample may be saved only once the base is ready and CurrentQuantResults is non-null;
        /// blanks keep the base rule.
        /// </summary>
        protected override bool IsReadyToSendDataSavingRequest()
        {
            var isReady = base.IsReadyToSendDataSavingRequest();
            if (CurrentCommand is IProteinA205SampleMeasureCommand)
            {
                isReady = isReady && CurrentQuantResults != null;
            }

            return isReady;
        }

        protected override void SendBackCompleteResultsIfAllReady()
        {
            // IsAllCompleted keeps delivery to a single run; later calls return here.
            if (!IsReadyToDeliverResults() || IsAllCompleted) return;

            Logger.LogInformation("The measurement data has been saved successfully.");

            SendBackMeasurementProgressEvent();
            SendMeasureResultsForDeconvolution();
            // The flag is set only after both the progress event and the identification request
            // have been sent; any later call then returns at the guard.
            IsAllCompleted = true;
        }

        private void SendMeasureResultsForDeconvolution()
        {
            // Only the plain blank and sample workflows are forwarded; any other workflow name
            // sends nothing.
            var workflowName = CurrentProgress.WorkflowName;
            if (workflowName != "PcModeMeasureSample" &&
                workflowName != "PcModeBlank") return;

            Logger.LogInformation("Send sample measure results to Analysis Engine. ");

            // Publishing is skipped when Publisher is null, through the null-conditional call.
            Publisher?.Publish<IProteinA205IdentificationRequestCommand>(new ProteinA280IdentificationRequestCommand()
            {
                CorrelationId = CurrentCommand.CorrelationId,
                WorkflowProgress = CurrentProgress,
                Measurement = CurrentMeasurement,
                QuantResults = CurrentQuantResults
            });
        }

        public override void Receive(IMessage message)
        {
            // The base sees every message first; only a ProteinA205 quantification results event
            // is handled further here.
            base.Receive(message);

            try
            {
                var response = message as IProteinA205QuantificationResultsEvent;

                if (response != null)
                {
                    // Stopping the timer and setting CurrentQuantResults first means a timer
                    // firing from now on no longer reports a timeout.
                    StopCheckingTimer();
                    CurrentQuantResults = response.QuantResults;
                    HandleQuantificationResults(response);
                    // Saving becomes possible only here, since IsReadyToSendDataSavingRequest
                    // requires quant results for a sample.
                    SendMeasurementDataSavingRequestIfReady(false);
                }
            }
            catch (Exception e)
            {
                // Parsing or merging failures are only logged; the workflow is not marked failed
                // here.
                Logger.LogError("Error occured when receiving and parsing quantification results. Error: " + e.Message);
            }
        }

        /// <summary>
        /// Rewrites the measurement blob: serialized quant results are stored under "quant", and
        /// "WorkflowArgs" with its nested "MethodParams" are normalised to serialized strings.
        /// Example: with "WorkflowArgs" present but empty, wfParams stays empty, gains an empty
        /// "MethodParams", which becomes an empty serialized map before the args map is written
        /// back.
        /// </summary>
        private void HandleQuantificationResults(IProteinA205QuantificationResultsEvent message)
        {
            Logger.LogInformation(
                "Handle and extract ProteinA205 quantification results from Analysis Server.");

            var dict = CurrentMeasurement.Blob.DeserializeDictionaryFromBytes();
            var jsonString = message.QuantResults.SerializeToString();

            dict["quant"] = jsonString;

            var wfParams = new Dictionary<string, string>();
            if (dict.TryGetValue("WorkflowArgs", out var wfRawArgs))
            {
                // A null or empty value leaves wfParams as an empty map rather than parsing it.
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
                // Existing method parameters are parsed and then serialized again, while an empty
                // value yields an empty serialized map.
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

            // The re-encoded map replaces the blob on CurrentMeasurement before Receive asks for
            // saving.
            CurrentMeasurement.Blob = dict.SerializeToBytes();

            Logger.LogInformation("Finish extracting Custom Method quantification results from Analysis Server.");
        }

        protected override void CheckOnTimeExpiry(object state)
        {
            base.CheckOnTimeExpiry(state);

            // Failure is reported only while a ProteinA205 quantification request is pending
            // without results, and other timeouts are left to the base. The workflow is marked
            // Failed with a reason and the progress event is sent.
            if (CurrentQuantResults == null && CurrentRequest is ProteinA205QuantificationRequestCommand)
            {
                const string reason = "Protein A205 Method data quantification timed out. There has been a software communication error. " +
                                      "Please restart your computer.";
                CurrentProgress.State = WorkflowState.Failed;
                CurrentProgress.ReasonForFailure = reason;

                Logger.LogWarning("Protein A205 Method data quantification is timed out. " +
                                  "Please check and make sure the Analysis Server is still running.");

                SendBackMeasurementProgressEvent();
            }
        }

        #endregion
    }
}
