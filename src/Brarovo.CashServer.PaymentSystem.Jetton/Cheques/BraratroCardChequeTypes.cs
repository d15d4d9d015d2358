namespace Brarovo.CashServer.PaymentSystem.Jetton.Cheques
{
    /// <summary>
    /// Вид операции, по которой печатается чек braratroCard.
    /// </summary>
    public enum BraratroCardChequeTypes
    {
        /// <summary>
        /// Member names are printed as the operation name, so renaming a member changes the text on
        /// the cheque.
        /// </summary>
        Payment,
        Void,
        Deactivation,
        Check,
        Activation,
        Replenishment,
        Bonus,
    }
}
