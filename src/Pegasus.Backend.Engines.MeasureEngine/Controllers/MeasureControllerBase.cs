using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Pegasus.Common.MessagingInterfaces;
using Pegasus.Common.Utilities;

namespace Pegasus.Backend.Engines.MeasureEngine.Controllers
{
	/// <summary>
	/// The base class of the controller.
	/// </summary>
	public abstract class MeasureControllerBase : TimeoutAction, IFlowController
	{
		/// <summary>
		/// These locks are static and shared by every controller instance, while the flags they
		/// guard are per instance.
		/// </summary>
		private static readonly object LockSampleCompleted = new object();
		private static readonly object LockBlankCompleted = new object();
		private static readonly object LockMeasurementTo = new object();
	    /// <summary>
	    /// Once-only flags. Only SendWorkflowRequest resets them, for the matching workflow name;
	    /// ResetInternalStates and Stop leave them as they are.
	    /// </summary>
	    private bool _isReceivedSampleMeasurementTo;
	    private bool _isReceivedSampleCompleted;
		private bool _isReceivedBlankCompleted;

        protected MeasureControllerBase(IPublishEndpoint publisher)
		{
			Publisher = publisher;
			Logger = CommonLogger.GetCurrent<MeasureControllerBase>();
		}

		/// <summary>
		///     Gets or sets the publish endpoint.
		/// </summary>
		/// <value>
		///     The publish endpoint.
		/// </value>
		protected IPublishEndpoint Publisher { get; set; }

		/// <summary>
		/// Gets or sets the logger.
		/// </summary>
		/// <value>
		/// The logger.
		/// </value>
		protected ILogger Logger { get; set; }

		/// <summary>
		///     Gets the current command.
		/// </summary>
		/// <value>
		///     The current command.
		/// </value>
		public IUserCommand CurrentCommand { get; protected set; }

	    /// <summary>
	    /// Gets the request that sent to other engine server.
	    /// </summary>
	    /// <value>
	    /// The current request.
	    /// </value>
	    public IMessage CurrentRequest { get; protected set; }

	    /// <summary>
	    ///     Gets the current measurement.
	    /// </summary>
	    /// <value>
	    ///     The current measurement.
	    /// </value>
	    public MeasurementTO CurrentMeasurement { get; protected set; }

		/// <summary>
		/// Gets blankId.
		/// </summary>
		public Guid CurrentBlankId { get; set; }

		/// <summary>
		/// Gets the current quant dictionary.
		/// </summary>
		/// <value>
		/// The current quant dictionary.
		/// </value>
		public Dictionary<string, object> CurrentQuantResults { get; protected set; }

	    /// <summary>
	    /// Gets the current progress.
	    /// </summary>
	    /// <value>
	    /// The current progress.
	    /// </value>
	    public WorkflowProgressTO CurrentProgress { get; protected set; }

        /// <summary>
        ///     Gets or sets the searchable name of the measurement application.
        /// </summary>
        /// <value>
        ///     The name of the searchable.
        /// </value>
        public string SearchableAppName { get; set; }

	    /// <summary>
	    /// Gets a value indicating whether the measurement data is saved or not.
	    /// </summary>
	    /// <value>
	    /// <c>true</c> if this instance is results saved; otherwise, <c>false</c>.
	    /// </value>
	    public bool IsResultsSaved { get; protected set; }


        /// <summary>
        /// Gets a value indicating whether all is completed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is all completed; otherwise, <c>false</c>.
        /// </value>
        public bool IsAllCompleted { get; protected set; }

		/// <summary>
		/// Starts handling the specified command.
		/// </summary>
		/// <param name="command">The command.</param>
		public virtual void Start(IUserCommand command)
		{
			CurrentCommand = command;
		}

