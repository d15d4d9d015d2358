/*
 * Supplies the Razor-facing cheque types. BraratroCardInfo adds nothing to its base and passes
 * every argument through. BraratroCardShortCheque reuses BraratroCardShort and also implements
 * IBraratroCardShortCheque. JettonCheque builds both when it prints, so Razor and XSLT templates
 * read the same values.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.PrintTemplates.Cheques.Razor.TemplateModels;
using Brarovo.Front.Views.Cheques;

namespace Brarovo.CashServer.PaymentSystem.Jetton.Cheques.Razor
{
    /// <summary>
    /// Данные чека braratroCard для шаблонов Razor.
    /// </summary>
    public sealed class BraratroCardInfo : Cheques.BraratroCardInfo
    {
        public BraratroCardInfo(BraratroCardChequeTypes type, string requestId, string owner, string number, string error, string operationId, decimal amount, List<BraratroCardRow> rows, DateTime hostTime)
            : base(type, requestId, owner, number, error, operationId, amount, rows, hostTime)
        {
        }
    }

    /// <summary>
    /// Модель короткого блока braratroCard в чеке (Razor).
    /// </summary>
    public sealed class BraratroCardShortCheque : BraratroCardShort, IBraratroCardShortCheque
    {
        /// <summary>
        /// The parameter order is the reverse of the base constructor's: common data comes first
        /// and info second.
        /// </summary>
        public BraratroCardShortCheque(ChequeCommonData commonData, BraratroCardInfo braratroCard)
            : base(braratroCard, commonData)
        {
        }
    }
}
