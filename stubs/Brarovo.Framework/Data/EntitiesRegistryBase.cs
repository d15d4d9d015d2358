// Stand-in for Brarovo.Framework.Data: the registry of entity types known to the (de)serializer by full name,
// and the converter's table of RMS types taken over by the Cash Server.
using System;
using System.Collections.Generic;

namespace Brarovo.Framework.Data
{
    public static class EntitiesRegistryBase
    {
        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        public static void AddTypeWithFullName<T>()
        {
            lock (types)
                types[typeof(T).FullName] = typeof(T);
        }

        public static List<Type> GetTypes()
        {
            lock (types)
                return new List<Type>(types.Values);
        }
    }

    public static class ObjectConverter
    {
        private static readonly HashSet<Type> cashServerTypes = new HashSet<Type>();

        public static void PutCashServerType<T>()
        {
            lock (cashServerTypes)
                cashServerTypes.Add(typeof(T));
        }

        public static bool IsCashServerType(Type type)
        {
            lock (cashServerTypes)
                return cashServerTypes.Contains(type);
        }
    }
}
