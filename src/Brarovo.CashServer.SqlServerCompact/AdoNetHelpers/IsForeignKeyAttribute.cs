using System;

namespace Brarovo.CashServer.LinqToDB.AdoNetHelpers
{
    /// <summary>
    /// Marks a foreign-key property; DatabaseBackup.Tables lists referenced tables before those
    /// holding such properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal sealed class IsForeignKeyAttribute : Attribute
    {
    }
}
