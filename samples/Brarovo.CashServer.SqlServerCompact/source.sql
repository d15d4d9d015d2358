-- Sample Cash Server working database for `Brarovo.CashServer.exe backup` (part 006): the four tables of the
-- NoGuidToType mappings in the layout of their "SQLite" configuration, a few rows each.
-- sqlite3 source.db < source.sql
CREATE TABLE Customers (Id TEXT NOT NULL COLLATE NOCASE PRIMARY KEY, LocalRevision INTEGER NOT NULL, Timestamp INTEGER NOT NULL,
  TimestampId TEXT NOT NULL COLLATE NOCASE, IsDeleted Bit NOT NULL, IsKnownToRms Bit NOT NULL, Name nvarchar(255), Surname nvarchar(255),
  Nick nvarchar(255), Comment nvarchar(500), CardNumber nvarchar(255), LinkedCounteragent TEXT COLLATE NOCASE,
  BraratroBizId TEXT NOT NULL COLLATE NOCASE, InBlackList Bit NOT NULL, BlackListReason nvarchar(500), DateCreated DateTime2,
  MarketingSourceId TEXT COLLATE NOCASE, LastOrderDate DateTime2, BirthDate DateTime2, Gender INTEGER NOT NULL,
  ReceivesOrderStatusNotifications Bit NOT NULL, ReceivesLoyaltySystemNotifications Bit NOT NULL, ReceivesPromotionalNotifications Bit NOT NULL,
  PersonalDataConsent Bit, ConsentDateFrom DateTime2, ConsentDateTo DateTime2, ProcessingDateFrom DateTime2, ProcessingDateTo DateTime2,
  PersonalDataStatus INTEGER NOT NULL);
CREATE TABLE Addresses (CustomerId TEXT NOT NULL COLLATE NOCASE, Line1 nvarchar(500), Line2 nvarchar(500), House nvarchar(500),
  Building nvarchar(255), Flat nvarchar(255), Entrance nvarchar(255), Floor nvarchar(255), Doorphone nvarchar(255), [Index] nvarchar(255),
  ExternalCartographyId nvarchar(255), AdditionalInfo nvarchar(500), StreetId TEXT NOT NULL COLLATE NOCASE, RegionId TEXT COLLATE NOCASE,
  IsMain Bit NOT NULL);
CREATE TABLE DiscountCards (Id TEXT NOT NULL COLLATE NOCASE PRIMARY KEY, Revision INTEGER NOT NULL, Deleted Bit NOT NULL,
  Card nvarchar(4000), OwnerNameValue nvarchar(4000), OwnerNameResourceId nvarchar(4000), CardDiscountTypeId TEXT COLLATE NOCASE,
  PriceCategoryId TEXT COLLATE NOCASE);
CREATE TABLE CloseSessionEvents (id TEXT NOT NULL COLLATE NOCASE PRIMARY KEY, Date DateTime2 NOT NULL, User TEXT COLLATE NOCASE,
  SessionId TEXT NOT NULL COLLATE NOCASE, SessionNumber INTEGER NOT NULL, FiscalNumber INTEGER, CashRegNumber INTEGER NOT NULL,
  CashRegSerial nvarchar(4000), OpenDate DateTime2 NOT NULL, CloseDate DateTime2, Manager TEXT COLLATE NOCASE, ResponsibleUser TEXT COLLATE NOCASE,
  SessionStartCash numeric(15,4) NOT NULL, PayOrders numeric(15,4) NOT NULL, SumWriteoffOrders numeric(15,4) NOT NULL,
  SalesCash numeric(15,4) NOT NULL, SalesCredit numeric(15,4) NOT NULL, SalesCard numeric(15,4) NOT NULL, PayIn numeric(15,4) NOT NULL,
  PayOut numeric(15,4) NOT NULL, PayIncome numeric(15,4) NOT NULL, CashRemain numeric(15,4), CashDiff numeric(15,4) NOT NULL,
  TaxpayerIdNumber nvarchar(4000));

INSERT INTO Customers VALUES
 ('0F8FAD5B-D9CB-469F-A165-70867728950E', 3, 1001, 'A1B2C3D4-0000-4000-8000-000000000001', 0, 1, 'Иван', 'Петров', NULL, NULL, '7001', NULL,
  'B0000000-0000-4000-8000-000000000001', 0, NULL, '2024-01-10 09:00:00.000', NULL, '2024-05-17 19:45:00.000', '1985-03-14 00:00:00.000', 1,
  1, 0, 0, 1, NULL, NULL, NULL, NULL, 0),
 ('7C9E6679-7425-40DE-944B-E07FC1F90AE7', 1, 1002, 'A1B2C3D4-0000-4000-8000-000000000002', 1, 0, 'Мария', NULL, NULL, NULL, NULL, NULL,
  'B0000000-0000-4000-8000-000000000002', 0, NULL, NULL, NULL, NULL, NULL, 2, 0, 0, 0, NULL, NULL, NULL, NULL, NULL, 0);
INSERT INTO Addresses (CustomerId, Line1, House, Flat, StreetId, IsMain) VALUES
 ('0F8FAD5B-D9CB-469F-A165-70867728950E', 'ул. Ленина', '1', '12', 'C0000000-0000-4000-8000-000000000001', 1),
 ('0F8FAD5B-D9CB-469F-A165-70867728950E', 'ул. Мира', '2', NULL, 'C0000000-0000-4000-8000-000000000002', 0),
 ('7C9E6679-7425-40DE-944B-E07FC1F90AE7', 'ул. Садовая', '5', '3', 'C0000000-0000-4000-8000-000000000003', 1);
INSERT INTO DiscountCards VALUES
 ('D0000000-0000-4000-8000-000000000001', 4, 0, '0001', 'Иван Петров', NULL, 'E02FD0E4-00FD-090A-CA30-0D00A0038BA0', NULL),
 ('D0000000-0000-4000-8000-000000000002', 1, 1, '0002', NULL, NULL, NULL, NULL);
INSERT INTO CloseSessionEvents VALUES
 ('F0000000-0000-4000-8000-000000000001', '2024-05-17 23:10:00.000', NULL, 'C56A4180-65AA-42EC-A945-5FD21DEC0538', 7, 1234, 1, 'SN-001',
  '2024-05-17 08:00:00.000', NULL, NULL, NULL, 5000, 0, 0, 12.3456, 0, 8400.5, 0, 0, 0, NULL, 0, '7707083893');
