/*
 * Builds the version 2 database schema as an ordered list of DBDefinition objects appended to
 * lstCreates; this method runs no SQL itself. A table definition sets Name and puts the complete
 * CREATE TABLE text into CommandCreate, built line by line with CRLF endings. Index definitions
 * carry only CommandIndex, and the two version-row statements carry only CommandUpdate, all with
 * no Name. Foreign keys use the short form REFERENCES Table, which binds to that table's primary
 * key, and every referenced table is added to the list before any table that points at it. SQL
 * comments placed inside the strings travel with the command text to the server.
 */
using System.Data.SqlClient;

namespace SelsaVio.DAL
{
    public partial class DBVersion002 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Appends every version 2 definition to lstCreates in a fixed order and returns nothing.
        /// Nothing is read or checked here; each entry only records text and, for tables, a name.
        /// If the list is executed from first to last, the order of the blocks below matters:
        /// moving a table that is named in a REFERENCES clause after its referencing table would
        /// make that CREATE TABLE fail, because the target would not exist yet.
        /// </summary>
        public void InitTables()
        {
            // The same variable is reused for every entry, but each block assigns a fresh
            // DBDefinition before filling it, so definitions already in lstCreates are never
            // changed by later blocks.
            DBDefinition oDefinition = null;

            #region DBVersion
            // **********
            // DBVersion
            // **********
            oDefinition = new DBDefinition();
            // The Name of a table definition matches the table being created, so code handling the
            // list can tell which table an entry belongs to.
            oDefinition.Name = "DBVersion";            
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE DBVersion\r\n";
            oDefinition.CommandCreate += "(\r\n";
            // IDENTITY(1,1) makes the server number the rows itself, starting at 1 and adding 1
            // for each insert; callers never supply this column.
            oDefinition.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            oDefinition.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);            

            oDefinition = new DBDefinition();
            oDefinition.CommandUpdate = "";
            // This entry and the next form a pair. Run in list order, the DELETE first empties
            // DBVersion, so after the INSERT the table holds exactly one row rather than one row
            // per run.
            oDefinition.CommandUpdate += "DELETE FROM DBVersion\r\n";
            lstCreates.Add(oDefinition);

            oDefinition = new DBDefinition();
            oDefinition.CommandUpdate = "";
            // The number 2 is an integer literal going into a VARCHAR column, so the server
            // converts it implicitly and stores the text '2'.
            oDefinition.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES (2) \r\n";
            lstCreates.Add(oDefinition);
            #endregion

