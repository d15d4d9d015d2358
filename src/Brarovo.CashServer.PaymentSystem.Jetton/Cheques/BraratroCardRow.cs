/*
 * Holds one balance line of a card cheque: a service name and its value, both set once by the
 * public constructor.
 */
namespace Brarovo.CashServer.PaymentSystem.Jetton.Cheques
{
    /// <summary>
    /// Строка чека braratroCard: остаток (значение) услуги карты.
    /// </summary>
    public sealed class BraratroCardRow
    {
        private BraratroCardRow() { }

        public BraratroCardRow(string name, decimal value, string additional)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public decimal Value { get; private set; }
    }
}
