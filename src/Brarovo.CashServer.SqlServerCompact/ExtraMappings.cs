/*
 * Declares LINQ to DB mappings for the CloseSessionEvents, Customers, Addresses and DiscountCards
 * tables, with each Guid and decimal column described per database configuration. Where a property
 * has two Column attributes, the one tagged SQLite applies under that configuration and the other
 * one applies elsewhere. Under SQLite, Guid columns are stored as TEXT and created with COLLATE
 * NOCASE, so their string forms compare without regard to letter case. Decimal columns get
 * numeric(29,4) under SqlCe and numeric(15,4) under SQLite. Several properties map to column names
 * that differ from the property name, and queries must use the property names.
 */
using System;
using LinqToDB.Mapping;
using Brarovo.CashServer.LinqToDB.AdoNetHelpers;

namespace Brarovo.CashServer.LinqToDB
{
    /// <summary>
    /// Row shape of a closed session: session and register numbers, open and close dates, the users
    /// involved and the cash totals for that session.
    /// </summary>
    [Table(Name = "CloseSessionEvents")]
    internal sealed class CloseSessionEventNoGuidToTypeMapping
    {
        /// <summary>
        /// The column name is given explicitly as lowercase "id". Outside SQLite it is a
        /// uniqueidentifier key. Under SQLite it becomes a TEXT key whose uniqueness and lookups
        /// ignore case.
        /// </summary>
        [Column(Name = "id", CanBeNull = false, DbType = "uniqueidentifier", IsPrimaryKey = true)]
        [Column(Name = "id", CanBeNull = false, DbType = @"TEXT", CreateFormat = @"{0} {1} {2} {3} COLLATE NOCASE", IsPrimaryKey = true, Configuration = @"SQLite")]
        public Guid Id { get; set; }

        [Column]
        public DateTime Date { get; set; }

        /// <summary>
        /// Nullable, unlike SessionId below. A missing user is stored as NULL in both
        /// configurations.
        /// </summary>
        [Column(CanBeNull = true, DbType = "uniqueidentifier")]
        [Column(CanBeNull = true, DbType = @"TEXT", CreateFormat = @"{0} {1} {2} {3} COLLATE NOCASE", Configuration = @"SQLite")]
        public Guid? User { get; set; }

        /// <summary>
        /// No DbType is given outside SQLite, so the column type comes from the provider's default
        /// mapping for Guid.
        /// </summary>
        [Column(CanBeNull = false)]
        [Column(CanBeNull = false, DbType = @"TEXT", CreateFormat = @"{0} {1} {2} {3} COLLATE NOCASE", Configuration = @"SQLite")]
        public Guid SessionId { get; set; }

        [Column]
        public int SessionNumber { get; set; }

        [Column]
        public int? FiscalNumber { get; set; }

        [Column]
        public int CashRegNumber { get; set; }

        /// <summary>
        /// Holds up to 4000 characters. No SQLite-specific variant is declared, so this DbType is
        /// used there as well.
        /// </summary>
        [Column(DbType = "nvarchar(4000)")]
        public string CashRegSerial { get; set; }

        [Column]
        public DateTime OpenDate { get; set; }

        /// <summary>
        /// Null while a close date is unknown, whereas OpenDate is required.
        /// </summary>
        [Column(CanBeNull = true)]
        public DateTime? CloseDate { get; set; }

        [Column(DbType = "uniqueidentifier")]
        [Column(DbType = @"TEXT", CreateFormat = @"{0} {1} {2} {3} COLLATE NOCASE", Configuration = @"SQLite")]
        public Guid? Manager { get; set; }

        [Column(DbType = "uniqueidentifier")]
        [Column(DbType = @"TEXT", CreateFormat = @"{0} {1} {2} {3} COLLATE NOCASE", Configuration = @"SQLite")]
        public Guid? ResponsibleUser { get; set; }

        /// <summary>
        /// Both configurations keep four decimal places but differ in range. numeric(29,4) leaves
        /// 25 integer digits, while numeric(15,4) leaves 11, so the largest SQLite value is
        /// 99999999999.9999. The same pair of attributes repeats on every amount below.
        /// </summary>
        [Column(DbType = @"numeric(29,4)", Configuration = @"SqlCe")]
        [Column(DbType = @"numeric(15,4)", Configuration = @"SQLite")]
        public decimal SessionStartCash { get; set; }

