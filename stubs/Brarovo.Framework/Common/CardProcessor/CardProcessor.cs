// Stand-in for Brarovo.Framework.Common.CardProcessor: a card read by a reader, its parser and the slide event.
using System;

namespace Brarovo.Framework.Common.CardProcessor
{
    public interface ICardInfo
    {
        string Track { get; }
    }

    public interface ICardParser
    {
        string CardType { get; }

        ICardInfo Parse(string track);
    }

    public class CardRolledEventArgs : EventArgs
    {
        public CardRolledEventArgs(ICardInfo cardInfo)
        {
            CardInfo = cardInfo;
        }

        public ICardInfo CardInfo { get; private set; }
    }
}
