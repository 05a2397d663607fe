using System;
using System.Collections.Generic;

namespace Pegasus.Common.Contracts.Instrument.TransferObjects
{
    /// <summary>
    /// The states of an instrument workflow. Success, Failure, InProgress and Created are other names
    /// of Completed, Failed, Running and Started: the controllers read one state under either name.
    /// </summary>
    public enum WorkflowState
    {
        Unknown,
        Started,
        Running,
        Completed,
        Failed,
        Error,
        InstrumentFault,
        Created = Started,
        InProgress = Running,
        Success = Completed,
        Failure = Failed
    }

    /// <summary>
    /// Asks the instrument to run a workflow with the given arguments.
    /// </summary>
    public class WorkflowRequestTO
    {
        public string WorkflowName { get; set; }

        public Dictionary<string, string> InputArgs { get; set; }
    }

    /// <summary>
    /// The progress of a running instrument workflow.
    /// </summary>
    public class WorkflowProgressTO
    {
        public string WorkflowName { get; set; }

        public WorkflowState State { get; set; }

        public string ReasonForFailure { get; set; }

        public Dictionary<string, string> InputArgs { get; set; }

        public Dictionary<string, object> Results { get; set; }
    }

    /// <summary>
    /// One blank or sample measurement; Blob holds the serialized measurement dictionary.
    /// </summary>
    public class MeasurementTO
    {
        public Guid Id { get; set; }

        public Guid ExperimentId { get; set; }

        public Guid BlankId { get; set; }

        public string AppType { get; set; }

        public string AppTypeSearchable { get; set; }

        public long DateTime { get; set; }

        public string MeasurementType { get; set; }

        public string WibStatus { get; set; }

        public int WibTypes { get; set; }

        public Guid ExperimentSetupId { get; set; }

        public string ExperimentName { get; set; }

        public string BenchSerialNumber { get; set; }

        public byte[] Blob { get; set; }
    }
}
