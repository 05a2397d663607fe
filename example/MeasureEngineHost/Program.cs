// The host example: plays the backend host that loads the measure engine beside the stand-ins of the instrument,
// analysis and data engines, and the client. It reads one JSON object a line from standard input,
// {"Command":"<command interface>", <its properties>}, publishes it as that interface, waits until the bus is
// idle and prints what the client received. The engine's logs go to standard error.
using System;
using System.Linq;
using System.Text.Json;
using MeasureEngineHost;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.MessagingInterfaces;
using Pegasus.Stubs;

var bus = new InMemoryBus();
var module = EngineHost.StartMeasureEngine(bus);
bus.Connect("instrument-engine", new InstrumentEngineStub(bus));
bus.Connect("analysis-engine", new AnalysisEngineStub(bus));
bus.Connect("data-engine", new DataEngineStub(bus));
bus.Connect("client", new Client());

var publish = typeof(IPublishEndpoint).GetMethods()
    .Single(m => m.Name == "Publish" && m.GetParameters()[0].ParameterType == typeof(object));
string line;
while ((line = Console.ReadLine()) != null)
{
    if (string.IsNullOrWhiteSpace(line)) continue;
    try
    {
        using var json = JsonDocument.Parse(line);
        var values = json.RootElement;
        var name = values.GetProperty("Command").GetString();
        var type = typeof(IMessage).Assembly.GetTypes().Single(t => t.IsInterface && t.Name == name);
        publish.MakeGenericMethod(type).Invoke(bus, new object[] { values });
        bus.WaitUntilIdle(TimeSpan.FromSeconds(30));
    }
    catch (Exception e)
    {
        Console.WriteLine($"cannot publish this line: {e.GetBaseException().Message}");
    }
}

module.Stop();
