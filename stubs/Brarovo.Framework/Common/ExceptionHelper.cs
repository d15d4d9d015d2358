// Stand-in for Brarovo.Framework.Common.ExceptionHelper: keeps an exception's stack trace before it is thrown again.
using System;
using System.Reflection;

namespace Brarovo.Framework.Common
{
    public static class ExceptionHelper
    {
        private static readonly MethodInfo PreserveStackTrace =
            typeof(Exception).GetMethod("InternalPreserveStackTrace", BindingFlags.Instance | BindingFlags.NonPublic);

        public static Exception PrepareForRethrow(Exception exception)
        {
            if (exception != null && PreserveStackTrace != null)
            {
                PreserveStackTrace.Invoke(exception, null);
            }
            return exception;
        }
    }
}
