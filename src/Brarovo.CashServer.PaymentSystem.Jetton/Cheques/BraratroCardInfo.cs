/*
 * Carries the data of a card cheque to the print templates. BraratroCardInfo holds the values
 * fixed at construction. BraratroCardShort exposes them as IBraratroCardShort properties and
 * computes each one from the wrapped info every time it is read. The Razor types in the Razor
 * folder derive from these two classes, so both template engines see the same values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Framework.Common;
using Brarovo.Front.PrintTemplates.Cheques.Xslt.TemplateModels;
using Brarovo.Front.Views.Cheques;

namespace Brarovo.CashServer.PaymentSystem.Jetton.Cheques
{
    /// <summary>
    /// Данные чека braratroCard для шаблонов XSLT.
    /// </summary>
    public class BraratroCardInfo
    {
        public BraratroCardInfo(BraratroCardChequeTypes type, string requestId, string owner, string number, string error, string operationId, decimal amount, List<BraratroCardRow> rows, DateTime hostTime)
        {
            Type = type;
            Owner = owner;
            Number = number;
            Error = error;
            OperationId = operationId;
            Amount = amount;
            Rows = rows;
        }

        public BraratroCardChequeTypes Type { get; private set; }

        public string Owner { get; private set; }

        public string Number { get; private set; }

        public string Error { get; private set; }

        public string OperationId { get; private set; }

        public decimal Amount { get; private set; }

        public List<BraratroCardRow> Rows { get; private set; }
    }

    /// <summary>
    /// Модель короткого блока braratroCard в чеке (XSLT).
    /// </summary>
    public class BraratroCardShort : IBraratroCardShort
    {
        public BraratroCardShort(BraratroCardInfo braratroCard, ChequeCommonData commonData)
        {
            BraratroCard = braratroCard;
        }

        public BraratroCardInfo BraratroCard { get; private set; }

        /// <summary>
        /// The operation name is the enum member's name: type Bonus prints as "Bonus". Renaming an
        /// enum member therefore changes the cheque text.
        /// </summary>
        public string OperationName => BraratroCard.Type.ToString();

        /// <summary>
        /// Masked on every read, so the info keeps the full track while templates only ever see the
        /// masked form.
        /// </summary>
        public string CardNumber => CardUtils.MaskCardTrack(BraratroCard.Number);

        public string CardOwner => BraratroCard.Owner;

        public string OperationId => BraratroCard.OperationId;

        public decimal Amount => BraratroCard.Amount;

        public string Error => BraratroCard.Error;

        /// <summary>
        /// Projected afresh on every read into name/value pairs, so each template pass reflects the
        /// list's current content.
        /// </summary>
        public IEnumerable<KeyValuePair<string, decimal>> Rows => BraratroCard.Rows.Select(r => new KeyValuePair<string, decimal>(r.Name, r.Value));
    }
}
