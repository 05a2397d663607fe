/*
 * Handles the instrument initialization command by starting the "InitializeInstrument" workflow
 * with no input arguments. Progress for that workflow is republished as an instrument-init
 * progress event tagged with the current command's correlation id. Progress for any other
 * workflow, or a null update, is ignored.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Pegasus.Common.MessagingInterfaces;

namespace Pegasus.Backend.Engines.MeasureEngine.Controllers
{
    /// <inheritdoc />
    /// <summary>
    /// The instrument initialization controller handles only the command related to instrument initialization. 
    /// </summary>
    /// <seealso cref="T:Pegasus.Backend.Engines.MeasureEngine.Controllers.MeasureControllerBase" />
    public class InstrumentInitController : MeasureControllerBase
    {
        public const string Name = "InstrumentInitController";

        public InstrumentInitController(IPublishEndpoint publisher)
            : base(publisher)
        {
        }

        public override void Start(IUserCommand command)
        {
            base.Start(command);
            // Other command types get only the base start.
            if (command is IInstrumentInitCommand)
            {
                WorkflowRequestTO requestTO = new WorkflowRequestTO
                {
                    WorkflowName = "InitializeInstrument",
                    InputArgs = new Dictionary<string, string>()
                };
                this.SendWorkflowRequest(requestTO);
            }
        }

       

        public override void HandleWorkflowProgressTO(WorkflowProgressTO progressTO)
        {
            if (progressTO == null)
            {
                return;
            }

            if (progressTO.WorkflowName == "InitializeInstrument")
            {
                this.SendInstrumentInitProgressEvent(progressTO);
            }
            
        }
        private void SendInstrumentInitProgressEvent(WorkflowProgressTO progressTO)
        {
            // The correlation id comes from CurrentCommand, so this relies on a command having
            // been started before progress arrives.
            this.Publisher.Publish<IInstrumentInitProgressEvent>(new InstrumentInitProgressEvent
            {
                CorrelationId = this.CurrentCommand.CorrelationId,
              Progress = progressTO
            });
        }

    }
}