		/// <summary>
		/// Receives and handles the specified message.
		/// </summary>
		/// <param name="message">The message.</param>
		public virtual void Receive(IMessage message)
		{
            // Handled in this order: save result, workflow progress, measurement. A message
            // matching an earlier type never reaches the later ones.
            var dataSaveMessage = message as IMeasurementSavingResultsEvent;
            if (dataSaveMessage != null)
		    {
		        // Stopped first, so the timeout cannot report an error after a reply has arrived.
		        StopCheckingTimer();

                IsResultsSaved = dataSaveMessage.IsSaved;
                if (!IsResultsSaved)
                {
                    // Needs CurrentProgress to be non-null. It is the progress that made saving
                    // ready.
                    CurrentProgress.State = WorkflowState.Error;
                    CurrentProgress.ReasonForFailure = "Measurement data could not be saved. Please check and make sure the Data Server is still running.";
                    SendBackMeasurementProgressEvent();
                    return;
                }
                // The save result is the last condition. IsAllCompleted keeps a repeated event
                // from sending results twice.
                SendBackCompleteResultsIfAllReady();
                return;
		    }

            var instrumentMessage = message as NanoDropQC.Common.Contracts.InstrumentEngine.IWorkflowProgressEvent;
            if (instrumentMessage != null)
			{
				HandleWorkflowProgressTO(instrumentMessage.WorkflowProgress);
				return;
			}

			var measurementMessage = message as NanoDropQC.Common.Contracts.InstrumentEngine.IMeasurementEvent;
			if (measurementMessage == null) return;

			// we can accept only one Measurement event.
			// if we accepted more then one then they saved one record twice
			if (CurrentCommand is ISampleUserCommand)
			{
				lock (LockMeasurementTo)
				{
					if (!_isReceivedSampleMeasurementTo)
					{
						_isReceivedSampleMeasurementTo = true;

						HandleMeasurementTo(measurementMessage.Measurement);
					}
				}
			}
			else HandleMeasurementTo(measurementMessage.Measurement);
		}

		/// <summary>
		///     Stops this instance.
		/// </summary>
		public void Stop()
		{
            // CurrentBlankId and SearchableAppName survive this reset, so a blank id from before
            // Stop is still stamped onto later samples.
            ResetInternalStates();
            StopCheckingTimer();
            Logger.LogInformation("Unsubscribe workflow events and reset internal controller states.");
        }

        /// <summary>
        /// Resets the internal data.
        /// </summary>
        protected virtual void ResetInternalStates()
        {
            IsResultsSaved = false;
            IsAllCompleted = false;
            CurrentMeasurement = null;
            CurrentQuantResults = null;
            CurrentProgress = null;
            CurrentCommand = null;
            CurrentRequest = null;
	    }

        #region Handle received information

        /// <summary>
        /// Handles the workflow progress workflowprogressto.
        /// </summary>
        /// <param name="progressTO">The progress workflowprogressto.</param>
        public virtual void HandleWorkflowProgressTO(WorkflowProgressTO progressTO)
		{
			if (progressTO == null) return;

			// update CurrentProgress
			CurrentProgress = progressTO;

			switch (progressTO.WorkflowName)
			{
				case "PcModeBlank":
					switch (progressTO.State)
					{
						// Whichever of this event and the measurement event arrives second
						// triggers the save. The lock keeps a duplicate Completed event from
						// saving twice.
						case WorkflowState.Completed:
							lock (LockBlankCompleted)
							{
							    if (!_isReceivedBlankCompleted)
							    {
							        _isReceivedBlankCompleted = true;
							        Logger.LogInformation("Receive blank measure work flow complete event.");
							        SendMeasurementDataSavingRequestIfReady();
							    }
							}
							break;

						// Completed is not forwarded here. The client gets the completed progress
						// only after saving succeeds.
						case WorkflowState.Started:
						case WorkflowState.Running:
							SendBlankMeasurementProgressEvent(progressTO);
							break;

						case WorkflowState.Failed:
						case WorkflowState.Error:
							Logger.LogWarning("Receive blank measure work flow failed event. Reason for failure: " + progressTO.ReasonForFailure + ".");
							SendBlankMeasurementProgressEvent(progressTO);
							break;
					}
					break;
				case "PcModeMeasureSample":
					switch (progressTO.State)
					{
						case WorkflowState.Completed:
							lock (LockSampleCompleted)
							{
							    if (!_isReceivedSampleCompleted)
							    {
							        _isReceivedSampleCompleted = true;
							        Logger.LogInformation("Receive sample measure work flow complete event.");
							        SendMeasurementDataSavingRequestIfReady();
							    }
							}
							break;

						case WorkflowState.Started:
						case WorkflowState.Running:
							SendSampleMeasurementProgressEvent(progressTO);
							break;

						case WorkflowState.Failed:
						case WorkflowState.Error:
							Logger.LogInformation("Receive sample measure work flow failed event. Reason for failure: " + progressTO.ReasonForFailure + ".");
							SendSampleMeasurementProgressEvent(progressTO);
							break;
					}
					break;
			}
		}

