// Stand-in for Brarovo.Data.TransactionType: the kind of a payment transaction.
namespace Brarovo.Data
{
    public enum TransactionType
    {
        CARD,
    }
}
