/*
 * Builds the schema for database version 3 as an ordered list of DBDefinition entries appended to
 * the shared lstCreates list; the method only fills the list and runs no SQL itself. Each entry is
 * one of three kinds: a CREATE TABLE statement in CommandCreate together with the table's Name, a
 * data statement in CommandUpdate, or a CREATE INDEX statement in CommandIndex. The statements use
 * SQL Server's T-SQL, including IDENTITY, nvarchar(max), timestamp and getdate(). Every table
 * named in a REFERENCES clause is added before the table that points to it, and each index entry
 * directly follows its table, so new entries must respect that order.
 */
namespace SelsaVio.DAL
{
	public partial class DBVersion003 : DBVersionBase, IDBVersionInit
	{
		#region IDBVersionInit member

		/// <summary>
		/// InitTables appends entries without checking what lstCreates already holds. Calling it
		/// twice on the same list would add every table, index and data statement a second time.
		/// </summary>
		public void InitTables()
		{
			// One variable serves every entry. Each block assigns it a new DBDefinition before
			// setting properties, so any property a block leaves unset keeps DBDefinition's
			// default instead of the previous block's value.
			DBDefinition dbdef = null;
			dbdef = new DBDefinition();
			dbdef.Name = "DBVersion";
			dbdef.CommandCreate = "";
			// Every fragment ends in \r\n. That matters for the inline -- comments used later in
			// Coupon, Beleg, Position and EinzelPosition: the line break ends each comment, and
			// without it the columns that follow would be commented out as well.
			dbdef.CommandCreate += "CREATE TABLE DBVersion\r\n";
			dbdef.CommandCreate += "(\r\n";
			// IDENTITY(1,1) numbers rows from 1 in steps of 1, so on a freshly created table the
			// first version row gets DBVersionId 1.
			dbdef.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			// The version is stored as text in a VARCHAR(100) column, not as a number.
			dbdef.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			// This entry and the next carry only CommandUpdate with no Name or CommandCreate, so
			// they hold data statements for the DBVersion table created just above.
			dbdef = new DBDefinition();
			dbdef.CommandUpdate = "";
			// Run in this order, the DELETE and then the INSERT leave exactly one row in
			// DBVersion. A DELETE does not reset the IDENTITY counter, so on a table that already
			// had rows the new row takes the next DBVersionId rather than 1.
			dbdef.CommandUpdate += "DELETE FROM DBVersion\r\n";
			lstCreates.Add(dbdef);

			dbdef = new DBDefinition();
			dbdef.CommandUpdate = "";
			// The integer literal 3 is converted implicitly to the varchar value '3' on insert. It
			// is the same number that appears in the class name DBVersion003.
			dbdef.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES (3) \r\n";
			lstCreates.Add(dbdef);

			#region ChangesetInformation

			dbdef = new DBDefinition();
			dbdef.Name = "ChangesetInformation";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE ChangesetInformation\r\n";
			dbdef.CommandCreate += "(\r\n";
			// The key column has the same name as its table. Columns are looked up by name, so
			// this causes no conflict inside the table.
			dbdef.CommandCreate += "    ChangesetInformation INT PRIMARY KEY IDENTITY(1,1),\r\n";
			dbdef.CommandCreate += "    Jahr INT,\r\n";
			// bigint has the same eight bytes as the timestamp columns of Position and Beleg, so a
			// timestamp value converts into these columns without loss.
			dbdef.CommandCreate += "    PosLastChanged bigint,\r\n";
			dbdef.CommandCreate += "    BelegLastChanged bigint,\r\n";
			dbdef.CommandCreate += "    PositionsCount int\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion ChangesetInformation

			#region Benutzer

			dbdef = new DBDefinition();
			dbdef.Name = "Benutzer";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE Benutzer\r\n";
			dbdef.CommandCreate += "(\r\n";
			// BenutzerName is non-Unicode VARCHAR(20), while the person-name columns below are
			// NVARCHAR(50). Longer or non-Latin values fit only in the latter.
			dbdef.CommandCreate += "    BenutzerNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			dbdef.CommandCreate += "    BenutzerName VARCHAR(20) NOT NULL,\r\n";
			dbdef.CommandCreate += "    Titel NVARCHAR(50),\r\n";
			dbdef.CommandCreate += "    Nachname NVARCHAR(50),\r\n";
			dbdef.CommandCreate += "    Vorname NVARCHAR(50),\r\n";
			dbdef.CommandCreate += "    Salt NVARCHAR(200),\r\n";
			// Passwort and IstSuperUser are NOT NULL with no default, so every INSERT into
			// Benutzer must supply them. istDeaktiviert and AngelegtAm are filled by their
			// defaults when omitted; getdate() gives the server's local time at insert.
			dbdef.CommandCreate += "    Passwort NVARCHAR(200) NOT NULL,\r\n";
			dbdef.CommandCreate += "    IstSuperUser BIT NOT NULL,\r\n";
			dbdef.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            dbdef.CommandCreate += "    AngelegtAm datetime DEFAULT getdate(),\r\n";
            dbdef.CommandCreate += "    LastLoginWithVersion NVARCHAR(20),\r\n";
            // A timestamp column receives a new, database-wide increasing value on every insert
            // and update of its row and cannot be written explicitly. SQL Server allows at most
            // one per table, and no table in this list has more than one.
            dbdef.CommandCreate += "    LastChanged timestamp\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion Benutzer

			#region Unternehmen

			dbdef = new DBDefinition();
			dbdef.Name = "Unternehmen";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE Unternehmen\r\n";
			dbdef.CommandCreate += "(\r\n";
			dbdef.CommandCreate += "    UnternehmenNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			// Bezeichnung and Bemerkung are both NOT NULL without a default, so an INSERT must
			// pass a value for each, even if only an empty string. PLZ holds at most five
			// characters; a longer value raises a truncation error under SQL Server's default
			// settings.
			dbdef.CommandCreate += "    Bezeichnung NVARCHAR(250) NOT NULL,\r\n";
			dbdef.CommandCreate += "    Bemerkung NVARCHAR(1000) NOT NULL,\r\n";
			dbdef.CommandCreate += "    ZuHanden NVARCHAR(100),\r\n";
			dbdef.CommandCreate += "    Strasse NVARCHAR(100),\r\n";
			dbdef.CommandCreate += "    PLZ NVARCHAR(5),\r\n";
			dbdef.CommandCreate += "    Ort NVARCHAR(100),\r\n";
			dbdef.CommandCreate += "    Land NVARCHAR(50),\r\n";
			// Whitespace-only fragments like this one only space out the statement; SQL Server
			// ignores them.
			dbdef.CommandCreate += "    \r\n";
			dbdef.CommandCreate += "    VerrechnungTyp INT NOT NULL DEFAULT 0,\r\n";
			dbdef.CommandCreate += "    Grosshandelskennung NVARCHAR(5),   \r\n";
			dbdef.CommandCreate += "    Mail NVARCHAR(100),\r\n";
			dbdef.CommandCreate += "    \r\n";
			// ExportStatus and ExportZaehler start at 0 when omitted. Aktion and Coupon define the
			// same pair of columns with the same defaults.
			dbdef.CommandCreate += "    ExportStatus INT NOT NULL DEFAULT (0),\r\n";
			dbdef.CommandCreate += "    ExportZaehler INT NOT NULL DEFAULT (0),\r\n";
			dbdef.CommandCreate += "    \r\n";
			dbdef.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
			// DatendienstGuid is nullable with no default, so rows inserted without a value keep
			// NULL here.
			dbdef.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
			dbdef.CommandCreate += "    \r\n";
			dbdef.CommandCreate += "    LastChanged TimeStamp\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion Unternehmen

			#region Unternehmen AP

			dbdef = new DBDefinition();
			dbdef.Name = "UnternehmenAP";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE UnternehmenAP\r\n";
			dbdef.CommandCreate += "(\r\n";
			dbdef.CommandCreate += "    UnternehmenAPNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			// REFERENCES Unternehmen without a column list binds to Unternehmen's primary key,
			// UnternehmenNr. The column is nullable, so a contact row may exist without a company,
			// and a company with contacts cannot be deleted while they point to it.
			dbdef.CommandCreate += "    UnternehmenNr INTEGER REFERENCES Unternehmen,\r\n";
			dbdef.CommandCreate += "    Ansprechpartner NVARCHAR(100),\r\n";
			dbdef.CommandCreate += "    Telefon NVARCHAR(100),\r\n";
			dbdef.CommandCreate += "    Mail NVARCHAR(100),\r\n";
			dbdef.CommandCreate += "    \r\n";
			dbdef.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
			dbdef.CommandCreate += "    LastChanged TimeStamp\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion Unternehmen AP

			#region Aktion

			dbdef = new DBDefinition();
			dbdef.Name = "Aktion";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE Aktion\r\n";
			dbdef.CommandCreate += "(\r\n";
			dbdef.CommandCreate += "    AktionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			// AbwicklerNr has a different name from the key it points to, but REFERENCES
			// Unternehmen still binds it to UnternehmenNr.
			dbdef.CommandCreate += "    AbwicklerNr INTEGER REFERENCES Unternehmen,\r\n";
			dbdef.CommandCreate += "    Bezeichnung NVARCHAR(100),\r\n";
			dbdef.CommandCreate += "    Beschreibung nvarchar(1000),\r\n";
			dbdef.CommandCreate += "        \r\n";
			// Von, Bis and BisAbrechnung are required, and BisKulanz alone may stay NULL. Coupon
			// repeats the same four date columns with the same nullability.
			dbdef.CommandCreate += "    Von datetime NOT NULL,\r\n";
			dbdef.CommandCreate += "    Bis datetime NOT NULL,\r\n";
			dbdef.CommandCreate += "    BisKulanz datetime,\r\n";
			dbdef.CommandCreate += "    BisAbrechnung datetime NOT NULL,\r\n";
			dbdef.CommandCreate += "    \r\n";
			dbdef.CommandCreate += "    ExportStatus INT NOT NULL DEFAULT (0),\r\n";
			dbdef.CommandCreate += "    ExportZaehler INT NOT NULL DEFAULT (0),\r\n";
			dbdef.CommandCreate += "    \r\n";
			// New rows start with three of these four flags set to 1 and IstDeaktiviertDD set to
			// 0. Coupon defines the same four flags with the same defaults.
			dbdef.CommandCreate += "    ProduktausloesungApo BIT NOT NULL DEFAULT(1),\r\n";
			dbdef.CommandCreate += "    Produktausloesung BIT NOT NULL DEFAULT(1),\r\n";
			dbdef.CommandCreate += "    IstAktivApo BIT NOT NULL DEFAULT(1),\r\n";
			dbdef.CommandCreate += "    IstDeaktiviertDD BIT NOT NULL DEFAULT(0),\r\n";
			dbdef.CommandCreate += "    \r\n";
			dbdef.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
			dbdef.CommandCreate += "    LastChanged TimeStamp\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion Aktion

			#region Parameter

			dbdef = new DBDefinition();
			dbdef.Name = "Parameter";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE Parameter\r\n";
			dbdef.CommandCreate += "(\r\n";
			dbdef.CommandCreate += "    ParameterNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			// Name, Strasse and Ort default to the empty string, so omitting them stores '' rather
			// than NULL, unlike the nullable columns that follow.
			dbdef.CommandCreate += "    Name NVARCHAR(100) NOT NULL DEFAULT '',\r\n";
			dbdef.CommandCreate += "    Strasse NVARCHAR(60) NOT NULL DEFAULT '',\r\n";
			dbdef.CommandCreate += "    Ort NVARCHAR(50) NOT NULL DEFAULT '',\r\n";
			dbdef.CommandCreate += "    Lizenz NVARCHAR(100),\r\n";
            dbdef.CommandCreate += "    WebserviceURL nvarchar(500),\r\n";
            dbdef.CommandCreate += "    WebserviceUser nvarchar(50),\r\n";
            dbdef.CommandCreate += "    WebservicePassword nvarchar(50),\r\n";
            dbdef.CommandCreate += "    WebserviceIDF nvarchar(50),\r\n";
            dbdef.CommandCreate += "    StammURL nvarchar(500),\r\n";
            dbdef.CommandCreate += "    PVStammURL nvarchar(500),\r\n";
			dbdef.CommandCreate += "    DisableAutoRotate INT NOT NULL DEFAULT 0,\r\n";
			// AVSMandantId falls back to -1 rather than 0 when no value is given.
			// DisableAutoRotate is declared INT rather than BIT, so it is not limited to 0 and 1.
			dbdef.CommandCreate += "    AVSMandantId INT NOT NULL DEFAULT -1,\r\n";
			dbdef.CommandCreate += "    AVSTNS nvarchar(50) NOT NULL DEFAULT 'avsprod.world',\r\n";

			dbdef.CommandCreate += "    WawiTyp INT NOT NULL DEFAULT 0,\r\n";

			dbdef.CommandCreate += "    SicherungsstreckeAktiv BIT NOT NULL DEFAULT 0,\r\n";
			dbdef.CommandCreate += "    SicherungsstreckePfad nvarchar(500),\r\n";
            dbdef.CommandCreate += "    SicherungsstreckeBenutzer nvarchar(500),\r\n";
            dbdef.CommandCreate += "    SicherungsstreckeKennwort nvarchar(500),\r\n";
            // The three backup columns are nullable with no defaults, so all of them are NULL
            // until set.
            dbdef.CommandCreate += "    BackupPath nvarchar(255),\r\n";
            dbdef.CommandCreate += "    BackupTime datetime,\r\n";
            dbdef.CommandCreate += "    BackupGenerations int,\r\n";
            // Of the BIT switches in this table, CouponingAktiv and ProduktausloesungAktiv default
            // to 1, while SicherungsstreckeAktiv and ZentraleInstanz default to 0.
            dbdef.CommandCreate += "    CouponingAktiv BIT NOT NULL DEFAULT 1,\r\n";
            dbdef.CommandCreate += "    ProduktausloesungAktiv BIT NOT NULL DEFAULT 1,\r\n";
            dbdef.CommandCreate += "    ZentraleInstanz BIT NOT NULL DEFAULT 0,\r\n";
            dbdef.CommandCreate += "    MailAdresse nvarchar(100),\r\n";
            dbdef.CommandCreate += "    MailUser nvarchar(100),\r\n";
            dbdef.CommandCreate += "    MailKennwort nvarchar(500),\r\n";
            dbdef.CommandCreate += "    MailURL nvarchar(200),\r\n";
            dbdef.CommandCreate += "    Mailtyp int NOT NULL DEFAULT 0,\r\n";
            dbdef.CommandCreate += "    PDFDirectory nvarchar(400),\r\n";
            dbdef.CommandCreate += "    LastChanged TimeStamp\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion Parameter

		    #region CouponInitial

		    dbdef = new DBDefinition();
		    dbdef.Name = "CouponInitial";
		    dbdef.CommandCreate = "";
		    dbdef.CommandCreate += "CREATE TABLE CouponInitial\r\n";
		    dbdef.CommandCreate += "(\r\n";
		    dbdef.CommandCreate += "  CouponInitialNr int PRIMARY KEY IDENTITY(1,1),\r\n";
		    // Coupon_DatendienstGuid is required but has no REFERENCES clause, and
		    // Coupon.DatendienstGuid is not unique. The link to a coupon exists only by matching
		    // value, which is also why this table can be created before Coupon.
		    dbdef.CommandCreate += "  Coupon_DatendienstGuid uniqueidentifier NOT NULL,\r\n";
		    dbdef.CommandCreate += "  Ab datetime\r\n";
		    dbdef.CommandCreate += ")\r\n";
		    lstCreates.Add(dbdef);

		    #endregion CouponInitial

            #region Coupon

            dbdef = new DBDefinition();
            dbdef.Name = "Coupon";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE TABLE Coupon\r\n";
            dbdef.CommandCreate += "(\r\n";
            dbdef.CommandCreate += "  CouponNr int PRIMARY KEY IDENTITY(1,1),\r\n";
            dbdef.CommandCreate += "  DatendienstGuid uniqueidentifier,\r\n";
            // PZN is stored as nvarchar(8) here, as in CouponInhalt and Position, while ART.PZN is
            // an int. Comparing the two needs a conversion, and leading zeros survive only in the
            // text form: for example, '01234567' becomes 1234567 as an int.
            dbdef.CommandCreate += "  PZN nvarchar(8),\r\n";
            dbdef.CommandCreate += "  Bezeichnung nvarchar(250), -- Länge in Position kontrollieren!\r\n";
            dbdef.CommandCreate += "  Bemerkung nvarchar(250),\r\n";
            dbdef.CommandCreate += "  Beschreibung nvarchar(1000),\r\n";
            dbdef.CommandCreate += "  Mindestabgabe int NOT NULL DEFAULT (1),\r\n";
            // decimal(10,2) holds values up to 99,999,999.99, while the decimal(5,2) VAT columns
            // hold up to 999.99, for example 19.00.
            dbdef.CommandCreate += "  Preisreduktion decimal(10,2),\r\n";
            dbdef.CommandCreate += "  CouponRefund decimal(10,2),\r\n";
            dbdef.CommandCreate += "  ArtikelBezeichnung nvarchar(250) NULL,\r\n";
            dbdef.CommandCreate += "  ArtikelAVP decimal(10,2) NULL,\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  BeigabePZN nvarchar(8),\r\n";
            dbdef.CommandCreate += "  BeigabeBezeichnung nvarchar(250),\r\n";
            dbdef.CommandCreate += "  BeigabeWert decimal(10,2),\r\n";
            dbdef.CommandCreate += "  BeigabeRefund decimal(10,2),\r\n";
            dbdef.CommandCreate += "  BeigabeAVP decimal(10,2) NULL,\r\n";
            dbdef.CommandCreate += "  BeigabeMwSt decimal(5,2),\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  BonusPZN nvarchar(8),\r\n";
            dbdef.CommandCreate += "  BonusBezeichnung nvarchar(250),\r\n";
            dbdef.CommandCreate += "  BonusPreis decimal(10,2),\r\n";
            dbdef.CommandCreate += "  BonusWert decimal(10,2),\r\n";
            dbdef.CommandCreate += "  BonusRefund decimal(10,2),\r\n";
			dbdef.CommandCreate += "  BonusAVP DECIMAL(10,2) NULL,\r\n";
			dbdef.CommandCreate += "  \r\n";
			// Initiator and Abwickler must both name an existing Unternehmen row. The square
			// brackets quote column names, which lets [Aktion] share its name with the table it
			// references.
			dbdef.CommandCreate += "  [Initiator] int NOT NULL REFERENCES Unternehmen,\r\n";
			dbdef.CommandCreate += "  [Abwickler] int NOT NULL REFERENCES Unternehmen,\r\n";
			dbdef.CommandCreate += "  [Aktion] int NULL REFERENCES Aktion, -- NULLABLE wegen Abwärtskompatibilität\r\n";
			dbdef.CommandCreate += "  \r\n";
			dbdef.CommandCreate += "  Von datetime NOT NULL,\r\n";
			dbdef.CommandCreate += "  Bis datetime NOT NULL,\r\n";
			dbdef.CommandCreate += "  BisKulanz datetime,\r\n";
			dbdef.CommandCreate += "  BisAbrechnung datetime NOT NULL,\r\n";
			dbdef.CommandCreate += "  \r\n";
			// MWSt is NOT NULL with no default, so every Coupon insert must supply it.
			dbdef.CommandCreate += "  MWSt decimal(5,2) NOT NULL,\r\n";
			dbdef.CommandCreate += "  ProduktausloesungApo BIT NOT NULL DEFAULT(1),\r\n";
			dbdef.CommandCreate += "  Produktausloesung BIT NOT NULL DEFAULT(1),\r\n";
			dbdef.CommandCreate += "  IstAktivApo BIT NOT NULL DEFAULT(1),\r\n";
			dbdef.CommandCreate += "  IstDeaktiviertDD BIT NOT NULL DEFAULT(0),\r\n";
			dbdef.CommandCreate += "  \r\n";
			dbdef.CommandCreate += "  ExportStatus INT NOT NULL DEFAULT (0),\r\n";
			dbdef.CommandCreate += "  ExportZaehler INT NOT NULL DEFAULT (0),\r\n";
			dbdef.CommandCreate += "  \r\n";
			// [Flag] defaults to 0.
			dbdef.CommandCreate += "  [Flag] BIT NOT NULL DEFAULT 0,\r\n";
			dbdef.CommandCreate += "  \r\n";
			dbdef.CommandCreate += "  LastChanged TimeStamp\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion Coupon

			#region Couponinhalt

			dbdef = new DBDefinition();
			dbdef.Name = "CouponInhalt";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE CouponInhalt\r\n";
			dbdef.CommandCreate += "(\r\n";
			dbdef.CommandCreate += "  CouponInhaltNr int PRIMARY KEY IDENTITY(1,1),\r\n";
			dbdef.CommandCreate += "  DatendienstGuid uniqueidentifier,\r\n";
			dbdef.CommandCreate += "  PZN nvarchar(8),\r\n";
			dbdef.CommandCreate += "  Bezeichnung nvarchar(250),\r\n";
			dbdef.CommandCreate += "  AVP decimal(10,2) NULL,\r\n";
			// CouponNr is nullable. Several CouponInhalt rows may point to the same coupon, and a
			// coupon cannot be deleted while any of them still does.
			dbdef.CommandCreate += "  CouponNr int REFERENCES Coupon,\r\n";
			dbdef.CommandCreate += "  LastChanged TimeStamp\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion Couponinhalt

			#region CouponCode

			dbdef = new DBDefinition();
			dbdef.Name = "CouponCode";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE CouponCode\r\n";
			dbdef.CommandCreate += "(\r\n";
			dbdef.CommandCreate += "  CouponCodeNr int PRIMARY KEY IDENTITY(1,1),\r\n";
			// CouponCode links to Coupon the same way, with several codes possible per coupon.
			// Code holds up to 50 characters and CodeTyp up to 10.
			dbdef.CommandCreate += "  CouponNr int REFERENCES Coupon,\r\n";
			dbdef.CommandCreate += "  DatendienstGuid uniqueidentifier,\r\n";
			dbdef.CommandCreate += "  \r\n";
			dbdef.CommandCreate += "  Code NVARCHAR(50),\r\n";
			dbdef.CommandCreate += "  CodeTyp NVARCHAR(10),\r\n";
			dbdef.CommandCreate += "  Bemerkung NVARCHAR(50),\r\n";
			dbdef.CommandCreate += "  LastChanged TimeStamp\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion CouponCode

			#region SicherungsstreckeHistory

			dbdef = new DBDefinition();
			dbdef.Name = "SicherungsstreckeHistory";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE SicherungsstreckeHistory\r\n";
			dbdef.CommandCreate += "(\r\n";
			// Every column except the key is required and none has a default, so each copy record
			// must supply the database name, both paths, the time and a status number.
			dbdef.CommandCreate += "  SicherungsstreckeHistoryNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			dbdef.CommandCreate += "  DBName NVARCHAR(500) NOT NULL,\r\n";
			dbdef.CommandCreate += "  FromPath NVARCHAR(500) NOT NULL,\r\n";
			dbdef.CommandCreate += "  ToPath NVARCHAR(500) NOT NULL,\r\n";
			dbdef.CommandCreate += "  CopyWhen datetime NOT NULL,\r\n";
			dbdef.CommandCreate += "  CopyStatus integer NOT NULL\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion SicherungsstreckeHistory

			#region Beleg

			dbdef = new DBDefinition();
			dbdef.Name = "Beleg";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE Beleg\r\n";
			dbdef.CommandCreate += "(\r\n";
			dbdef.CommandCreate += "    BelegNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			// Jahr and BelegNummer are both required integers. No constraint in this schema makes
			// the pair unique.
			dbdef.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
			dbdef.CommandCreate += "    BelegNummer INTEGER NOT NULL,\r\n";
			dbdef.CommandCreate += "    Datum DATETIME NOT NULL,\r\n";
			dbdef.CommandCreate += "    AbwicklerNr INTEGER REFERENCES Unternehmen,\r\n";
			dbdef.CommandCreate += "    AktionNr INTEGER REFERENCES Aktion,\r\n";
			dbdef.CommandCreate += "    VerrechnungTyp INTEGER NOT NULL,\r\n";
			dbdef.CommandCreate += "    \r\n";
			// Fragments starting with -- are SQL comments, so UebertragungenWebservice,
			// StatusLetzteUebertragung, Sig_Signator and Sig_Signator_Datum are not created. Only
			// the Sig_Erfasser pair becomes part of the table.
			dbdef.CommandCreate += "    --UebertragungenWebservice INTEGER NOT NULL DEFAULT 0,\r\n";
			dbdef.CommandCreate += "    --StatusLetzteUebertragung INTEGER,\r\n";
			dbdef.CommandCreate += "    UebertragungenMail INTEGER NOT NULL DEFAULT 0,\r\n";
			dbdef.CommandCreate += "    AusdruckAnzahl INTEGER NOT NULL DEFAULT 0,\r\n";
			dbdef.CommandCreate += "    Erledigt BIT NOT NULL DEFAULT 0,\r\n";
			dbdef.CommandCreate += "    Storniert BIT NOT NULL DEFAULT 0,\r\n";
			dbdef.CommandCreate += "    \r\n";
			dbdef.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
			dbdef.CommandCreate += "    --Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
			dbdef.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
			dbdef.CommandCreate += "    --Sig_Signator_Datum datetime,\r\n";
			dbdef.CommandCreate += "    LastChanged TIMESTAMP,\r\n";
			dbdef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
			// Summe is required with no default and keeps three decimal places, up to
			// 9,999,999.999, while the Coupon amounts keep two.
			dbdef.CommandCreate += "    Summe decimal(10,3) NOT NULL,\r\n";
			// nvarchar(max) lifts the 4000-character limit of sized nvarchar columns.
			dbdef.CommandCreate += "    CouponsNewLine nvarchar(max)\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			// Index entries carry no Name. Each one is added only after the table it indexes.
			dbdef = new DBDefinition();

			dbdef.CommandIndex = "";
			// The index is keyed on Jahr and stores BelegNr and LastChanged at its leaf level. A
			// query that filters by Jahr and reads only those two columns can therefore be
			// answered from the index without touching the table rows.
			dbdef.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
			lstCreates.Add(dbdef);

			#endregion Beleg

			#region Position

			dbdef = new DBDefinition();
			dbdef.Name = "Position";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE Position\r\n";
			dbdef.CommandCreate += "(\r\n";
			dbdef.CommandCreate += "    PositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			dbdef.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
			// BelegNr, CouponNr and InitiatorNr are required references, so the Beleg, Coupon and
			// Unternehmen rows must exist before a Position is inserted. None of those rows can be
			// deleted while a Position still points to it.
			dbdef.CommandCreate += "    BelegNr INTEGER NOT NULL REFERENCES Beleg,\r\n";
			dbdef.CommandCreate += "    CouponNr INTEGER NOT NULL REFERENCES Coupon,\r\n";
			dbdef.CommandCreate += "    InitiatorNr INTEGER NOT NULL REFERENCES Unternehmen,\r\n";
			dbdef.CommandCreate += "    PositionsNummer INTEGER NOT NULL,\r\n";
			dbdef.CommandCreate += "    \r\n";
			dbdef.CommandCreate += "    DatumVon datetime NOT NULL,\r\n";
			dbdef.CommandCreate += "    DatumBis datetime NOT NULL,\r\n";
			dbdef.CommandCreate += "    \r\n";
			dbdef.CommandCreate += "    PositionTyp INTEGER NOT NULL, ---Coupon/Beigabe/Bonus\r\n";
			dbdef.CommandCreate += "    PZN NVARCHAR(8),\r\n";
			dbdef.CommandCreate += "    Bezeichnung nvarchar(250),\r\n";
			dbdef.CommandCreate += "    \r\n";
			// The three amounts use decimal(10,3) and hold up to 9,999,999.999 each. The schema
			// does not derive one amount from the others.
			dbdef.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL,\r\n";
			dbdef.CommandCreate += "    Verrechnungspreis DECIMAL(10,3) NOT NULL,\r\n";
			dbdef.CommandCreate += "    Verrechnungswert DECIMAL(10,3) NOT NULL,\r\n";
			dbdef.CommandCreate += "    MwSt DECIMAL(5,2) NOT NULL,\r\n";
			dbdef.CommandCreate += "    \r\n";
			dbdef.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
			dbdef.CommandCreate += "    --Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
			dbdef.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
			dbdef.CommandCreate += "    --Sig_Signator_Datum datetime,\r\n";
			dbdef.CommandCreate += "    LastChanged TIMESTAMP,\r\n";
			// Storniert and ReorgFlag default to 0, matching the same flags in Beleg and
			// EinzelPosition.
			dbdef.CommandCreate += "    Storniert BIT NOT NULL DEFAULT 0,\r\n";
			dbdef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			dbdef = new DBDefinition();
			dbdef.CommandIndex = "";
			// Keyed on BelegNr first and then PositionNr, this index returns the positions of one
			// Beleg already ordered by PositionNr.
			dbdef.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
			lstCreates.Add(dbdef);

			dbdef = new DBDefinition();
			dbdef.CommandIndex = "";
			// With BelegNr leading and LastChanged second, this index can seek to one Beleg and
			// then scan a range of LastChanged values within it.
			dbdef.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
			lstCreates.Add(dbdef);

			dbdef = new DBDefinition();
			dbdef.CommandIndex = "";
			// This index supports direct lookups by JournalNummer, which has no other index.
			dbdef.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
			lstCreates.Add(dbdef);

			#endregion Position

			#region EinzelPosition

			dbdef = new DBDefinition();
			dbdef.Name = "EinzelPosition";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE EinzelPosition\r\n";
			dbdef.CommandCreate += "(\r\n";
			dbdef.CommandCreate += "    EinzelPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			// An EinzelPosition must belong to one Position through PositionNr and may point to a
			// second one through the nullable PositionSubNr. Both keep the referenced rows from
			// being deleted.
			dbdef.CommandCreate += "    PositionNr INTEGER NOT NULL REFERENCES Position,\r\n";
			dbdef.CommandCreate += "    PositionSubNr INTEGER REFERENCES Position,\r\n";
			dbdef.CommandCreate += "    \r\n";
			// Each Wawi identifier and the PZN exist in an int column and a char column, with a
			// bit column for each Wawi number beside them. The required int columns must be filled
			// even when only the text form is meaningful.
			dbdef.CommandCreate += "    Wawi_BelegNummer_int integer NOT NULL,\r\n";
			dbdef.CommandCreate += "    Wawi_PositionsNummer_int integer NOT NULL,\r\n";
			dbdef.CommandCreate += "    Wawi_Beleg_NumTyp bit NOT NULL,\r\n";
			dbdef.CommandCreate += "    Wawi_Pos_NumTyp bit NOT NULL,\r\n";
			dbdef.CommandCreate += "    PZN_int integer NOT NULL,\r\n";
			dbdef.CommandCreate += "    \r\n";
			dbdef.CommandCreate += "    Wawi_BelegNummer_char nvarchar(50), -- Länge wie PositionDebug.Vorgang\r\n";
			dbdef.CommandCreate += "    Wawi_PositionsNummer_char nvarchar(20),\r\n";
			dbdef.CommandCreate += "    PZN_char nvarchar(8),\r\n";
			dbdef.CommandCreate += "    \r\n";
			dbdef.CommandCreate += "    Typ integer NOT NULL,\r\n";
			dbdef.CommandCreate += "    Datum datetime NOT NULL,\r\n";
			dbdef.CommandCreate += "    MengeDB DECIMAL(10,3) NOT NULL, -- aus WAWI\r\n";
			dbdef.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL, -- benutzte Menge\r\n";
			// MengeUebrig is the only nullable quantity, so a missing remainder reads as NULL
			// rather than 0.
			dbdef.CommandCreate += "    MengeUebrig DECIMAL(10,3) NULL, -- für andere Abrechnungen noch frei\r\n";
			dbdef.CommandCreate += "    Einzelwert DECIMAL(10,3) NOT NULL,\r\n";
			// The four count columns are nullable decimals with three decimal places and no
			// defaults.
			dbdef.CommandCreate += "    CouponCount  decimal(10,3),\r\n";
			dbdef.CommandCreate += "    BonusCount decimal(10,3),\r\n";
			dbdef.CommandCreate += "    BeigabeCount decimal(10,3),\r\n";
			dbdef.CommandCreate += "    ProduktCount decimal(10,3),\r\n";
			dbdef.CommandCreate += "    Andrucken bit NOT NULL DEFAULT 0,\r\n";
			dbdef.CommandCreate += "    Storniert BIT NOT NULL DEFAULT 0,\r\n";
			dbdef.CommandCreate += "    \r\n";
			dbdef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
			dbdef.CommandCreate += "    LastChanged TIMESTAMP\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			dbdef = new DBDefinition();
			dbdef.CommandIndex = "";
			// The index covers only rows with Storniert = 0. SQL Server uses such a filtered index
			// only for queries whose predicate matches the filter, and it requires settings such
			// as QUOTED_IDENTIFIER ON for sessions that modify EinzelPosition.
			dbdef.CommandIndex += "CREATE NONCLUSTERED INDEX indEinzelPosition_RestMenge ON EinzelPosition\r\n";
			dbdef.CommandIndex += "(\r\n";
			dbdef.CommandIndex += "  Wawi_Beleg_NumTyp,\r\n";
			dbdef.CommandIndex += "  Wawi_Pos_NumTyp,\r\n";
			dbdef.CommandIndex += "  Wawi_BelegNummer_int,\r\n";
			dbdef.CommandIndex += "  Wawi_PositionsNummer_int,\r\n";
			dbdef.CommandIndex += "  Wawi_BelegNummer_char,\r\n";
			dbdef.CommandIndex += "  Wawi_PositionsNummer_char\r\n";
			dbdef.CommandIndex += ")\r\n";
			dbdef.CommandIndex += "WHERE Storniert = 0\r\n";
			lstCreates.Add(dbdef);

			dbdef = new DBDefinition();
			lstCreates.Add(dbdef);

			#endregion EinzelPosition

			#region PositionDebug

			dbdef = new DBDefinition();
			dbdef.Name = "PositionDebug";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE PositionDebug\r\n";
			dbdef.CommandCreate += "(\r\n";
			dbdef.CommandCreate += "    PositionDebugNr INT IDENTITY(1,1) PRIMARY KEY,\r\n";
			// Each debug row must point to an existing Position. TextInfo as nvarchar(max) has no
			// practical length limit.
			dbdef.CommandCreate += "    PositionNr INT NOT NULL REFERENCES Position,\r\n";
			dbdef.CommandCreate += "    Flag int,\r\n";
			dbdef.CommandCreate += "    Vorgang nvarchar(50), -- Länge wie EinzelPosition.Wawi_BelegNummer_char\r\n";
			dbdef.CommandCreate += "    TextInfo nvarchar(max)\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion PositionDebug

			#region BelegConf

			dbdef = new DBDefinition();
			dbdef.Name = "BelegConf";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE BelegConf\r\n";
			dbdef.CommandCreate += "(\r\n";
			dbdef.CommandCreate += "\tBelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			// BelegNr is a nullable reference to Beleg. BuchungsDatum is filled with the insert
			// time, and ConfStatus starts at 0.
			dbdef.CommandCreate += "\tBelegNr INT REFERENCES Beleg, \r\n";
			dbdef.CommandCreate += "\t\r\n";
			dbdef.CommandCreate += "\tBuchungsDatum datetime NOT NULL default getdate(),\r\n";
			dbdef.CommandCreate += "\tConfDatum datetime,\r\n";
			dbdef.CommandCreate += "\tConfStatus INT NOT NULL DEFAULT 0,\r\n";
			dbdef.CommandCreate += "\tCustomerId NVARCHAR(20),\r\n";
			dbdef.CommandCreate += "\tDeliveryNumber NVARCHAR(20),\r\n";
			dbdef.CommandCreate += "\tWarehouseJobNumber NVARCHAR(20),\r\n";
			dbdef.CommandCreate += "\tAllPositionsOk BIT,\r\n";
			// UploadSystemId is bigint to match UploadSystem's key type, but there is no
			// REFERENCES clause, so its values are not checked against UploadSystem. UploadTries
			// starts as NULL, not 0, unless a value is supplied.
			dbdef.CommandCreate += "\tUploadSystemId bigint,\r\n";
			dbdef.CommandCreate += "\tUploadTries int,\r\n";
			dbdef.CommandCreate += "\tFirstTry datetime,\r\n";
			dbdef.CommandCreate += "\tLastTry datetime,\r\n";
			dbdef.CommandCreate += "\tLastChanged timestamp\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion BelegConf

			#region Protokoll

			dbdef = new DBDefinition();
			dbdef.Name = "Protokoll";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE Protokoll\r\n";
			dbdef.CommandCreate += "(\r\n";
			dbdef.CommandCreate += "    ProtokollNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			dbdef.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
			dbdef.CommandCreate += "    Detailtext NVARCHAR(MAX),\r\n";
			dbdef.CommandCreate += "    Node NVARCHAR(16),\r\n";
			// BenutzerNr references Benutzer but is explicitly NULL-able, so a log row can exist
			// without a user.
			dbdef.CommandCreate += "    BenutzerNr INT REFERENCES Benutzer NULL,\r\n";
			dbdef.CommandCreate += "    MaxGANr INT,\r\n";
			dbdef.CommandCreate += "    MaxPosNr INT,\r\n";
			dbdef.CommandCreate += "    Typ INTEGER\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion Protokoll

			#region DokumentZuordnung

			dbdef = new DBDefinition();
			dbdef.Name = "DokumentZuordnung";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE DokumentZuordnung\r\n";
			dbdef.CommandCreate += "(\r\n";
			dbdef.CommandCreate += "    DokumentZuordnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			// IstQueue and What are required with no defaults. BelegNr may stay NULL, so an
			// assignment need not belong to a Beleg.
			dbdef.CommandCreate += "    IstQueue BIT NOT NULL,\r\n";
			dbdef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
			dbdef.CommandCreate += "    What INT NOT NULL,\r\n";
			dbdef.CommandCreate += "    BelegNr INT REFERENCES Beleg\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion DokumentZuordnung

			#region DokumentDBInfo

			dbdef = new DBDefinition();
			dbdef.Name = "DokumentDBInfo";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE DokumentDBInfo\r\n";
			dbdef.CommandCreate += "(\r\n";
			dbdef.CommandCreate += "    DokumentDBInfoNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			dbdef.CommandCreate += "    Created DATETIME NOT NULL,\r\n";
			dbdef.CommandCreate += "    DBGuid uniqueidentifier NOT NULL,\r\n";
			dbdef.CommandCreate += "    Name nvarchar(100) NOT NULL,\r\n";
			// DBVersion is a column of this table, separate from the DBVersion table created
			// first. It takes 100 when no value is given.
			dbdef.CommandCreate += "    DBVersion INT NOT NULL DEFAULT 100\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion DokumentDBInfo

			#region Dokument

			dbdef = new DBDefinition();
			dbdef.Name = "Dokument";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE Dokument\r\n";
			dbdef.CommandCreate += "(\r\n";
			dbdef.CommandCreate += "    DokumentNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			// A Dokument needs an existing DokumentZuordnung row and an existing DokumentDBInfo
			// row; both tables are added to the list above.
			dbdef.CommandCreate += "    DokumentZuordnungNr INT NOT NULL REFERENCES DokumentZuordnung,\r\n";
			dbdef.CommandCreate += "    SortIndex INT NOT NULL DEFAULT 0,\r\n";
			dbdef.CommandCreate += "    Typ NVARCHAR(5) NOT NULL,\r\n";
			dbdef.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
			dbdef.CommandCreate += "    Seiten int NOT NULL,\r\n";
			dbdef.CommandCreate += "    Rotation int NOT NULL DEFAULT 0,\r\n";
			dbdef.CommandCreate += "    IstGeloescht BIT NOT NULL DEFAULT 0,\r\n";
			dbdef.CommandCreate += "    IstDemo BIT NOT NULL DEFAULT 0,\r\n";
			dbdef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
			// Because the Daten column is commented out, the document content itself is not stored
			// in this table. DokumentdatenId is a required int with no REFERENCES clause.
			dbdef.CommandCreate += "    --Daten VARBINARY(MAX) NOT NULL,\r\n";
			dbdef.CommandCreate += "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n";
			dbdef.CommandCreate += "    DokumentdatenId INT NOT NULL\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			dbdef = new DBDefinition();
			dbdef.CommandIndex = "";
			// The index orders documents by assignment and then by DokumentNr, which serves
			// reading all documents of one DokumentZuordnung in order.
			dbdef.CommandIndex += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n";
			dbdef.CommandIndex += "(\r\n";
			dbdef.CommandIndex += "  DokumentZuordnungNr ASC,\r\n";
			dbdef.CommandIndex += "  DokumentNr ASC\r\n";
			dbdef.CommandIndex += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion Dokument

			#region TemporaryScanChangeset

			dbdef = new DBDefinition();
			dbdef.Name = "TemporaryScanChangeset";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n";
			dbdef.CommandCreate += "(\r\n";
			// The key column shares the table's name. Changeset is a bigint, the same width as a
			// timestamp value.
			dbdef.CommandCreate += "\tTemporaryScanChangeset int PRIMARY KEY IDENTITY(1,1),\r\n";
			dbdef.CommandCreate += "\tChangeset bigint,\r\n";
			dbdef.CommandCreate += "\tZeilen int\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion TemporaryScanChangeset

			#region TemporaryCheckDisable

			dbdef = new DBDefinition();
			dbdef.Name = "TemporaryCheckDisable";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE TemporaryCheckDisable\r\n";
			dbdef.CommandCreate += "(\r\n";
			// The single nullable column has no key, so the table accepts duplicate values and
			// NULLs.
			dbdef.CommandCreate += "\tValue int\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion TemporaryCheckDisable

			#region TempLockTable

			dbdef = new DBDefinition();
			dbdef.Name = "TempLockTable(Id";
			dbdef.CommandCreate = "";
			// Unlike the other tables, this one is created with a one-line statement holding a
			// single Id column with no key.
			dbdef.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";
			lstCreates.Add(dbdef);

			#endregion TempLockTable

			#region DatendienstInfo

			dbdef = new DBDefinition();
			dbdef.Name = "DatendienstInfo";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE DatendienstInfo\r\n";
			dbdef.CommandCreate += "(\r\n";
			// Typ, Datum, Quelle and Success must be supplied on every insert. Einspieldatum falls
			// back to the insert time.
			dbdef.CommandCreate += "\tDatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
			dbdef.CommandCreate += "\tTyp int NOT NULL,\r\n";
			dbdef.CommandCreate += "\tDatum datetime NOT NULL,\r\n";
			dbdef.CommandCreate += "\tDateiversion nvarchar(10),\r\n";
			dbdef.CommandCreate += "\tEinspieldatum datetime NOT NULL DEFAULT getdate(),\r\n";
			dbdef.CommandCreate += "\tQuelle int NOT NULL,\r\n";
			dbdef.CommandCreate += "\tSuccess bit NOT NULL,\r\n";
			dbdef.CommandCreate += "\tStatus nvarchar(100)\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion DatendienstInfo

			#region UploadSystem

			dbdef = new DBDefinition();
			dbdef.Name = "UploadSystem";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE UploadSystem\r\n";
			dbdef.CommandCreate += "(\r\n";
			// The key is a bigint identity. ThreadStart and ThreadLastAlive are required with no
			// defaults, and DeleteFlag starts at 0.
			dbdef.CommandCreate += "\tUploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
			dbdef.CommandCreate += "\tThreadStart datetime NOT NULL,\r\n";
			dbdef.CommandCreate += "\tThreadLastAlive datetime NOT NULL,\r\n";
			dbdef.CommandCreate += "\tThreadId nvarchar(50),\r\n";
			dbdef.CommandCreate += "\tNode nvarchar(25),\r\n";
			dbdef.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion UploadSystem

			#region ClientAliveSystem

			dbdef = new DBDefinition();
			dbdef.Name = "ClientAliveSystem";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n";
			dbdef.CommandCreate += "(\r\n";
			// ClientAliveSystem mirrors UploadSystem's layout with client columns, and adds a Scan
			// flag that defaults to 0.
			dbdef.CommandCreate += "\tClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
			dbdef.CommandCreate += "\tClientStart datetime NOT NULL,\r\n";
			dbdef.CommandCreate += "\tClientLastAlive datetime NOT NULL,\r\n";
			dbdef.CommandCreate += "\tClientName nvarchar(50),\r\n";
			dbdef.CommandCreate += "\tNode nvarchar(25),\r\n";
			dbdef.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0,\r\n";
			dbdef.CommandCreate += "\tScan bit NOT NULL DEFAULT 0,\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion ClientAliveSystem

			#region UpdateInfo

			dbdef = new DBDefinition();
			dbdef.Name = "UpdateInfo";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE UpdateInfo\r\n";
			dbdef.CommandCreate += "(\r\n";
			dbdef.CommandCreate += "\tUpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
			// Typ is a fixed-length char(1), so every value is exactly one character. FileId is
			// required and FileInfoVersion is optional.
			dbdef.CommandCreate += "\tFileSize bigint NOT NULL,\r\n";
			dbdef.CommandCreate += "\tFileName nvarchar(100),\r\n";
			dbdef.CommandCreate += "\tLastModifiedDate datetime NOT NULL,\r\n";
			dbdef.CommandCreate += "\tTyp char(1) NOT NULL,\r\n";
			dbdef.CommandCreate += "\tEingespielt BIT NOT NULL DEFAULT 0,\r\n";
			dbdef.CommandCreate += "\tFileId nvarchar(50) NOT NULL,\r\n";
			dbdef.CommandCreate += "\tFileInfoVersion nvarchar(50)\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion UpdateInfo

			#region LoginInfo

			dbdef = new DBDefinition();
			dbdef.Name = "LoginInfo";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE LoginInfo\r\n";
			dbdef.CommandCreate += "(\r\n";
			dbdef.CommandCreate += "\tLoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
			// UserId has no REFERENCES clause, so its values are not checked against
			// Benutzer.BenutzerNr, and it may be NULL.
			dbdef.CommandCreate += "\tUserId int,\r\n";
			dbdef.CommandCreate += "\tLastLoginTime datetime NOT NULL\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion LoginInfo

			#region DownloadInfo

			dbdef = new DBDefinition();
			dbdef.Name = "DownloadInfo";
			dbdef.CommandCreate = "";
			dbdef.CommandCreate += "CREATE TABLE DownloadInfo\r\n";
			dbdef.CommandCreate += "(\r\n";
			dbdef.CommandCreate += "\tDownloadInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
			// Apart from ResultText and FileName, every column here is required with no default,
			// including CheckedTime.
			dbdef.CommandCreate += "\tTyp char(1) NOT NULL,\r\n";
			dbdef.CommandCreate += "\tFileSize bigint NOT NULL,\r\n";
			dbdef.CommandCreate += "\tFileName nvarchar(100),\r\n";
			dbdef.CommandCreate += "\tLastModifiedDate datetime NOT NULL,\r\n";
			dbdef.CommandCreate += "\tCheckedTime datetime NOT NULL,\r\n";
			dbdef.CommandCreate += "\tResultText nvarchar(255)\r\n";
			dbdef.CommandCreate += ")\r\n";
			lstCreates.Add(dbdef);

			#endregion DownloadInfo

            #region ART

		    dbdef = new DBDefinition();
		    dbdef.Name = "[ART]";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE TABLE [ART]\r\n";
            dbdef.CommandCreate += "(\r\n";
            // ART.PZN is an int primary key supplied by the caller; the IDENTITY part sits in an
            // SQL comment, so no numbers are generated. The explicit Latin1_General_CI_AS
            // collation makes comparisons on these varchar columns case-insensitive and
            // accent-sensitive, whatever the database default is.
            dbdef.CommandCreate += "  [PZN] [int] NOT NULL PRIMARY KEY, --IDENTITY(1,1),\r\n";
            dbdef.CommandCreate += "  [Bezeichnung1] [varchar] (28) COLLATE Latin1_General_CI_AS NOT NULL,\r\n";
            dbdef.CommandCreate += "  [Bezeichnung2] [varchar] (28) COLLATE Latin1_General_CI_AS NULL,\r\n";
            dbdef.CommandCreate += "  [Menge] [decimal] (10, 5) NULL,\r\n";
            dbdef.CommandCreate += "  [Einheit] [varchar] (2) COLLATE Latin1_General_CI_AS NULL,\r\n";
            dbdef.CommandCreate += "  [Darreichungsform] [varchar] (3) COLLATE Latin1_General_CI_AS NULL,\r\n";
            dbdef.CommandCreate += "  [Veraenderungsdatum] [date] NULL,\r\n";
            dbdef.CommandCreate += "  [AusserVerkehr] [bit] NOT NULL,\r\n";
            dbdef.CommandCreate += "  [AEP] [int] NOT NULL,\r\n";
            dbdef.CommandCreate += "  [KKP] [int] NOT NULL,\r\n";
            dbdef.CommandCreate += "  [SGAnhang3Kennz] [bit] NOT NULL,\r\n";
            // BezeichnungGesamt is computed on read as Bezeichnung1, a space, the integer part of
            // Menge right-aligned in five characters, a space, and Einheit. For example, 'SALBE',
            // 20.00000 and 'ST' give 'SALBE    20 ST'. A NULL Menge or Einheit makes the whole
            // value NULL, and a quantity of more than five digits keeps only its last five.
            dbdef.CommandCreate += "  [BezeichnungGesamt] AS ((((([Bezeichnung1]+' '))+right('     '+CONVERT([varchar],CONVERT([int],[Menge],(0)),(0)),(5)))+' ')+[Einheit]),\r\n";
            dbdef.CommandCreate += "  [MwSt] [int] NOT NULL,\r\n";
		    // AEP, KKP, MwSt and AVP are required integers here, unlike the decimal amounts in the
		    // coupon tables.
		    dbdef.CommandCreate += "  [AVP] [int] NOT NULL,\r\n";
            // GeloeschtAm is the only nullable date in ART and has no default.
            dbdef.CommandCreate += "  GeloeschtAm datetime NULL\r\n";
            dbdef.CommandCreate += ")\r\n";
            lstCreates.Add(dbdef);

		    #endregion ART

            #region CouponSyncLog

            dbdef = new DBDefinition();
            dbdef.Name = "CouponSyncLog";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE TABLE CouponSyncLog\r\n";
            dbdef.CommandCreate += "(\r\n";
            dbdef.CommandCreate += "  CouponSyncLogId [int] NOT NULL PRIMARY KEY IDENTITY(1,1),\r\n";
            // SyncedAtVersion is a required bigint, and SyncedAt falls back to the insert time.
            dbdef.CommandCreate += "  SyncedAtVersion bigint NOT NULL,\r\n";
            dbdef.CommandCreate += "  SyncedAt datetime NOT NULL default getdate()\r\n";
            dbdef.CommandCreate += ")\r\n";
            lstCreates.Add(dbdef);

            #endregion CouponSyncLog

		}

		#endregion IDBVersionInit member
	}
}
