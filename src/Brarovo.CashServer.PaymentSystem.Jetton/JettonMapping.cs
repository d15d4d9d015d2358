/*
 * Front-side root entity with no members of its own beyond FrontEntity.
 */
using Brarovo.CashServer.Data;

namespace Brarovo.CashServer.PaymentSystem.Jetton
{
    [FrontRootEntity]
    public sealed class JettonMapping : FrontEntity
    {
    }
}
