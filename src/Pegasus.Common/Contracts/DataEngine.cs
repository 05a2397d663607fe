using System;
using System.Collections.Generic;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.Instrument.TransferObjects;

namespace Pegasus.Common.Contracts.DataEngine
{
    /// <summary>
    /// Asks the data engine to save a measurement.
    /// </summary>
    public interface IMeasurementSavingRequestCommand : IUserCommand
    {
        MeasurementTO MeasurementTO { get; }

        bool RemoveOldMeasurementsRequired { get; }

        Dictionary<string, string> AdditionalInfo { get; }
    }

    /// <inheritdoc />
    public class MeasurementSavingRequestCommand : IMeasurementSavingRequestCommand
    {
        public Guid CorrelationId { get; set; }

        public string UserName { get; set; }

        public MeasurementTO MeasurementTO { get; set; }

        public bool RemoveOldMeasurementsRequired { get; set; }

        public Dictionary<string, string> AdditionalInfo { get; set; }
    }

    /// <summary>
    /// The data engine tells whether a measurement was saved.
    /// </summary>
    public interface IMeasurementSavingResultsEvent : IMessage
    {
        bool IsSaved { get; }
    }

    /// <summary>
    /// The data engine tells that colorimetrics standard measurements were added or updated.
    /// </summary>
    public interface IAddOrUpdateColorimetricsStandardMeasurementsEvent : IMessage
    {
        bool IsSucceeded { get; }
    }
}
