/*
 * Runs MicroArray blank and sample measurements by turning a user command into an instrument
 * workflow request, then coordinating the replies. For a sample, each received measurement
 * triggers a quantification request to the analysis side, and the returned results are written
 * into the measurement blob. Saving waits on the base class readiness check, which this class
 * tightens so a sample needs quantification results, a measurement and a Completed workflow
 * progress. Once the save is confirmed, the final progress event and an identification request are
 * published once. A shared timer guards the quantification and saving steps, and the recorded
 * current request tells the expiry handler which step stalled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Pegasus.Common.MessagingInterfaces;
using Pegasus.Common.Utilities;

namespace Pegasus.Backend.Engines.MeasureEngine.Controllers
{
    /// <summary>
    /// The controller which is in charge of firing all MicroArray measure & Identify methods related actions.
    /// </summary>
    public class MicroArrayMeasureController : MeasureControllerBase
    {
        public const string Name = "MicroArrayMeasureController";

        /// <summary>
        /// Initializes a new instance of the <see cref="MicroArrayMeasureController" /> class.
        /// </summary>
        /// <param name="publisher">The publish endpoint.</param>
        public MicroArrayMeasureController(IPublishEndpoint publisher)
            : base(publisher)
        {
        }

        /// <summary>
        ///     Starts the handling the specified command.
        /// </summary>
        /// <param name="command">The command.</param>
        public override void Start(IUserCommand command)
        {
            // The base call must run first, since it stores CurrentCommand and SendWorkflowRequest
            // reads its CorrelationId.
            base.Start(command);

            // Blank User command
            var blankCommand = command as IMicroArrayBlankMeasureCommand;
            // The blank type is tested first and returns, so a command that is both kinds runs
            // only the blank workflow. A command of neither kind is only recorded.
            if (blankCommand != null)
            {
                StartBlankMeasure(blankCommand);
                return;
            }

            // Sample User command
            var sampleCommand = command as IMicroArraySampleMeasureCommand;
            if (sampleCommand != null)
            {
                StartSampleMeasure(sampleCommand);
            }
        }

        /// <summary>
        /// Starts the blank measure.
        /// </summary>
        /// <param name="blankCommand">The blank command.</param>
        private void StartBlankMeasure(IMicroArrayBlankMeasureCommand blankCommand)
	    {
            var searchableAppName = blankCommand.SearchableAppName;
	        var sampleType = blankCommand.SampleType;

	        // Baseline correction is always on at a fixed point of 850. The path length is used
	        // only for a cuvette beam path, compared case-insensitively: "Cuvette" sends
	        // CuvettePathLength, any other path sends "0".
	        var argsDictionary = new Dictionary<string, string>
	        {
	            {"applicationtype", "MicroArray"},
                {"sampletype", sampleType },
                {"searchableappname", searchableAppName},
                { "beampath", blankCommand.BeamPath},
                { "usebaselinecorrection", true.ToString()},
                { "baselinept1", 850.ToString()},
                { "pathlength", blankCommand.BeamPath.ToLower() == "cuvette" ? blankCommand.CuvettePathLength.ToString() : "0"},
	        };

	        // Sending a PcModeBlank request clears the blank-completed flag, so one completion
	        // event is accepted for this request.
	        var workflowRequestTO = new WorkflowRequestTO
	        {
	            WorkflowName = "PcModeBlank",
	            InputArgs = argsDictionary
	        };

	        // Send request
	        SendWorkflowRequest(workflowRequestTO);
	    }

        /// <summary>
        /// Starts the sample measure.
        /// </summary>
        /// <param name="sampleCommand">The sample command.</param>
        private void StartSampleMeasure(IMicroArraySampleMeasureCommand sampleCommand)
	    {
	        // The "Beampath", "Pathlength" and "BaselinePt1" entries are read by indexer below, so
	        // a missing key throws KeyNotFoundException before any request is sent.
	        var argsDictionary = MeasureSettingsConfig.GetSerializedMicroArraySettings(sampleCommand.MicroArraySettings);

            // The whole settings dictionary travels as one serialized string, alongside a few
            // entries copied out as separate arguments.
            var measurementSettings = NServiceKit.Text.TypeSerializer.SerializeToString(argsDictionary);
            var searchableAppName = sampleCommand.MicroArraySettings.SearchableAppName;
            var sampleType = sampleCommand.MicroArraySettings.SampleType;

            // Set early, but base.HandleMeasurementTo later replaces it with the measurement's
            // AppTypeSearchable.
            SearchableAppName = searchableAppName;

            // Sending a PcModeMeasureSample request clears both sample flags, so only one
            // measurement event and one completion event are handled per request. The wavelength
            // uses the invariant culture, so 260.5 is sent as "260.5" on any machine locale.
            var workflowRequestTO = new WorkflowRequestTO
	        {
	            WorkflowName = "PcModeMeasureSample",
	            InputArgs = new Dictionary<string, string>
	            {
	                { "applicationtype", "MicroArray" },
                    { "sampletype", sampleType },
                    { "searchableappname", searchableAppName },
                    { "samplename", sampleCommand.SampleName},
                    { "measurementsettings", measurementSettings },
	                { "beampath", argsDictionary["Beampath"] },
	                { "pathlength", argsDictionary["Pathlength"] },
	                { "usebaselinecorrection", true.ToString() },
	                { "baselinept1",  argsDictionary["BaselinePt1"]},
	                { "extcoef", sampleCommand.MicroArraySettings.ExtCoef},
	                { "useanalyticalwavelength", sampleCommand.MicroArraySettings.IsAnalysisCorrectionChecked.ToString() },
	                { "analyticalwavelength", sampleCommand.MicroArraySettings.AnalysisCorrectionWavelength.ToString(CultureInfo.InvariantCulture)},
                    { "OligoSequence", sampleCommand.MicroArraySettings.OligoSequence},
	            }
	        };

	        // A null or empty DynamicColumns list leaves the key out of the arguments entirely.
	        if (sampleCommand.MicroArraySettings.DynamicColumns != null && sampleCommand.MicroArraySettings.DynamicColumns.Count != 0)

	        {
	            workflowRequestTO.InputArgs.Add("DynamicColumns", sampleCommand.MicroArraySettings.DynamicColumns.SerializeToString());
	        }

	        // Send request
	        SendWorkflowRequest(workflowRequestTO);
	    }

        #region Handle received information

        /// <summary>
        /// Handles the measurement TO.
        /// </summary>
        /// <param name="measurementTO">The measurement to.</param>
        public override void HandleMeasurementTo(MeasurementTO measurementTO)
		{
		    // The base assigns id, time, experiment name and blank id, then tries to save; for a
		    // sample that attempt is held back while CurrentQuantResults is null.
		    base.HandleMeasurementTo(measurementTO);

		    var sampleCommand = CurrentCommand as IMicroArraySampleMeasureCommand;
			// Only sample commands are quantified; a blank measurement goes toward saving with no
			// analysis step.
			if (sampleCommand != null)
			    SendQuantificationRequest(sampleCommand);
		}

	    /// <summary>
	    /// Sends the quantification request.
	    /// </summary>
	    /// <param name="sampleCommand">The sample command.</param>
	    private void SendQuantificationRequest(IMicroArraySampleMeasureCommand sampleCommand)
	    {
	        Logger.LogInformation("Send MicroArray Method quantification request to Analysis Server.");

	        var req = new MicroArrayQuantificationRequestCommand
	        {
	            CorrelationId = sampleCommand.CorrelationId,
	            MeasurementTO = CurrentMeasurement,
	            MicroArraySettings = sampleCommand.MicroArraySettings
	        };

	        // Recording the request lets CheckOnTimeExpiry tell a quantification timeout from a
	        // saving one.
	        CurrentRequest = req;

            Publisher.Publish<IMicroArrayQuantificationRequestCommand>(CurrentRequest);
            // This timer is stopped in Receive when the quantification results event arrives.
            StartCheckingTimer(QuantifyingDueTime);
	    }
        #endregion

        #region Send out progress events

        /// <summary>
        /// Send out data saving request if all conditions are ready.
        /// </summary>
	    protected override bool IsReadyToSendDataSavingRequest()
        {
            // Example: a sample measurement has arrived and progress is Completed but no
            // quantification results yet, so this returns false; after the results event it
            // returns true and the save request goes out. Blank commands keep the base rule.
            var isReady = base.IsReadyToSendDataSavingRequest();
	        if (CurrentCommand is IMicroArraySampleMeasureCommand)
	            isReady = isReady && CurrentQuantResults != null;

	        return isReady;
        }

	    /// <summary>
	    /// Sends the out results if all ready.
	    /// </summary>
	    protected override void SendBackCompleteResultsIfAllReady()
	    {
	        // IsAllCompleted makes delivery happen once, even if a save confirmation arrives
	        // twice.
	        if (!IsReadyToDeliverResults() || IsAllCompleted) return;

	        Logger.LogInformation(@"The measurement data has been saved successfully.");

            SendBackMeasurementProgressEvent();

            // The identification request follows the progress event, using the same progress,
            // measurement and quantification results.
            SendMeasureResultsForDeconvolution();

            IsAllCompleted = true;
        }

	    /// <summary>
	    /// Sends the measure results for deconvolution.
	    /// </summary>
	    private void SendMeasureResultsForDeconvolution()
	    {
	        switch (CurrentProgress.WorkflowName)
	        {
	            // Both workflow names publish the identification request; any other workflow name
	            // publishes nothing.
	            case "PcModeMeasureSample":
	            case "PcModeBlank":
	                Logger.LogInformation("Send sample measure results to Analysis Engine for deconvolution. ");
	                // Broadcast results
	                Publisher?.Publish<IMicroArrayIdentificationRequestCommand>(new MicroArrayIdentificationRequestCommand
	                {
	                    CorrelationId = CurrentCommand.CorrelationId,
	                    WorkflowProgress = CurrentProgress,
	                    Measurement = CurrentMeasurement,
	                    QuantResults = CurrentQuantResults
	                });
	                break;
	        }
	    }

        #endregion

        /// <summary>
        /// Receives and handles the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public override void Receive(IMessage message)
        {
            // The base handles save confirmations, workflow progress and measurement events for
            // every message before the quantification check.
            base.Receive(message);

            // Only the quantification handling is guarded; a failure is logged and the save
            // attempt for that message is skipped.
            try
            {
                // Receive the Quantification results
                var quantResultsEvent = message as IMicroArrayQuantificationResultsEvent;
                if (quantResultsEvent != null)
                {
	                // Stopping the timer first keeps a late expiry from reporting a quantification
	                // timeout for results already received.
	                StopCheckingTimer();

                    // Stored before the blob update and the save attempt, because the readiness
                    // check tests this property.
                    CurrentQuantResults = quantResultsEvent.QuantResults;
                    HandleQuantificationResults(quantResultsEvent);
                    // If the workflow Completed event has not arrived yet, this does nothing and
                    // the later completion event triggers the save instead.
                    SendMeasurementDataSavingRequestIfReady();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error occured when receiving and parsing quantification results. Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Handles the quantification results.
        /// </summary>
        /// <param name="message">The message.</param>
        private void HandleQuantificationResults(IMicroArrayQuantificationResultsEvent message)
        {
            Logger.LogInformation(@"Handle and extract MicroArray quantification results from Analysis Server.");

            // DataStore the results into blob
            var measurementDictionary = CurrentMeasurement.Blob.DeserializeDictionaryFromBytes();

            // Quantification results are kept in the blob as a serialized string under "quant".
            var serializedQuantResults = message.QuantResults.SerializeToString();
            measurementDictionary["quant"] = serializedQuantResults;

            // handle dye names
            var workflowArgsDictionary = new Dictionary<string, string>();

            // An existing non-empty "WorkflowArgs" value is parsed as a string dictionary; an
            // absent key is added as empty and filled in below.
            if (measurementDictionary.TryGetValue("WorkflowArgs", out var workflowArgsByte))
            {
                workflowArgsDictionary = string.IsNullOrEmpty(workflowArgsByte?.ToString()) ? workflowArgsDictionary : workflowArgsByte.ToString().DeserializeFromString<Dictionary<string, string>>();
            }
            else
            {
                measurementDictionary.Add("WorkflowArgs", "");
            }

            // A missing dye is stored as an empty string. Each dye is written into both the
            // workflow arguments and the top-level blob dictionary, replacing any earlier value.
            var serializedDye1 = message.Dye1?.SerializeToString() ?? string.Empty;
            if (workflowArgsDictionary.ContainsKey("dye1")) workflowArgsDictionary["dye1"] = serializedDye1; else workflowArgsDictionary.Add("dye1", serializedDye1);
            if (measurementDictionary.ContainsKey("dye1")) measurementDictionary["dye1"] = serializedDye1; else measurementDictionary.Add("dye1", serializedDye1);

            var serializedDye2 = message.Dye2?.SerializeToString() ?? string.Empty;
            if (workflowArgsDictionary.ContainsKey("dye2")) workflowArgsDictionary["dye2"] = serializedDye2; else workflowArgsDictionary.Add("dye2", serializedDye2);
            if (measurementDictionary.ContainsKey("dye2")) measurementDictionary["dye2"] = serializedDye2; else measurementDictionary.Add("dye2", serializedDye2);

            // The updated workflow arguments are serialized back, falling back to an empty string
            // on a null result.
            measurementDictionary["WorkflowArgs"] = workflowArgsDictionary.SerializeToString() ?? "";

            // Replacing the blob means the measurement sent in the save request carries the
            // quantification and dye data.
            CurrentMeasurement.Blob = measurementDictionary.SerializeToBytes();

            Logger.LogInformation(@"Finish extracting MicroArray quantification results from Analysis Server.");
        }

        /// <summary>
        /// Check out if time is up.
        /// </summary>
        protected override void CheckOnTimeExpiry(object state)
        {
            // The base reports a saving timeout; this adds the quantification case, detected by
            // the quantification request still being current with no results stored.
            base.CheckOnTimeExpiry(state);

            if (CurrentQuantResults == null && CurrentRequest is MicroArrayQuantificationRequestCommand)
            {
                const string errorDescription =
                    "MicroArray Method data quantification timed out. There has been a software communication error. Please restart your computer.";

                // The shared progress object is marked as an error and resent;
                // SendBackMeasurementProgressEvent picks the blank or sample event from its
                // workflow name.
                CurrentProgress.State = WorkflowState.Error;
                CurrentProgress.ReasonForFailure = errorDescription;

                Logger.LogWarning("MicroArray Method data quantification is timed out. Please check and make sure the Analysis Server is still running.");

                SendBackMeasurementProgressEvent();
            }
        }
    }
}
