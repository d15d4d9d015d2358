using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.Expressions;

namespace Brarovo.CashServer.LinqToDB
{
    public static class DatabaseBackup
    {
        // Customers before their addresses (CustomerAddressNoGuidToTypeMapping.CustomerId is IsForeignKey)
        private static readonly Type[] Tables =
        {
            typeof(CustomerNoGuidToTypeMapping),
            typeof(CustomerAddressNoGuidToTypeMapping),
            typeof(DiscountCardNoGuidToTypeMapping),
            typeof(CloseSessionEventNoGuidToTypeMapping)
        };

        /// <summary>
        /// The open generic definition, closed over each runtime type in Tables.
        /// </summary>
        private static readonly MethodInfo CreateTableMethod = MemberHelper.MethodOfGeneric(() => CreateTable<object>(null));

        private static ITable<T> CreateTable<T>(IDataContext db)
            where T : class
        {
            return db.CreateTable<T>();
        }

        /// <summary>
        /// Creates the mapped tables in <paramref name="destination"/> and copies all their rows from <paramref name="source"/>.
        /// Returns the rows copied per table, in copy order.
        /// </summary>
        public static IList<KeyValuePair<string, long>> Run(IDataContext source, IDataContext destination)
        {
            var result = new List<KeyValuePair<string, long>>();
            foreach (var type in Tables)
            {
                try
                {
                    // Each table is created and filled before the next, in Tables order, so
                    // referenced rows exist before rows that point to them.
                    CreateTableMethod.MakeGenericMethod(type).Invoke(null, new object[] { destination });
                    var copied = (BulkCopyRowsCopied)DataConnectionExtensions.CopyDataMethod.MakeGenericMethod(type).Invoke(null, new object[] { source, destination });
                    // Keyed by the table name mapped in the destination schema, not the CLR type
                    // name.
                    result.Add(new KeyValuePair<string, long>(destination.MappingSchema.GetEntityDescriptor(type).Name.Name, copied.RowsCopied));
                }
                catch (TargetInvocationException ex)
                {
                    // Rethrows the real error with its original stack trace instead of the
                    // reflection wrapper; the throw below is never reached. A failure stops the
                    // run, and tables already copied stay in the destination.
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    throw;
                }
            }
            return result;
        }
    }
}
