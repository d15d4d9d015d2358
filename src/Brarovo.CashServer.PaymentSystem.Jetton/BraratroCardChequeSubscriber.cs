#nullable enable
using System.Linq;
using System.Xml.Linq;
using Brarovo.Front.Api.Data.Cheques;
using Brarovo.Front.Api.V7;
using Brarovo.Front.Api.V7.Attributes.JetBrains;
using Brarovo.Front.Api.V7.EventArgs;
using Brarovo.Front.PrintTemplates.Cheques.Razor.TemplateModels;
using Brarovo.Front.PrintTemplates.Cheques.Xslt.TemplateModels;
using System;
using Brarovo.CashServer.PaymentSystem.Jetton.Cheques;
using Brarovo.CashServer.Services;
using Brarovo.CashServer.Services.Data.Orders;
using Brarovo.CashServer.Services.Extensions;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.Print.Tags.Xml;
using Brarovo.Front.Views.Cheques;

namespace Brarovo.CashServer.PaymentSystem.Jetton
{
    internal static class BraratroCardChequeSubscriber
    {
        /// <summary>
        /// Returns null when the setting is off or the order has no Jetton payment items. Otherwise
        /// it returns a cheque whose BeforeCheque holds one short block for each item that yields a
        /// cheque.
        /// </summary>
        [CanBeNull]
        internal static CashCheque OnCashRegisterChequePrinted(Guid orderId)
        {
            if (!JettonConfig.Instance.BraratroCardInfoInCashCheque)
            {
                return null;
            }

            var paymentItems = ServiceFactory.Instance.FrontEntities.Get<IBaseOrderEntity>(orderId)
                .GetPaymentItems()
                .OfType<JettonPaymentItem>()
                .ToList();

            if (!paymentItems.Any())
            {
                return null;
            }

            var chequeMarkup = new Left();
            var chequeCommonData = new ChequeCommonData();

            // Items whose GetCheque returns null are skipped. If every item is skipped, the result
            // is still a cheque with empty markup, not null.
            foreach (var cheque in paymentItems.Select(item => item.GetCheque()).Where(cheque => cheque != null))
            {
                // Both models are wrapped in Lazy, so neither is built unless the template reads
                // its value. Every block shares one ChequeCommonData instance.
                XNode? chequeBlock = ChequeTemplates
                    .GetBraratroCardShortChequeMarkup(
                        new Lazy<IBraratroCardShort>(() => CreateXsltCheque(cheque, chequeCommonData)),
                        new Lazy<IBraratroCardShortCheque>(() => CreateRazorCheque(cheque, chequeCommonData)))
                    .FirstNode;

                // Appends the template's top-level sibling nodes, in order, into the one shared
                // markup container.
                while (chequeBlock != null)
                {
                    chequeMarkup.Add(chequeBlock);
                    chequeBlock = chequeBlock.NextNode;
                }
            }

            return new CashCheque
            {
                BeforeCheque = chequeMarkup
            };
        }
        
        private static IBraratroCardShort CreateXsltCheque(JettonCheque cheque, ChequeCommonData chequeCommonData)
        {
            return new BraratroCardShort(new BraratroCardInfo(cheque.Type, cheque.RequestId.ToString(), cheque.CardOwner,
                cheque.CardNumber, cheque.ErrorString, cheque.OperationId, cheque.Amount, cheque.ChequeRows,
                cheque.HostTime), chequeCommonData);
        }
        
        private static IBraratroCardShortCheque CreateRazorCheque(JettonCheque cheque, ChequeCommonData chequeCommonData)
        {
            var braratroCard = new Cheques.Razor.BraratroCardInfo(cheque.Type, cheque.RequestId.ToString(), cheque.CardOwner, cheque.CardNumber,
                cheque.ErrorString, cheque.OperationId, cheque.Amount, cheque.ChequeRows, cheque.HostTime);
            
            return new Cheques.Razor.BraratroCardShortCheque(chequeCommonData, braratroCard);
        }
    }
}
