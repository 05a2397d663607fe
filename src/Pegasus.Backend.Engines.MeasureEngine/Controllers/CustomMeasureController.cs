/*
 * Turns custom-method blank and sample commands into instrument workflow requests. For a sample it
 * then asks the analysis server to quantify the returned measurement and waits under a timer. When
 * the quantification results arrive, it folds them into the measurement blob and requests the data
 * save. A sample is saved only once its quantification results are present, and a timeout with no
 * results reports the workflow as failed. CurrentCommand, CurrentRequest, CurrentMeasurement and
 * CurrentQuantResults carry the state between these steps.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using NServiceKit.Text;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.MessagingInterfaces;
using Pegasus.Common.Utilities;

namespace Pegasus.Backend.Engines.MeasureEngine.Controllers
{
    /// <inheritdoc />
    /// <summary>
    /// The custom measure controller will handle all the commands related to customs measurement, including the misc measurements (except instrument initialization) launched in the Method window, the blank and sample measurements as well as result saving.
    /// </summary>
    /// <seealso cref="T:Pegasus.Backend.Engines.MeasureEngine.Controllers.MeasureControllerBase" />
    public class CustomMeasureController : MeasureControllerBase
    {
        public const string Name = "CustomMeasureController";

        public CustomMeasureController(IPublishEndpoint publisher) : base(publisher)
        {
        }

        /// <summary>
        /// Runs the base start logic, then picks the workflow by command type, testing for a blank
        /// command before a sample command. Any other command gets nothing beyond the base start.
        /// </summary>
        public override void Start(IUserCommand command)
        {
            base.Start(command);
            var blankCommand = command as ICustomMethodBlankMeasureCommand;
            if (blankCommand != null)
            {
                StartBlankMeasure(blankCommand);
            }
            else
            {
                var sampleCommand = command as ICustomMethodSampleMeasureCommand;
                if (sampleCommand == null)
                    return;

                StartSampleMeasure(sampleCommand);
            }
        }


        private void StartBlankMeasure(ICustomMethodBlankMeasureCommand blankCommand)
        {
            // The same name goes into both sampletype and searchableappname. It is the formula
            // variant unless the method is standards-based.
            var searchableAppName = "CustomMethodWithFormula";
            if (blankCommand.IsStandardMethod)
                searchableAppName = "CustomMethodWithStandards";


            // The path length is the command's cuvette path length only when the beam path reads
            // "cuvette" in any letter case, and "0" otherwise. For example, "Cuvette" with 10
            // gives "10", while "Pedestal" gives "0".
            var workflowRequestTo = new WorkflowRequestTO
            {
                WorkflowName = "PcModeBlank",
                InputArgs = new Dictionary<string, string>
                {
                    {"applicationtype", "Customs"},
                    {"sampletype", searchableAppName},
                    {"searchableappname", searchableAppName},
                    { "startwavelength",  blankCommand.StartWavelength.ToString()},
                    { "endwavelength",  blankCommand.EndWavelength.ToString()},
                    { "beampath",  blankCommand.BeamPath},
                    { "pathlength",  blankCommand.BeamPath.ToLower() == "cuvette" ? blankCommand.CuvettePathLength.ToString() : "0"}
                }
            };
            SendWorkflowRequest(workflowRequestTo);
        }

        private void StartSampleMeasure(ICustomMethodSampleMeasureCommand sampleCommand)
        {
            //merge all the values together
            var valueDic = MeasureSettingsConfig.GetSerializedCustomSettings(sampleCommand.CustomMethodSettings);

            // The merged settings travel as one serialized string under measurementsettings. Beam
            // path and path length are read from the same dictionary, so that dictionary is
            // expected to hold the "Beampath" and "Pathlength" keys.
            var settingStr = TypeSerializer.SerializeToString(valueDic);
            var searchableAppName = "CustomMethodWithFormula";
            if (sampleCommand.CustomMethodSettings.IsStandardMethod)
                searchableAppName = "CustomMethodWithStandards";


            var workflowRequestTo = new WorkflowRequestTO
            {
                WorkflowName = "PcModeMeasureSample",
                InputArgs = new Dictionary<string, string>
                {
                    {"applicationtype", "Customs"},
                    {"sampletype", searchableAppName},
                    {"searchableappname", searchableAppName},
                    { "samplename",  sampleCommand.SampleName},
                    { "measurementsettings", settingStr},
                    {"IsStandardSample", sampleCommand.CustomMethodSettings.IsStandard.ToString()},
                    {"beampath", valueDic["Beampath"] },
                    {"pathlength", valueDic["Pathlength"] }
                }
            };

            // The calibration index is passed only for a real sample and only when it is 0 or
            // more. An index of 2 adds "2", while -1 leaves the argument out.
            if (sampleCommand.CustomMethodSettings.LastCalibrationIndex > -1 &&
                sampleCommand.CustomMethodSettings.IsSample)
                workflowRequestTo.InputArgs.Add("LastCalibrationIndex",
                    sampleCommand.CustomMethodSettings.LastCalibrationIndex.ToString());

            // Standard measurements also carry the id of the standard currently loaded.
            if (sampleCommand.CustomMethodSettings.IsStandard)
                workflowRequestTo.InputArgs.Add("StandardId",
                    sampleCommand.CustomMethodSettings.CurrentLoadStandardId.ToString());

            SendWorkflowRequest(workflowRequestTo);
        }


        /// <summary>
        /// Once the base has handled the measurement, only sample commands go on to quantification.
        /// Blank measurements stop here.
        /// </summary>
        public override void HandleMeasurementTo(MeasurementTO measurementTO)
        {
            base.HandleMeasurementTo(measurementTO);

            //if it is standalone custom sample measurement, send request to analysis engine for quantification
            if (CurrentCommand is ICustomMethodSampleMeasureCommand command)
                SendQuantificationRequest(command);
        }


        private void SendQuantificationRequest(ICustomMethodSampleMeasureCommand sampleCommand)
        {
            Logger.LogInformation("Send Custom Method quantification request to Analysis Server.");
            // Storing the request in CurrentRequest lets CheckOnTimeExpiry tell that a
            // quantification is the thing being waited on. The request carries CurrentMeasurement,
            // so the base handling above must already have set it.
            CurrentRequest = new CustomMethodQuantificationRequestCommand
            {
                CorrelationId = sampleCommand.CorrelationId,
                MeasurementTO = CurrentMeasurement,
                CustomMethod = sampleCommand.CustomMethodSettings
            };
            Publisher.Publish((ICustomMethodQuantificationRequestCommand)CurrentRequest);
            // This timer is stopped in Receive when results arrive. If it expires first,
            // CheckOnTimeExpiry reports the failure.
            StartCheckingTimer(QuantifyingDueTime);
        }


        /// <summary>
        /// For a sample command, saving additionally waits for quantification results. Blank
        /// commands use the base rule unchanged.
        /// </summary>
        protected override bool IsReadyToSendDataSavingRequest()
        {
            var isReady = base.IsReadyToSendDataSavingRequest();

            //if it is standalone custom sample measurement, the quant results have to be done
            if (CurrentCommand is ICustomMethodSampleMeasureCommand)
                isReady = isReady && CurrentQuantResults != null;
            return isReady;
        }

        public override void Receive(IMessage message)
        {
            // The base class handles the message first. This method adds only the
            // quantification-results case.
            base.Receive(message);
            try
            {
                //receive the quantification results from analysis server and re-send it to the data server
                if (message is ICustomMethodQuantificationResultsEvent quantMsg)
                {
                    // The timer is stopped before anything else so a late timeout cannot mark a
                    // received result as failed. CurrentQuantResults is set before the save
                    // attempt because IsReadyToSendDataSavingRequest checks it. The false argument
                    // is passed where diagnostics controllers pass their remove-old-measurements
                    // flag.
                    StopCheckingTimer();
                    CurrentQuantResults = quantMsg.QuantResults;
                    HandleQuantificationResults(quantMsg);
                    SendMeasurementDataSavingRequestIfReady(false);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so a bad results message leaves the measurement
                // unsaved and the timer already stopped.
                Logger.LogError("Error occured when receiving and parsing quantification results. Error: " + e.Message);
            }
        }


        /// <summary>
        /// Edits three nested serialized layers inside the measurement blob, working inward and
        /// then re-serializing outward. The layers are blob, then WorkflowArgs, then MethodParams,
        /// then CustomMethod_Params. The analysis result is stored at the top level, and the
        /// parameter info goes into the innermost dictionary.
        /// </summary>
        private void HandleQuantificationResults(ICustomMethodQuantificationResultsEvent message)
        {
            try
            {
                Logger.LogInformation("Handle and extract Custom Method quantification results from Analysis Server.");
                //get measurement blob, a dictionary within
                var valueDic = CurrentMeasurement.Blob.DeserializeDictionaryFromBytes();

                //get the quant results and add it to the measurement blob
                var quantResult = message.QuantResults.SerializeToString();
                // This overwrites any earlier AnalysisResult entry.
                valueDic["AnalysisResult"] = quantResult;

                //get the WorkflowArgs, a dictionary within measurement blob dictionary
                var workflowArgsStr = new Dictionary<string, string>();
                // A missing or empty WorkflowArgs entry starts from an empty dictionary. The
                // placeholder added here is replaced with the re-serialized dictionary further
                // down.
                if (valueDic.TryGetValue("WorkflowArgs", out var workflowArgsByte))
                    workflowArgsStr = string.IsNullOrEmpty(workflowArgsByte?.ToString())
                        ? workflowArgsStr
                        : workflowArgsByte.ToString().DeserializeFromString<Dictionary<string, string>>();
                else
                    valueDic.Add("WorkflowArgs", "");

                //get the MethodParams, a dictionary within  WorkflowArgs dictionary             
                var methodParamsDic = new Dictionary<string, object>();
                // MethodParams is handled the same way: a missing or empty value gives an empty
                // dictionary, and the placeholder is overwritten before saving.
                if (workflowArgsStr.TryGetValue("MethodParams", out var methodParamsByte))
                    methodParamsDic = string.IsNullOrEmpty(methodParamsByte)
                        ? methodParamsDic
                        : methodParamsByte.DeserializeFromString<Dictionary<string, object>>();
                else
                    workflowArgsStr.Add("MethodParams", "");

                //save the serialized CustomMethodParametersInfo
                var paramsInfoStr = message.MethodParamInfo != null ? message.MethodParamInfo.SerializeToString() ?? "" : string.Empty;

                //add it to the method params dictionary
                if (methodParamsDic.ContainsKey("CustomMethod_Params"))
                    methodParamsDic["CustomMethod_Params"] = paramsInfoStr;
                else
                    methodParamsDic.Add("CustomMethod_Params", paramsInfoStr);

                // Re-serialization goes innermost first, so each outer layer embeds the updated
                // inner string. A null result is stored as an empty string.
                methodParamsByte = methodParamsDic.SerializeToString();
                workflowArgsStr["MethodParams"] = methodParamsByte ?? "";

                valueDic["WorkflowArgs"] = workflowArgsStr.SerializeToString() ?? "";
                // The blob is written back only when every step succeeded. An exception leaves
                // CurrentMeasurement.Blob as it was.
                CurrentMeasurement.Blob = valueDic.SerializeToBytes();

                Logger.LogInformation("Finish extracting Custom Method quantification results from Analysis Server.");
            }
            catch (Exception e)
            {
                Logger.LogError("Error occured when parsing quantification results. Error: " + e.Message);
            }
        }

        /// <summary>
        /// The failure is reported only when a quantification request is outstanding and no results
        /// have arrived. Timeouts for other requests are left to the base handling.
        /// </summary>
        protected override void CheckOnTimeExpiry(object state)
        {
            base.CheckOnTimeExpiry(state);
            if (CurrentQuantResults == null && CurrentRequest is CustomMethodQuantificationRequestCommand)
            {
                var failReason =
                    "Custom Method data quantification timed out. There has been a software communication error. Please restart your computer.";
                CurrentProgress.State = WorkflowState.Failure;
                CurrentProgress.ReasonForFailure = failReason;
                Logger.LogWarning(
                    "Custom Method data quantification is timed out. Please check and make sure the Analysis Server is still running.");
                SendBackMeasurementProgressEvent();
            }
        }
    }
}
