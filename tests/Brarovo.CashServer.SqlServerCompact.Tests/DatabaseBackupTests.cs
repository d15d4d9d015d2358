/*
 * Tests DatabaseBackup.Run and the CopyData extension against two SQLite files in a temp directory
 * made for each test. xUnit creates a new instance for each test, so each test gets freshly seeded
 * files. The source holds two customers (one deleted), three addresses, two discount cards (one
 * with a type) and one close-session event. Dispose clears the Microsoft.Data.Sqlite pools before
 * deleting the directory, since pooled connections would otherwise keep the files open.
 */
using System;
using System.IO;
using System.Linq;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using Microsoft.Data.Sqlite;
using Brarovo.CashServer.LinqToDB;
using Xunit;

namespace Brarovo.CashServer.SqlServerCompact.Tests
{
    public sealed class DatabaseBackupTests : IDisposable
    {
        /// <summary>
        /// Fixed GUIDs let the tests find rows again and compare read-back values.
        /// </summary>
        private static readonly Guid CustomerA = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");
        private static readonly Guid CustomerB = new Guid("7c9e6679-7425-40de-944b-e07fc1f90ae7");
        private static readonly Guid CardType = new Guid("e02fd0e4-00fd-090a-ca30-0d00a0038ba0");
        private static readonly Guid Session = new Guid("c56a4180-65aa-42ec-a945-5fd21dec0538");
        /// <summary>
        /// This midnight date also serves as the event date and the open date.
        /// </summary>
        private static readonly DateTime Birth = new DateTime(1985, 3, 14, 0, 0, 0);

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "006-backup-" + Guid.NewGuid().ToString("N"));
        private readonly DataConnection _source;
        private readonly DataConnection _destination;

        public DatabaseBackupTests()
        {
            Directory.CreateDirectory(_dir);
            _source = Open("source.db");
            _destination = Open("backup.db");
            Seed(_source);
        }

        public void Dispose()
        {
            _source.Dispose();
            _destination.Dispose();
            SqliteConnection.ClearAllPools();
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void Run_BacksUpTheFourTablesWithTheirSQLiteTypesAndValues()
        {
            var copied = DatabaseBackup.Run(_source, _destination);

            // Run returns table name and row count pairs. The assertion also fixes their order,
            // and it shows the deleted customer is copied as well.
            Assert.Equal(new[] { "Customers:2", "Addresses:3", "DiscountCards:2", "CloseSessionEvents:1" },
                copied.Select(t => t.Key + ":" + t.Value));

            var sql = _destination.Execute<string>("SELECT sql FROM sqlite_master WHERE name = 'DiscountCards'");
            // GUID columns are created as TEXT with NOCASE collation, and the card type column is
            // nullable.
            Assert.Matches(@"\[Id\]\s+TEXT\s+NOT NULL\s+COLLATE NOCASE", sql);
            Assert.Matches(@"\[CardDiscountTypeId\]\s+TEXT\s+NULL\s+COLLATE NOCASE", sql);
            // The stored values are text, not blobs.
            Assert.Equal("text", _destination.Execute<string>("SELECT DISTINCT typeof(Id) FROM DiscountCards"));
            // Customer B's id is written in its lowercase hyphenated text form to match its one
            // address.
            Assert.Equal(1, _destination.Execute<int>("SELECT COUNT(*) FROM Addresses WHERE CustomerId = '" + CustomerB.ToString().ToLowerInvariant() + "'"));

            // Reading back through the mapping turns the text back into Guid values. Unset dates
            // and amounts come back as null.
            var card = _destination.GetTable<DiscountCardNoGuidToTypeMapping>().Single(c => c.Type != null);
            Assert.Equal(CardType, card.Type);
            var customer = _destination.GetTable<CustomerNoGuidToTypeMapping>().Single(c => c.Id == CustomerA);
            Assert.Equal(Birth, customer.BirthDate);
            Assert.Null(customer.LastOrderDate);
            var closeSession = _destination.GetTable<CloseSessionEventNoGuidToTypeMapping>().Single();
            Assert.Equal(Session, closeSession.SessionId);
            // A decimal with four fractional digits survives the copy unchanged.
            Assert.Equal(12.3456m, closeSession.SalesCash);
            Assert.Null(closeSession.CashRemain);
            Assert.Null(closeSession.CloseDate);
        }

        [Fact]
        public void CopyData_CopiesOnlyTheRowsOfAFilteredQuery()
        {
            // The destination table is created here before copying.
            _destination.CreateTable<CustomerNoGuidToTypeMapping>();

            // The IsDeleted filter leaves only customer A, so exactly one row is copied.
            var copied = _source.GetTable<CustomerNoGuidToTypeMapping>().Where(c => !c.IsDeleted).CopyData(_destination);

            Assert.Equal(1, copied.RowsCopied);
            var customer = _destination.GetTable<CustomerNoGuidToTypeMapping>().Single();
            Assert.Equal(CustomerA, customer.Id);
            Assert.Equal("Иван", customer.Name);
            Assert.Equal(Birth, customer.BirthDate);
        }

        private DataConnection Open(string file)
        {
            // Each file is opened with the Microsoft SQLite provider.
            return new DataConnection(new DataOptions().UseSQLite("Data Source=" + Path.Combine(_dir, file), SQLiteProvider.Microsoft));
        }

        private static void Seed(DataConnection db)
        {
            // All four tables are created before any insert, and no other rows are added.
            db.CreateTable<CustomerNoGuidToTypeMapping>();
            db.CreateTable<CustomerAddressNoGuidToTypeMapping>();
            db.CreateTable<DiscountCardNoGuidToTypeMapping>();
            db.CreateTable<CloseSessionEventNoGuidToTypeMapping>();

            db.Insert(new CustomerNoGuidToTypeMapping { Id = CustomerA, TimestampId = Guid.NewGuid(), BraratroBizId = Guid.NewGuid(), Name = "Иван", BirthDate = Birth });
            db.Insert(new CustomerNoGuidToTypeMapping { Id = CustomerB, TimestampId = Guid.NewGuid(), BraratroBizId = Guid.NewGuid(), IsDeleted = true });
            db.Insert(new CustomerAddressNoGuidToTypeMapping { CustomerId = CustomerA, Line1 = "Ленина", House = "1", StreetId = Guid.NewGuid(), IsMain = true });
            db.Insert(new CustomerAddressNoGuidToTypeMapping { CustomerId = CustomerA, Line1 = "Мира", House = "2", StreetId = Guid.NewGuid() });
            db.Insert(new CustomerAddressNoGuidToTypeMapping { CustomerId = CustomerB, Line1 = "Садовая", StreetId = Guid.NewGuid(), Region = Guid.NewGuid() });
            db.Insert(new DiscountCardNoGuidToTypeMapping { Id = Guid.NewGuid(), Card = "0001", Type = CardType });
            db.Insert(new DiscountCardNoGuidToTypeMapping { Id = Guid.NewGuid(), Card = "0002" });
            db.Insert(new CloseSessionEventNoGuidToTypeMapping { Id = Guid.NewGuid(), Date = Birth, SessionId = Session, SessionNumber = 7, OpenDate = Birth, SalesCash = 12.3456m });
        }
    }
}
