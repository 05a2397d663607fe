/*
 * Runs colorimetric measurements for blanks and for standard or unknown samples. A blank or sample
 * command becomes a workflow request. When the measurement arrives, its experiment id may be taken
 * from the command. For a sample, the controller then publishes a quantification request, or first
 * an initial-standards request when standards come from an existing experiment. Result events stop
 * the timeout timer and lead to the next request, or to storing quantification results in the
 * measurement blob. Results are delivered once, after saving is ready.
 */
using DataStorage.SharedObjects;
using Microsoft.Extensions.Logging;
using Pegasus.Backend.Core.DataObjects;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Pegasus.Common.MessagingInterfaces;
using Pegasus.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Pegasus.Backend.Engines.MeasureEngine.Controllers
{
    public class ColorimetricsMeasureController : MeasureControllerBase
    {
        /// <summary>
        /// Used as this controller's key in ActiveControllers.
        /// </summary>
        public const string Name = "ColorimetricsMeasureController";

        public ColorimetricsMeasureController(IPublishEndpoint publisher)
            : base(publisher)
        {
        }


        /// <summary>
        /// Base start runs first; command types other than the two colorimetric ones get only the
        /// base handling.
        /// </summary>
        public override void Start(IUserCommand command)
        {
            base.Start(command);

            if (command is IColorimetricBlankMeasureCommand blankCommand)
            {
                StartBlankMeasure(blankCommand);
            }
            else if (command is IColorimetricsSampleMeasureCommand sampleCommand)
            {
                StartSampleMeasure(sampleCommand);
            }
            else
            {
                return;
            }
        }
        

        /// <summary>
        /// Unlike the chemometric blank, sample type and searchable app name come from the command.
        /// </summary>
        private void StartBlankMeasure(IColorimetricBlankMeasureCommand blankCommand)
        {
            var appName = blankCommand.SearchableAppName;
            var sampleType = blankCommand.SampleType;

            var inputArgs = new Dictionary<string, string>
            {
                { "applicationtype", "Colorimetrics" },
                { "sampletype", sampleType },
                { "searchableappname", appName },
                { "beampath", blankCommand.BeamPath },
                { "pathlength", blankCommand.BeamPath.ToLower() == "cuvette" ? blankCommand.CuvettePathLength.ToString() : "0" },
            };

            var experimentId = blankCommand.ExperimentId;

            // The experimentid argument is present only for a real experiment; an empty Guid
            // leaves the key out entirely.
            if (experimentId!=Guid.Empty)
            {
                inputArgs.Add("experimentid", experimentId.ToString());
            }

            var inputParams = new WorkflowRequestTO
            {
                WorkflowName = "PcModeBlank",
                InputArgs = inputArgs,
            };

            SendWorkflowRequest(inputParams);

        }

        private void StartSampleMeasure(IColorimetricsSampleMeasureCommand sampleCommand)
        {

            var numReplicate = "numreplicates";
            var isReference = "isreference";
            var currentLoadIndex = "currentloadreplicateindex";
            var standardGroupId = "standardgroupid";
            var replicateGrouId = "replicategroupid";
            // The settings dictionary supplies both the serialized settings string and the
            // beampath and pathlength values, so it must hold "Beampath" and "Pathlength".
            var settingsDictionary = MeasureSettingsConfig.GetSerializedColorimetricsSettings(sampleCommand.ColorimetricsSettings);
            var measurementSettings = NServiceKit.Text.TypeSerializer.SerializeToString(settingsDictionary);
            var searchableAppName = sampleCommand.ColorimetricsSettings.SearchableAppName;
            var sampleType = sampleCommand.ColorimetricsSettings.SampleType;

            // We need this to do some Eager Formatting of the Data
            SearchableAppName = searchableAppName;

            // Baseline correction is always on at point 750. A standard id of 0 marks the
            // reference load. For example, CurrentLoadStandardId 3 gives isreference "False" and
            // StandardId "3". Only numreplicates is formatted with the invariant culture.
            var inputArgs = new Dictionary<string, string>
            {
                { "applicationtype", "Colorimetrics" },
                { "sampletype", sampleType },
                { "searchableappname", searchableAppName },
                { "samplename", sampleCommand.SampleName },
                { "measurementsettings", measurementSettings},
                { "beampath", settingsDictionary["Beampath"] },
                { "pathlength", settingsDictionary["Pathlength"]},
                { "usebaselinecorrection", true.ToString() },
                { "baselinept1", "750" },
                { numReplicate, sampleCommand.ColorimetricsSettings.ReplicateNumber.ToString(CultureInfo.InvariantCulture) },
                { isReference, sampleCommand.ColorimetricsSettings.CurrentLoadStandardId == 0 ? true.ToString() : false.ToString() },
                { currentLoadIndex, sampleCommand.ColorimetricsSettings.CurrentReplicateNo.ToString() },
                { "fittype", sampleCommand.ColorimetricsSettings.CurveType },
                { standardGroupId, sampleCommand.ColorimetricsSettings.StandardGroupId.ToString() },
                { replicateGrouId, sampleCommand.ColorimetricsSettings.ReplicateGroupId.ToString() },
                { "StandardId", sampleCommand.ColorimetricsSettings.CurrentLoadStandardId.ToString() },
                { "IsStandardSample", sampleCommand.ColorimetricsSettings.IsStandard.ToString() },
                { "concentration", sampleCommand.ColorimetricsSettings.StandardConcentration.ToString() }
            };

            // The experiment id is sent only when standards come from an existing experiment and
            // the id is not empty.
            if (sampleCommand.ColorimetricsSettings.IsStandardFromExistingExperiment)
            {
                var experimentId = sampleCommand.ColorimetricsSettings.ExperimentId;
                if (experimentId != Guid.Empty)
                {
                    inputArgs.Add("experimentid", experimentId.ToString());
                }
            }

            // DynamicColumns is added only when the list has entries, so downstream code sees no
            // key rather than an empty list.
            if(sampleCommand.ColorimetricsSettings.DynamicColumns!=null && sampleCommand.ColorimetricsSettings.DynamicColumns.Count!=0)
                inputArgs.Add("DynamicColumns", sampleCommand.ColorimetricsSettings.DynamicColumns.SerializeToString());


            var inputParams = new WorkflowRequestTO
            {
                WorkflowName = "PcModeMeasureSample",
                InputArgs = inputArgs,
            };

            SendWorkflowRequest(inputParams);
        }

        /// <summary>
        /// Order matters here: the experiment id is set on the measurement before any request is
        /// built from it.
        /// </summary>
        public override void HandleMeasurementTo(MeasurementTO measurementTO)
        {
            base.HandleMeasurementTo(measurementTO);

            UpdateMeasurementExperimentId(measurementTO);

            if (CurrentCommand is IColorimetricsSampleMeasureCommand sampleCommand)
            {
                // When stored standards are reused, quantification is deferred; it is sent from
                // Receive after the initial-standards result event arrives.
                if (sampleCommand.ColorimetricsSettings.IsStandardFromExistingExperiment &&
                    sampleCommand.ColorimetricsSettings.ColorimetricsDataInfo != null)
                {
                    SendInitialStandardsRequest(sampleCommand.CorrelationId, sampleCommand.ColorimetricsSettings);
                    return;
                }
                SendQuantificationRequest(sampleCommand);
            }
        }

        /// <summary>
        /// A blank takes its experiment id whenever it is non-empty. A sample takes it only when
        /// its standards come from an existing experiment. Otherwise the measurement keeps the id
        /// it arrived with.
        /// </summary>
        private void UpdateMeasurementExperimentId(MeasurementTO measurementTO)
        {
            if (CurrentCommand is IColorimetricBlankMeasureCommand blankCommand)
            {
                var experimentId = blankCommand.ExperimentId;
                if (experimentId != Guid.Empty)
                {
                    measurementTO.ExperimentId = blankCommand.ExperimentId;
                    return;
                }
            }

            if (CurrentCommand is IColorimetricsSampleMeasureCommand sampleCommand)
            {
                if (sampleCommand.ColorimetricsSettings.IsStandardFromExistingExperiment)
                {
                    var experimentId = sampleCommand.ColorimetricsSettings.ExperimentId;
                    if (experimentId != Guid.Empty)
                    {
                        measurementTO.ExperimentId = sampleCommand.ColorimetricsSettings.ExperimentId;
                    }
                }
            }
        }

        /// <summary>
        /// Publishes the stored standard curve points to the analysis side. It does nothing unless
        /// the settings reuse standards and carry serialized standard data. It is also reached from
        /// Receive when a standard-measurements update event arrives.
        /// </summary>
        public virtual void SendInitialStandardsRequest(Guid currenCorrelationId,ColorimetricsSettings colorimetricsSettings)
        {
            Logger.LogInformation("Send add standards request to AnalysisEngine");

            if (colorimetricsSettings == null || !colorimetricsSettings.IsStandardFromExistingExperiment ||
                colorimetricsSettings.ColorimetricsDataInfo == null)
                return;

            var standardDataInfo = NServiceKit.Text.TypeSerializer.DeserializeFromString<ColorimetricsStandardData>(colorimetricsSettings.ColorimetricsDataInfo);

            var absourbances = new List<double>();
            var concentrations = new List<double>();

            // One point per standard: entries are grouped by StandardId and the first of each
            // group is kept, in order of first appearance. For example, (A, 0.20, 10), (A, 0.21,
            // 10), (B, 0.50, 25) give absorbances [0.20, 0.50] and concentrations [10, 25].
            foreach (var item in standardDataInfo.StandardDataInfos.GroupBy(x=>x.StandardId).
                Select(x=>x.First()).ToList())
            {
                absourbances.Add(item.AvgAbs);
                concentrations.Add(item.Concentration);
            }

            if (absourbances.Count != concentrations.Count)
                return;

            // The experiment id of the current measurement is sent as the standard group id.
            CurrentRequest= new ColorimetricsInitialStandardsRequestCommand()
            {
                CorrelationId = currenCorrelationId,
                StandardGroupId = CurrentMeasurement.ExperimentId.ToString(),
                SampleType = colorimetricsSettings.SampleType,
                CurveType = colorimetricsSettings.CurveType,
                Absourbances = absourbances,
                Concentrations = concentrations
            };

            Publisher?.Publish<IColorimetricsInitialStandardsRequestCommand>(CurrentRequest);

            // CheckOnTimeExpiry raises its fault only for a pending quantification request, so a
            // timeout while this request is pending gets only the base handling.
            StartCheckingTimer(QuantifyingDueTime);

        }

        

        /// <summary>
        /// Storing the request in CurrentRequest lets CheckOnTimeExpiry recognise a pending
        /// quantification.
        /// </summary>
        private void SendQuantificationRequest(IColorimetricsSampleMeasureCommand sampleCommand)
        {
            Logger.LogInformation($"Send ColorimetricsMethod quantification request to Analysis Server.");

            CurrentRequest = new ColorimetricsQuantificationRequestCommand
            {
                CorrelationId = sampleCommand.CorrelationId,
                MeasurementTO = CurrentMeasurement,
                ColorimetricsSettings = sampleCommand.ColorimetricsSettings
            };

            Publisher.Publish<IColorimetricsQuantificationRequestCommand>(CurrentRequest);

            StartCheckingTimer(QuantifyingDueTime);
        }

        /// <summary>
        /// Sample saving also waits for quantification results; blanks use the base rule.
        /// </summary>
        protected override bool IsReadyToSendDataSavingRequest()
        {
            var isReady = base.IsReadyToSendDataSavingRequest();

            if (CurrentCommand is IColorimetricsSampleMeasureCommand)
            {
                isReady = isReady && CurrentQuantResults != null;
            }

            return isReady;
        }

        /// <summary>
        /// Results are delivered at most once: IsAllCompleted is set after the progress event, so
        /// repeated calls return early.
        /// </summary>
        protected override void SendBackCompleteResultsIfAllReady()
        {
            if (!IsReadyToDeliverResults() || IsAllCompleted)
            {
                return;
            }
            Logger.LogInformation("The measurement data has been saved successfully.");
            
            SendBackMeasurementProgressEvent();
            IsAllCompleted = true;
        }

        public override void Receive(IMessage message)
        {
            base.Receive(message);

            try
            {
                if (message is IColorimetricsQuantificationResultsEvent quantResultsEvent)
                {
                    StopCheckingTimer();

                    CurrentQuantResults = quantResultsEvent.QuantResults;

                    HandleQuantificationResults(quantResultsEvent);

                    SendMeasurementDataSavingRequestIfReady();
                }
                else if (message is IColorimetricsInitialStandardsResultEvent initialStandardsResultEvent)
                {
                    // The timer is stopped whether or not the standards were accepted, and
                    // quantification follows in either case; success only affects logging.
                    StopCheckingTimer();
                    if(initialStandardsResultEvent.IsSucceeded)
                        Logger.LogDebug("Receive Colorimetrics InitialStandard result Event"+
                                        $"isSucess ={initialStandardsResultEvent.IsSucceeded}");

                    if (CurrentCommand is IColorimetricsSampleMeasureCommand cmd)
                    {
                        SendQuantificationRequest(cmd);
                    }
                }
                else if (message is IAddOrUpdateColorimetricsStandardMeasurementsEvent addOrUpdateColoEvent)
                {
                    // An update to the standard measurements sends the initial-standards request
                    // again, whatever IsSucceeded reports.
                    StopCheckingTimer();
                    if (addOrUpdateColoEvent.IsSucceeded)
                        Logger.LogDebug("Receive Colorimetrics AddOrUpdateColorimetricsStandardMeasurementsEvent result Event "+
                                        "isSucess =true");
                    if(CurrentCommand is IColorimetricsSampleMeasureCommand sampleCommand)
                        SendInitialStandardsRequest(sampleCommand.CorrelationId, 
                            sampleCommand.ColorimetricsSettings);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error occured when receiving and parsing quantification results. Error: " + e.Message);
            }
        }

        /// <summary>
        /// There is no try block here, so a failure goes to the catch in Receive. That happens
        /// after CurrentQuantResults is set but before the saving request is sent.
        /// </summary>
        private void HandleQuantificationResults(IColorimetricsQuantificationResultsEvent message)
        {
            Logger.LogInformation("Handle and extract colorimetrics protein quantification results from Analysis Server.");

            var measurementDictionary = CurrentMeasurement.Blob.DeserializeDictionaryFromBytes();

            // Null QuantResults store a null "quant" entry rather than skipping it.
            var colorimetricsProteinResults = message.QuantResults?.SerializeToString();

            measurementDictionary["quant"] = colorimetricsProteinResults;

            CurrentMeasurement.Blob = measurementDictionary.SerializeToBytes();

            Logger.LogInformation($"Finish extracting  colorimetrics protein quantification results from Analysis Server.");
        }

        protected override void CheckOnTimeExpiry(object state)
        {
            base.CheckOnTimeExpiry(state);

            // The fault is raised only while results are missing and the pending request is a
            // quantification. An expired initial-standards request does not reach this branch.
            if (CurrentQuantResults == null && CurrentRequest is ColorimetricsQuantificationRequestCommand)
            {
                var message = "colorimetrics protein data quantification timed out. There has been a software communication error. Please restart your computer.";

                CurrentProgress.State = WorkflowState.InstrumentFault;
                CurrentProgress.ReasonForFailure = message;

                Logger.LogWarning("colorimetrics protein data quantification is timed out. Please check and make sure the Analysis Server is still running.");

                SendBackMeasurementProgressEvent();
            }
        }
    }
}