            #region ChangesetInformation
            oDefinition = new DBDefinition();
            oDefinition.Name = "ChangesetInformation";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE ChangesetInformation\r\n";
            oDefinition.CommandCreate += "(\r\n";
            // The identity primary key column carries the same name as its table,
            // ChangesetInformation, unlike the ...Nr or ...Id keys used elsewhere in this method.
            oDefinition.CommandCreate += "    ChangesetInformation INT PRIMARY KEY IDENTITY(1,1),\r\n";
            oDefinition.CommandCreate += "    Jahr INT,\r\n";
            oDefinition.CommandCreate += "    PosLastChanged bigint,\r\n";
            oDefinition.CommandCreate += "    BelegLastChanged bigint,\r\n";
            // Every column besides the key is nullable with no default, so an insert may supply
            // any subset of Jahr and the three counters.
            oDefinition.CommandCreate += "    PositionsCount int\r\n";
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);            
            #endregion

            #region Benutzer
            // ********
            // Benutzer
            // ********            
            oDefinition = new DBDefinition();
            oDefinition.Name = "Benutzer";            
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE Benutzer\r\n";
            oDefinition.CommandCreate += "(\r\n";
            // BenutzerName is non-Unicode VARCHAR(20), while the personal name columns below are
            // NVARCHAR, so only the login name is limited to the server's code page.
            oDefinition.CommandCreate += "    BenutzerNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            oDefinition.CommandCreate += "    BenutzerName VARCHAR(20) NOT NULL,\r\n";
            oDefinition.CommandCreate += "    Titel NVARCHAR(50),\r\n";
            oDefinition.CommandCreate += "    Nachname NVARCHAR(50),\r\n";
            oDefinition.CommandCreate += "    Vorname NVARCHAR(50),\r\n";
            oDefinition.CommandCreate += "    Salt NVARCHAR(200),\r\n";
            // Passwort is NOT NULL with no default, so every insert must provide it; Salt is
            // nullable, so a row can be stored without one.
            oDefinition.CommandCreate += "    Passwort NVARCHAR(200) NOT NULL,\r\n";
            oDefinition.CommandCreate += "    IstSuperUser BIT NOT NULL,\r\n";
            // DEFAULT 0 fills the flag whenever an insert leaves the column out, so new users
            // start active without callers naming the column.
            oDefinition.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            // getdate() is evaluated by the server at insert time and gives server local time; the
            // column stays nullable, so an explicit NULL is still accepted.
            oDefinition.CommandCreate += "    AngelegtAm datetime DEFAULT getdate(),\r\n";
            oDefinition.CommandCreate += "    LastLoginWithVersion NVARCHAR(20),\r\n";
            // In SQL Server, timestamp is a synonym for rowversion: an 8-byte binary value the
            // server sets and changes on every insert and update. It holds no date, and it cannot
            // be written by an INSERT or UPDATE.
            oDefinition.CommandCreate += "    LastChanged timestamp\r\n";
            oDefinition.CommandCreate += ")\r\n";
            
            lstCreates.Add(oDefinition);            
            #endregion

            #region Unternehmen
            // ***********
            // Unternehmen
            // ***********
            oDefinition = new DBDefinition();
            oDefinition.Name = "Unternehmen";            
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE Unternehmen\r\n";
            oDefinition.CommandCreate += "(\r\n";
            oDefinition.CommandCreate += "    UnternehmenNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";            
            oDefinition.CommandCreate += "    Bezeichnung NVARCHAR(250) NOT NULL,\r\n";   
            // Bemerkung is NOT NULL with no default, so any insert into Unternehmen must supply a
            // value for it as well as for Bezeichnung.
            oDefinition.CommandCreate += "    Bemerkung NVARCHAR(1000) NOT NULL,\r\n";        
            oDefinition.CommandCreate += "    ZuHanden NVARCHAR(100),\r\n";
            oDefinition.CommandCreate += "    Strasse NVARCHAR(100),\r\n";
            oDefinition.CommandCreate += "    PLZ NVARCHAR(5),\r\n";
            oDefinition.CommandCreate += "    Ort NVARCHAR(100),\r\n";
            oDefinition.CommandCreate += "    Land NVARCHAR(50),\r\n";
            // Blank lines inside the CREATE text only group columns; the server ignores the
            // whitespace.
            oDefinition.CommandCreate += "    \r\n";
            oDefinition.CommandCreate += "    VerrechnungTyp INT NOT NULL DEFAULT 0,\r\n";
            oDefinition.CommandCreate += "    Grosshandelskennung NVARCHAR(5),   \r\n";
            oDefinition.CommandCreate += "    Mail NVARCHAR(100),\r\n";
            oDefinition.CommandCreate += "    \r\n";
            // DEFAULT (0) with parentheses behaves the same as DEFAULT 0; both counters start at
            // zero when an insert omits them.
            oDefinition.CommandCreate += "    ExportStatus INT NOT NULL DEFAULT (0),\r\n";
            oDefinition.CommandCreate += "    ExportZaehler INT NOT NULL DEFAULT (0),\r\n";
            oDefinition.CommandCreate += "    \r\n";            
            oDefinition.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            // DatendienstGuid is nullable and carries no unique constraint, so several companies
            // may share a value or have none.
            oDefinition.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            oDefinition.CommandCreate += "    \r\n";
            oDefinition.CommandCreate += "    LastChanged TimeStamp\r\n";
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);  

            // ***********
            // UnternehmenAP
            // ***********
            oDefinition = new DBDefinition();
            oDefinition.Name = "UnternehmenAP";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE UnternehmenAP\r\n";
            oDefinition.CommandCreate += "(\r\n";
            oDefinition.CommandCreate += "    UnternehmenAPNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // REFERENCES Unternehmen without a column list binds to Unternehmen's primary key,
            // UnternehmenNr. The column is nullable, so a contact can exist without a company.
            // Under the default NO ACTION rule, a company that still has contacts cannot be
            // deleted.
            oDefinition.CommandCreate += "    UnternehmenNr INTEGER REFERENCES Unternehmen,\r\n";            
            oDefinition.CommandCreate += "    Ansprechpartner NVARCHAR(100),\r\n";
            oDefinition.CommandCreate += "    Telefon NVARCHAR(100),\r\n";            
            oDefinition.CommandCreate += "    Mail NVARCHAR(100),\r\n";
            oDefinition.CommandCreate += "    \r\n";
            oDefinition.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            oDefinition.CommandCreate += "    LastChanged TimeStamp\r\n";
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);

            #endregion

            #region Parameter
            // *********
            // Parameter
            // *********            
            oDefinition = new DBDefinition();
            oDefinition.Name = "Parameter";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE Parameter\r\n";
            oDefinition.CommandCreate += "(\r\n";
            oDefinition.CommandCreate += "    ParameterNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // These three address columns are NOT NULL but have defaults, so an insert that names
            // none of them still succeeds.
            oDefinition.CommandCreate += "    Name NVARCHAR(100) NOT NULL DEFAULT '',\r\n";
            oDefinition.CommandCreate += "    Strasse NVARCHAR(60) NOT NULL DEFAULT '',\r\n";
            oDefinition.CommandCreate += "    Ort NVARCHAR(50) NOT NULL DEFAULT '',\r\n";
            oDefinition.CommandCreate += "    Lizenz NVARCHAR(100),\r\n";
            oDefinition.CommandCreate += "    WebserviceURL nvarchar(500),\r\n";
            oDefinition.CommandCreate += "    WebserviceUser nvarchar(50),\r\n";
            oDefinition.CommandCreate += "    WebservicePassword nvarchar(50),\r\n";
            oDefinition.CommandCreate += "    WebserviceIDF nvarchar(50),\r\n";            
            oDefinition.CommandCreate += "    StammURL nvarchar(500),\r\n";
            oDefinition.CommandCreate += "    PVStammURL nvarchar(500),\r\n";
            oDefinition.CommandCreate += "    DisableAutoRotate INT NOT NULL DEFAULT 0,\r\n";
            oDefinition.CommandCreate += "    AVSMandantId INT NOT NULL DEFAULT -1,\r\n";
            // A string default applies only when the insert omits the column; an explicit NULL
            // would be rejected by the NOT NULL.
            oDefinition.CommandCreate += "    AVSTNS nvarchar(50) NOT NULL DEFAULT 'avsprod.world',\r\n";
            oDefinition.CommandCreate += "    WawiTyp INT NOT NULL DEFAULT 0,\r\n";
            // The BIT switches in Parameter are all NOT NULL with defaults, so a freshly inserted
            // settings row always has a defined value for each of them.
            oDefinition.CommandCreate += "    SicherungsstreckeAktiv BIT NOT NULL DEFAULT 0,\r\n";
            oDefinition.CommandCreate += "    SicherungsstreckePfad nvarchar(500),\r\n";
            oDefinition.CommandCreate += "    SicherungsstreckeBenutzer nvarchar(500),\r\n";
            oDefinition.CommandCreate += "    SicherungsstreckeKennwort nvarchar(500),\r\n";
            oDefinition.CommandCreate += "    BackupPath nvarchar(255),\r\n";
            oDefinition.CommandCreate += "    BackupTime datetime,\r\n";
            oDefinition.CommandCreate += "    BackupGenerations int,\r\n";
            // Unlike most flags in this schema, CouponingAktiv and ProduktausloesungAktiv default
            // to 1, so they start switched on.
            oDefinition.CommandCreate += "    CouponingAktiv BIT NOT NULL DEFAULT 1,\r\n";
            oDefinition.CommandCreate += "    ProduktausloesungAktiv BIT NOT NULL DEFAULT 1,\r\n";
            oDefinition.CommandCreate += "    ZentraleInstanz BIT NOT NULL DEFAULT 0,\r\n";
            oDefinition.CommandCreate += "    MailAdresse nvarchar(100),\r\n";
            oDefinition.CommandCreate += "    MailUser nvarchar(100),\r\n";
            oDefinition.CommandCreate += "    MailKennwort nvarchar(500),\r\n";
            oDefinition.CommandCreate += "    MailURL nvarchar(200),\r\n";
            oDefinition.CommandCreate += "    Mailtyp int NOT NULL DEFAULT 0,\r\n";
            oDefinition.CommandCreate += "    PDFDirectory nvarchar(400),\r\n";
            oDefinition.CommandCreate += "    LastChanged TimeStamp\r\n";
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);            
            #endregion

            #region Coupon
            // ******
            // Coupon
            // ******    
            oDefinition = new DBDefinition();
            oDefinition.Name = "CouponInitial";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE CouponInitial\r\n";
            oDefinition.CommandCreate += "(\r\n";
            oDefinition.CommandCreate += "  CouponInitialNr int PRIMARY KEY IDENTITY(1,1),\r\n";            
            // Coupon_DatendienstGuid is NOT NULL but has no REFERENCES clause, so it matches
            // Coupon rows by value only and the server does not check that the value exists.
            oDefinition.CommandCreate += "  Coupon_DatendienstGuid uniqueidentifier NOT NULL,\r\n";
            oDefinition.CommandCreate += "  Ab datetime\r\n";
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);            
        
            oDefinition = new DBDefinition();
            oDefinition.Name = "Coupon";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE Coupon\r\n";
            oDefinition.CommandCreate += "(\r\n";
            oDefinition.CommandCreate += "  CouponNr int PRIMARY KEY IDENTITY(1,1),\r\n";
            oDefinition.CommandCreate += "  DatendienstGuid uniqueidentifier,\r\n";
            oDefinition.CommandCreate += "  PZN nvarchar(8),\r\n";            
            // The text after -- is a T-SQL comment that runs to the end of the line. The \r\n
            // added with each string ends that comment, so the next column is parsed again.
            // Dropping the line ending here would comment out every column that follows on the
            // same line.
            oDefinition.CommandCreate += "  Bezeichnung nvarchar(250), -- Länge in Position kontrollieren!\r\n";
            oDefinition.CommandCreate += "  Bemerkung nvarchar(250),\r\n";
            oDefinition.CommandCreate += "  Beschreibung nvarchar(1000),\r\n";
            oDefinition.CommandCreate += "  Mindestabgabe int NOT NULL DEFAULT (1),\r\n";
            // decimal(10,2) keeps eight digits before the point and two after, so the largest
            // value is 99999999.99, and a value like 12.345 is rounded to 12.35 on store.
            oDefinition.CommandCreate += "  Preisreduktion decimal(10,2),\r\n";
            oDefinition.CommandCreate += "  CouponRefund decimal(10,2),\r\n";
            oDefinition.CommandCreate += "  ArtikelBezeichnung nvarchar(250) NULL,\r\n";
            oDefinition.CommandCreate += "  ArtikelAVP decimal(10,2) NULL,\r\n";

            //Beigabe
            oDefinition.CommandCreate += "  \r\n";
            oDefinition.CommandCreate += "  BeigabePZN nvarchar(8),\r\n";
            oDefinition.CommandCreate += "  BeigabeBezeichnung nvarchar(250),\r\n";
            oDefinition.CommandCreate += "  BeigabeWert decimal(10,2),\r\n";
            oDefinition.CommandCreate += "  BeigabeRefund decimal(10,2),\r\n";
            oDefinition.CommandCreate += "  BeigabeAVP decimal(10,2) NULL,\r\n";
            // decimal(5,2) allows at most 999.99, which holds a percentage such as 19.00 but not
            // values of a thousand or more.
            oDefinition.CommandCreate += "  BeigabeMwSt decimal(5,2),\r\n";

            //Bonus
            oDefinition.CommandCreate += "  \r\n";
            oDefinition.CommandCreate += "  BonusPZN nvarchar(8),\r\n";
            oDefinition.CommandCreate += "  BonusBezeichnung nvarchar(250),\r\n";
            oDefinition.CommandCreate += "  BonusPreis decimal(10,2),\r\n";
            oDefinition.CommandCreate += "  BonusWert decimal(10,2),\r\n";
            oDefinition.CommandCreate += "  BonusRefund decimal(10,2),\r\n";
            oDefinition.CommandCreate += "  BonusAVP DECIMAL(10,2) NULL,\r\n";
            
            oDefinition.CommandCreate += "  \r\n";
            // Initiator and Abwickler are two separate foreign keys into the same Unternehmen
            // table; both are NOT NULL, so a coupon needs two existing companies, which may be the
            // same row. The brackets only quote the names.
            oDefinition.CommandCreate += "  [Initiator] int NOT NULL REFERENCES Unternehmen,\r\n";
            oDefinition.CommandCreate += "  [Abwickler] int NOT NULL REFERENCES Unternehmen,\r\n";
            oDefinition.CommandCreate += "  \r\n";
            // Von, Bis and BisAbrechnung are required while BisKulanz is optional; no CHECK
            // constraint ties the dates to one another, so their order is not enforced by the
            // schema.
            oDefinition.CommandCreate += "  Von datetime NOT NULL,\r\n";
            oDefinition.CommandCreate += "  Bis datetime NOT NULL,\r\n";
            oDefinition.CommandCreate += "  BisKulanz datetime,\r\n";
            oDefinition.CommandCreate += "  BisAbrechnung datetime NOT NULL,\r\n";
            oDefinition.CommandCreate += "  \r\n";
            // MWSt has no default, so inserts must provide it, unlike the BIT flags below, which
            // all start at fixed defaults.
            oDefinition.CommandCreate += "  MWSt decimal(5,2) NOT NULL,\r\n";
            oDefinition.CommandCreate += "  ProduktausloesungApo BIT NOT NULL DEFAULT(1),\r\n";
            oDefinition.CommandCreate += "  Produktausloesung BIT NOT NULL DEFAULT(1),\r\n";
            oDefinition.CommandCreate += "  IstAktivApo BIT NOT NULL DEFAULT(1),\r\n";
            oDefinition.CommandCreate += "  IstDeaktiviertDD BIT NOT NULL DEFAULT(0),\r\n";
            oDefinition.CommandCreate += "  \r\n";
            oDefinition.CommandCreate += "  ExportStatus INT NOT NULL DEFAULT (0),\r\n";
            oDefinition.CommandCreate += "  ExportZaehler INT NOT NULL DEFAULT (0),\r\n";
            oDefinition.CommandCreate += "  \r\n";
            oDefinition.CommandCreate += "  LastChanged TimeStamp\r\n";            
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);

            // CouponInhalt holds child rows of a coupon through CouponNr; the foreign key is
            // nullable, so a row may also be stored with no coupon.
            oDefinition = new DBDefinition();
            oDefinition.Name = "CouponInhalt";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE CouponInhalt\r\n";
            oDefinition.CommandCreate += "(\r\n";
            oDefinition.CommandCreate += "  CouponInhaltNr int PRIMARY KEY IDENTITY(1,1),\r\n";
            oDefinition.CommandCreate += "  DatendienstGuid uniqueidentifier,\r\n";
            oDefinition.CommandCreate += "  PZN nvarchar(8),\r\n";
            oDefinition.CommandCreate += "  Bezeichnung nvarchar(250),\r\n";
            oDefinition.CommandCreate += "  AVP decimal(10,2) NULL,\r\n";
            oDefinition.CommandCreate += "  CouponNr int REFERENCES Coupon,\r\n";
            oDefinition.CommandCreate += "  LastChanged TimeStamp\r\n";
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);

            oDefinition = new DBDefinition();
            oDefinition.Name = "CouponCode";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE CouponCode\r\n";
            oDefinition.CommandCreate += "(\r\n";
            oDefinition.CommandCreate += "  CouponCodeNr int PRIMARY KEY IDENTITY(1,1),\r\n";
            oDefinition.CommandCreate += "  CouponNr int REFERENCES Coupon,\r\n";
            oDefinition.CommandCreate += "  DatendienstGuid uniqueidentifier,\r\n";
            oDefinition.CommandCreate += "  \r\n";
            // Code has no unique constraint, so the schema allows the same code twice, even for
            // the same coupon.
            oDefinition.CommandCreate += "  Code NVARCHAR(50),\r\n";
            oDefinition.CommandCreate += "  Bemerkung NVARCHAR(50),\r\n";

            oDefinition.CommandCreate += "  LastChanged TimeStamp\r\n";
            oDefinition.CommandCreate += ")\r\n";


            // This CREATE TABLE is appended to the same CommandCreate string as CouponCode, so the
            // definition named CouponCode carries the text for both tables and they are sent
            // together as one batch.
            oDefinition.CommandCreate += "CREATE TABLE SicherungsstreckeHistory\r\n";
            oDefinition.CommandCreate += "(\r\n";
            oDefinition.CommandCreate += "  SicherungsstreckeHistoryNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            oDefinition.CommandCreate += "  DBName NVARCHAR(500) NOT NULL,\r\n";
            oDefinition.CommandCreate += "  FromPath NVARCHAR(500) NOT NULL,\r\n";
            oDefinition.CommandCreate += "  ToPath NVARCHAR(500) NOT NULL,\r\n";
            oDefinition.CommandCreate += "  CopyWhen datetime NOT NULL,\r\n";
            oDefinition.CommandCreate += "  CopyStatus integer NOT NULL\r\n";
            oDefinition.CommandCreate += ")\r\n";

            lstCreates.Add(oDefinition);
            #endregion
            
            #region Beleg
            // *****
            // Beleg
            // *****            
            oDefinition = new DBDefinition();
            // Beleg is referenced by Position, BelegConf and DokumentZuordnung, which all appear
            // later in the list.
            oDefinition.Name = "Beleg";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE Beleg\r\n";
            oDefinition.CommandCreate += "(\r\n";
            oDefinition.CommandCreate += "    BelegNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            oDefinition.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            // Jahr and BelegNummer are both required, but no unique constraint covers the pair, so
            // keeping numbers distinct within a year is left to the code that inserts rows.
            oDefinition.CommandCreate += "    BelegNummer INTEGER NOT NULL,\r\n";
            oDefinition.CommandCreate += "    Datum DATETIME NOT NULL,\r\n";
            oDefinition.CommandCreate += "    AbwicklerNr INTEGER REFERENCES Unternehmen,\r\n";
            oDefinition.CommandCreate += "    VerrechnungTyp INTEGER NOT NULL,\r\n";
            oDefinition.CommandCreate += "    \r\n";
            // Lines that start with -- inside the string are sent to the server but commented out.
            // Because each ends with \r\n, only that single line is skipped, and the table is
            // created without those columns.
            oDefinition.CommandCreate += "    --UebertragungenWebservice INTEGER NOT NULL DEFAULT 0,\r\n";
            oDefinition.CommandCreate += "    --StatusLetzteUebertragung INTEGER,\r\n";
            oDefinition.CommandCreate += "    UebertragungenMail INTEGER NOT NULL DEFAULT 0,\r\n";
            oDefinition.CommandCreate += "    AusdruckAnzahl INTEGER NOT NULL DEFAULT 0,\r\n";
            oDefinition.CommandCreate += "    Erledigt BIT NOT NULL DEFAULT 0,\r\n";
            oDefinition.CommandCreate += "    Storniert BIT NOT NULL DEFAULT 0,\r\n";
            oDefinition.CommandCreate += "    \r\n";
            // Sig_Erfasser is a nullable foreign key to Benutzer's primary key BenutzerNr, so a
            // document can be saved without a recording user.
            oDefinition.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            oDefinition.CommandCreate += "    --Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            oDefinition.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            oDefinition.CommandCreate += "    --Sig_Signator_Datum datetime,\r\n";
            oDefinition.CommandCreate += "    LastChanged TIMESTAMP,\r\n";
            oDefinition.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            // Summe is NOT NULL with no default and three decimals; decimal(10,3) reaches at most
            // 9999999.999, so larger totals would fail with an arithmetic overflow on insert.
            oDefinition.CommandCreate += "    Summe decimal(10,3) NOT NULL,\r\n";
            // nvarchar(max) places no practical length limit on this text column, up to the 2 GB
            // large-value limit.
            oDefinition.CommandCreate += "    CouponsNewLine nvarchar(max)\r\n";
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);            
        
            oDefinition = new DBDefinition();
            oDefinition.CommandIndex = "";
            // The index key is Jahr, with BelegNr and LastChanged included, so a query filtering
            // on Jahr and reading only those columns can be answered from the index without
            // touching the table rows.
            oDefinition.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
            lstCreates.Add(oDefinition);            
            #endregion

            #region Position
            // ********
            // Position
            // ********
            oDefinition = new DBDefinition();            
            oDefinition.Name = "Position";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE Position\r\n";
            oDefinition.CommandCreate += "(\r\n";
            oDefinition.CommandCreate += "    PositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            oDefinition.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            // Four foreign keys are declared here, three of them NOT NULL, so a position can only
            // be inserted when its Beleg, Coupon and initiating Unternehmen rows already exist.
            oDefinition.CommandCreate += "    BelegNr INTEGER NOT NULL REFERENCES Beleg,\r\n";            
            oDefinition.CommandCreate += "    CouponNr INTEGER NOT NULL REFERENCES Coupon,\r\n";
            oDefinition.CommandCreate += "    InitiatorNr INTEGER NOT NULL REFERENCES Unternehmen,\r\n";
            oDefinition.CommandCreate += "    PositionsNummer INTEGER NOT NULL,\r\n";
            oDefinition.CommandCreate += "    \r\n";
            oDefinition.CommandCreate += "    DatumVon datetime NOT NULL,\r\n";
            oDefinition.CommandCreate += "    DatumBis datetime NOT NULL,\r\n";
            oDefinition.CommandCreate += "    \r\n";
            // The three hyphens still begin an ordinary -- comment, so the note after them is
            // ignored, and the comma before it keeps the column list going.
            oDefinition.CommandCreate += "    PositionTyp INTEGER NOT NULL, ---Coupon/Beigabe/Bonus\r\n";
            oDefinition.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            oDefinition.CommandCreate += "    Bezeichnung nvarchar(250),\r\n";
            oDefinition.CommandCreate += "    \r\n";
            // Quantity, price and value all use decimal(10,3); the schema stores Verrechnungswert
            // on its own and does not compute it from the other two.
            oDefinition.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL,\r\n";
            oDefinition.CommandCreate += "    Verrechnungspreis DECIMAL(10,3) NOT NULL,\r\n";
            oDefinition.CommandCreate += "    Verrechnungswert DECIMAL(10,3) NOT NULL,\r\n";
            oDefinition.CommandCreate += "    MwSt DECIMAL(5,2) NOT NULL,\r\n";
            oDefinition.CommandCreate += "    \r\n";
            oDefinition.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            oDefinition.CommandCreate += "    --Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            oDefinition.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            oDefinition.CommandCreate += "    --Sig_Signator_Datum datetime,\r\n";
            oDefinition.CommandCreate += "    LastChanged TIMESTAMP,\r\n";
            oDefinition.CommandCreate += "    Storniert BIT NOT NULL DEFAULT 0,\r\n";
            oDefinition.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0\r\n";
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);            
        
            oDefinition = new DBDefinition();            
            oDefinition.CommandIndex = "";
            // Keyed on BelegNr and then PositionNr, so the positions of one document can be found
            // and read in PositionNr order from this index.
            oDefinition.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
            lstCreates.Add(oDefinition);

            oDefinition = new DBDefinition();
            oDefinition.CommandIndex = "";
            // Pairs BelegNr with the rowversion LastChanged, which supports lookups of one
            // document's positions by their change marker.
            oDefinition.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
            lstCreates.Add(oDefinition);

            oDefinition = new DBDefinition();
            oDefinition.CommandIndex = "";
            // A separate single-column index, because JournalNummer is not a leading column in
            // either of the other Position indexes.
            oDefinition.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
            lstCreates.Add(oDefinition);
            #endregion

            #region EinzelPosition
            oDefinition = new DBDefinition();
            oDefinition.Name = "EinzelPosition";            
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE EinzelPosition\r\n";
            oDefinition.CommandCreate += "(\r\n";
            oDefinition.CommandCreate += "    EinzelPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            oDefinition.CommandCreate += "    PositionNr INTEGER NOT NULL REFERENCES Position,\r\n";
            // PositionSubNr is a second, nullable foreign key to Position, so a single-position
            // row may point at two different positions, or at one only.
            oDefinition.CommandCreate += "    PositionSubNr INTEGER REFERENCES Position,\r\n";
            oDefinition.CommandCreate += "    \r\n";

            // neue Spalten
            oDefinition.CommandCreate += "    Wawi_BelegNummer_int integer NOT NULL,\r\n";
            oDefinition.CommandCreate += "    Wawi_PositionsNummer_int integer NOT NULL,\r\n";
            oDefinition.CommandCreate += "    Wawi_Beleg_NumTyp bit NOT NULL,\r\n";
            oDefinition.CommandCreate += "    Wawi_Pos_NumTyp bit NOT NULL,\r\n";
            oDefinition.CommandCreate += "    PZN_int integer NOT NULL,\r\n";
            oDefinition.CommandCreate += "    \r\n";
            // The comment ties this width to PositionDebug.Vorgang, which is also declared
            // nvarchar(50) further down; changing one without the other would let values fit in
            // one table and fail in the other.
            oDefinition.CommandCreate += "    Wawi_BelegNummer_char nvarchar(50), -- Länge wie PositionDebug.Vorgang\r\n";
            oDefinition.CommandCreate += "    Wawi_PositionsNummer_char nvarchar(20),\r\n";
            oDefinition.CommandCreate += "    PZN_char nvarchar(8),\r\n";
            oDefinition.CommandCreate += "    \r\n";
            oDefinition.CommandCreate += "    Typ integer NOT NULL,\r\n";
            oDefinition.CommandCreate += "    Datum datetime NOT NULL,\r\n";    
            // MengeDB and Menge are required, while MengeUebrig is nullable, so the remaining
            // quantity can be left unknown when a row is first written.
            oDefinition.CommandCreate += "    MengeDB DECIMAL(10,3) NOT NULL, -- aus WAWI\r\n";
            oDefinition.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL, -- benutzte Menge\r\n";
            oDefinition.CommandCreate += "    MengeUebrig DECIMAL(10,3) NULL, -- für andere Abrechnungen noch frei\r\n";
            oDefinition.CommandCreate += "    Einzelwert DECIMAL(10,3) NOT NULL,\r\n";            
            oDefinition.CommandCreate += "    CouponCount  decimal(10,3),\r\n";
            oDefinition.CommandCreate += "    BonusCount decimal(10,3),\r\n";
            oDefinition.CommandCreate += "    BeigabeCount decimal(10,3),\r\n";
            oDefinition.CommandCreate += "    ProduktCount decimal(10,3),\r\n";
            // Andrucken, Storniert and ReorgFlag all default to 0, so a new row starts as not
            // printed, not cancelled and not flagged unless the insert says otherwise.
            oDefinition.CommandCreate += "    Andrucken bit NOT NULL DEFAULT 0,\r\n";
            oDefinition.CommandCreate += "    Storniert BIT NOT NULL DEFAULT 0,\r\n";
            oDefinition.CommandCreate += "    \r\n";
            oDefinition.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            oDefinition.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);   
           
            oDefinition = new DBDefinition();
            oDefinition.CommandIndex = "";            
            // This is a filtered index: it contains only rows matching its WHERE clause. The
            // optimizer uses it only for queries whose predicate implies Storniert = 0, so
            // cancelled rows are never found through it. Writes to a table with a filtered index
            // require ANSI_NULLS and QUOTED_IDENTIFIER to be ON in the writing session.
            oDefinition.CommandIndex += "CREATE NONCLUSTERED INDEX indEinzelPosition_RestMenge ON EinzelPosition\r\n";
            oDefinition.CommandIndex += "(\r\n";
            // The two bit columns lead the key, so lookups that fix both flags and then the
            // numeric or character references can seek directly into the matching range.
            oDefinition.CommandIndex += "  Wawi_Beleg_NumTyp,\r\n";
            oDefinition.CommandIndex += "  Wawi_Pos_NumTyp,\r\n";
            oDefinition.CommandIndex += "  Wawi_BelegNummer_int,\r\n";
            oDefinition.CommandIndex += "  Wawi_PositionsNummer_int,\r\n";
            oDefinition.CommandIndex += "  Wawi_BelegNummer_char,\r\n";
            oDefinition.CommandIndex += "  Wawi_PositionsNummer_char\r\n";
            oDefinition.CommandIndex += ")\r\n";
            oDefinition.CommandIndex += "WHERE Storniert = 0\r\n";                        
            lstCreates.Add(oDefinition);            
            #endregion

            oDefinition = new DBDefinition();            
            lstCreates.Add(oDefinition);
            
            #region PositionDebug
            // *************
            // PositionDebug
            // ************* 
            oDefinition = new DBDefinition();
            // Every PositionDebug row must point at an existing Position through the NOT NULL
            // foreign key.
            oDefinition.Name = "PositionDebug";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE PositionDebug\r\n";
            oDefinition.CommandCreate += "(\r\n";
            oDefinition.CommandCreate += "    PositionDebugNr INT IDENTITY(1,1) PRIMARY KEY,\r\n";
            oDefinition.CommandCreate += "    PositionNr INT NOT NULL REFERENCES Position,\r\n";
            oDefinition.CommandCreate += "    Flag int,\r\n";
            // Vorgang has the same nvarchar(50) width as EinzelPosition.Wawi_BelegNummer_char, so
            // a value copied between the two columns always fits.
            oDefinition.CommandCreate += "    Vorgang nvarchar(50), -- Länge wie EinzelPosition.Wawi_BelegNummer_char\r\n";
            oDefinition.CommandCreate += "    TextInfo nvarchar(max)\r\n";
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);            
            #endregion

            #region BelegConf
            // **********
            // BelegConf
            // ********** 
            oDefinition = new DBDefinition();
            // BelegConf rows link to Beleg through a nullable foreign key, so a row can also exist
            // without a document.
            oDefinition.Name = "BelegConf";
            oDefinition.CommandCreate = "";            
            oDefinition.CommandCreate += "CREATE TABLE BelegConf\r\n";
            oDefinition.CommandCreate += "(\r\n";
            // Tabs inside these strings are only whitespace to the server and have no effect on
            // the table.
            oDefinition.CommandCreate += "	BelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            oDefinition.CommandCreate += "	BelegNr INT REFERENCES Beleg, \r\n";            
            oDefinition.CommandCreate += "	\r\n";
            // BuchungsDatum is NOT NULL but defaults to the server time, so inserts may omit it.
            oDefinition.CommandCreate += "	BuchungsDatum datetime NOT NULL default getdate(),\r\n";            
            oDefinition.CommandCreate += "	ConfDatum datetime,\r\n";
            oDefinition.CommandCreate += "	ConfStatus INT NOT NULL DEFAULT 0,\r\n";
            oDefinition.CommandCreate += "	CustomerId NVARCHAR(20),\r\n";
            oDefinition.CommandCreate += "	DeliveryNumber NVARCHAR(20),\r\n";
            oDefinition.CommandCreate += "	WarehouseJobNumber NVARCHAR(20),\r\n";
            oDefinition.CommandCreate += "	AllPositionsOk BIT,\r\n";
            // UploadSystemId is bigint like UploadSystem's key, but no REFERENCES clause links the
            // two tables, so the server does not check that the value exists there.
            oDefinition.CommandCreate += "	UploadSystemId bigint,\r\n";
            // The retry counter and both attempt times are nullable with no default, so a new row
            // holds NULL until a value is written.
            oDefinition.CommandCreate += "	UploadTries int,\r\n";
            oDefinition.CommandCreate += "	FirstTry datetime,\r\n";
            oDefinition.CommandCreate += "	LastTry datetime,\r\n";
            oDefinition.CommandCreate += "	LastChanged timestamp\r\n";
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);            
            #endregion

            #region Protokoll
            // **********
            // Protokoll
            // **********
            oDefinition = new DBDefinition();
            // Protokoll stores one row per event, numbered by the identity key.
            oDefinition.Name = "Protokoll";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE Protokoll\r\n";
            oDefinition.CommandCreate += "(\r\n";
            oDefinition.CommandCreate += "    ProtokollNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            oDefinition.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";        
            oDefinition.CommandCreate += "    Detailtext NVARCHAR(MAX),\r\n";
            oDefinition.CommandCreate += "    Node NVARCHAR(16),\r\n";         
            // The constraint and the explicit NULL can appear in either order within a column
            // definition; the column stays optional, so events without a user are allowed.
            oDefinition.CommandCreate += "    BenutzerNr INT REFERENCES Benutzer NULL,\r\n";
            oDefinition.CommandCreate += "    MaxGANr INT,\r\n";
            oDefinition.CommandCreate += "    MaxPosNr INT,\r\n";
            oDefinition.CommandCreate += "    Typ INTEGER\r\n";
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);            
            #endregion

            #region DokumentZuordnung
            // ******************
            // DokumentZuordnung
            // ******************
            oDefinition = new DBDefinition();
            oDefinition.Name = "DokumentZuordnung";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE DokumentZuordnung\r\n";
            oDefinition.CommandCreate += "(\r\n";
            oDefinition.CommandCreate += "    DokumentZuordnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // IstQueue and What are NOT NULL with no default, so every insert into
            // DokumentZuordnung must set both.
            oDefinition.CommandCreate += "    IstQueue BIT NOT NULL,\r\n";
            oDefinition.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            oDefinition.CommandCreate += "    What INT NOT NULL,\r\n";
            oDefinition.CommandCreate += "    BelegNr INT REFERENCES Beleg\r\n";            
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);            
            #endregion

            #region DokumentDBInfo
            // ****
            // DokumentDBInfo
            // ****
            oDefinition = new DBDefinition();
            oDefinition.Name = "DokumentDBInfo";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE DokumentDBInfo\r\n";
            oDefinition.CommandCreate += "(\r\n";
            oDefinition.CommandCreate += "    DokumentDBInfoNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            oDefinition.CommandCreate += "    Created DATETIME NOT NULL,\r\n";
            oDefinition.CommandCreate += "    DBGuid uniqueidentifier NOT NULL,\r\n";
            oDefinition.CommandCreate += "    Name nvarchar(100) NOT NULL,\r\n";            
            // DBVersion starts at 100 when an insert leaves it out; the schema gives no meaning to
            // that number.
            oDefinition.CommandCreate += "    DBVersion INT NOT NULL DEFAULT 100\r\n";            
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);            
            #endregion

            #region Dokument
            // ********
            // Dokument
            // ********
            oDefinition = new DBDefinition();
            oDefinition.Name = "Dokument";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE Dokument\r\n";
            oDefinition.CommandCreate += "(\r\n";
            oDefinition.CommandCreate += "    DokumentNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Both DokumentZuordnungNr and DokumentDBInfoNr are required foreign keys, so a
            // Dokument row needs an existing assignment and an existing DB info row.
            oDefinition.CommandCreate += "    DokumentZuordnungNr INT NOT NULL REFERENCES DokumentZuordnung,\r\n";
            oDefinition.CommandCreate += "    SortIndex INT NOT NULL DEFAULT 0,\r\n";
            oDefinition.CommandCreate += "    Typ NVARCHAR(5) NOT NULL,\r\n";
            oDefinition.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            oDefinition.CommandCreate += "    Seiten int NOT NULL,\r\n";
            oDefinition.CommandCreate += "    Rotation int NOT NULL DEFAULT 0,\r\n";
            oDefinition.CommandCreate += "    IstGeloescht BIT NOT NULL DEFAULT 0,\r\n";
            oDefinition.CommandCreate += "    IstDemo BIT NOT NULL DEFAULT 0,\r\n";
            oDefinition.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            // The commented-out Daten column means this table holds no document bytes;
            // DokumentdatenId is a required integer with no foreign key, so the server does not
            // check what it points to.
            oDefinition.CommandCreate += "    --Daten VARBINARY(MAX) NOT NULL,\r\n";
            oDefinition.CommandCreate += "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n";
            oDefinition.CommandCreate += "    DokumentdatenId INT NOT NULL\r\n";
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);            
        
            oDefinition = new DBDefinition();
            oDefinition.CommandIndex = "";
            // Keyed on DokumentZuordnungNr and then DokumentNr, both ascending, so the documents
            // of one assignment can be read in DokumentNr order from the index.
            oDefinition.CommandIndex += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n";
		    oDefinition.CommandIndex += "(\r\n";
			oDefinition.CommandIndex += "  DokumentZuordnungNr ASC,\r\n";
			oDefinition.CommandIndex += "  DokumentNr ASC\r\n";
			oDefinition.CommandIndex += ")\r\n";
            lstCreates.Add(oDefinition);            
            #endregion

            #region TemporaryScanChangeset
            // ********
            // TemporaryScanChangeset
            // ********
            oDefinition = new DBDefinition();
            oDefinition.Name = "TemporaryScanChangeset";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n";
            oDefinition.CommandCreate += "(\r\n";
            // As with ChangesetInformation, the identity primary key column shares its table's
            // name.
            oDefinition.CommandCreate += "	TemporaryScanChangeset int PRIMARY KEY IDENTITY(1,1),\r\n";
            oDefinition.CommandCreate += "	Changeset bigint,\r\n";
            oDefinition.CommandCreate += "	Zeilen int\r\n";
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);            
            #endregion

            #region TemporaryCheckDisable
            // ********
            // TemporaryCheckDisable
            // ********
            oDefinition = new DBDefinition();
            // This table has a single nullable int column and no primary key, so it is stored as a
            // heap and can hold any number of rows, duplicates included.
            oDefinition.Name = "TemporaryCheckDisable";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE TemporaryCheckDisable\r\n";
            oDefinition.CommandCreate += "(\r\n";
            oDefinition.CommandCreate += "	Value int\r\n";
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);            
            #endregion

            #region TempLockTable
            // ********
            // TempLockTable
            // ********
            oDefinition = new DBDefinition();
            oDefinition.Name = "TempLockTable(Id";
            oDefinition.CommandCreate = "";
            // Here the whole CREATE statement sits on one line: a single nullable INT column with
            // no key.
            oDefinition.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";
            lstCreates.Add(oDefinition);            
            #endregion

            #region Datendienstinfo
            // ********
            // Datendienstinfo
            // ********
            oDefinition = new DBDefinition();
            oDefinition.Name = "DatendienstInfo";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE DatendienstInfo\r\n";
            oDefinition.CommandCreate += "(\r\n";
            oDefinition.CommandCreate += "	DatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            oDefinition.CommandCreate += "	Typ int NOT NULL,\r\n";
            oDefinition.CommandCreate += "	Datum datetime NOT NULL,\r\n";
            oDefinition.CommandCreate += "	Dateiversion nvarchar(10),\r\n";
            // Einspieldatum is filled by the server at insert time when omitted, while Datum must
            // be supplied by the caller.
            oDefinition.CommandCreate += "	Einspieldatum datetime NOT NULL DEFAULT getdate(),\r\n";
            oDefinition.CommandCreate += "	Quelle int NOT NULL,\r\n";
            oDefinition.CommandCreate += "	Success bit NOT NULL,\r\n";
            oDefinition.CommandCreate += "	Status nvarchar(100)\r\n";
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);            
            #endregion

            #region UploadSystem
            oDefinition = new DBDefinition();
            oDefinition.Name = "UploadSystem";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE UploadSystem\r\n";
            oDefinition.CommandCreate += "(\r\n";
            // The bigint identity key gives a far larger range than the int keys used in most
            // other tables.
            oDefinition.CommandCreate += "	UploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";            
            // ThreadStart and ThreadLastAlive are NOT NULL with no default, so every insert must
            // pass both times.
            oDefinition.CommandCreate += "	ThreadStart datetime NOT NULL,\r\n";
            oDefinition.CommandCreate += "	ThreadLastAlive datetime NOT NULL,\r\n";
            oDefinition.CommandCreate += "	ThreadId nvarchar(50),\r\n";
            oDefinition.CommandCreate += "	Node nvarchar(25),\r\n";
            oDefinition.CommandCreate += "	DeleteFlag bit NOT NULL DEFAULT 0\r\n";
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);            
            #endregion

            #region ClientAliveSystem
            oDefinition = new DBDefinition();
            oDefinition.Name = "ClientAliveSystem";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n";
            oDefinition.CommandCreate += "(\r\n";
            oDefinition.CommandCreate += "	ClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            // As in UploadSystem, both time columns are NOT NULL without defaults, while
            // DeleteFlag and Scan default to 0.
            oDefinition.CommandCreate += "	ClientStart datetime NOT NULL,\r\n";
            oDefinition.CommandCreate += "	ClientLastAlive datetime NOT NULL,\r\n";
            oDefinition.CommandCreate += "	ClientName nvarchar(50),\r\n";
            oDefinition.CommandCreate += "	Node nvarchar(25),\r\n";
            oDefinition.CommandCreate += "	DeleteFlag bit NOT NULL DEFAULT 0,\r\n";
            oDefinition.CommandCreate += "	Scan bit NOT NULL DEFAULT 0,\r\n";
            oDefinition.CommandCreate += ")\r\n";

            lstCreates.Add(oDefinition);            
            #endregion

            #region UpdateInfo
            oDefinition = new DBDefinition();
            oDefinition.Name = "UpdateInfo";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE UpdateInfo\r\n";
            oDefinition.CommandCreate += "(\r\n";
            oDefinition.CommandCreate += "	UpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            oDefinition.CommandCreate += "	FileSize bigint NOT NULL,\r\n";
            oDefinition.CommandCreate += "	FileName nvarchar(100),\r\n";
            oDefinition.CommandCreate += "	LastModifiedDate datetime NOT NULL,\r\n";
            // char(1) is fixed length, so Typ always holds exactly one character, and a longer
            // value is rejected.
            oDefinition.CommandCreate += "	Typ char(1) NOT NULL,\r\n";
            oDefinition.CommandCreate += "	Eingespielt BIT NOT NULL DEFAULT 0,\r\n";
            // FileId is required, while FileName and FileInfoVersion may be NULL.
            oDefinition.CommandCreate += "	FileId nvarchar(50) NOT NULL,\r\n";
            oDefinition.CommandCreate += "	FileInfoVersion nvarchar(50)\r\n";
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);
            #endregion

            #region Login
            oDefinition = new DBDefinition();
            oDefinition.Name = "LoginInfo";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE LoginInfo\r\n";
            oDefinition.CommandCreate += "(\r\n";
            oDefinition.CommandCreate += "	LoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            // UserId has no REFERENCES clause, so unlike Protokoll.BenutzerNr it is not checked
            // against Benutzer.
            oDefinition.CommandCreate += "	UserId int,\r\n";
            oDefinition.CommandCreate += "	LastLoginTime datetime NOT NULL\r\n";
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);
            #endregion

            #region Download
            oDefinition = new DBDefinition();
            oDefinition.Name = "DownloadInfo";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE DownloadInfo\r\n";
            oDefinition.CommandCreate += "(\r\n";
            oDefinition.CommandCreate += "	DownloadInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            // Typ is char(1), as in UpdateInfo, and FileSize, LastModifiedDate and CheckedTime are
            // required.
            oDefinition.CommandCreate += "	Typ char(1) NOT NULL,\r\n";
            oDefinition.CommandCreate += "	FileSize bigint NOT NULL,\r\n";
            oDefinition.CommandCreate += "	FileName nvarchar(100),\r\n";
            oDefinition.CommandCreate += "	LastModifiedDate datetime NOT NULL,\r\n";
            oDefinition.CommandCreate += "	CheckedTime datetime NOT NULL,\r\n";
            oDefinition.CommandCreate += "	ResultText nvarchar(255)\r\n";
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);
            #endregion

            #region Art
            oDefinition = new DBDefinition();
            // Here the Name keeps the square brackets used in the CREATE text, unlike the
            // unbracketed names of the other definitions.
            oDefinition.Name = "[ART]";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE [ART]\r\n";
            oDefinition.CommandCreate += "(\r\n";
            // PZN is the primary key but not an identity, since the IDENTITY part sits after --,
            // so callers must supply the value. The comma before -- still ends the column
            // definition.
            oDefinition.CommandCreate += "  [PZN] [int] NOT NULL PRIMARY KEY, --IDENTITY(1,1),\r\n";
            // The explicit collation Latin1_General_CI_AS makes comparisons case-insensitive and
            // accent-sensitive; varchar is non-Unicode and holds at most 28 characters here.
            oDefinition.CommandCreate += "  [Bezeichnung1] [varchar] (28) COLLATE Latin1_General_CI_AS NOT NULL,\r\n";
            oDefinition.CommandCreate += "  [Bezeichnung2] [varchar] (28) COLLATE Latin1_General_CI_AS NULL,\r\n";
            oDefinition.CommandCreate += "  [Menge] [decimal] (10, 5) NULL,\r\n";
            oDefinition.CommandCreate += "  [Einheit] [varchar] (2) COLLATE Latin1_General_CI_AS NULL,\r\n";
            oDefinition.CommandCreate += "  [Darreichungsform] [varchar] (3) COLLATE Latin1_General_CI_AS NULL,\r\n";
            oDefinition.CommandCreate += "  [Veraenderungsdatum] [date] NULL,\r\n";
            oDefinition.CommandCreate += "  [AusserVerkehr] [bit] NOT NULL,\r\n";
            oDefinition.CommandCreate += "  [AEP] [int] NOT NULL,\r\n";
            oDefinition.CommandCreate += "  [KKP] [int] NOT NULL,\r\n";
            oDefinition.CommandCreate += "  [SGAnhang3Kennz] [bit] NOT NULL,\r\n";
            // A computed column built from Bezeichnung1, Menge and Einheit. Menge becomes int by
            // truncation, then is right-aligned to five characters. For 'ABC', Menge 20.5 and
            // Einheit 'ST': 20 becomes '20', right('     20',5) gives '   20', and the result is
            // 'ABC    20 ST'. Menge is decimal(10,5), so its integer part has at most five digits
            // and is never cut. With the default CONCAT_NULL_YIELDS_NULL setting, a NULL Menge or
            // Einheit makes the whole value NULL.
            oDefinition.CommandCreate += "  [BezeichnungGesamt] AS ((((([Bezeichnung1]+' '))+right('     '+CONVERT([varchar],CONVERT([int],[Menge],(0)),(0)),(5)))+' ')+[Einheit]),\r\n";
            // MwSt, AVP, AEP and KKP are int NOT NULL with no defaults, so each insert must
            // provide them.
            oDefinition.CommandCreate += "  [MwSt] [int] NOT NULL,\r\n";
            oDefinition.CommandCreate += "  [AVP] [int] NOT NULL,\r\n";
            // GeloeschtAm is nullable, so a NULL value marks an article with no deletion time
            // recorded.
            oDefinition.CommandCreate += "  GeloeschtAm datetime NULL\r\n";
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);
            #endregion

            #region CouponSyncLog
            oDefinition = new DBDefinition();
            oDefinition.Name = "CouponSyncLog";
            oDefinition.CommandCreate = "";
            oDefinition.CommandCreate += "CREATE TABLE CouponSyncLog\r\n";
            oDefinition.CommandCreate += "(\r\n";
            oDefinition.CommandCreate += "  CouponSyncLogId [int] NOT NULL PRIMARY KEY IDENTITY(1,1),\r\n";
            // SyncedAtVersion must be supplied, while SyncedAt takes the server time when omitted.
            oDefinition.CommandCreate += "  SyncedAtVersion bigint NOT NULL,\r\n";
            oDefinition.CommandCreate += "  SyncedAt datetime NOT NULL default getdate()\r\n";
            oDefinition.CommandCreate += ")\r\n";
            lstCreates.Add(oDefinition);
            #endregion

        }
    }
}
