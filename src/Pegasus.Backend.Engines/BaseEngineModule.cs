using System.Linq;
using System.Threading.Tasks;
using Pegasus.Common.MessagingInterfaces;
using Unity;

namespace Pegasus.Backend.Engines
{
    /// <summary>
    /// The base class of an engine module that the backend host loads: it registers its handlers in the
    /// container and receives their messages from the bus under its own queue name.
    /// </summary>
    public abstract class BaseEngineModule
    {
        protected BaseEngineModule(IUnityContainer container)
        {
            Container = container;
        }

        /// <summary>
        /// Gets the container that holds the bus and the module's handlers.
        /// </summary>
        protected IUnityContainer Container { get; }

        /// <summary>
        /// Gets the name of the queue that the module's handlers receive from.
        /// </summary>
        public abstract string QueueName { get; }

        public void Initialize()
        {
            DerivedInitialize();
        }

        /// <summary>
        /// Connects every handler registered in the container to the bus, then starts the module's own work.
        /// </summary>
        public async Task Start()
        {
            var connector = Container.Resolve<IHandlerConnector>();
            foreach (var registration in Container.Registrations.Where(r => r.RegisteredType.GetInterfaces()
                         .Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHandle<>))))
            {
                connector.Connect(QueueName, Container.Resolve(registration.RegisteredType, registration.Name));
            }

            await DerivedServiceStarted();
        }

        public void Stop()
        {
            DerivedServiceStopped();
        }

        protected abstract void DerivedInitialize();

        protected abstract Task DerivedServiceStarted();

        protected abstract void DerivedServiceStopped();
    }
}
