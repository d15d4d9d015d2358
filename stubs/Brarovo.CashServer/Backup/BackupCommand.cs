// Stand-in for the Cash Server's database backup: `backup <source.db> <backup.db>` opens the working database
// (the product's is SQL CE; here a SQLite file) and a new SQLite backup file, and runs DatabaseBackup (part 006).
using System;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using Brarovo.CashServer.LinqToDB;

namespace Brarovo.CashServer.StandIn.Backup
{
    internal static class BackupCommand
    {
        public static int Run(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: Brarovo.CashServer.exe backup <source.db> <backup.db>");
                return 1;
            }

            using (var source = Open("Data Source=" + args[1] + ";Mode=ReadOnly"))
            using (var destination = Open("Data Source=" + args[2]))
            {
                long total = 0;
                foreach (var table in DatabaseBackup.Run(source, destination))
                {
                    Console.WriteLine("{0}: {1} rows copied", table.Key, table.Value);
                    total += table.Value;
                }
                Console.WriteLine("total: {0} rows copied", total);
            }
            return 0;
        }

        private static DataConnection Open(string connectionString)
        {
            return new DataConnection(new DataOptions().UseSQLite(connectionString, SQLiteProvider.Microsoft));
        }
    }
}
