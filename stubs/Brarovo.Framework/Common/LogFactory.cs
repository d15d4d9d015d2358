// Stand-in for Brarovo.Framework.Common.LogFactory of the maker's framework: hands out log4net loggers,
// with a console appender configured once so that nothing logs into the void.
using System;
using log4net;
using log4net.Config;

namespace Brarovo.Framework.Common
{
    public sealed class LogFactory
    {
        private static readonly LogFactory instance = new LogFactory();

        private LogFactory()
        {
            var repository = LogManager.GetRepository(typeof(LogFactory).Assembly);
            if (!repository.Configured)
                BasicConfigurator.Configure(repository);
        }

        public static LogFactory Instance
        {
            get { return instance; }
        }

        public ILog GetLogger(Type type)
        {
            return LogManager.GetLogger(type);
        }
    }

    public static class ILoggingFactoryExtensions
    {
        public static ILog GetLogger<T>(this LogFactory factory)
        {
            return factory.GetLogger(typeof(T));
        }
    }
}
