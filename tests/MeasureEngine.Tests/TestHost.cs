using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MeasureEngineHost;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Pegasus.Common.MessagingInterfaces;
using Pegasus.Common.Utilities;
using Pegasus.Stubs;
using Xunit;

namespace MeasureEngine.Tests
{
    /// <summary>
    /// The measure engine started as the host example starts it, with the stand-ins a test asks for.
    /// </summary>
    public class TestHost
    {
        public TestHost(bool analysis = true, bool data = true)
        {
            // Built even when data is false, so Data is never null. It is connected as the data
            // engine only when data is true.
            Data = new DataEngineStub(Bus);
            EngineHost.StartMeasureEngine(Bus);
            Bus.Connect("instrument-engine", new InstrumentEngineStub(Bus));
            if (analysis) Bus.Connect("analysis-engine", new AnalysisEngineStub(Bus));
            if (data) Bus.Connect("data-engine", Data);
            Bus.Connect("client", Client);
        }

        public InMemoryBus Bus { get; } = new InMemoryBus();

        public Client Client { get; } = new Client();

        public DataEngineStub Data { get; }

        /// <summary>
        /// Runs the engine's message handling, on the bus's dispatch thread, in the named culture.
        /// </summary>
        public void UseCulture(string name)
        {
            // The handler sets the culture on the thread that dispatches bus messages, where the
            // engine's handlers run, not on the test thread.
            Bus.Connect("culture", new Recorder<CultureInfo>(culture => CultureInfo.CurrentCulture = culture));
            Bus.Publish(CultureInfo.GetCultureInfo(name));
            // Waiting for idle ensures the culture is set before the next command is published.
            Assert.True(Bus.WaitUntilIdle(TimeSpan.FromSeconds(10)));
        }

        public IMessage Send<T>(object command) where T : class
        {
            Bus.Publish<T>(command);
            // Fails the test if the bus is still busy after ten seconds. Last then throws if the
            // client has received nothing at all.
            Assert.True(Bus.WaitUntilIdle(TimeSpan.FromSeconds(10)));
            return Client.Received.Last();
        }

        /// <summary>
        /// Waits for the engine's own timer to send the client one more event.
        /// </summary>
        public IMessage NextEvent()
        {
            // Counting first means only a message that arrives after this call ends the wait. 15
            // seconds leaves room over the eight-second save timeout.
            var count = Client.Received.Count;
            Assert.True(SpinWait.SpinUntil(() => Client.Received.Count > count, TimeSpan.FromSeconds(15)));
            return Client.Received.Last();
        }

        public static WorkflowProgressTO Progress(IMessage message)
        {
            // Any other message is taken as instrument init progress. A message of none of the
            // three types throws InvalidCastException.
            return message switch
            {
                IBlankMeasurementProgressEvent blank => blank.Progress,
                ISampleMeasurementProgressEvent sample => sample.Progress,
                _ => ((IInstrumentInitProgressEvent)message).Progress
            };
        }

        /// <summary>
        /// Asserts that the blank completed and that the data engine holds its measurement.
        /// </summary>
        public void AssertBlankSaved(IMessage message)
        {
            var blank = Assert.IsAssignableFrom<IBlankMeasurementProgressEvent>(message);
            Assert.Equal(WorkflowState.Completed, blank.Progress.State);
            // Same checks identity, so the event must carry the very object the data engine holds.
            // Last throws if it holds none.
            Assert.Same(Data.Measurements.Last(), blank.Measurement);
        }

        /// <summary>
        /// Asserts that the sample completed, that the data engine holds its measurement and, where the
        /// application quantifies, that the measurement's blob holds the quant results under quantKey.
        /// </summary>
        public ISampleMeasurementProgressEvent AssertSampleSaved(IMessage message, string quantKey = "quant")
        {
            var sample = Assert.IsAssignableFrom<ISampleMeasurementProgressEvent>(message);
            Assert.Equal(WorkflowState.Completed, sample.Progress.State);
            Assert.Same(Data.Measurements.Last(), sample.Measurement);
            // Passing null skips the blob check, for applications that give no quant results.
            if (quantKey != null)
                Assert.Equal(sample.QuantResults.SerializeToString(), Blob(sample.Measurement)[quantKey]);
            return sample;
        }

        public static Dictionary<string, object> Blob(MeasurementTO measurement)
        {
            return measurement.Blob.DeserializeDictionaryFromBytes();
        }

        public static Dictionary<string, string> WorkflowArgs(MeasurementTO measurement)
        {
            // The blob keeps the workflow arguments as a serialized string under "WorkflowArgs". A
            // missing key throws KeyNotFoundException.
            return Blob(measurement)["WorkflowArgs"].ToString().DeserializeFromString<Dictionary<string, string>>();
        }
    }

    /// <summary>
    /// Keeps the messages of type T that cross the bus, and answers each as the test asks.
    /// </summary>
    public class Recorder<T> : IHandle<T>
    {
        private readonly Action<T> _answer;

        public Recorder(Action<T> answer = null)
        {
            _answer = answer;
        }

        public List<T> Messages { get; } = new List<T>();

        public Task Handle(T message)
        {
            // The message is recorded before the answer runs, so it is kept even if the answer
            // throws. A null answer only records.
            Messages.Add(message);
            _answer?.Invoke(message);
            return Task.CompletedTask;
        }
    }
}
