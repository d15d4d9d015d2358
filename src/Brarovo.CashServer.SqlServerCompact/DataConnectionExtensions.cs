/*
 * Copies rows of entity type T into another data context by bulk-copying them, either from a given
 * query or from the source context's whole table, and exposes the generic method definition for
 * reflection-based calls.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.Expressions;

namespace Brarovo.CashServer.LinqToDB
{
    internal static class DataConnectionExtensions
    {
        internal static BulkCopyRowsCopied CopyData<T>(this IQueryable<T> sourceQuery, IDataContext destination)
            where T : class
        {
            return destination.GetTable<T>().BulkCopy(sourceQuery.AsEnumerable());
        }

        internal static BulkCopyRowsCopied CopyData<T>(this IDataContext source, IDataContext destination)
            where T : class
        {
            return source.GetTable<T>().CopyData(destination);
        }

        /// <summary>
        /// Generic definition of the context-to-context overload, so it can be closed over a row
        /// type known only at runtime.
        /// </summary>
        internal static readonly MethodInfo CopyDataMethod = MemberHelper.MethodOfGeneric(() => CopyData<object>((IDataContext)null, null));
    }
}
