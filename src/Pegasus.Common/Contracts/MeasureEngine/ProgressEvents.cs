using System;
using System.Collections.Generic;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.Instrument.TransferObjects;

namespace Pegasus.Common.Contracts.MeasureEngine
{
    /// <summary>
    /// Tells the client how a blank measurement is going.
    /// </summary>
    public interface IBlankMeasurementProgressEvent : IMessage
    {
        WorkflowProgressTO Progress { get; }

        MeasurementTO Measurement { get; }
    }

    /// <inheritdoc />
    public class BlankMeasurementProgressEvent : IBlankMeasurementProgressEvent
    {
        public Guid CorrelationId { get; set; }

        public WorkflowProgressTO Progress { get; set; }

        public MeasurementTO Measurement { get; set; }
    }

    /// <summary>
    /// Tells the client how a sample measurement is going, with its quantification results.
    /// </summary>
    public interface ISampleMeasurementProgressEvent : IMessage
    {
        WorkflowProgressTO Progress { get; }

        MeasurementTO Measurement { get; }

        Dictionary<string, object> QuantResults { get; }
    }

    /// <inheritdoc />
    public class SampleMeasurementProgressEvent : ISampleMeasurementProgressEvent
    {
        public Guid CorrelationId { get; set; }

        public WorkflowProgressTO Progress { get; set; }

        public MeasurementTO Measurement { get; set; }

        public Dictionary<string, object> QuantResults { get; set; }
    }

    /// <summary>
    /// Tells the client how the instrument initialization is going.
    /// </summary>
    public interface IInstrumentInitProgressEvent : IMessage
    {
        WorkflowProgressTO Progress { get; }
    }

    /// <inheritdoc />
    public class InstrumentInitProgressEvent : IInstrumentInitProgressEvent
    {
        public Guid CorrelationId { get; set; }

        public WorkflowProgressTO Progress { get; set; }
    }
}
