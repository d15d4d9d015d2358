// Stand-in for Brarovo.Front.Api.INotificationService: the notifications the Front sends to plugins.
using System;
using Brarovo.Front.Api.Data.Cheques;
using Brarovo.Front.Api.V7.EventArgs;

namespace Brarovo.Front.Api
{
    public interface INotificationService
    {
        IObservableFunc<Guid, CashCheque> CashChequePrinting { get; }
    }
}
