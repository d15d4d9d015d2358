using System;
using System.Collections.Generic;

namespace Brarovo.CashServer.PaymentSystem.Jetton.Settings
{
    /// <summary>
    /// Дополнительные операции braratroCard для типа оплаты: операции без суммы и операции по категориям продуктов.
    /// </summary>
    public sealed class PaymentTypeMapping
    {
        public Guid Id { get; set; }

        public string PaymetTypeName { get; set; }

        public List<string> ExtendedOperations { get; set; } = new List<string>();

        public List<ProductCategoryMapping> CategoryMapping { get; set; } = new List<ProductCategoryMapping>();
    }

    /// <summary>
    /// Операции braratroCard для категории продуктов: по количеству и по сумме позиций категории.
    /// </summary>
    public sealed class ProductCategoryMapping
    {
        public Guid Id { get; set; }

        public string CategoryName { get; set; }

        public string CountCategoryOperationId { get; set; }

        public string SumCategoryOperationId { get; set; }
    }
}
