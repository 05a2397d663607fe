/*
 * Wires the measure engine into the Unity container. Initialization builds one ActiveControllers
 * around the resolved IPublishEndpoint, registers it, then resolves and registers both message
 * handlers so they share it. The start and stop hooks do no work.
 */
using Unity;
using Pegasus.Common.MessagingInterfaces;
using System.Threading.Tasks;
using Pegasus.Backend.Engines.MeasureEngine.Controllers;

namespace Pegasus.Backend.Engines.MeasureEngine
{
    public class MeasureEngineModule : BaseEngineModule
    {
        public MeasureEngineModule(IUnityContainer container) : base(container)
        {
        }

        protected override void DerivedServiceStopped()
        {
        }

        protected override void DerivedInitialize()
        {
            // The registration below must come before the handlers are resolved. Otherwise Unity
            // would construct a separate ActiveControllers for each handler, and events would not
            // reach controllers started by commands.
            ActiveControllers activeControllers = new ActiveControllers(Container.Resolve<IPublishEndpoint>());
            Container.RegisterInstance(activeControllers);
            Container.RegisterInstance(Container.Resolve<MeasureCommandsHandler>());
            Container.RegisterInstance(Container.Resolve<MeasureEventsHandler>());
        }

        protected override Task DerivedServiceStarted()
        {
            return Task.CompletedTask;
        }
        
        public override string QueueName => "measure-engine";
    }
}
