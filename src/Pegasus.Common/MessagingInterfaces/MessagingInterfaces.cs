using System.Threading.Tasks;

namespace Pegasus.Common.MessagingInterfaces
{
    /// <summary>
    /// Publishes messages to every engine that subscribes to them.
    /// </summary>
    public interface IPublishEndpoint
    {
        /// <summary>
        /// Publishes the message as a T.
        /// </summary>
        Task Publish<T>(T message) where T : class;

        /// <summary>
        /// Publishes values as a T: values itself when it is a T, else a T that takes its property values from values.
        /// </summary>
        Task Publish<T>(object values) where T : class;
    }

    /// <summary>
    /// Handles the messages of type T that reach its queue.
    /// </summary>
    public interface IHandle<in T>
    {
        Task Handle(T message);
    }

    /// <summary>
    /// Connects a handler to the bus under a queue name, so that it receives the messages it handles.
    /// </summary>
    public interface IHandlerConnector
    {
        void Connect(string queueName, object handler);
    }
}
