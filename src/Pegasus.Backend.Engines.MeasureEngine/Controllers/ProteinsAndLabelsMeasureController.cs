/*
 * Drives a Proteins & Labels run on the measurement engine. Start turns a blank or sample command
 * into a workflow request; sample requests also carry analysis-wavelength, baseline and dye
 * arguments. Each sample measurement that comes back is sent for quantification while a timer
 * runs. The results event stops the timer, stores the results, writes them and the dye arguments
 * into the measurement blob, and triggers data saving when ready. Delivery then publishes a
 * progress event and an identification request once. An error while processing results, or a
 * timeout with no results, marks the run failed and reports progress.
 */
using Microsoft.Extensions.Logging;
using NServiceKit.Text;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Pegasus.Common.MessagingInterfaces;
using Pegasus.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;


namespace Pegasus.Backend.Engines.MeasureEngine.Controllers
{
    /// <summary>
    /// This class implements all protein &  label levels measurement workflows.
    /// </summary>
    public class ProteinsAndLabelsMeasureController : MeasureControllerBase
    {
        public const string Name = "ProteinsAndLabelsMeasureController";
        public ProteinsAndLabelsMeasureController(IPublishEndpoint publisher) : base(publisher)
        { }

        /// <summary>
        /// Dispatches on the command's interface type after the base handling; any other command
        /// gets no workflow request from this class.
        /// </summary>
        public override void Start(IUserCommand command)
        {
            base.Start(command);

            if (command is IProteinsAndLabelsBlankMeasureCommand blankCommand)
            {
                StartBlankMeasure(blankCommand);
            }
            else if (command is IProteinsAndLabelsSampleMeasureCommand sampleCommand)
            {
                StartSampleMeasure(sampleCommand);
            }
        }

        /// <summary>
        /// Builds a PcModeBlank request; the path length is the cuvette length only when the beam
        /// path is "cuvette" in any letter case, otherwise "0".
        /// </summary>
        private void StartBlankMeasure(IProteinsAndLabelsBlankMeasureCommand blankCommand)
        {
            var searchableName = blankCommand.SearchableAppName;
            var sampleType = blankCommand.SampleType;

            var request = new WorkflowRequestTO()
            {
                WorkflowName = "PcModeBlank",
                InputArgs = new Dictionary<string, string>()
                {
                    {"applicationtype", "ProteinsAndLabels"},
                    {"sampletype", sampleType},
                    {"searchableappname", searchableName},
                    {"beampath", blankCommand.BeamPath },
                    {"pathlength", blankCommand.BeamPath.ToLower() == "cuvette" ? blankCommand.CuvettePathLength.ToString() : "0" }
                }
            };

            SendWorkflowRequest(request);
        }

        private void StartSampleMeasure(IProteinsAndLabelsSampleMeasureCommand sampleCommand)
        {
            // The settings are flattened to a name/value map; its Beampath, Pathlength and
            // BaselinePt1 entries feed the request, and the whole map is also sent serialized as
            // measurementsettings.
            var serializedSettings = MeasureSettingsConfig.GetSerializedProteinsLabelsSettings(sampleCommand.ProteinsAndLabelsSettings);
            var serializedSettingsString = TypeSerializer.SerializeToString(serializedSettings);

            var searchableName = sampleCommand.ProteinsAndLabelsSettings.SearchableAppName;
            var sampleType = sampleCommand.ProteinsAndLabelsSettings.SampleType;

            SearchableAppName = searchableName;

            // Must run before the arguments are filled: it rewrites ExtCoef on the command's own
            // settings object, which is later sent whole in the quantification request.
            UpdateExtCoef(sampleCommand.ProteinsAndLabelsSettings);

            var request = new WorkflowRequestTO()
            {
                WorkflowName = "PcModeMeasureSample"
            };
            // Keys must stay distinct: each Add below throws if its key is already in this
            // dictionary.
            request.InputArgs = new Dictionary<string, string>()
                {
                    {"applicationtype", "ProteinsAndLabels"},
                    {"sampletype", sampleType},
                    {"searchableappname", searchableName},
                    {"samplename", sampleCommand.SampleName},
                    {"measurementsettings", serializedSettingsString},
                    {"beampath", serializedSettings["Beampath"]},
                    {"pathlength", serializedSettings["Pathlength"]}
                };
            // Use of the analysis wavelength follows the settings checkbox, and the wavelength is
            // written in invariant culture; baseline correction, by contrast, is always sent as
            // on.
            request.InputArgs.Add("useanalyticalwavelength", sampleCommand.ProteinsAndLabelsSettings.IsAnalysisCorrectionChecked.ToString());
            request.InputArgs.Add("analyticalwavelength", sampleCommand.ProteinsAndLabelsSettings.AnalysisCorrectionWavelength.ToString(CultureInfo.InvariantCulture));
            request.InputArgs.Add("extcoef", sampleCommand.ProteinsAndLabelsSettings.ExtCoef);
            request.InputArgs.Add("e1000", sampleCommand.ProteinsAndLabelsSettings.E1000);
            request.InputArgs.Add("mw", sampleCommand.ProteinsAndLabelsSettings.MW);
            request.InputArgs.Add("usebaselinecorrection", "true");
            request.InputArgs.Add("baselinept1", serializedSettings["BaselinePt1"]);
            // A missing dye is still added, with a null value, rather than left out; a dye that is
            // present is serialized to a string.
            request.InputArgs.Add("dye1", sampleCommand.ProteinsAndLabelsSettings.Dye1?.SerializeToString());
            request.InputArgs.Add("dye2", sampleCommand.ProteinsAndLabelsSettings.Dye2?.SerializeToString());
            request.InputArgs.Add("useslopingdyecorrection", sampleCommand.ProteinsAndLabelsSettings.IsSlopingDyeCorrectionChecked.ToString());

            // Optional keys are added only when there is something to send; unlike the others,
            // DynamicColumns is keyed with capitals.
            if (!string.IsNullOrEmpty(sampleCommand.ProteinsAndLabelsSettings.CustomProteinName))
            {
                request.InputArgs.Add("customproteinname", sampleCommand.ProteinsAndLabelsSettings.CustomProteinName);
            }

            if (sampleCommand.ProteinsAndLabelsSettings.DynamicColumns != null && sampleCommand.ProteinsAndLabelsSettings.DynamicColumns.Count > 0)
            {
                request.InputArgs.Add("DynamicColumns", sampleCommand.ProteinsAndLabelsSettings.DynamicColumns.SerializeToString());
            }

            SendWorkflowRequest(request);
        }

