/*
 * Builds the SQL Server schema for database version 5 as an ordered list of DBDefinition entries
 * in lstCreates, without running any SQL itself. Each table becomes one entry holding its Name and
 * its CREATE TABLE text in CommandCreate. Each index is a separate unnamed entry with
 * CommandIndex, added right after its table. The two statements that reset the version row are
 * unnamed CommandUpdate entries. The list places every table named in a REFERENCES clause before
 * the tables that point at it, so running the entries from first to last never meets a foreign key
 * whose target table comes later. All SQL here is fixed text, so every call builds the same list.
 */
using System.Data.SqlClient;

namespace SelsaVio.DAL
{
    public partial class DBVersion005 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Every definition is created, filled and added in one block, and nothing is removed or
        /// reordered afterwards, so the position of a block in this method is its position in
        /// lstCreates. A new table that references another table must therefore be added below that
        /// table's block, and a new index below its table's block.
        /// </summary>
        public void InitTables()
        {
            // def is reused as a cursor. Each block below assigns a new DBDefinition before
            // setting properties and adding it, so no two list entries share an instance. Setting
            // a property on def without that preceding new would change the entry that was already
            // added.
            DBDefinition def = null;

            def = new DBDefinition();
            def.Name = "DBVersion";
            // += appends to whatever the fresh definition holds; in C# concatenating a string onto
            // null yields the string itself, so CommandCreate ends up as exactly this SQL either
            // way. The table holds an identity key plus the version number as text of up to 100
            // characters.
            def.CommandCreate += "CREATE TABLE DBVersion\r\n" +
                                "(\r\n" +
                                "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n" +
                                "  Versionsnummer VARCHAR(100) NOT NULL,\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);

            // The version row is replaced rather than updated. This unnamed entry empties
            // DBVersion, and the next entry inserts the current number, so when both run in list
            // order the table holds a single row afterwards. Without the DELETE, each run would
            // add another row.
            def = new DBDefinition();
            def.CommandUpdate += "DELETE FROM DBVersion\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            // The integer literal 5 goes into a VARCHAR column; SQL Server converts it implicitly
            // and stores the text '5'.
            def.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES (5) \r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "ChangesetInformation";
            // A per-year row with two bigint values and a count, all nullable. The key column
            // carries the table's own name.
            def.CommandCreate += "CREATE TABLE ChangesetInformation\r\n" +
                                "(\r\n" +
                                "    ChangesetInformation INT PRIMARY KEY IDENTITY(1,1),\r\n" +
                                "    Jahr INT,\r\n" +
                                "    PosLastChanged bigint,\r\n" +
                                "    BelegLastChanged bigint,\r\n" +
                                "    PositionsCount int\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "Benutzer";
            // BenutzerName, Passwort and IstSuperUser are NOT NULL without defaults, so every
            // insert must supply them. istDeaktiviert defaults to 0 and AngelegtAm to the server
            // time at insert. LastChanged is a SQL Server timestamp (rowversion) column: the
            // server sets it on insert and changes it on every update of the row, and it cannot be
            // written directly.
            def.CommandCreate += "CREATE TABLE Benutzer\r\n" +
                                "(\r\n" +
                                "    BenutzerNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n" +
                                "    BenutzerName VARCHAR(20) NOT NULL,\r\n" +
                                "    Titel NVARCHAR(50),\r\n" +
                                "    Nachname NVARCHAR(50),\r\n" +
                                "    Vorname NVARCHAR(50),\r\n" +
                                "    Salt NVARCHAR(200),\r\n" +
                                "    Passwort NVARCHAR(200) NOT NULL,\r\n" +
                                "    IstSuperUser BIT NOT NULL,\r\n" +
                                "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n" +
                                "    AngelegtAm datetime DEFAULT getdate(),\r\n" +
                                "    LastLoginWithVersion NVARCHAR(20),\r\n" +
                                "    LastChanged timestamp\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "Unternehmen";
            // Bezeichnung and Bemerkung are both NOT NULL without defaults, so an insert with no
            // remark must pass an empty string rather than leave the column out. PLZ holds at most
            // five characters. UnternehmenAP, Aktion, Coupon, Beleg and Position all reference
            // this table, so its entry must come before theirs.
            def.CommandCreate += "CREATE TABLE Unternehmen\r\n" +
                                "(\r\n" +
                                "    UnternehmenNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n" +
                                "    Bezeichnung NVARCHAR(250) NOT NULL,\r\n" +
                                "    Bemerkung NVARCHAR(1000) NOT NULL,\r\n" +
                                "    ZuHanden NVARCHAR(100),\r\n" +
                                "    Strasse NVARCHAR(100),\r\n" +
                                "    PLZ NVARCHAR(5),\r\n" +
                                "    Ort NVARCHAR(100),\r\n" +
                                "    Land NVARCHAR(50),\r\n" +
                                "    \r\n" +
                                "    VerrechnungTyp INT NOT NULL DEFAULT 0,\r\n" +
                                "    Grosshandelskennung NVARCHAR(5),   \r\n" +
                                "    Mail NVARCHAR(100),\r\n" +
                                "    \r\n" +
                                "    ExportStatus INT NOT NULL DEFAULT (0),\r\n" +
                                "    ExportZaehler INT NOT NULL DEFAULT (0),\r\n" +
                                "    \r\n" +
                                "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n" +
                                "    DatendienstGuid uniqueidentifier,\r\n" +
                                "    \r\n" +
                                "    LastChanged TimeStamp\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "UnternehmenAP";
            // UnternehmenNr is nullable, so contact rows may exist without a company. When it is
            // set, it must match an existing Unternehmen key, because a REFERENCES clause without
            // a column list points at the referenced table's primary key.
            def.CommandCreate += "CREATE TABLE UnternehmenAP\r\n" +
                                "(\r\n" +
                                "    UnternehmenAPNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n" +
                                "    UnternehmenNr INTEGER REFERENCES Unternehmen,\r\n" +
                                "    Ansprechpartner NVARCHAR(100),\r\n" +
                                "    Telefon NVARCHAR(100),\r\n" +
                                "    Mail NVARCHAR(100),\r\n" +
                                "    \r\n" +
                                "    DatendienstGuid uniqueidentifier,\r\n" +
                                "    LastChanged TimeStamp\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "Aktion";
            // Von, Bis and BisAbrechnung are required, while BisKulanz is optional. No CHECK
            // constraint relates the dates, so the schema accepts them in any order. The four BIT
            // flags default to 1, 1, 1 and 0 in the order written, so a plain insert that leaves
            // them out gets those values.
            def.CommandCreate += "CREATE TABLE Aktion\r\n" +
                                "(\r\n" +
                                "    AktionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n" +
                                "    AbwicklerNr INTEGER REFERENCES Unternehmen,\r\n" +
                                "    Bezeichnung NVARCHAR(100),\r\n" +
                                "    Beschreibung nvarchar(1000),\r\n" +
                                "        \r\n" +
                                "    Von datetime NOT NULL,\r\n" +
                                "    Bis datetime NOT NULL,\r\n" +
                                "    BisKulanz datetime,\r\n" +
                                "    BisAbrechnung datetime NOT NULL,\r\n" +
                                "    \r\n" +
                                "    ExportStatus INT NOT NULL DEFAULT (0),\r\n" +
                                "    ExportZaehler INT NOT NULL DEFAULT (0),\r\n" +
                                "    \r\n" +
                                "    ProduktausloesungApo BIT NOT NULL DEFAULT(1),\r\n" +
                                "    Produktausloesung BIT NOT NULL DEFAULT(1),\r\n" +
                                "    IstAktivApo BIT NOT NULL DEFAULT(1),\r\n" +
                                "    IstDeaktiviertDD BIT NOT NULL DEFAULT(0),\r\n" +
                                "    \r\n" +
                                "    DatendienstGuid uniqueidentifier,\r\n" +
                                "    LastChanged TimeStamp\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "Parameter";
            // Almost every column is nullable or has a default. Automatik is the only NOT NULL
            // column without a default, so every insert must set it. AVSMandantId defaults to -1
            // and StartBelegNr to 1. Name, Strasse and Ort default to empty strings, not NULL.
            def.CommandCreate += "CREATE TABLE Parameter\r\n" +
                                "(\r\n" +
                                "    ParameterNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n" +
                                "    Name NVARCHAR(100) NOT NULL DEFAULT '',\r\n" +
                                "    Strasse NVARCHAR(60) NOT NULL DEFAULT '',\r\n" +
                                "    Ort NVARCHAR(50) NOT NULL DEFAULT '',\r\n" +
                                "    Lizenz NVARCHAR(100),\r\n" +
                                "    WebserviceURL nvarchar(500),\r\n" +
                                "    WebserviceUser nvarchar(50),\r\n" +
                                "    WebservicePassword nvarchar(50),\r\n" +
                                "    WebserviceIDF nvarchar(50),\r\n" +
                                "    StammURL nvarchar(500),\r\n" +
                                "    PVStammURL nvarchar(500),\r\n" +
                                "    DisableAutoRotate INT NOT NULL DEFAULT 0,\r\n" +
                                "    AVSMandantId INT NOT NULL DEFAULT -1,\r\n" +
                                "    AVSTNS nvarchar(50) NOT NULL DEFAULT 'avsprod.world',\r\n" +
                                "    WawiTyp INT NOT NULL DEFAULT 0,\r\n" +
                                "    SicherungsstreckeAktiv BIT NOT NULL DEFAULT 0,\r\n" +
                                "    SicherungsstreckePfad nvarchar(500),\r\n" +
                                "    SicherungsstreckeBenutzer nvarchar(500),\r\n" +
                                "    SicherungsstreckeKennwort nvarchar(500),\r\n" +
                                "    BackupPath nvarchar(255),\r\n" +
                                "    BackupTime datetime,\r\n" +
                                "    BackupGenerations int,\r\n" +
                                "    CouponingAktiv BIT NOT NULL DEFAULT 1,\r\n" +
                                "    ProduktausloesungAktiv BIT NOT NULL DEFAULT 1,\r\n" +
                                "    ZentraleInstanz BIT NOT NULL DEFAULT 0,\r\n" +
                                "    MailAdresse nvarchar(100),\r\n" +
                                "    MailUser nvarchar(100),\r\n" +
                                "    MailKennwort nvarchar(500),\r\n" +
                                "    MailURL nvarchar(200),\r\n" +
                                "    Mailtyp int NOT NULL DEFAULT 0,\r\n" +
                                "    PDFDirectory nvarchar(400),\r\n" +
                                "    StartBelegNr int NOT NULL DEFAULT 1,\r\n" +
                                "    Automatik BIT NOT NULL,\r\n" +
                                "    LastChanged TimeStamp\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "CouponInitial";
            // Coupon_DatendienstGuid is required but has no foreign key. It relates to Coupon only
            // by value, and Coupon.DatendienstGuid is neither unique nor required.
            def.CommandCreate += "CREATE TABLE CouponInitial\r\n" +
                                "(\r\n" +
                                "  CouponInitialNr int PRIMARY KEY IDENTITY(1,1),\r\n" +
                                "  Coupon_DatendienstGuid uniqueidentifier NOT NULL,\r\n" +
                                "  Ab datetime\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);


            def = new DBDefinition();
            def.Name = "Coupon";
            // The coupon, Beigabe and Bonus column groups share the same shape of PZN, text and
            // amounts. decimal(10,2) holds values up to 99999999.99 and decimal(5,2) up to 999.99.
            // Initiator and Abwickler must name existing Unternehmen rows. The \r\n ending each
            // fragment also ends any inline "--" SQL comment, so the next column is still parsed.
            // Brackets quote names: [Aktion] is a column that shares its name with the table it
            // references.
            def.CommandCreate += "CREATE TABLE Coupon\r\n" +
                                "(\r\n" +
                                "  CouponNr int PRIMARY KEY IDENTITY(1,1),\r\n" +
                                "  DatendienstGuid uniqueidentifier,\r\n" +
                                "  PZN nvarchar(8),\r\n" +
                                "  Bezeichnung nvarchar(250), -- Länge in Position kontrollieren!\r\n" +
                                "  Bemerkung nvarchar(250),\r\n" +
                                "  Beschreibung nvarchar(1000),\r\n" +
                                "  Mindestabgabe int NOT NULL DEFAULT (1),\r\n" +
                                "  Preisreduktion decimal(10,2),\r\n" +
                                "  CouponRefund decimal(10,2),\r\n" +
                                "  ArtikelBezeichnung nvarchar(250) NULL,\r\n" +
                                "  ArtikelAVP decimal(10,2) NULL,\r\n" +
                                "  \r\n" +
                                "  BeigabePZN nvarchar(8),\r\n" +
                                "  BeigabeBezeichnung nvarchar(250),\r\n" +
                                "  BeigabeWert decimal(10,2),\r\n" +
                                "  BeigabeRefund decimal(10,2),\r\n" +
                                "  BeigabeAVP decimal(10,2) NULL,\r\n" +
                                "  BeigabeMwSt decimal(5,2),\r\n" +
                                "  \r\n" +
                                "  BonusPZN nvarchar(8),\r\n" +
                                "  BonusBezeichnung nvarchar(250),\r\n" +
                                "  BonusPreis decimal(10,2),\r\n" +
                                "  BonusWert decimal(10,2),\r\n" +
                                "  BonusRefund decimal(10,2),\r\n" +
                                "  BonusAVP DECIMAL(10,2) NULL,\r\n" +
                                "  \r\n" +
                                "  [Initiator] int NOT NULL REFERENCES Unternehmen,\r\n" +
                                "  [Abwickler] int NOT NULL REFERENCES Unternehmen,\r\n" +
                                "  [Aktion] int NULL REFERENCES Aktion, -- NULLABLE wegen Abwärtskompatibilität\r\n" +
                                "  \r\n" +
                                "  Von datetime NOT NULL,\r\n" +
                                "  Bis datetime NOT NULL,\r\n" +
                                "  BisKulanz datetime,\r\n" +
                                "  BisAbrechnung datetime NOT NULL,\r\n" +
                                "  \r\n" +
                                "  MWSt decimal(5,2) NOT NULL,\r\n" +
                                "  ProduktausloesungApo BIT NOT NULL DEFAULT(1),\r\n" +
                                "  Produktausloesung BIT NOT NULL DEFAULT(1),\r\n" +
                                "  IstAktivApo BIT NOT NULL DEFAULT(1),\r\n" +
                                "  IstDeaktiviertDD BIT NOT NULL DEFAULT(0),\r\n" +
                                "  \r\n" +
                                "  ExportStatus INT NOT NULL DEFAULT (0),\r\n" +
                                "  ExportZaehler INT NOT NULL DEFAULT (0),\r\n" +
                                "  \r\n" +
                                "  [Flag] BIT NOT NULL DEFAULT 0,\r\n" +
                                "  \r\n" +
                                "  LastChanged TimeStamp\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);



            def = new DBDefinition();
            def.Name = "CouponInhalt";
            // Rows attach to Coupon through a nullable CouponNr, so a row may also exist without a
            // coupon. AVP is explicitly nullable.
            def.CommandCreate += "CREATE TABLE CouponInhalt\r\n" +
                                "(\r\n" +
                                "  CouponInhaltNr int PRIMARY KEY IDENTITY(1,1),\r\n" +
                                "  DatendienstGuid uniqueidentifier,\r\n" +
                                "  PZN nvarchar(8),\r\n" +
                                "  Bezeichnung nvarchar(250),\r\n" +
                                "  AVP decimal(10,2) NULL,\r\n" +
                                "  CouponNr int REFERENCES Coupon,\r\n" +
                                "  LastChanged TimeStamp\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);


            def = new DBDefinition();
            def.Name = "CouponCode";
            // CouponNr is a nullable reference to Coupon and is not unique, so several codes may
            // point at one coupon. Code holds up to 50 characters and CodeTyp up to 10.
            def.CommandCreate += "CREATE TABLE CouponCode\r\n" +
                                "(\r\n" +
                                "  CouponCodeNr int PRIMARY KEY IDENTITY(1,1),\r\n" +
                                "  CouponNr int REFERENCES Coupon,\r\n" +
                                "  DatendienstGuid uniqueidentifier,\r\n" +
                                "  \r\n" +
                                "  Code NVARCHAR(50),\r\n" +
                                "  CodeTyp NVARCHAR(10),\r\n" +
                                "  Bemerkung NVARCHAR(50),\r\n" +
                                "  LastChanged TimeStamp\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "SicherungsstreckeHistory";
            // Every column is NOT NULL, so each record needs a database name, both paths, a time
            // and an integer status. Unlike most tables, it has no timestamp column.
            def.CommandCreate += "CREATE TABLE SicherungsstreckeHistory\r\n" +
                                "(\r\n" +
                                "  SicherungsstreckeHistoryNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n" +
                                "  DBName NVARCHAR(500) NOT NULL,\r\n" +
                                "  FromPath NVARCHAR(500) NOT NULL,\r\n" +
                                "  ToPath NVARCHAR(500) NOT NULL,\r\n" +
                                "  CopyWhen datetime NOT NULL,\r\n" +
                                "  CopyStatus integer NOT NULL\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "Beleg";
            // Jahr and BelegNummer are separate required integers. Summe is decimal(10,3), so its
            // maximum is 9999999.999, and it has no default. The transfer, print and status
            // counters and flags default to 0. The lines starting with "--" keep two signer
            // columns out of the table, and their trailing \r\n ends the SQL comment. Flag is an
            // INTEGER here, while Coupon.Flag is a BIT. CouponsNewLine is nvarchar(max) and has no
            // length limit.
            def.CommandCreate += "CREATE TABLE Beleg\r\n" +
                                "(\r\n" +
                                "    BelegNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n" +
                                "    Jahr INTEGER NOT NULL,\r\n" +
                                "    BelegNummer INTEGER NOT NULL,\r\n" +
                                "    Datum DATETIME NOT NULL,\r\n" +
                                "    AbwicklerNr INTEGER REFERENCES Unternehmen,\r\n" +
                                "    AktionNr INTEGER REFERENCES Aktion,\r\n" +
                                "    VerrechnungTyp INTEGER NOT NULL,\r\n" +
                                "    \r\n" +
                                "    UebertragungenWebservice INTEGER NOT NULL DEFAULT 0,\r\n" +
                                "    StatusLetzteUebertragung INTEGER,\r\n" +
                                "    UebertragungenMail INTEGER NOT NULL DEFAULT 0,\r\n" +
                                "    AusdruckAnzahl INTEGER NOT NULL DEFAULT 0,\r\n" +
                                "    Erledigt BIT NOT NULL DEFAULT 0,\r\n" +
                                "    Storniert BIT NOT NULL DEFAULT 0,\r\n" +
                                "    \r\n" +
                                "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n" +
                                "    --Sig_Signator INTEGER REFERENCES Benutzer,\r\n" +
                                "    Sig_Erfasser_Datum datetime,\r\n" +
                                "    --Sig_Signator_Datum datetime,\r\n" +
                                "    LastChanged TIMESTAMP,\r\n" +
                                "    Flag INTEGER NOT NULL DEFAULT 0,\r\n" +
                                "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n"+
                                "    Summe decimal(10,3) NOT NULL,\r\n" +
                                "    CouponsNewLine nvarchar(max)\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);
            // This index is keyed on Jahr and carries BelegNr and LastChanged in its leaf level. A
            // query that filters on Jahr and reads only those columns is answered from the index
            // without touching the table rows. It is added after Beleg because the index needs the
            // table to exist.
            def = new DBDefinition();
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "Position";
            // Each position requires a Beleg, a Coupon and an initiating Unternehmen. Menge,
            // Verrechnungspreis and Verrechnungswert are separate decimal(10,3) values; the schema
            // stores the value as given and does not derive it. For example, Menge 2 with price
            // 1.500 does not force Verrechnungswert 3.000. PositionTyp is a plain integer, and
            // nothing constrains its values.
            def.CommandCreate += "CREATE TABLE Position\r\n" +
                                "(\r\n" +
                                "    PositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n" +
                                "    JournalNummer INTEGER NOT NULL,\r\n" +
                                "    BelegNr INTEGER NOT NULL REFERENCES Beleg,\r\n" +
                                "    CouponNr INTEGER NOT NULL REFERENCES Coupon,\r\n" +
                                "    InitiatorNr INTEGER NOT NULL REFERENCES Unternehmen,\r\n" +
                                "    PositionsNummer INTEGER NOT NULL,\r\n" +
                                "    \r\n" +
                                "    DatumVon datetime NOT NULL,\r\n" +
                                "    DatumBis datetime NOT NULL,\r\n" +
                                "    \r\n" +
                                "    PositionTyp INTEGER NOT NULL, ---Coupon/Beigabe/Bonus\r\n" +
                                "    PZN NVARCHAR(8),\r\n" +
                                "    Bezeichnung nvarchar(250),\r\n" +
                                "    \r\n" +
                                "    Menge DECIMAL(10,3) NOT NULL,\r\n" +
                                "    Verrechnungspreis DECIMAL(10,3) NOT NULL,\r\n" +
                                "    Verrechnungswert DECIMAL(10,3) NOT NULL,\r\n" +
                                "    MwSt DECIMAL(5,2) NOT NULL,\r\n" +
                                "    \r\n" +
                                "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n" +
                                "    --Sig_Signator INTEGER REFERENCES Benutzer,\r\n" +
                                "    Sig_Erfasser_Datum datetime,\r\n" +
                                "    --Sig_Signator_Datum datetime,\r\n" +
                                "    LastChanged TIMESTAMP,\r\n" +
                                "    Storniert BIT NOT NULL DEFAULT 0,\r\n" +
                                "    ReorgFlag BIT NOT NULL DEFAULT 0\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);
            def = new DBDefinition();
            // Keyed on BelegNr and then PositionNr, so a seek for one Beleg returns its positions
            // already ordered by PositionNr.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
            this.lstCreates.Add(def);
            def = new DBDefinition();
            // Keyed on BelegNr and then LastChanged. Within one Beleg, positions are ordered by
            // their rowversion, so rows changed after a known value can be found with a range
            // seek.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
            this.lstCreates.Add(def);
            def = new DBDefinition();
            // A single-column index for lookups by JournalNummer, which carries no unique
            // constraint.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "EinzelPosition";
            // PositionNr is required and PositionSubNr is optional, and both point into Position.
            // Each WAWI reference is stored twice: as required integers (Wawi_BelegNummer_int,
            // Wawi_PositionsNummer_int, PZN_int) and as optional text. Each pair has a required
            // bit (Wawi_Beleg_NumTyp, Wawi_Pos_NumTyp) stored beside it. Among the three
            // decimal(10,3) quantities, only MengeUebrig may be NULL.
            def.CommandCreate += "CREATE TABLE EinzelPosition\r\n" +
                                "(\r\n" +
                                "    EinzelPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n" +
                                "    PositionNr INTEGER NOT NULL REFERENCES Position,\r\n" +
                                "    PositionSubNr INTEGER REFERENCES Position,\r\n" +
                                "    \r\n" +
                                "    Wawi_BelegNummer_int integer NOT NULL,\r\n" +
                                "    Wawi_PositionsNummer_int integer NOT NULL,\r\n" +
                                "    Wawi_Beleg_NumTyp bit NOT NULL,\r\n" +
                                "    Wawi_Pos_NumTyp bit NOT NULL,\r\n" +
                                "    PZN_int integer NOT NULL,\r\n" +
                                "    \r\n" +
                                "    Wawi_BelegNummer_char nvarchar(50), -- Länge wie PositionDebug.Vorgang\r\n" +
                                "    Wawi_PositionsNummer_char nvarchar(20),\r\n" +
                                "    PZN_char nvarchar(8),\r\n" +
                                "    \r\n" +
                                "    Typ integer NOT NULL,\r\n" +
                                "    Datum datetime NOT NULL,\r\n" +
                                "    MengeDB DECIMAL(10,3) NOT NULL, -- aus WAWI\r\n" +
                                "    Menge DECIMAL(10,3) NOT NULL, -- benutzte Menge\r\n" +
                                "    MengeUebrig DECIMAL(10,3) NULL, -- für andere Abrechnungen noch frei\r\n" +
                                "    Einzelwert DECIMAL(10,3) NOT NULL,\r\n" +
                                "    CouponCount  decimal(10,3),\r\n" +
                                "    BonusCount decimal(10,3),\r\n" +
                                "    BeigabeCount decimal(10,3),\r\n" +
                                "    ProduktCount decimal(10,3),\r\n" +
                                "    Andrucken bit NOT NULL DEFAULT 0,\r\n" +
                                "    Storniert BIT NOT NULL DEFAULT 0,\r\n" +
                                "    \r\n" +
                                "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n" +
                                "    LastChanged TIMESTAMP\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);
            def = new DBDefinition();
            // This is a filtered index. Only rows with Storniert = 0 are stored in it, and SQL
            // Server uses it only for queries whose predicate implies Storniert = 0. Key order
            // matters: a seek starts on the two NumTyp bits, so a query that does not fix them
            // cannot seek on the number columns behind them.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indEinzelPosition_RestMenge ON EinzelPosition\r\n" +
                                "(\r\n" +
                                "  Wawi_Beleg_NumTyp,\r\n" +
                                "  Wawi_Pos_NumTyp,\r\n" +
                                "  Wawi_BelegNummer_int,\r\n" +
                                "  Wawi_PositionsNummer_int,\r\n" +
                                "  Wawi_BelegNummer_char,\r\n" +
                                "  Wawi_PositionsNummer_char\r\n" +
                                ")\r\n" +
                                "WHERE Storniert = 0\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "PositionDebug";
            // Each row must reference an existing Position. Flag, Vorgang and TextInfo are all
            // optional, and TextInfo has no length limit.
            def.CommandCreate += "CREATE TABLE PositionDebug\r\n" +
                                "(\r\n" +
                                "    PositionDebugNr INT IDENTITY(1,1) PRIMARY KEY,\r\n" +
                                "    PositionNr INT NOT NULL REFERENCES Position,\r\n" +
                                "    Flag int,\r\n" +
                                "    Vorgang nvarchar(50), -- Länge wie EinzelPosition.Wawi_BelegNummer_char\r\n" +
                                "    TextInfo nvarchar(max)\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "BelegConf";
            // BuchungsDatum defaults to the server time at insert and ConfStatus to 0. BelegNr is
            // nullable. UploadSystemId has no foreign key but matches the bigint type of
            // UploadSystem's key. The tabs in these fragments are only whitespace to SQL.
            def.CommandCreate += "CREATE TABLE BelegConf\r\n" +
            "(\r\n" +
            "\tBelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n" +
            "\tBelegNr INT REFERENCES Beleg, \r\n" +
            "\t\r\n" +
            "\tBuchungsDatum datetime NOT NULL default getdate(),\r\n" +
            "\tConfDatum datetime,\r\n" +
            "\tConfStatus INT NOT NULL DEFAULT 0,\r\n" +
            "\tCustomerId NVARCHAR(20),\r\n" +
            "\tDeliveryNumber NVARCHAR(20),\r\n" +
            "\tWarehouseJobNumber NVARCHAR(20),\r\n" +
            "\tAllPositionsOk BIT,\r\n" +
            "\tUploadSystemId bigint,\r\n" +
            "\tUploadTries int,\r\n" +
            "\tFirstTry datetime,\r\n" +
            "\tLastTry datetime,\r\n" +
            "\tLastChanged timestamp\r\n" +
            ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "Protokoll";
            // Zeitpunkt is required and has no default, so the caller supplies the time.
            // BenutzerNr is explicitly NULL, so entries without a user are allowed, but any number
            // given must exist in Benutzer.
            def.CommandCreate += "CREATE TABLE Protokoll\r\n" +
                                "(\r\n" +
                                "    ProtokollNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n" +
                                "    Zeitpunkt DATETIME NOT NULL,\r\n" +
                                "    Detailtext NVARCHAR(MAX),\r\n" +
                                "    Node NVARCHAR(16),\r\n" +
                                "    BenutzerNr INT REFERENCES Benutzer NULL,\r\n" +
                                "    MaxGANr INT,\r\n" +
                                "    MaxPosNr INT,\r\n" +
                                "    Typ INTEGER\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);


            def = new DBDefinition();
            def.Name = "DokumentZuordnung";
            // IstQueue and What are required without defaults. BelegNr is an optional reference to
            // Beleg. Dokument rows point at this table, so it must come before Dokument.
            def.CommandCreate += "CREATE TABLE DokumentZuordnung\r\n" +
                                "(\r\n" +
                                "    DokumentZuordnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n" +
                                "    IstQueue BIT NOT NULL,\r\n" +
                                "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n" +
                                "    What INT NOT NULL,\r\n" +
                                "    BelegNr INT REFERENCES Beleg\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "DokumentDBInfo";
            // Created, DBGuid and Name are required, and DBVersion defaults to 100. This column is
            // separate from the DBVersion table at the top of the list.
            def.CommandCreate += "CREATE TABLE DokumentDBInfo\r\n" +
                                "(\r\n" +
                                "    DokumentDBInfoNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n" +
                                "    Created DATETIME NOT NULL,\r\n" +
                                "    DBGuid uniqueidentifier NOT NULL,\r\n" +
                                "    Name nvarchar(100) NOT NULL,\r\n" +
                                "    DBVersion INT NOT NULL DEFAULT 100\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);


            def = new DBDefinition();
            def.Name = "Dokument";
            // Each row requires existing DokumentZuordnung and DokumentDBInfo rows, which is why
            // both are defined above. The "--" line keeps a binary column out of the table.
            // DokumentdatenId is a required integer without a foreign key.
            def.CommandCreate += "CREATE TABLE Dokument\r\n" +
                                "(\r\n" +
                                "    DokumentNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n" +
                                "    DokumentZuordnungNr INT NOT NULL REFERENCES DokumentZuordnung,\r\n" +
                                "    SortIndex INT NOT NULL DEFAULT 0,\r\n" +
                                "    Typ NVARCHAR(5) NOT NULL,\r\n" +
                                "    Zeitpunkt DATETIME NOT NULL,\r\n" +
                                "    Seiten int NOT NULL,\r\n" +
                                "    Rotation int NOT NULL DEFAULT 0,\r\n" +
                                "    IstGeloescht BIT NOT NULL DEFAULT 0,\r\n" +
                                "    IstDemo BIT NOT NULL DEFAULT 0,\r\n" +
                                "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n" +
                                "    --Daten VARBINARY(MAX) NOT NULL,\r\n" +
                                "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n" +
                                "    DokumentdatenId INT NOT NULL\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            // Ordered by DokumentZuordnungNr and then DokumentNr, so a seek for one
            // DokumentZuordnung returns its documents in DokumentNr order, not SortIndex order.
            def.CommandIndex += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n" +
                                "(\r\n" +
                                "  DokumentZuordnungNr ASC,\r\n" +
                                "  DokumentNr ASC\r\n" +
                                ")\r\n";           
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "TemporaryScanChangeset";
            // An identity key plus a bigint and an int column, both nullable.
            def.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n" +
                                "(\r\n" +
                                "\tTemporaryScanChangeset int PRIMARY KEY IDENTITY(1,1),\r\n" +
                                "\tChangeset bigint,\r\n" +
                                "\tZeilen int\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "TemporaryCheckDisable";
            // A single nullable int column, with no key and no constraint.
            def.CommandCreate += "CREATE TABLE TemporaryCheckDisable\r\n" +
                                "(\r\n" +
                                "\tValue int\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "TempLockTable(Id";
            def.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "DatendienstInfo";
            // Einspieldatum defaults to the server time at insert. Typ, Datum, Quelle and Success
            // must be supplied.
            def.CommandCreate += "CREATE TABLE DatendienstInfo\r\n" +
                                "(\r\n" +
                                "\tDatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n" +
                                "\tTyp int NOT NULL,\r\n" +
                                "\tDatum datetime NOT NULL,\r\n" +
                                "\tDateiversion nvarchar(10),\r\n" +
                                "\tEinspieldatum datetime NOT NULL DEFAULT getdate(),\r\n" +
                                "\tQuelle int NOT NULL,\r\n" +
                                "\tSuccess bit NOT NULL,\r\n" +
                                "\tStatus nvarchar(100)\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "UploadSystem";
            // ThreadStart and ThreadLastAlive are required, and DeleteFlag defaults to 0. The
            // bigint identity key matches the type of BelegConf.UploadSystemId.
            def.CommandCreate += "CREATE TABLE UploadSystem\r\n" +
                                "(\r\n" +
                                "\tUploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n" +
                                "\tThreadStart datetime NOT NULL,\r\n" +
                                "\tThreadLastAlive datetime NOT NULL,\r\n" +
                                "\tThreadId nvarchar(50),\r\n" +
                                "\tNode nvarchar(25),\r\n" +
                                "\tDeleteFlag bit NOT NULL DEFAULT 0\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "ClientAliveSystem";
            // The same shape as UploadSystem but with client columns, plus a Scan bit that
            // defaults to 0.
            def.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n" +
                                "(\r\n" +
                                "\tClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n" +
                                "\tClientStart datetime NOT NULL,\r\n" +
                                "\tClientLastAlive datetime NOT NULL,\r\n" +
                                "\tClientName nvarchar(50),\r\n" +
                                "\tNode nvarchar(25),\r\n" +
                                "\tDeleteFlag bit NOT NULL DEFAULT 0,\r\n" +
                                "\tScan bit NOT NULL DEFAULT 0,\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "UpdateInfo";
            // FileSize, LastModifiedDate, Typ and FileId are required. Typ is a single fixed-width
            // character. Eingespielt defaults to 0.
            def.CommandCreate += "CREATE TABLE UpdateInfo\r\n" +
                                "(\r\n" +
                                "\tUpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n" +
                                "\tFileSize bigint NOT NULL,\r\n" +
                                "\tFileName nvarchar(100),\r\n" +
                                "\tLastModifiedDate datetime NOT NULL,\r\n" +
                                "\tTyp char(1) NOT NULL,\r\n" +
                                "\tEingespielt BIT NOT NULL DEFAULT 0,\r\n" +
                                "\tFileId nvarchar(50) NOT NULL,\r\n" +
                                "\tFileInfoVersion nvarchar(50)\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "LoginInfo";
            // UserId is a nullable int without a foreign key to Benutzer, so it is not checked
            // against existing users. LastLoginTime is required.
            def.CommandCreate += "CREATE TABLE LoginInfo\r\n" +
                                "(\r\n" +
                                "\tLoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n" +
                                "\tUserId int,\r\n" +
                                "\tLastLoginTime datetime NOT NULL\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "DownloadInfo";
            // Typ, FileSize, LastModifiedDate and CheckedTime are required. ResultText is optional
            // and holds up to 255 characters.
            def.CommandCreate += "CREATE TABLE DownloadInfo\r\n" +
                                "(\r\n" +
                                "\tDownloadInfoId int PRIMARY KEY IDENTITY(1,1),\r\n" +
                                "\tTyp char(1) NOT NULL,\r\n" +
                                "\tFileSize bigint NOT NULL,\r\n" +
                                "\tFileName nvarchar(100),\r\n" +
                                "\tLastModifiedDate datetime NOT NULL,\r\n" +
                                "\tCheckedTime datetime NOT NULL,\r\n" +
                                "\tResultText nvarchar(255)\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            // The Name keeps the brackets exactly as they appear in the SQL. PZN is the primary
            // key without identity, because IDENTITY appears only inside a SQL comment, so every
            // insert supplies its own PZN. The text columns use Latin1_General_CI_AS, so
            // comparisons ignore case but not accents.
            def.Name = "[ART]";
            // BezeichnungGesamt is computed, not stored: Bezeichnung1, a space, Menge cut to an
            // integer and right-aligned in five characters, a space, then Einheit. For example,
            // 'ASPIRIN' with Menge 20.00000 and Einheit 'ST' pads to '     20', RIGHT keeps '
            // 20', and the result is 'ASPIRIN    20 ST'. Menge 2.75 becomes 2, and a value above
            // 99999 keeps only its last five digits. A NULL Menge or Einheit makes the whole value
            // NULL under the default CONCAT_NULL_YIELDS_NULL setting.
            def.CommandCreate += "CREATE TABLE [ART]\r\n" +
                                "(\r\n" +
                                "  [PZN] [int] NOT NULL PRIMARY KEY, --IDENTITY(1,1),\r\n" +
                                "  [Bezeichnung1] [varchar] (28) COLLATE Latin1_General_CI_AS NOT NULL,\r\n" +
                                "  [Bezeichnung2] [varchar] (28) COLLATE Latin1_General_CI_AS NULL,\r\n" +
                                "  [Menge] [decimal] (10, 5) NULL,\r\n" +
                                "  [Einheit] [varchar] (2) COLLATE Latin1_General_CI_AS NULL,\r\n" +
                                "  [Darreichungsform] [varchar] (3) COLLATE Latin1_General_CI_AS NULL,\r\n" +
                                "  [Veraenderungsdatum] [date] NULL,\r\n" +
                                "  [AusserVerkehr] [bit] NOT NULL,\r\n" +
                                "  [AEP] [int] NOT NULL,\r\n" +
                                "  [KKP] [int] NOT NULL,\r\n" +
                                "  [SGAnhang3Kennz] [bit] NOT NULL,\r\n" +
                                "  [BezeichnungGesamt] AS ((((([Bezeichnung1]+' '))+right('     '+CONVERT([varchar],CONVERT([int],[Menge],(0)),(0)),(5)))+' ')+[Einheit]),\r\n" +
                                "  [MwSt] [int] NOT NULL,\r\n" +
                                "  [AVP] [int] NOT NULL,\r\n" +
                                "  GeloeschtAm datetime NULL\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "CouponSyncLog";
            // Each row records a bigint version together with a time that defaults to the server
            // clock. It is the last entry in the list, and no table references it.
            def.CommandCreate += "CREATE TABLE CouponSyncLog\r\n" +
                                "(\r\n" +
                                "  CouponSyncLogId [int] NOT NULL PRIMARY KEY IDENTITY(1,1),\r\n" +
                                "  SyncedAtVersion bigint NOT NULL,\r\n" +
                                "  SyncedAt datetime NOT NULL default getdate()\r\n" +
                                ")\r\n";
            this.lstCreates.Add(def);
        }
    }
}
