/*
 * Runs chemometric measurements. A blank command sends a blank workflow request. A sample command
 * sends a sample workflow request; once the measurement arrives, a quantification request is
 * published and a timeout timer starts. When the results event comes back, the timer is stopped
 * and the results are stored in CurrentQuantResults and merged into the measurement blob. The
 * data-saving request then waits on those results. If the timer expires before results arrive, a
 * fault progress event is sent.
 */
using Microsoft.Extensions.Logging;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Pegasus.Common.MessagingInterfaces;
using Pegasus.Common.Utilities;
using System;
using System.Collections.Generic;

namespace Pegasus.Backend.Engines.MeasureEngine.Controllers
{
    public class ChemometricMeasureController : MeasureControllerBase
    {
        /// <summary>
        /// Used as this controller's key in ActiveControllers.
        /// </summary>
        public const string Name = "ChemometricMeasureController";

        public ChemometricMeasureController(IPublishEndpoint publisher)
            : base(publisher)
        {
        }

        /// <summary>
        /// Base start runs first, then the command type picks the workflow; any other command type
        /// gets only the base handling.
        /// </summary>
        public override void Start(IUserCommand command)
        {
            base.Start(command);

            if (command is IChemometricBlankMeasureCommand blankCommand)
            {
                StartBlankMeasure(blankCommand);
            }
            else if (command is IChemometricSampleMeasureCommand sampleCommand)
            {
                StartSampleMeasure(sampleCommand);
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Blank workflow for chemometrics with fixed application and sample type names.
        /// </summary>
        private void StartBlankMeasure(IChemometricBlankMeasureCommand blankCommand)
        {
            var inputArgs = new Dictionary<string, string>
            {
                { "applicationtype", "Chemometrics" },
                { "sampletype", "ChemometricMethod" },
                { "searchableappname", "ChemometricMethod" },
                { "startwavelength", blankCommand.StartWavelength.ToString() },
                { "endwavelength", blankCommand.EndWavelength.ToString() },
                { "beampath", blankCommand.BeamPath },
                { "pathlength", blankCommand.BeamPath.ToLower() == "cuvette" ? blankCommand.CuvettePathLength.ToString() : "0" },
            };

            var inputParams = new WorkflowRequestTO
            {
                WorkflowName = "PcModeBlank",
                InputArgs = inputArgs,
            };

            SendWorkflowRequest(inputParams);
        }

        private void StartSampleMeasure(IChemometricSampleMeasureCommand sampleCommand)
        {
            // The same settings feed both the serialized settings string and the beampath and
            // pathlength values below, so the dictionary must contain "Beampath" and "Pathlength"
            // or the indexers throw.
            var settingsDictionary = MeasureSettingsConfig.GetSerializedChemometricSettings(sampleCommand);
            var measurementSettings = NServiceKit.Text.TypeSerializer.SerializeToString(settingsDictionary);

            var inputArgs = new Dictionary<string, string>
            {
                { "applicationtype", "Chemometrics" },
                { "sampletype", "ChemometricMethod" },
                { "searchableappname", "ChemometricMethod" },
                { "samplename", sampleCommand.SampleName },
                { "measurementsettings", measurementSettings},
                { "beampath", settingsDictionary["Beampath"] },
                { "pathlength", settingsDictionary["Pathlength"]},
                { "autopathlength", sampleCommand.ChemometricMethod.AutoPathlength.ToString() },
                { "useanalyticalwavelength", sampleCommand.ChemometricMethod.AnalyticalWavelengthChecked.ToString() },
                { "analyticalwavelength", sampleCommand.ChemometricMethod.AnalyticalWavelength.ToString("f3") }
            };

            var inputParams = new WorkflowRequestTO
            {
                WorkflowName = "PcModeMeasureSample",
                InputArgs = inputArgs,
            };

            SendWorkflowRequest(inputParams);
        }

        public override void HandleMeasurementTo(MeasurementTO measurementTO)
        {
            base.HandleMeasurementTo(measurementTO);
            // Only sample measurements are quantified; a blank stops after the base handling.
            if (CurrentCommand is IChemometricSampleMeasureCommand sampleCommand)
            {
                SendQuantificationRequest(sampleCommand);
            }
        }

        private void SendQuantificationRequest(IChemometricSampleMeasureCommand sampleCommand)
        {
            Logger.LogInformation($"Send Chemometric quantification request to Analysis Server.");

            var request = new ChemometricQuantificationRequestCommand
            {
                CorrelationId = sampleCommand.CorrelationId,
                MeasurementTO = CurrentMeasurement,
                ChemometricMethod = sampleCommand.ChemometricMethod,
            };
            // Kept so CheckOnTimeExpiry can tell that a quantification is the pending request.
            CurrentRequest = request;

            Publisher.Publish<IChemometricQuantificationRequestCommand>(request);

            // The timer is stopped in Receive when the results event arrives; otherwise
            // CheckOnTimeExpiry reports the timeout.
            StartCheckingTimer(QuantifyingDueTime);
        }

        /// <summary>
        /// For sample commands, saving also waits for quantification results; blank readiness is
        /// the base rule unchanged.
        /// </summary>
        protected override bool IsReadyToSendDataSavingRequest()
        {
            var isReady = base.IsReadyToSendDataSavingRequest();

            if (CurrentCommand is IChemometricSampleMeasureCommand)
            {
                isReady = isReady && CurrentQuantResults != null;
            }

            return isReady;
        }

        public override void Receive(IMessage message)
        {
            base.Receive(message);

            try
            {
                // Results are stored before HandleQuantificationResults and before the saving
                // check, because IsReadyToSendDataSavingRequest depends on CurrentQuantResults
                // being set.
                if (message is IChemometricQuantificationResultsEvent quantResultsEvent)
                {
                    StopCheckingTimer();

                    CurrentQuantResults = quantResultsEvent.QuantResults;

                    HandleQuantificationResults(quantResultsEvent);

                    SendMeasurementDataSavingRequestIfReady();
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so the caller keeps processing messages.
                Logger.LogError("Error occured when receiving and parsing quantification results. Error: " + e.Message);
            }
        }

        /// <summary>
        /// Rewrites the measurement blob in layers. It adds the spectrum results under "quant",
        /// then opens the nested WorkflowArgs string into a dictionary and its MethodParams string
        /// into another. It sets ChemometricMethod_Params inside MethodParams and serializes each
        /// layer back from the inside out. Missing keys get empty placeholders first; an empty
        /// string is treated as an empty dictionary.
        /// </summary>
        private void HandleQuantificationResults(IChemometricQuantificationResultsEvent message)
        {
            try
            {
                Logger.LogInformation("Handle and extract Chemometric quantification results from Analysis Server.");

                var measurementDictionary = CurrentMeasurement.Blob.DeserializeDictionaryFromBytes();

                measurementDictionary["quant"] = message.SpectrumResultsInString;

                var dictWorkFlowArgs = new Dictionary<string, string>();
                if (measurementDictionary.TryGetValue("WorkflowArgs", out var workflowArgstring))
                {
                    dictWorkFlowArgs = String.IsNullOrEmpty(workflowArgstring?.ToString()) ?
                        dictWorkFlowArgs : workflowArgstring.ToString().DeserializeFromString<Dictionary<string, string>>();
                }
                else
                {
                    measurementDictionary.Add("WorkflowArgs", "");
                }

                var dictMethodParams = new Dictionary<string, object>();
                if (dictWorkFlowArgs.TryGetValue("MethodParams", out var methodParams))
                {
                    dictMethodParams = String.IsNullOrEmpty(methodParams) ? dictMethodParams : methodParams.DeserializeFromString<Dictionary<string, object>>();
                }
                else
                {
                    dictWorkFlowArgs.Add("MethodParams", "");
                }
                var methodParametersInfo = message.MethodParametersInfo != null ? message.MethodParametersInfo.SerializeToString() ?? "" : string.Empty;
                dictMethodParams["ChemometricMethod_Params"] = methodParametersInfo;
                methodParams = dictMethodParams.SerializeToString();
                dictWorkFlowArgs["MethodParams"] = methodParams ?? "";
                measurementDictionary["WorkflowArgs"] = dictWorkFlowArgs.SerializeToString() ?? "";

                // The blob is only replaced here, so an exception earlier leaves it unchanged even
                // though CurrentQuantResults was already set in Receive.
                CurrentMeasurement.Blob = measurementDictionary.SerializeToBytes();

                Logger.LogInformation($"Finish extracting Chemometric quantification results from Analysis Server.");
            }
            catch (Exception e)
            {
                Logger.LogError("Error occured when parsing quantification results. Error: " + e.Message);
            }
        }

        protected override void CheckOnTimeExpiry(object state)
        {
            base.CheckOnTimeExpiry(state);

            // The fault is raised only while results are still missing and the pending request is
            // a chemometric quantification, so timeouts of other requests fall through to the base
            // handling alone.
            if (CurrentQuantResults == null && CurrentRequest is ChemometricQuantificationRequestCommand)
            {
                var message = "Chemometric data quantification timed out. There has been a software communication error. Please restart your computer.";

                CurrentProgress.State = WorkflowState.InstrumentFault;
                CurrentProgress.ReasonForFailure = message;

                Logger.LogWarning("Chemometric data quantification is timed out. Please check and make sure the Analysis Server is still running.");

                SendBackMeasurementProgressEvent();
            }
        }
    }
}