        [Column(DbType = @"numeric(29,4)", Configuration = @"SqlCe")]
        [Column(DbType = @"numeric(15,4)", Configuration = @"SQLite")]
        public decimal PayOrders { get; set; }

        [Column(DbType = @"numeric(29,4)", Configuration = @"SqlCe")]
        [Column(DbType = @"numeric(15,4)", Configuration = @"SQLite")]
        public decimal SumWriteoffOrders { get; set; }

        [Column(DbType = @"numeric(29,4)", Configuration = @"SqlCe")]
        [Column(DbType = @"numeric(15,4)", Configuration = @"SQLite")]
        public decimal SalesCash { get; set; }

        [Column(DbType = @"numeric(29,4)", Configuration = @"SqlCe")]
        [Column(DbType = @"numeric(15,4)", Configuration = @"SQLite")]
        public decimal SalesCredit { get; set; }

        [Column(DbType = @"numeric(29,4)", Configuration = @"SqlCe")]
        [Column(DbType = @"numeric(15,4)", Configuration = @"SQLite")]
        public decimal SalesCard { get; set; }

        [Column(DbType = @"numeric(29,4)", Configuration = @"SqlCe")]
        [Column(DbType = @"numeric(15,4)", Configuration = @"SQLite")]
        public decimal PayIn { get; set; }

        [Column(DbType = @"numeric(29,4)", Configuration = @"SqlCe")]
        [Column(DbType = @"numeric(15,4)", Configuration = @"SQLite")]
        public decimal PayOut { get; set; }

        [Column(DbType = @"numeric(29,4)", Configuration = @"SqlCe")]
        [Column(DbType = @"numeric(15,4)", Configuration = @"SQLite")]
        public decimal PayIncome { get; set; }

        /// <summary>
        /// The only nullable amount in this table, so a missing remainder is stored as NULL rather
        /// than zero.
        /// </summary>
        [Column(DbType = @"numeric(29,4)", Configuration = @"SqlCe")]
        [Column(DbType = @"numeric(15,4)", Configuration = @"SQLite")]
        public decimal? CashRemain { get; set; }

        [Column(DbType = @"numeric(29,4)", Configuration = @"SqlCe")]
        [Column(DbType = @"numeric(15,4)", Configuration = @"SQLite")]
        public decimal CashDiff { get; set; }

        [Column(DbType = "nvarchar(4000)")]
        public string TaxpayerIdNumber { get; set; }
    }

    /// <summary>
    /// Customer record with revision and timestamp fields, deletion and blacklist flags, contact
    /// and notification preferences, and personal-data consent dates.
    /// </summary>
    [Table(Name = "Customers")]
    internal sealed class CustomerNoGuidToTypeMapping
    {
        /// <summary>
        /// The key has no DbType outside SQLite, so it takes the provider's default Guid type
        /// there. Under SQLite it is case-insensitive TEXT.
        /// </summary>
        [Column(IsPrimaryKey = true)]
        [Column(IsPrimaryKey = true, DbType = @"TEXT", CreateFormat = @"{0} {1} {2} {3} COLLATE NOCASE", Configuration = @"SQLite")]
        public Guid Id { get; set; }

        [Column(CanBeNull = false)]
        public int LocalRevision { get; set; }

        [Column(CanBeNull = false)]
        public long Timestamp { get; set; }

        /// <summary>
        /// Required Guid that accompanies Timestamp, stored as case-insensitive TEXT under SQLite.
        /// </summary>
        [Column(CanBeNull = false)]
        [Column(CanBeNull = false, DbType = @"TEXT", CreateFormat = @"{0} {1} {2} {3} COLLATE NOCASE", Configuration = @"SQLite")]
        public Guid TimestampId { get; set; }

        [Column(CanBeNull = false)]
        public bool IsDeleted { get; set; }

        [Column(CanBeNull = false)]
        public bool IsKnownToRms { get; set; }

        [Column(DbType = "nvarchar(255)", CanBeNull = true)]
        public string Name { get; set; }

        [Column(DbType = "nvarchar(255)", CanBeNull = true)]
        public string Surname { get; set; }

