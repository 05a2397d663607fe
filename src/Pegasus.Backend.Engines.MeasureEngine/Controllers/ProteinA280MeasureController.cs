/*
 * Drives a Protein A280 run on the measurement engine. Start turns a blank or sample command into
 * a workflow request, and each sample measurement that comes back is sent out for quantification
 * while a timer runs. When the quantification results event arrives, the timer is stopped, the
 * results are stored and written into the measurement blob, and data saving is triggered if ready.
 * Once results can be delivered, a progress event and an identification request are published a
 * single time. If the timer fires first with no results stored, the run is marked failed and the
 * failure is reported as progress.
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
    /// This class implements all protein A280 measurement workflows.
    /// </summary>
    public class ProteinA280MeasureController : MeasureControllerBase
    {
        public const string Name = "ProteinA280MeasureController";
        // ctor
        public ProteinA280MeasureController(IPublishEndpoint publisher) : base(publisher)
        { }

        /// <summary>
        /// Dispatches on the command's interface type after the base handling; a command that is
        /// neither a blank nor a sample command gets no workflow request from this class.
        /// </summary>
        public override void Start(IUserCommand command)
        {
            base.Start(command);

            if (command is IProteinA280BlankMeasureCommand blankCommand)
            {
                StartBlankMeasure(blankCommand);
            }
            else if (command is IProteinA280SampleMeasureCommand sampleCommand)
            {
                StartSampleMeasure(sampleCommand);
            }
        }

        /// <summary>
        /// Builds a PcModeBlank request; the path length is the cuvette length only when the beam
        /// path is "cuvette" in any letter case, otherwise "0".
        /// </summary>
        private void StartBlankMeasure(IProteinA280BlankMeasureCommand blankCommand)
        {
            var searchableName = blankCommand.SearchableAppName;
            var sampleType = blankCommand.SampleType;
            var request = new WorkflowRequestTO()
            {
                WorkflowName = "PcModeBlank",
                InputArgs = new Dictionary<string, string>()
                {
                    {"applicationtype", "ProteinA280"},
                    {"sampletype", sampleType},
                    {"searchableappname", searchableName},
                    {"beampath", blankCommand.BeamPath },
                    {"pathlength", blankCommand.BeamPath.ToLower() == "cuvette" ? blankCommand.CuvettePathLength.ToString() : "0" }
                }
            };

            SendWorkflowRequest(request);
        }

        private void StartSampleMeasure(IProteinA280SampleMeasureCommand sampleCommand)
        {
            // The settings are flattened to a name/value map whose Beampath and Pathlength entries
            // feed the request below; the whole map is also sent serialized as
            // measurementsettings.
            var serializedSettings = MeasureSettingsConfig.GetSerializedProteinA280Settings(sampleCommand.ProteinA280AcidSettings);
            var serializedSettingsString = TypeSerializer.SerializeToString(serializedSettings);

            var searchableName = sampleCommand.ProteinA280AcidSettings.SearchableAppName;
            var sampleType = sampleCommand.ProteinA280AcidSettings.SampleType;

            SearchableAppName = searchableName;

            // Must run before the request is built: it rewrites ExtCoef on the command's own
            // settings object, so both the extcoef argument here and the later quantification
            // request read the updated value.
            UpdateExtCoef(sampleCommand.ProteinA280AcidSettings);

            // The baseline wavelength is written in invariant culture, and the analytical
            // wavelength is fixed at 280 with its use forced on.
            var request = new WorkflowRequestTO()
            {
                WorkflowName = "PcModeMeasureSample",
                InputArgs = new Dictionary<string, string>()
                {
                    {"applicationtype", "ProteinA280"},
                    {"sampletype", sampleType},
                    {"searchableappname", searchableName},
                    {"samplename", sampleCommand.SampleName},
                    {"measurementsettings", serializedSettingsString},
                    {"beampath", serializedSettings["Beampath"]},
                    {"pathlength", serializedSettings["Pathlength"]},
                    {"usebaselinecorrection", sampleCommand.ProteinA280AcidSettings.BaselineCorrectionIsChecked.ToString()},
                    {"baselinept1", sampleCommand.ProteinA280AcidSettings.BaseLineCorrectionWavelength.ToString(CultureInfo.InvariantCulture)},
                    { "extcoef", sampleCommand.ProteinA280AcidSettings.ExtCoef },
                    { "e1000", sampleCommand.ProteinA280AcidSettings.E1000 },
                    { "mw", sampleCommand.ProteinA280AcidSettings.MW },
                    { "useanalyticalwavelength", "true"},
                    { "analyticalwavelength", "280" }
                }
            };

            // Optional keys are added only when there is something to send; Add throws on an
            // existing key, and the initializer above never creates these two.
            if (!string.IsNullOrEmpty(sampleCommand.ProteinA280AcidSettings.CustomProteinName))
            {
                request.InputArgs.Add("customproteinname", sampleCommand.ProteinA280AcidSettings.CustomProteinName);
            }

            if (sampleCommand.ProteinA280AcidSettings.DynamicColumns != null && sampleCommand.ProteinA280AcidSettings.DynamicColumns.Count > 0)
            {
                request.InputArgs.Add("DynamicColumns", sampleCommand.ProteinA280AcidSettings.DynamicColumns.SerializeToString());
            }

            SendWorkflowRequest(request);
        }

        /// <summary>
        /// Sets the extinction coefficient from the sample type, matched case-sensitively; the four
        /// named sample types get fixed values.
        /// </summary>
        private void UpdateExtCoef(ProteinA280Settings settings)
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
                // ExtCoef is E1000 × 10 / MW to two decimals, e.g. E1000 "50000" and MW "100000"
                // give 500000 / 100000 = "5.00"; text that fails to parse falls back to "10.0".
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
                default :

                    break;
            }
        }

        /// <summary>
        /// Only sample runs request quantification; blank runs stop at the base handling. The
        /// request carries CurrentMeasurement rather than the parameter.
        /// </summary>
        public override void HandleMeasurementTo(MeasurementTO measurementTO)
        {
            base.HandleMeasurementTo(measurementTO);

            if (CurrentCommand is IProteinA280SampleMeasureCommand sampleCommand)
            {
                SendQuantificationRequest(sampleCommand);
            }
        }

        private void SendQuantificationRequest(IProteinA280SampleMeasureCommand sampleCommand)
        {
            Logger.LogInformation("Send Protein A280 Method quantification request to Analysis Server.");

            // Sample type, ExtCoef, E1000 and MW are copied from the settings as already adjusted
            // by UpdateExtCoef.
            var command = new ProteinA280QuantificationRequestCommand
            {
                CorrelationId = sampleCommand.CorrelationId,
                MeasurementTO = CurrentMeasurement,
                SampleType = sampleCommand.ProteinA280AcidSettings.SampleType,
                ExtCoef = sampleCommand.ProteinA280AcidSettings.ExtCoef,
                E1000 = sampleCommand.ProteinA280AcidSettings.E1000,
                MW = sampleCommand.ProteinA280AcidSettings.MW
            };

            // CurrentRequest lets CheckOnTimeExpiry tell a quantification wait from other waits;
            // the timer is armed only after publishing, for QuantifyingDueTime seconds.
            CurrentRequest = command;
            Publisher.Publish<IProteinA280QuantificationRequestCommand>(CurrentRequest);

            StartCheckingTimer(QuantifyingDueTime);
        }

        /// <summary>
        /// For sample runs, data saving also waits for quantification results; blank runs use the
        /// base rule alone.
        /// </summary>
        protected override bool IsReadyToSendDataSavingRequest()
        {
            var isReady = base.IsReadyToSendDataSavingRequest();

            if (CurrentCommand is IProteinA280SampleMeasureCommand)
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
                Publisher?.Publish<IProteinA280IdentificationRequestCommand>(new ProteinA280IdentificationRequestCommand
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
        /// saving check, which tests CurrentQuantResults. Exceptions thrown while handling are
        /// caught and logged.
        /// </summary>
        public override void Receive(IMessage message)
        {
            base.Receive(message);
            try
            {
                if (message is IProteinA280QuantificationResultsEvent quantEvent)
                {
                    StopCheckingTimer();

                    CurrentQuantResults = quantEvent.QuantResults;

                    HandleQuantificationResults(quantEvent);

                    SendMeasurementDataSavingRequestIfReady();
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error occured when receiving and parsing quantification results. Error: " + e.Message);
            }
        }

        private void HandleQuantificationResults(IProteinA280QuantificationResultsEvent message)
        {
            Logger.LogInformation("Handle and extract ProteinA280 quantification results from Analysis Server.");

            // Update the quant results contained inside the measurement blob.
            // reaplce "quant": "name" : "Protein A280 Quantification", "values ": [{}];
            // with "quant":  { "Blob": "name":"Protein A280 Quantification","values":[{}] };
            var measurementDictionary = CurrentMeasurement.Blob.DeserializeDictionaryFromBytes();

            // The results are stored in the blob as a serialized string, not as a nested object.
            var measurementQuantString = message.QuantResults.SerializeToString(); //quantification results

            measurementDictionary["quant"] = measurementQuantString;

            // Update the Workflow args: "WorkflowArgs": "{}" ---> "WorkflowArgs": "{ "MethodParams":{} }".
            var workflowArgsDictionary = new Dictionary<string, string>();
            // A missing or empty WorkflowArgs yields an empty dictionary; a missing key is added
            // as "" and overwritten below.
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

            var methodParamsDictionary = new Dictionary<string, object>();
            // MethodParams is parsed the same way and then serialized again, so a missing or empty
            // value ends up as a serialized empty dictionary.
            if (workflowArgsDictionary.TryGetValue("MethodParams", out string methodParamsStr))
            {
                methodParamsDictionary =  string.IsNullOrEmpty(methodParamsStr) ?
                    methodParamsDictionary :
                    methodParamsStr.DeserializeFromString<Dictionary<string, object>>();
            }
            else
            {
                workflowArgsDictionary.Add("MethodParams", "");
            }

            methodParamsStr = methodParamsDictionary.SerializeToString();

            workflowArgsDictionary["MethodParams"] = methodParamsStr ?? "";

            // Update the WorkflowArgs:
            measurementDictionary["WorkflowArgs"] = workflowArgsDictionary.SerializeToString() ?? "";

            // The dictionary is a deserialized copy, so the changes reach the measurement only
            // when it is serialized back into Blob here.
            CurrentMeasurement.Blob = measurementDictionary.SerializeToBytes();

            Logger.LogInformation("Finish extracting Custom Method quantification results from Analysis Server.");
        }

        /// <summary>
        /// Runs on the timer callback after the base check. A failure is reported only when no
        /// results are stored and the last request was a quantification request, so a tick after
        /// results have arrived does nothing here.
        /// </summary>
        protected override void CheckOnTimeExpiry(object state)
        {
            base.CheckOnTimeExpiry(state);

            if (CurrentQuantResults == null && CurrentRequest is ProteinA280QuantificationRequestCommand)
            {
                var message = "Protein A280 Method data quantification timed out. There has been a software communication error. Please restart your computer.";
                CurrentProgress.State = WorkflowState.Failed;
                CurrentProgress.ReasonForFailure = message;

                Logger.LogWarning("Protein A280 Method data quantification is timed out. Please check and make sure the Analysis Server is still running.");

                SendBackMeasurementProgressEvent();
            }
        }
    }
}
