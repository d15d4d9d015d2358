/*
 * Holds one command for a driver: its type, an untyped parameter and an optional ManualResetEvent,
 * all fixed at construction and exposed read-only.
 */
using System;
using System.Threading;

namespace Brarovo.beldaVia
{
    public class DriverCommand
    {
        private DriverCommandType type;
        private object parametr;
        /// <summary>
        /// Stays null when the two-argument constructor is used, so code that reads CommandEvent
        /// must allow for null.
        /// </summary>
        private ManualResetEvent commandEvent;

        public DriverCommand(DriverCommandType type, object parametr)
        {
            this.type = type;
            this.parametr = parametr;
        }

        public DriverCommand(DriverCommandType type, object parametr, ManualResetEvent commandEvent)
            : this(type, parametr)
        {
            this.commandEvent = commandEvent;
        }

        public DriverCommandType Type
        {
            get { return type; }
        }

        public object Parametr
        {
            get { return parametr; }
        }

        public ManualResetEvent CommandEvent
        {
            get { return commandEvent; }
        }

        public override string ToString()
        {
            return String.Format("Type={0}, parametr={1}", type, parametr);
        }
    }
}
