using System;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.Instrument.TransferObjects;

namespace NanoDropQC.Common.Contracts.InstrumentEngine
{
    /// <summary>
    /// Asks the instrument engine to run a workflow.
    /// </summary>
    public interface IWorkflowRequestCommand : IMessage
    {
        WorkflowRequestTO WorkflowRequest { get; }
    }

    /// <inheritdoc />
    public class WorkflowRequestCommand : IWorkflowRequestCommand
    {
        public Guid CorrelationId { get; set; }

        public WorkflowRequestTO WorkflowRequest { get; set; }
    }

    /// <summary>
    /// The instrument engine reports the progress of a workflow.
    /// </summary>
    public interface IWorkflowProgressEvent : IMessage
    {
        WorkflowProgressTO WorkflowProgress { get; }
    }

    /// <summary>
    /// The instrument engine sends the measurement that a workflow took.
    /// </summary>
    public interface IMeasurementEvent : IMessage
    {
        MeasurementTO Measurement { get; }
    }
}