        /// <summary>
        /// Sets the extinction coefficient from the sample type, matched case-sensitively; the four
        /// named sample types get fixed values.
        /// </summary>
        private void UpdateExtCoef(ProteinsAndLabelsSettings settings)
        {
            switch (settings.SampleType)
            {
                case "Abs":
                    settings.ExtCoef = "10.0";
                    break;
                case "Bsa":
                    settings.ExtCoef = "6.7";
                    break;
                case "LgG":
                    settings.ExtCoef = "13.7";
                    break;
                case "Lysozyme":
                    settings.ExtCoef = "26.4";
                    break;
                // ExtCoef is E1000 × 10 / MW to two decimals, e.g. E1000 "43824" and MW "66430"
                // give 438240 / 66430 ≈ 6.597, written "6.60"; text that fails to parse falls back
                // to "10.0".
                case "OtherProteinEmw":
                    try
                    {
                        var E1000 = double.Parse(settings.E1000, CultureInfo.InvariantCulture);
                        var MW = double.Parse(settings.MW, CultureInfo.InvariantCulture);
                        settings.ExtCoef = (E1000 * 10.0 / MW).ToString("F2", CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        settings.ExtCoef = "10.0";
                    }
                    break;
                // OtherProteinE1 and any unmatched sample type keep the ExtCoef already in the
                // settings.
                case "OtherProteinE1":

                    break;
                default:

                    break;
            }
        }

        /// <summary>
        /// Only sample runs request quantification; the request carries CurrentMeasurement rather
        /// than the parameter.
        /// </summary>
        public override void HandleMeasurementTo(MeasurementTO measurementTO)
        {
            base.HandleMeasurementTo(measurementTO);

            if (CurrentCommand is IProteinsAndLabelsSampleMeasureCommand sampleCommand)
            {
                SendQuantificationRequest(sampleCommand);
            }
        }

        private void SendQuantificationRequest(IProteinsAndLabelsSampleMeasureCommand sampleCommand)
        {
            Logger.LogInformation("Send Proteins&Labels Method quantification request to Analysis Server.");

            // The whole settings object is sent, including the ExtCoef already rewritten by
            // UpdateExtCoef.
            var command = new ProteinsAndLabelsQuantificationRequestCommand
            {
                CorrelationId = sampleCommand.CorrelationId,
                MeasurementTO = CurrentMeasurement,
                ProteinsAndLabelsSettings = sampleCommand.ProteinsAndLabelsSettings
            };

            // CurrentRequest lets CheckOnTimeExpiry tell a quantification wait from other waits;
            // the timer is armed only after publishing, for QuantifyingDueTime seconds.
            CurrentRequest = command;
            Publisher.Publish<IProteinsAndLabelsQuantificationRequestCommand>(CurrentRequest);

            StartCheckingTimer(QuantifyingDueTime);
        }

        /// <summary>
        /// For sample runs, data saving also waits for quantification results; blank runs use the
        /// base rule alone.
        /// </summary>
        protected override bool IsReadyToSendDataSavingRequest()
        {
            var isReady = base.IsReadyToSendDataSavingRequest();

            if (CurrentCommand is IProteinsAndLabelsSampleMeasureCommand)
            {
                isReady = isReady && CurrentQuantResults != null;
            }

            return isReady;
        }

        protected override void SendBackCompleteResultsIfAllReady()
        {
            // IsAllCompleted makes delivery happen once even if this is reached again; it is set
            // only after both messages are published.
            if (!IsReadyToDeliverResults() || IsAllCompleted) return;

            Logger.LogInformation("The measurement data has been saved successfully.");

            SendBackMeasurementProgressEvent();

            SendMeasureResultsForDeconvolution();

            IsAllCompleted = true;
        }

        private void SendMeasureResultsForDeconvolution()
        {
            var workflowName = CurrentProgress.WorkflowName;
            // Only the two workflows this controller starts are forwarded; the null-conditional
            // skips publishing when no publisher is set.
            if (workflowName == "PcModeMeasureSample" || workflowName == "PcModeBlank")
            {
                Logger.LogInformation("Send sample measure results to Analysis Engine. ");
                Publisher?.Publish<IProteinsAndLabelsIdentificationRequestCommand>(new ProteinsAndLabelsIdentificationRequestCommand
                {
                    CorrelationId = CurrentCommand.CorrelationId,
                    WorkflowProgress = CurrentProgress,
                    Measurement = CurrentMeasurement,
                    QuantResults = CurrentQuantResults
                });
            }
        }

        /// <summary>
        /// The base sees every message first. For a results event, the timer is stopped before
        /// anything else, and the results are stored before the blob is rewritten and before the
        /// saving check, which tests CurrentQuantResults.
        /// </summary>
        public override void Receive(IMessage message)
        {
            base.Receive(message);
            try
            {
                if (message is IProteinsAndLabelsQuantificationResultsEvent quantEvent)
                {
                    StopCheckingTimer();

                    CurrentQuantResults = quantEvent.QuantResults;

                    HandleQuantificationResults(quantEvent);

                    SendMeasurementDataSavingRequestIfReady();
                }
            }
            catch (Exception e)
            {
                // Any exception in handling fails the run and reports it, with the exception text
                // in the failure reason.
                Logger.LogError("Error occured when receiving and parsing quantification results. Error: " + e.Message);
                CurrentProgress.State = WorkflowState.Failed;
                CurrentProgress.ReasonForFailure = "Proteins&Labels Method quantification results could not be processed. Error: " + e.Message;
                SendBackMeasurementProgressEvent();
            }
        }

        private void HandleQuantificationResults(IProteinsAndLabelsQuantificationResultsEvent message)
        {
            // Unlike the A280 handler, WorkflowArgs in the blob is not rewritten: it is parsed
            // only to read the dye values.
            Logger.LogInformation("Handle and extract Proteins&Labels quantification results from Analysis Server.");

            // Update the quant results contained inside the measurement blob.
            // reaplce "quant": "name" : "Protein A280 Quantification", "values ": [{}];
            // with "quant":  { "Blob": "name":"Protein A280 Quantification","values":[{}] };
            var measurementDictionary = CurrentMeasurement.Blob.DeserializeDictionaryFromBytes();

            var measurementQuantString = message.QuantResults.SerializeToString(); //quantification results

            // The results are stored in the blob as a serialized string, not as a nested object.
            measurementDictionary["quant"] = measurementQuantString;

            // Read the Workflow args: "WorkflowArgs": "{}".
            var workflowArgsDictionary = new Dictionary<string, string>();
            // A missing or empty WorkflowArgs yields an empty dictionary, so no dye is copied; a
            // missing key is added to the blob as "".
            if (measurementDictionary.TryGetValue("WorkflowArgs", out object value))
            {
                workflowArgsDictionary = string.IsNullOrEmpty(value != null ? value.ToString() : null) ?
                    workflowArgsDictionary :
                    value.ToString().DeserializeFromString<Dictionary<string, string>>();
            }
            else
            {
                measurementDictionary.Add("WorkflowArgs", "");
            }

            // Copy "dye1" and "dye2" from the workflow args into the measurement when not present yet.
            if (workflowArgsDictionary.TryGetValue("dye1", out string dye1Str) &&
              !measurementDictionary.ContainsKey("dye1"))
            {
                measurementDictionary.Add("dye1", dye1Str);
            }

            if (workflowArgsDictionary.TryGetValue("dye2", out string dye2Str) &&
             !measurementDictionary.ContainsKey("dye2"))
            {
                measurementDictionary.Add("dye2", dye2Str);
            }

            // The dictionary is a deserialized copy, so the changes reach the measurement only
            // when it is serialized back into Blob here.
            CurrentMeasurement.Blob = measurementDictionary.SerializeToBytes();

            Logger.LogInformation("Finish extracting Proteins&Labels quantification results from Analysis Server.");
        }

        /// <summary>
        /// Runs on the timer callback after the base check. A failure is reported only when no
        /// results are stored and the last request was a quantification request, so a tick after
        /// results have arrived does nothing here.
        /// </summary>
        protected override void CheckOnTimeExpiry(object state)
        {
            base.CheckOnTimeExpiry(state);

            if (CurrentQuantResults == null && CurrentRequest is ProteinsAndLabelsQuantificationRequestCommand)
            {
                var message = "Proteins&Labels Method data quantification timed out. There has been a software communication error. Please restart your computer.";
                CurrentProgress.State = WorkflowState.Failed;
                CurrentProgress.ReasonForFailure = message;

                Logger.LogWarning("Proteins&Labels Method data quantification is timed out. Please check and make sure the Analysis Server is still running.");

                SendBackMeasurementProgressEvent();
            }
        }
    }
}
