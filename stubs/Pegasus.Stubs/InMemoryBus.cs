// Stand-in for the message broker (a server) that joins the engines and the client: an in-memory bus.
// Publishing only queues a message; one dispatch thread hands each message, in the order published, to every
// connected handler whose IHandle<T> accepts it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Pegasus.Common.MessagingInterfaces;

namespace Pegasus.Stubs
{
    /// <summary>
    /// An in-memory message bus with one FIFO dispatch thread.
    /// </summary>
    public class InMemoryBus : IPublishEndpoint, IHandlerConnector
    {
        private readonly BlockingCollection<object> _messages = new BlockingCollection<object>();
        private readonly List<(string Queue, object Handler)> _handlers = new List<(string, object)>();
        private readonly object _idleLock = new object();
        private int _pending;

        public InMemoryBus()
        {
            new Thread(Dispatch) { IsBackground = true, Name = "bus-dispatch" }.Start();
        }

        public Task Publish<T>(T message) where T : class
        {
            lock (_idleLock) _pending++;
            _messages.Add(message);
            return Task.CompletedTask;
        }

        public Task Publish<T>(object values) where T : class
        {
            return Publish(values as T ?? MessageProxy.Create<T>(values));
        }

        public void Connect(string queueName, object handler)
        {
            lock (_handlers) _handlers.Add((queueName, handler));
        }

        /// <summary>
        /// Waits until every published message, and every message its handlers published, has been handled.
        /// </summary>
        /// <returns><c>false</c> if the bus was still busy when the timeout ran out.</returns>
        public bool WaitUntilIdle(TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            lock (_idleLock)
            {
                while (_pending > 0)
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(_idleLock, left)) return _pending == 0;
                }
                return true;
            }
        }

        private void Dispatch()
        {
            foreach (var message in _messages.GetConsumingEnumerable())
            {
                (string Queue, object Handler)[] handlers;
                lock (_handlers) handlers = _handlers.ToArray();

                foreach (var (queue, handler) in handlers)
                {
                    foreach (var type in handler.GetType().GetInterfaces())
                    {
                        if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(IHandle<>) ||
                            !type.GetGenericArguments()[0].IsInstanceOfType(message)) continue;
                        try
                        {
                            ((Task)type.GetMethod("Handle").Invoke(handler, new[] { message })).Wait();
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine($"[{queue}] {type.GetGenericArguments()[0].Name} failed: {e.GetBaseException().Message}");
                        }
                    }
                }

                lock (_idleLock)
                {
                    if (--_pending == 0) Monitor.PulseAll(_idleLock);
                }
            }
        }
    }
}
