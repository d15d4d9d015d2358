/*
 * Collects the outcome of one card operation and prints it on a cash register. It is created with
 * the request id, copy count, error-printing flag, operation type and optionally a register.
 * Succeeded or Failed records the outcome, and Print or PrintAndWait then prints it. Printing
 * builds the Razor data object and both template models from the recorded state, then sends the
 * resulting markup to the register once per copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.CashServer.Services;
using Brarovo.CashServer.Services.Data;
using Brarovo.CashServer.Services.Data.Orders;
using Brarovo.Front.PrintTemplates.Cheques.Razor.TemplateModels;
using Brarovo.Front.PrintTemplates.Cheques.Xslt.TemplateModels;
using Brarovo.Front.Views.Cheques;

namespace Brarovo.CashServer.PaymentSystem.Jetton.Cheques
{
    /// <summary>
    /// Чек операции braratroCard: результат операции сервиса (или ошибка) и его печать на кассе.
    /// </summary>
    public sealed class JettonCheque
    {
        private readonly int copies;
        private readonly bool printErrors;
        private readonly ICashRegister cashRegister;
        /// <summary>
        /// False until Failed is called, and Succeeded resets it. Whichever of the two was called
        /// last decides whether the cheque counts as failed.
        /// </summary>
        private bool failed;

        /// <summary>Временный чек: только собирает строки, не печатается.</summary>
        public JettonCheque()
        {
            // Starts with an empty row list, so ToString and printing work even if Succeeded is
            // never called.
            ChequeRows = new List<BraratroCardRow>();
        }

        /// <summary>
        /// Chaining to this() creates the row list. A null cashRegister leaves the choice of
        /// register until print time.
        /// </summary>
        public JettonCheque(Guid requestId, int copies, bool printErrors, BraratroCardChequeTypes type, ICashRegister cashRegister = null)
            : this()
        {
            RequestId = requestId;
            this.copies = copies;
            this.printErrors = printErrors;
            Type = type;
            this.cashRegister = cashRegister;
        }

        public BraratroCardChequeTypes Type { get; private set; }

        public Guid RequestId { get; private set; }

        public string CardNumber { get; private set; }

        public string CardOwner { get; private set; }

        public string ErrorString { get; private set; }

        public string OperationId { get; private set; }

        public decimal Amount { get; private set; }

        public DateTime HostTime { get; private set; }

        public List<BraratroCardRow> ChequeRows { get; private set; }

        public void Succeeded(string operationId, decimal amount, DateTime hostTime, IEnumerable<BraratroCardRow> rows, string cardNumber, string cardOwner)
        {
            failed = false;
            ErrorString = null;
            OperationId = operationId;
            Amount = amount;
            HostTime = hostTime;
            // Copies the rows, so the caller's sequence can change afterwards without affecting
            // the cheque.
            ChequeRows = rows.ToList();
            CardNumber = cardNumber;
            CardOwner = cardOwner;
        }

        public void Failed(string error)
        {
            failed = true;
            // Keeps any earlier operation data; only the error text and the failed flag change.
            ErrorString = error;
        }

        public void Print(IBaseOrder order)
        {
            Print(false);
        }

        public void PrintAndWait(IBaseOrder order)
        {
            Print(true);
        }

        private void Print(bool wait)
        {
            // A failed cheque is printed only when printErrors is set; a successful one goes on to
            // print.
            if (failed && !printErrors)
                return;
            // The register given at construction takes precedence. Otherwise the default local
            // register is looked up at each print.
            var register = cashRegister ?? ServiceFactory.Instance.LocalDevices.DefaultCashRegister;
            var commonData = new ChequeCommonData();
            var info = new Razor.BraratroCardInfo(Type, RequestId.ToString(), CardOwner, CardNumber, ErrorString, OperationId, Amount, ChequeRows, HostTime);
            // Both models are wrapped in Lazy, so each is built only if the template lookup asks
            // for it. They share the same info and commonData.
            var markup = ChequeTemplates.GetBraratroCardShortChequeMarkup(
                new Lazy<IBraratroCardShort>(() => new BraratroCardShort(info, commonData)),
                new Lazy<IBraratroCardShortCheque>(() => new Razor.BraratroCardShortCheque(commonData, info)));
            // copies sets the count: 2 prints the markup twice, and 0 or a negative value prints
            // nothing.
            for (var i = 0; i < copies; i++)
                register.Print(markup, wait);
        }

        public override string ToString()
        {
            return string.Format("{{JettonCheque: Type={0}, RequestId={1}, OperationId={2}, Amount={3}, Error={4}, Rows={5}}}", Type, RequestId, OperationId, Amount, ErrorString, ChequeRows.Count);
        }
    }
}
