using System;

namespace Pegasus.Common.Contracts.BaseDefinitions
{
    /// <summary>
    /// A message that travels on the bus; its correlation id ties a request to its answers.
    /// </summary>
    public interface IMessage
    {
        Guid CorrelationId { get; }
    }

    /// <summary>
    /// A command that a user starts from the client.
    /// </summary>
    public interface IUserCommand : IMessage
    {
        string UserName { get; }
    }

    /// <summary>
    /// A user command that measures one named sample.
    /// </summary>
    public interface ISampleUserCommand : IUserCommand
    {
        string SampleName { get; }
    }
}
