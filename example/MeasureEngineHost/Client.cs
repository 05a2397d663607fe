// The host example's client, in place of the NanoDrop One client: it prints and keeps each progress event
// that the measure engine sends back.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Pegasus.Common.MessagingInterfaces;
using Pegasus.Common.Utilities;

namespace MeasureEngineHost
{
    /// <summary>
    /// Receives the progress events of the measure engine.
    /// </summary>
    public class Client : IHandle<IBlankMeasurementProgressEvent>,
                          IHandle<ISampleMeasurementProgressEvent>,
                          IHandle<IInstrumentInitProgressEvent>
    {
        /// <summary>
        /// Gets the events received, oldest first.
        /// </summary>
        public ConcurrentQueue<IMessage> Received { get; } = new ConcurrentQueue<IMessage>();

        public Task Handle(IBlankMeasurementProgressEvent message)
        {
            return Print(message, "blank", message.Progress, message.Measurement, null);
        }

        public Task Handle(ISampleMeasurementProgressEvent message)
        {
            return Print(message, "sample", message.Progress, message.Measurement, message.QuantResults);
        }

        public Task Handle(IInstrumentInitProgressEvent message)
        {
            return Print(message, "instrument init", message.Progress, null, null);
        }

        private Task Print(IMessage message, string kind, WorkflowProgressTO progress, MeasurementTO measurement,
            Dictionary<string, object> quantResults)
        {
            Received.Enqueue(message);
            Console.WriteLine($"{kind} progress: {progress.WorkflowName} {progress.State}" +
                              (progress.ReasonForFailure == null ? "" : $" ({progress.ReasonForFailure})") +
                              (measurement == null ? "" : $", {measurement.MeasurementType} {measurement.AppType}") +
                              (quantResults == null ? "" : $", quant {quantResults.SerializeToString()}"));
            return Task.CompletedTask;
        }
    }
}
