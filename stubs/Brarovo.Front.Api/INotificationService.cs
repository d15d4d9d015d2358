// Stand-in for Brarovo.Front.Api.INotificationService: the notifications the Front sends to plugins.
using System;
using Brarovo.Front.Api.Data.Cheques;
using Brarovo.Front.Api.V7.EventArgs;

namespace Brarovo.Front.Api
{
    public interface INotificationService
    {
        /// <summary>Asked before a fiscal cheque of the order (its id) is printed; answers add markup to it.</summary>
        IObservableFunc<Guid, CashCheque> CashChequePrinting { get; }
    }
}
