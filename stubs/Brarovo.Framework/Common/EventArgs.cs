// Stand-in for Brarovo.Framework.Common.EventArgs<T>: event arguments that carry one value.
using System;

namespace Brarovo.Framework.Common
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
