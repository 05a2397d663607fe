// Stand-in for the data engine: the server that stores measurements in the database. It keeps the saved
// measurements in memory, drops the older ones of the same application when the request asks, prints what it
// saved and answers each request with IsSaved = true.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.MessagingInterfaces;

namespace Pegasus.Stubs
{
    /// <summary>
    /// Saves the measurements that the measure engine sends.
    /// </summary>
    public class DataEngineStub : IHandle<IMeasurementSavingRequestCommand>
    {
        private readonly IPublishEndpoint _bus;

        public DataEngineStub(IPublishEndpoint bus)
        {
            _bus = bus;
        }

        /// <summary>
        /// Gets the saved measurements, oldest first.
        /// </summary>
        public List<MeasurementTO> Measurements { get; } = new List<MeasurementTO>();

        public Task Handle(IMeasurementSavingRequestCommand message)
        {
            var measurement = message.MeasurementTO;
            Measurements.RemoveAll(saved => saved.Id == measurement.Id ||
                                            message.RemoveOldMeasurementsRequired && saved.AppType == measurement.AppType);
            Measurements.Add(measurement);
            Console.WriteLine($"data engine saved: {measurement.MeasurementType} {measurement.AppType} " +
                              $"\"{measurement.ExperimentName}\", {measurement.Blob.Length} bytes ({Measurements.Count} held)");

            return _bus.Publish<IMeasurementSavingResultsEvent>(new { message.CorrelationId, IsSaved = true });
        }
    }
}