        [Column(DbType = "nvarchar(255)", CanBeNull = true)]
        public string Nick { get; set; }

        [Column(DbType = "nvarchar(500)", CanBeNull = true)]
        public string Comment { get; set; }

        [Column(DbType = "nvarchar(255)", CanBeNull = true)]
        public string CardNumber { get; set; }

        [Column(CanBeNull = true, DbType = "uniqueidentifier")]
        [Column(CanBeNull = true, DbType = @"TEXT", CreateFormat = @"{0} {1} {2} {3} COLLATE NOCASE", Configuration = @"SQLite")]
        public Guid? LinkedCounteragent { get; set; }

        [Column(CanBeNull = false)]
        [Column(CanBeNull = false, DbType = @"TEXT", CreateFormat = @"{0} {1} {2} {3} COLLATE NOCASE", Configuration = @"SQLite")]
        public Guid BraratroBizId { get; set; }

        [Column(CanBeNull = false)]
        public bool InBlackList { get; set; }

        [Column(DbType = "nvarchar(500)",CanBeNull = true)]
        public string BlackListReason { get; set; }

        [Column(CanBeNull = true)]
        public DateTime? DateCreated { get; set; }

        /// <summary>
        /// The property is MarketingSource, but the column is MarketingSourceId in both
        /// configurations.
        /// </summary>
        [Column(CanBeNull = true, Name = "MarketingSourceId", DbType = "uniqueidentifier")]
        [Column(CanBeNull = true, Name = "MarketingSourceId", DbType = @"TEXT", CreateFormat = @"{0} {1} {2} {3} COLLATE NOCASE", Configuration = @"SQLite")]
        public Guid? MarketingSource { get; set; }

        [Column(CanBeNull = true)]
        public DateTime? LastOrderDate { get; set; }

        [Column(CanBeNull = true)]
        public DateTime? BirthDate { get; set; }

        /// <summary>
        /// Stored as a plain integer, and no enum mapping is declared here.
        /// </summary>
        [Column]
        public int Gender { get; set; }

        [Column(CanBeNull = false)]
        public bool ReceivesOrderStatusNotifications { get; set; }

        [Column(CanBeNull = false)]
        public bool ReceivesLoyaltySystemNotifications { get; set; }

        [Column(CanBeNull = false)]
        public bool ReceivesPromotionalNotifications { get; set; }

        /// <summary>
        /// Three-valued: true, false, or NULL when no answer is recorded.
        /// </summary>
        [Column(CanBeNull = true)]
        public bool? PersonalDataConsent { get; set; }

        [Column(CanBeNull = true)]
        public DateTime? ConsentDateFrom { get; set; }

        [Column(CanBeNull = true)]
        public DateTime? ConsentDateTo { get; set; }

        [Column(CanBeNull = true)]
        public DateTime? ProcessingDateFrom { get; set; }

        [Column(CanBeNull = true)]
        public DateTime? ProcessingDateTo { get; set; }

        /// <summary>
        /// Required integer status, unlike the nullable consent and processing dates above.
        /// </summary>
        [Column(CanBeNull = false)]
        public int PersonalDataStatus { get; set; }
    }

    /// <summary>
    /// Customer address rows. No property is marked as primary key, and rows are tied to a customer
    /// only through CustomerId.
    /// </summary>
    [Table(Name = "Addresses")]
    internal sealed class CustomerAddressNoGuidToTypeMapping
    {
        /// <summary>
        /// Marked with the project's IsForeignKey attribute alongside the two Column variants. It
        /// must always hold a value, and under SQLite it uses the same case-insensitive TEXT form
        /// as Customers.Id so the two compare equal.
        /// </summary>
        [Column(CanBeNull = false)]
        [IsForeignKey]
        [Column(CanBeNull = false, DbType = @"TEXT", CreateFormat = @"{0} {1} {2} {3} COLLATE NOCASE", Configuration = @"SQLite")]
        public Guid CustomerId { get; set; }

        [Column(DbType = "nvarchar(500)", CanBeNull = true)]
        public string Line1 { get; set; }

        [Column(DbType = "nvarchar(500)", CanBeNull = true)]
        public string Line2 { get; set; }

