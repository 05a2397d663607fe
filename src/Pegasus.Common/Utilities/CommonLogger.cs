using Microsoft.Extensions.Logging;

namespace Pegasus.Common.Utilities
{
    /// <summary>
    /// Hands out the loggers of one shared logger factory, which writes to standard error.
    /// </summary>
    public static class CommonLogger
    {
        private static readonly ILoggerFactory Factory = LoggerFactory.Create(builder =>
            builder.AddConsole(options => options.LogToStandardErrorThreshold = LogLevel.Trace));

        public static ILogger GetCurrent<T>()
        {
            return Factory.CreateLogger<T>();
        }
    }
}