		/// <summary>
		/// Handles the measurement TO.
		/// </summary>
		/// <param name="measurementTO">The measurement to.</param>
		public virtual void HandleMeasurementTo(MeasurementTO measurementTO)
		{
            // Needs a non-null measurement, since it is dereferenced before the null checks below.
            SearchableAppName = measurementTO.AppTypeSearchable;

            CurrentMeasurement = measurementTO;
		    // The match is ordinal and case-sensitive. A Blank stores its BlankId; a later Sample
		    // gets that id stamped on. Other types keep their own BlankId.
		    if (measurementTO != null && 
		        !string.IsNullOrEmpty(measurementTO.MeasurementType) && 
                measurementTO.MeasurementType.Equals("Blank"))
            {
                CurrentBlankId = measurementTO.BlankId;
            }
            else if (measurementTO != null &&
                     !string.IsNullOrEmpty(measurementTO.MeasurementType) &&
                     measurementTO.MeasurementType.Equals("Sample"))
            {
                measurementTO.BlankId = CurrentBlankId;
            }

            // Must run before the save request so the saved record carries the new Id, time and
            // name.
            UpdateMeasurementData();
            SendMeasurementDataSavingRequestIfReady();
		}

		/// <summary>
		/// Updates the measurement data.
		/// </summary>
		protected void UpdateMeasurementData()
		{
			// A new Id on every call, so handling one measurement twice would store two records.
			CurrentMeasurement.Id = Guid.NewGuid();
			CurrentMeasurement.DateTime = DateTime.Now.Ticks;
			// The '/' in the format is replaced by the current culture's date separator.
			// DateTime.Now is read twice, so the name's minute can differ from the ticks above.
			CurrentMeasurement.ExperimentName = $"{CurrentMeasurement.AppTypeSearchable} {DateTime.Now:M/d/yyyy HH:mm}";

			Logger.LogInformation("Receive measurement data and update the information, including generating id, update date time and experiment name.");
		}
        #endregion

        #region Send request to other engine servers

        /// <summary>
		/// Sends the measurement data saving request if ready.
		/// </summary>
		/// <param name="removeOldMeasurements">if set to <c>true</c> [remove old measurements].</param>
		protected void SendMeasurementDataSavingRequestIfReady(bool removeOldMeasurements = false)
		{
		    // Needs both a measurement and a Completed progress, whichever of them arrives last.
		    if (!IsReadyToSendDataSavingRequest()) return;

			Logger.LogInformation($"Send measurement data saving request to data server. Remove old measurements: [{removeOldMeasurements}]");

			var msg = new MeasurementSavingRequestCommand
			{
				CorrelationId = CurrentCommand.CorrelationId,
				UserName = CurrentCommand.UserName,
				MeasurementTO = CurrentMeasurement,
				RemoveOldMeasurementsRequired = removeOldMeasurements,
				AdditionalInfo = CurrentProgress.InputArgs
			};

		    // Recorded so the timeout handler knows that a save is the pending request.
		    CurrentRequest = msg;

            Publisher?.Publish<IMeasurementSavingRequestCommand>(msg);
		    // Started after publishing. Receiving the save result stops it; otherwise
		    // CheckOnTimeExpiry reports a timeout.
		    StartCheckingTimer(DataSavingDueTime);
		}

		/// <summary>
		/// Sends the workflow request.
		/// </summary>
		/// <param name="workflowRequestTO">The workflow request to.</param>
		protected void SendWorkflowRequest(WorkflowRequestTO workflowRequestTO)
		{
			// A new blank or sample run clears only its own once-only flags. This happens outside
			// the locks.
			if (workflowRequestTO.WorkflowName.Equals("PcModeMeasureSample"))
			{
				_isReceivedSampleMeasurementTo = false;
				_isReceivedSampleCompleted = false;
			}
			if (workflowRequestTO.WorkflowName.Equals("PcModeBlank"))
				_isReceivedBlankCompleted = false;

			// Needs CurrentCommand, so Start must have run first.
			Publisher?.Publish<NanoDropQC.Common.Contracts.InstrumentEngine.IWorkflowRequestCommand>(new NanoDropQC.Common.Contracts.InstrumentEngine.WorkflowRequestCommand {
				CorrelationId = CurrentCommand.CorrelationId,
				WorkflowRequest = workflowRequestTO
			});
		}
        #endregion

        #region Send out progress events