        [Column(DbType = "nvarchar(500)", CanBeNull = true)]
        public string House { get; set; }

        [Column(DbType = "nvarchar(255)", CanBeNull = true)]
        public string Building { get; set; }

        [Column(DbType = "nvarchar(255)", CanBeNull = true)]
        public string Flat { get; set; }

        [Column(DbType = "nvarchar(255)", CanBeNull = true)]
        public string Entrance { get; set; }

        [Column(DbType = "nvarchar(255)", CanBeNull = true)]
        public string Floor { get; set; }

        [Column(DbType = "nvarchar(255)", CanBeNull = true)]
        public string Doorphone { get; set; }

        /// <summary>
        /// The property name Index is also used as the column name.
        /// </summary>
        [Column(DbType = "nvarchar(255)", CanBeNull = true)]
        public string Index { get; set; }

        [Column(DbType = "nvarchar(255)", CanBeNull = true)]
        public string ExternalCartographyId { get; set; }

        [Column(DbType = "nvarchar(500)",CanBeNull = true)]
        public string AdditionalInfo { get; set; }

        /// <summary>
        /// Required, unlike the optional RegionId below.
        /// </summary>
        [Column(CanBeNull = false)]
        [Column(CanBeNull = false, DbType = @"TEXT", CreateFormat = @"{0} {1} {2} {3} COLLATE NOCASE", Configuration = @"SQLite")]
        public Guid StreetId { get; set; }

        /// <summary>
        /// The property is Region, but the column is RegionId.
        /// </summary>
        [Column(CanBeNull = true, Name = "RegionId", DbType = "uniqueidentifier")]
        [Column(CanBeNull = true, Name = "RegionId", DbType = @"TEXT", CreateFormat = @"{0} {1} {2} {3} COLLATE NOCASE", Configuration = @"SQLite")]
        public Guid? Region { get; set; }

        [Column(CanBeNull = false)]
        public bool IsMain { get; set; }
    }

    /// <summary>
    /// Discount card rows carrying a revision number, a deletion flag, the card text, owner name
    /// fields and optional links to a discount type and price category.
    /// </summary>
    [Table(Name = "DiscountCards")]
    internal sealed class DiscountCardNoGuidToTypeMapping
    {
        /// <summary>
        /// Case-insensitive TEXT primary key under SQLite, and the provider's default Guid type
        /// otherwise.
        /// </summary>
        [Column(IsPrimaryKey = true)]
        [Column(IsPrimaryKey = true, DbType = @"TEXT", CreateFormat = @"{0} {1} {2} {3} COLLATE NOCASE", Configuration = @"SQLite")]
        public Guid Id { get; set; }

        [Column(CanBeNull = false)]
        public int Revision { get; set; }

        [Column(CanBeNull = false)]
        public bool Deleted { get; set; }

        [Column(DbType = "nvarchar(4000)", CanBeNull = true)]
        public string Card { get; set; }

        [Column(DbType = "nvarchar(4000)", CanBeNull = true)]
        public string OwnerNameValue { get; set; }

        [Column(DbType = "nvarchar(4000)", CanBeNull = true)]
        public string OwnerNameResourceId { get; set; }

        /// <summary>
        /// The property is Type, but the column is CardDiscountTypeId. A NULL value means no
        /// discount type is linked.
        /// </summary>
        [Column(CanBeNull = true, Name = "CardDiscountTypeId", DbType = "uniqueidentifier")]
        [Column(CanBeNull = true, Name = "CardDiscountTypeId", DbType = @"TEXT", CreateFormat = @"{0} {1} {2} {3} COLLATE NOCASE", Configuration = @"SQLite")]
        public Guid? Type { get; set; }

        /// <summary>
        /// The property is PriceCategory, but the column is PriceCategoryId. It is nullable and
        /// follows the same SQLite TEXT rule as the other Guid columns.
        /// </summary>
        [Column(CanBeNull = true, Name = "PriceCategoryId", DbType = "uniqueidentifier")]
        [Column(CanBeNull = true, Name = "PriceCategoryId", DbType = @"TEXT", CreateFormat = @"{0} {1} {2} {3} COLLATE NOCASE", Configuration = @"SQLite")]
        public Guid? PriceCategory { get; set; }
    }
}
