// Stand-in for Brarovo.Framework.Common.BrarovoException: the maker's base exception (serializable, it crosses remoting).
using System;
using System.Runtime.Serialization;

namespace Brarovo.Framework.Common
{
    [Serializable]
    public class BrarovoException : Exception
    {
        public BrarovoException(string message) : base(message)
        {
        }

        public BrarovoException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected BrarovoException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