        /// <summary>
        /// Sends the measurementProgressEvent.
        /// </summary>
        /// <param name="progressTO">The progress to.</param>
        protected void SendBlankMeasurementProgressEvent(WorkflowProgressTO progressTO)
		{
			Logger.LogInformation("Send blank measure progress event to NanoDrop One Client. Workflow State: " + 
				progressTO.State);
			Publisher?.Publish<IBlankMeasurementProgressEvent>(new BlankMeasurementProgressEvent {
				CorrelationId = CurrentCommand.CorrelationId,
				Progress = progressTO,
				Measurement = CurrentMeasurement
			});
		}

		/// <summary>
		/// Sends the measurementProgressEvent.
		/// </summary>
		/// <param name="progressTO">The progress to.</param>
		protected void SendSampleMeasurementProgressEvent(WorkflowProgressTO progressTO)
		{
			Logger.LogInformation("Send sample measure progress event to NanoDrop One Client. Workflow State: " + 
				progressTO.State);
			Publisher?.Publish<ISampleMeasurementProgressEvent>(new SampleMeasurementProgressEvent {
				CorrelationId = CurrentCommand.CorrelationId,
				Progress = progressTO,
				Measurement = CurrentMeasurement,
				QuantResults = CurrentQuantResults
			});
		}

        /// <summary>
        /// Send out data saving request if all conditions are ready.
        /// </summary>
        protected virtual bool IsReadyToSendDataSavingRequest()
        {
			try
			{
				Logger.LogInformation("Start IsReadyToSendDataSavingRequest");
				Logger.LogInformation($"CurrentMeasurement{CurrentMeasurement}CurrentProgress.State{CurrentProgress?.State}");

				// Only the Completed state counts, and a null progress counts as not ready.
				return CurrentMeasurement != null && 
					   CurrentProgress?.State == WorkflowState.Completed;
			}
			catch (Exception ex)
			{
				// Any exception counts as not ready instead of propagating.
				Logger.LogInformation($"IsReadyToSendDataSavingRequest exception"+ ex.Message);
				return false;
			}
        }

        /// <summary>
        /// Determines whether the measurement data saving is ready.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is result saved]; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool IsReadyToDeliverResults()
	    {
			Logger.LogInformation("Start IsReadyToDeliverResults");
			Logger.LogInformation($"IsResultsSaved{IsResultsSaved}");

			// IsResultsSaved is set only by a save result event.
			return IsReadyToSendDataSavingRequest() && IsResultsSaved;
	    }
        #endregion


        #region Finish handling the current sample

        /// <summary>
        /// Sends the out results if all ready.
        /// </summary>
        protected virtual void SendBackCompleteResultsIfAllReady()
	    {
	        // IsAllCompleted makes this a one-shot per run until ResetInternalStates clears it.
	        if (!IsReadyToDeliverResults() || IsAllCompleted) return;

	        Logger.LogInformation(@"The measurement data has been saved successfully.");

	        SendBackMeasurementProgressEvent();

	        IsAllCompleted = true;
	    }

        /// <summary>
        /// Sends the out progress which contains complete status.
        /// </summary>
        protected virtual void SendBackMeasurementProgressEvent()
	    {
	        // Other workflow names send nothing.
	        switch (CurrentProgress.WorkflowName)
	        {
                case "PcModeBlank":
	                SendBlankMeasurementProgressEvent(CurrentProgress);
                    Logger.LogInformation("Send back all blank measure results to NanoDrop One Client.");
                    break;
                case "PcModeMeasureSample":
	                SendSampleMeasurementProgressEvent(CurrentProgress);
                    Logger.LogInformation("Send back all sample measure results to NanoDrop One Client.");
                    break;
	        }
        }
        #endregion

        /// <summary>
        /// Check out if time is up.
        /// </summary>
        protected override void CheckOnTimeExpiry(object state)
        {
            // One-shot: the timer is stopped before checking.
            StopCheckingTimer();

            Logger.LogInformation("Start to check if data saving or quantifying works as expected when the time is out.");

            // Only a pending save is reported here. A timeout after a successful save does
            // nothing.
            if (CurrentRequest is MeasurementSavingRequestCommand && !IsResultsSaved)
            {
                const string errorDescription =
                        "Measurement data saving timed out. There has been a software communication error. Please restart your computer.";

                // Needs CurrentProgress to be non-null, which holds while a save is pending.
                CurrentProgress.State = WorkflowState.Error;
                CurrentProgress.ReasonForFailure = errorDescription;

                Logger.LogWarning("Measurement data saving is timed out. Please check and make sure the Data Server is still running.");

                SendBackMeasurementProgressEvent();
            }
        }
	}
}
