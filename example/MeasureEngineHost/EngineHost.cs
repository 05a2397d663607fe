// The host example's backend host: it loads the measure engine as the backend host loads an engine module.
using Pegasus.Backend.Engines.MeasureEngine;
using Pegasus.Common.MessagingInterfaces;
using Pegasus.Stubs;
using Unity;

namespace MeasureEngineHost
{
    /// <summary>
    /// Builds and starts the measure engine module on the bus.
    /// </summary>
    public static class EngineHost
    {
        public static MeasureEngineModule StartMeasureEngine(InMemoryBus bus)
        {
            var container = new UnityContainer();
            container.RegisterInstance<IPublishEndpoint>(bus);
            container.RegisterInstance<IHandlerConnector>(bus);

            var module = new MeasureEngineModule(container);
            module.Initialize();
            module.Start().Wait();
            return module;
        }
    }
}
