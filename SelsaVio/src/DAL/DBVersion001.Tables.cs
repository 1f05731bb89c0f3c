/*
 * Builds the SQL Server schema for database version 1 as an ordered series of DBDefinition entries
 * appended to lstCreates; nothing here opens a connection or runs a statement. Each entry carries
 * one kind of text: a CREATE TABLE statement together with the table's Name, a data statement in
 * CommandUpdate, or a CREATE INDEX statement in CommandIndex. Every statement is assembled piece
 * by piece, each piece ending in CRLF. The order of the Add calls places each table after every
 * table its REFERENCES clauses name, and each index entry after the table it covers, so a new
 * entry needs a place after the tables it depends on.
 */
using System;

namespace SelsaVio.DAL
{
    public partial class DBVersion001 : DBVersionBase, IDBVersionInit
    {
        #region IDBVersionInit Member

        /// <summary>
        /// Füllt die Liste der Erstellungs-SQL-Definitionen...
        /// </summary>
        public void InitTables()
        {
            // One variable is reused for every entry; each block must assign a new DBDefinition
            // before setting text, otherwise the previous entry, already in the list, would be
            // overwritten and added a second time.
            DBDefinition DBDef = null;
            #region DBVersion-Tabelle
            // Table entries set only Name and CommandCreate; CommandUpdate and CommandIndex keep
            // whatever value a new DBDefinition starts with.
            DBDef = new DBDefinition();
            DBDef.Name = "DBVersion";
            DBDef.CommandCreate = "";
            // Each piece ends with CRLF so the finished text keeps one definition per line; this
            // matters wherever a -- comment sits inside a statement, because such a comment runs
            // only to the next line break.
            DBDef.CommandCreate += "CREATE TABLE DBVersion\r\n";
            DBDef.CommandCreate += "(\r\n";
            // IDENTITY(1,1) makes SQL Server number the rows itself, starting at 1 and stepping by
            // 1, so inserts leave DBVersionId out; the same pattern keys most tables below.
            DBDef.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            DBDef.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);

            // This entry and the next carry no Name and no CREATE text, only CommandUpdate;
            // together they empty DBVersion and then write one row, so once both have run in this
            // order the table holds exactly one version row however many it held before.
            DBDef = new DBDefinition();
            DBDef.CommandUpdate = "";
            DBDef.CommandUpdate += "DELETE FROM DBVersion\r\n";
            lstCreates.Add(DBDef);

            DBDef = new DBDefinition();
            DBDef.CommandUpdate = "";
            // The integer literal 1 goes into the VARCHAR(100) column through SQL Server's
            // implicit conversion and is stored as the text '1'; the column list spells
            // VersionsNummer while the table declares Versionsnummer, and identifiers are matched
            // under the database collation.
            DBDef.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES (1) \r\n";
            lstCreates.Add(DBDef);
            #endregion
            #region ChangesetInformation-Tabelle
            DBDef = new DBDefinition();
            DBDef.Name = "ChangesetInformation";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE ChangesetInformation\r\n";
            DBDef.CommandCreate += "(\r\n";
            // The key column carries the table's own name, ChangesetInformation, instead of ending
            // in Nr or Id; statements reading it must use that name.
            DBDef.CommandCreate += "    ChangesetInformation INT PRIMARY KEY IDENTITY(1,1),\r\n";
            // Every column apart from the key is nullable and has no default, so a row can be
            // created without supplying any value.
            DBDef.CommandCreate += "    Jahr INT,\r\n";
            DBDef.CommandCreate += "    PosLastChanged bigint,\r\n";
            DBDef.CommandCreate += "    BelegLastChanged bigint,\r\n";
            DBDef.CommandCreate += "    PositionsCount int\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);
            #endregion
            #region Benutzer-Tabelle
            DBDef = new DBDefinition();
            DBDef.Name = "Benutzer";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE Benutzer\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "    BenutzerNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // BenutzerName is VARCHAR rather than NVARCHAR like the other name columns, so it
            // stores only characters of the column's code page; it is required and holds at most
            // 20 characters.
            DBDef.CommandCreate += "    BenutzerName VARCHAR(20) NOT NULL,\r\n";
            DBDef.CommandCreate += "    Titel NVARCHAR(50),\r\n";
            DBDef.CommandCreate += "    Nachname NVARCHAR(50),\r\n";
            DBDef.CommandCreate += "    Vorname NVARCHAR(50),\r\n";
            DBDef.CommandCreate += "    Salt NVARCHAR(200),\r\n";
            // Passwort is required while Salt may stay NULL.
            DBDef.CommandCreate += "    Passwort NVARCHAR(200) NOT NULL,\r\n";
            // IstSuperUser has no default, so every insert must supply it, whereas istDeaktiviert
            // falls back to 0 and AngelegtAm to the server's current time from getdate().
            DBDef.CommandCreate += "    IstSuperUser BIT NOT NULL,\r\n";
            DBDef.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            DBDef.CommandCreate += "    AngelegtAm datetime DEFAULT getdate(),\r\n";
            DBDef.CommandCreate += "    LastLoginWithVersion NVARCHAR(20),\r\n";
            // A SQL Server timestamp column is a rowversion: the server writes a new,
            // database-wide increasing binary value whenever the row is inserted or updated, and
            // the column cannot be set directly. A table may have only one such column;
            // LastChanged takes that role in each table below that declares it.
            DBDef.CommandCreate += "    LastChanged timestamp\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);
            #endregion
            #region Unternehmen-Tabelle
            DBDef = new DBDefinition();
            DBDef.Name = "Unternehmen";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE Unternehmen\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "    UnternehmenNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            DBDef.CommandCreate += "    Bezeichnung NVARCHAR(250) NOT NULL,\r\n";
            // Bezeichnung and Bemerkung are both NOT NULL without defaults, so a new Unternehmen
            // row needs both, even if Bemerkung is only an empty string.
            DBDef.CommandCreate += "    Bemerkung NVARCHAR(1000) NOT NULL,\r\n";
            DBDef.CommandCreate += "    ZuHanden NVARCHAR(100),\r\n";
            DBDef.CommandCreate += "    Strasse NVARCHAR(100),\r\n";
            // PLZ holds at most five characters; with SQL Server's default settings a longer value
            // makes the insert fail with a truncation error instead of being cut.
            DBDef.CommandCreate += "    PLZ NVARCHAR(5),\r\n";
            DBDef.CommandCreate += "    Ort NVARCHAR(100),\r\n";
            DBDef.CommandCreate += "    Land NVARCHAR(50),\r\n";
            // Lines holding only spaces and CRLF just group the columns visually; SQL Server
            // ignores the whitespace.
            DBDef.CommandCreate += "    \r\n";
            DBDef.CommandCreate += "    VerrechnungTyp INT NOT NULL DEFAULT 0,\r\n";
            DBDef.CommandCreate += "    Grosshandelskennung NVARCHAR(5),   \r\n";
            DBDef.CommandCreate += "    Mail NVARCHAR(100),\r\n";
            DBDef.CommandCreate += "    \r\n";
            // ExportStatus and ExportZaehler start at 0 in every new row through their defaults;
            // DEFAULT (0) behaves the same as DEFAULT 0.
            DBDef.CommandCreate += "    ExportStatus INT NOT NULL DEFAULT (0),\r\n";
            DBDef.CommandCreate += "    ExportZaehler INT NOT NULL DEFAULT (0),\r\n";
            DBDef.CommandCreate += "    \r\n";
            DBDef.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            // DatendienstGuid is a nullable uniqueidentifier with no default, so a row carries
            // NULL here until some statement supplies a GUID.
            DBDef.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            DBDef.CommandCreate += "    \r\n";
            DBDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);
            #endregion
            #region UnternehmenAP-Tabelle
            DBDef = new DBDefinition();
            DBDef.Name = "UnternehmenAP";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE UnternehmenAP\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "    UnternehmenAPNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // REFERENCES Unternehmen without a column list binds to Unternehmen's primary key,
            // UnternehmenNr; the column is nullable, so a contact row may exist without a company.
            // SQL Server rejects the statement if Unternehmen does not exist yet, and its entry
            // comes earlier in the list.
            DBDef.CommandCreate += "    UnternehmenNr INTEGER REFERENCES Unternehmen,\r\n";
            DBDef.CommandCreate += "    Ansprechpartner NVARCHAR(100),\r\n";
            DBDef.CommandCreate += "    Telefon NVARCHAR(100),\r\n";
            DBDef.CommandCreate += "    Mail NVARCHAR(100),\r\n";
            DBDef.CommandCreate += "    \r\n";
            DBDef.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            DBDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);
            #endregion
            #region Parameter-Tabelle
            DBDef = new DBDefinition();
            DBDef.Name = "Parameter";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE Parameter\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "    ParameterNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Name, Strasse and Ort forbid NULL and default to an empty string, so readers of a
            // Parameter row always get text for them; the other text settings here stay NULL when
            // unset.
            DBDef.CommandCreate += "    Name NVARCHAR(100) NOT NULL DEFAULT '',\r\n";
            DBDef.CommandCreate += "    Strasse NVARCHAR(60) NOT NULL DEFAULT '',\r\n";
            DBDef.CommandCreate += "    Ort NVARCHAR(50) NOT NULL DEFAULT '',\r\n";
            DBDef.CommandCreate += "    Lizenz NVARCHAR(100),\r\n";
            DBDef.CommandCreate += "    WebserviceURL nvarchar(500),\r\n";
            DBDef.CommandCreate += "    WebserviceUser nvarchar(50),\r\n";
            DBDef.CommandCreate += "    WebservicePassword nvarchar(50),\r\n";
            DBDef.CommandCreate += "    WebserviceIDF nvarchar(50),\r\n";
            DBDef.CommandCreate += "    StammURL nvarchar(500),\r\n";
            DBDef.CommandCreate += "    PVStammURL nvarchar(500),\r\n";
            DBDef.CommandCreate += "    DisableAutoRotate INT NOT NULL DEFAULT 0,\r\n";
            // AVSMandantId defaults to -1 and AVSTNS to a fixed text, so a freshly inserted
            // Parameter row already has values for both.
            DBDef.CommandCreate += "    AVSMandantId INT NOT NULL DEFAULT -1,\r\n";
            DBDef.CommandCreate += "    AVSTNS nvarchar(50) NOT NULL DEFAULT 'avsprod.world',\r\n";
            DBDef.CommandCreate += "    WawiTyp INT NOT NULL DEFAULT 0,\r\n";
            // The bit switches here default to 0 except CouponingAktiv and ProduktausloesungAktiv,
            // which default to 1 and so start switched on in a new row.
            DBDef.CommandCreate += "    SicherungsstreckeAktiv BIT NOT NULL DEFAULT 0,\r\n";
            DBDef.CommandCreate += "    SicherungsstreckePfad nvarchar(500),\r\n";
            DBDef.CommandCreate += "    SicherungsstreckeBenutzer nvarchar(500),\r\n";
            DBDef.CommandCreate += "    SicherungsstreckeKennwort nvarchar(500),\r\n";
            // BackupPath, BackupTime and BackupGenerations have no defaults and allow NULL, so all
            // three stay empty until set.
            DBDef.CommandCreate += "    BackupPath nvarchar(255),\r\n";
            DBDef.CommandCreate += "    BackupTime datetime,\r\n";
            DBDef.CommandCreate += "    BackupGenerations int,\r\n";
            DBDef.CommandCreate += "    CouponingAktiv BIT NOT NULL DEFAULT 1,\r\n";
            DBDef.CommandCreate += "    ProduktausloesungAktiv BIT NOT NULL DEFAULT 1,\r\n";
            DBDef.CommandCreate += "    ZentraleInstanz BIT NOT NULL DEFAULT 0,\r\n";
            DBDef.CommandCreate += "    MailAdresse nvarchar(100),\r\n";
            DBDef.CommandCreate += "    MailUser nvarchar(100),\r\n";
            DBDef.CommandCreate += "    MailKennwort nvarchar(500),\r\n";
            DBDef.CommandCreate += "    MailURL nvarchar(200),\r\n";
            DBDef.CommandCreate += "    Mailtyp int NOT NULL DEFAULT 0,\r\n";
            DBDef.CommandCreate += "    PDFDirectory nvarchar(400),\r\n";
            DBDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);
            #endregion
            #region CouponInitial
            DBDef = new DBDefinition();
            DBDef.Name = "CouponInitial";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE CouponInitial\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "  CouponInitialNr int PRIMARY KEY IDENTITY(1,1),\r\n";
            // Coupon_DatendienstGuid is required but has no REFERENCES clause, so the database
            // does not check it against any Coupon row; only the GUID value links them.
            DBDef.CommandCreate += "  Coupon_DatendienstGuid uniqueidentifier NOT NULL,\r\n";
            DBDef.CommandCreate += "  Ab datetime\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);
            #endregion
            #region Coupon
            DBDef = new DBDefinition();
            DBDef.Name = "Coupon";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE Coupon\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "  CouponNr int PRIMARY KEY IDENTITY(1,1),\r\n";
            DBDef.CommandCreate += "  DatendienstGuid uniqueidentifier,\r\n";
            // PZN holds at most eight characters; the same nvarchar(8) width recurs for
            // BeigabePZN, BonusPZN and the PZN columns of CouponInhalt and Position.
            DBDef.CommandCreate += "  PZN nvarchar(8),\r\n";
            DBDef.CommandCreate += "  Bezeichnung nvarchar(250), -- Länge in Position kontrollieren!\r\n";
            DBDef.CommandCreate += "  Bemerkung nvarchar(250),\r\n";
            DBDef.CommandCreate += "  Beschreibung nvarchar(1000),\r\n";
            // Mindestabgabe becomes 1 when an insert leaves it out.
            DBDef.CommandCreate += "  Mindestabgabe int NOT NULL DEFAULT (1),\r\n";
            // decimal(10,2) keeps ten digits with two after the point, so the largest amount is
            // 99999999.99, and a value such as 1.005 is rounded to 1.01 when stored.
            DBDef.CommandCreate += "  Preisreduktion decimal(10,2),\r\n";
            DBDef.CommandCreate += "  CouponRefund decimal(10,2),\r\n";
            DBDef.CommandCreate += "  ArtikelBezeichnung nvarchar(250) NULL,\r\n";
            DBDef.CommandCreate += "  ArtikelAVP decimal(10,2) NULL,\r\n";
            DBDef.CommandCreate += "  \r\n";
            DBDef.CommandCreate += "  BeigabePZN nvarchar(8),\r\n";
            DBDef.CommandCreate += "  BeigabeBezeichnung nvarchar(250),\r\n";
            DBDef.CommandCreate += "  BeigabeWert decimal(10,2),\r\n";
            DBDef.CommandCreate += "  BeigabeRefund decimal(10,2),\r\n";
            DBDef.CommandCreate += "  BeigabeAVP decimal(10,2) NULL,\r\n";
            // decimal(5,2) caps a rate at 999.99; the same precision is used for MWSt below and
            // for MwSt in Position.
            DBDef.CommandCreate += "  BeigabeMwSt decimal(5,2),\r\n";
            DBDef.CommandCreate += "  \r\n";
            DBDef.CommandCreate += "  BonusPZN nvarchar(8),\r\n";
            DBDef.CommandCreate += "  BonusBezeichnung nvarchar(250),\r\n";
            DBDef.CommandCreate += "  BonusPreis decimal(10,2),\r\n";
            DBDef.CommandCreate += "  BonusWert decimal(10,2),\r\n";
            DBDef.CommandCreate += "  BonusRefund decimal(10,2),\r\n";
            DBDef.CommandCreate += "  BonusAVP DECIMAL(10,2) NULL,\r\n";
            DBDef.CommandCreate += "  \r\n";
            // Initiator and Abwickler are bracketed identifiers and both must name an existing
            // Unternehmen row, so a coupon cannot be inserted before the companies it points at.
            DBDef.CommandCreate += "  [Initiator] int NOT NULL REFERENCES Unternehmen,\r\n";
            DBDef.CommandCreate += "  [Abwickler] int NOT NULL REFERENCES Unternehmen,\r\n";
            DBDef.CommandCreate += "  \r\n";
            // Von, Bis and BisAbrechnung are required, while BisKulanz may be NULL.
            DBDef.CommandCreate += "  Von datetime NOT NULL,\r\n";
            DBDef.CommandCreate += "  Bis datetime NOT NULL,\r\n";
            DBDef.CommandCreate += "  BisKulanz datetime,\r\n";
            DBDef.CommandCreate += "  BisAbrechnung datetime NOT NULL,\r\n";
            DBDef.CommandCreate += "  \r\n";
            DBDef.CommandCreate += "  MWSt decimal(5,2) NOT NULL,\r\n";
            // With these defaults a new coupon starts with both Produktausloesung flags and
            // IstAktivApo at 1 and IstDeaktiviertDD at 0.
            DBDef.CommandCreate += "  ProduktausloesungApo BIT NOT NULL DEFAULT(1),\r\n";
            DBDef.CommandCreate += "  Produktausloesung BIT NOT NULL DEFAULT(1),\r\n";
            DBDef.CommandCreate += "  IstAktivApo BIT NOT NULL DEFAULT(1),\r\n";
            DBDef.CommandCreate += "  IstDeaktiviertDD BIT NOT NULL DEFAULT(0),\r\n";
            DBDef.CommandCreate += "  \r\n";
            DBDef.CommandCreate += "  ExportStatus INT NOT NULL DEFAULT (0),\r\n";
            DBDef.CommandCreate += "  ExportZaehler INT NOT NULL DEFAULT (0),\r\n";
            DBDef.CommandCreate += "  \r\n";
            DBDef.CommandCreate += "  LastChanged TimeStamp\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);
            #endregion
            #region CouponInhalt
            DBDef = new DBDefinition();
            DBDef.Name = "CouponInhalt";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE CouponInhalt\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "  CouponInhaltNr int PRIMARY KEY IDENTITY(1,1),\r\n";
            DBDef.CommandCreate += "  DatendienstGuid uniqueidentifier,\r\n";
            DBDef.CommandCreate += "  PZN nvarchar(8),\r\n";
            DBDef.CommandCreate += "  Bezeichnung nvarchar(250),\r\n";
            DBDef.CommandCreate += "  AVP decimal(10,2) NULL,\r\n";
            // CouponNr references Coupon's key and is nullable, so a content row need not belong
            // to a coupon; the Coupon entry precedes this one in the list.
            DBDef.CommandCreate += "  CouponNr int REFERENCES Coupon,\r\n";
            DBDef.CommandCreate += "  LastChanged TimeStamp\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);
            #endregion
            #region CouponCode
            DBDef = new DBDefinition();
            DBDef.Name = "CouponCode";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE CouponCode\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "  CouponCodeNr int PRIMARY KEY IDENTITY(1,1),\r\n";
            // CouponNr must match an existing Coupon row whenever it is not NULL.
            DBDef.CommandCreate += "  CouponNr int REFERENCES Coupon,\r\n";
            DBDef.CommandCreate += "  DatendienstGuid uniqueidentifier,\r\n";
            DBDef.CommandCreate += "  \r\n";
            DBDef.CommandCreate += "  Code NVARCHAR(50),\r\n";
            DBDef.CommandCreate += "  Bemerkung NVARCHAR(50),\r\n";
            DBDef.CommandCreate += "  LastChanged TimeStamp\r\n";
            DBDef.CommandCreate += ")\r\n";
            // The same command text continues with a second CREATE TABLE, so this single entry,
            // named CouponCode, creates both CouponCode and SicherungsstreckeHistory in one batch;
            // SicherungsstreckeHistory has no entry of its own.
            DBDef.CommandCreate += "CREATE TABLE SicherungsstreckeHistory\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "  SicherungsstreckeHistoryNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            DBDef.CommandCreate += "  DBName NVARCHAR(500) NOT NULL,\r\n";
            DBDef.CommandCreate += "  FromPath NVARCHAR(500) NOT NULL,\r\n";
            DBDef.CommandCreate += "  ToPath NVARCHAR(500) NOT NULL,\r\n";
            DBDef.CommandCreate += "  CopyWhen datetime NOT NULL,\r\n";
            // All SicherungsstreckeHistory columns are NOT NULL without defaults, so every insert
            // must supply DBName, both paths, CopyWhen and CopyStatus.
            DBDef.CommandCreate += "  CopyStatus integer NOT NULL\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);
            #endregion
            #region Beleg-Tabelle
            DBDef = new DBDefinition();
            DBDef.Name = "Beleg";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE Beleg\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "    BelegNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Jahr and BelegNummer are separate required integers next to the identity key
            // BelegNr.
            DBDef.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            DBDef.CommandCreate += "    BelegNummer INTEGER NOT NULL,\r\n";
            DBDef.CommandCreate += "    Datum DATETIME NOT NULL,\r\n";
            // AbwicklerNr refers to Unternehmen and may be NULL.
            DBDef.CommandCreate += "    AbwicklerNr INTEGER REFERENCES Unternehmen,\r\n";
            DBDef.CommandCreate += "    VerrechnungTyp INTEGER NOT NULL,\r\n";
            DBDef.CommandCreate += "    \r\n";
            // The leading -- turns the rest of this line into an SQL comment, so
            // UebertragungenWebservice and StatusLetzteUebertragung are not columns of Beleg; the
            // CRLF at the end of the piece ends the comment, and the next column definition is
            // read normally.
            DBDef.CommandCreate += "    --UebertragungenWebservice INTEGER NOT NULL DEFAULT 0,\r\n";
            DBDef.CommandCreate += "    --StatusLetzteUebertragung INTEGER,\r\n";
            DBDef.CommandCreate += "    UebertragungenMail INTEGER NOT NULL DEFAULT 0,\r\n";
            DBDef.CommandCreate += "    AusdruckAnzahl INTEGER NOT NULL DEFAULT 0,\r\n";
            DBDef.CommandCreate += "    Erledigt BIT NOT NULL DEFAULT 0,\r\n";
            DBDef.CommandCreate += "    Storniert BIT NOT NULL DEFAULT 0,\r\n";
            DBDef.CommandCreate += "    \r\n";
            DBDef.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            // As with the commented transfer columns, the Signator pair is not created; only the
            // Erfasser user and date exist, and Sig_Erfasser must match a Benutzer row when set.
            DBDef.CommandCreate += "    --Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            DBDef.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            DBDef.CommandCreate += "    --Sig_Signator_Datum datetime,\r\n";
            DBDef.CommandCreate += "    LastChanged TIMESTAMP,\r\n";
            DBDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            // Summe is required and has no default, so every Beleg insert must supply it;
            // decimal(10,3) allows values up to 9999999.999.
            DBDef.CommandCreate += "    Summe decimal(10,3) NOT NULL,\r\n";
            // CouponsNewLine uses nvarchar(max), so its text is limited only by SQL Server's
            // large-value cap of about 2 GB.
            DBDef.CommandCreate += "    CouponsNewLine nvarchar(max)\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);
            #region Add Index
            // Index entries carry only CommandIndex and no Name; this one follows the Beleg entry
            // because CREATE INDEX fails on a table that does not exist yet.
            DBDef = new DBDefinition();
            DBDef.CommandIndex = "";
            // The nonclustered index is keyed on Jahr and also stores BelegNr and LastChanged in
            // its leaf level, so a query that filters by Jahr and reads only those columns can be
            // answered from the index without touching the table rows.
            DBDef.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
            lstCreates.Add(DBDef);
            #endregion
            #endregion
            #region Position-Tabelle's
            DBDef = new DBDefinition();
            DBDef.Name = "Position";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE Position\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "    PositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            DBDef.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            // BelegNr, CouponNr and InitiatorNr are all NOT NULL foreign keys, so a Position row
            // can only be inserted after its Beleg, Coupon and Unternehmen rows exist; the entries
            // for those tables come earlier in the list for the same reason at creation time.
            DBDef.CommandCreate += "    BelegNr INTEGER NOT NULL REFERENCES Beleg,\r\n";
            DBDef.CommandCreate += "    CouponNr INTEGER NOT NULL REFERENCES Coupon,\r\n";
            DBDef.CommandCreate += "    InitiatorNr INTEGER NOT NULL REFERENCES Unternehmen,\r\n";
            DBDef.CommandCreate += "    PositionsNummer INTEGER NOT NULL,\r\n";
            DBDef.CommandCreate += "    \r\n";
            DBDef.CommandCreate += "    DatumVon datetime NOT NULL,\r\n";
            DBDef.CommandCreate += "    DatumBis datetime NOT NULL,\r\n";
            DBDef.CommandCreate += "    \r\n";
            DBDef.CommandCreate += "    PositionTyp INTEGER NOT NULL, ---Coupon/Beigabe/Bonus\r\n";
            DBDef.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            DBDef.CommandCreate += "    Bezeichnung nvarchar(250),\r\n";
            DBDef.CommandCreate += "    \r\n";
            // The three amounts use decimal(10,3) like Beleg.Summe, so 2.5 is stored as 2.500,
            // while MwSt keeps the decimal(5,2) precision of the coupon rates.
            DBDef.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL,\r\n";
            DBDef.CommandCreate += "    Verrechnungspreis DECIMAL(10,3) NOT NULL,\r\n";
            DBDef.CommandCreate += "    Verrechnungswert DECIMAL(10,3) NOT NULL,\r\n";
            DBDef.CommandCreate += "    MwSt DECIMAL(5,2) NOT NULL,\r\n";
            DBDef.CommandCreate += "    \r\n";
            DBDef.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            DBDef.CommandCreate += "    --Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            DBDef.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            DBDef.CommandCreate += "    --Sig_Signator_Datum datetime,\r\n";
            DBDef.CommandCreate += "    LastChanged TIMESTAMP,\r\n";
            // Storniert and ReorgFlag default to 0, so a new position starts with both flags
            // cleared.
            DBDef.CommandCreate += "    Storniert BIT NOT NULL DEFAULT 0,\r\n";
            DBDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);

            DBDef = new DBDefinition();
            DBDef.CommandIndex = "";
            // Keyed on BelegNr and then PositionNr, this index lists the positions of one Beleg in
            // key order; for example positions 7, 3 and 12 of Beleg 5 are found as the range
            // BelegNr = 5 and come out as 3, 7, 12.
            DBDef.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
            lstCreates.Add(DBDef);

            DBDef = new DBDefinition();
            DBDef.CommandIndex = "";
            // With LastChanged as second key column, the positions of one Beleg are ordered by
            // their rowversion, which suits lookups such as BelegNr = 5 combined with LastChanged
            // greater than an earlier value.
            DBDef.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
            lstCreates.Add(DBDef);


            DBDef = new DBDefinition();
            DBDef.CommandIndex = "";
            // A single-column index on JournalNummer; the column is required but not declared
            // unique.
            DBDef.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
            lstCreates.Add(DBDef);


            DBDef = new DBDefinition();
            DBDef.Name = "EinzelPosition";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE EinzelPosition\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "    EinzelPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // EinzelPosition refers to Position twice: PositionNr is required and PositionSubNr
            // optional, and both bind to Position's key PositionNr, so the Position entry must
            // come first.
            DBDef.CommandCreate += "    PositionNr INTEGER NOT NULL REFERENCES Position,\r\n";
            DBDef.CommandCreate += "    PositionSubNr INTEGER REFERENCES Position,\r\n";
            DBDef.CommandCreate += "    \r\n";
            // The Wawi document number, the position number and the PZN are each kept in two
            // forms, a required integer column and a nullable text column; the two NumTyp bits are
            // required as well.
            DBDef.CommandCreate += "    Wawi_BelegNummer_int integer NOT NULL,\r\n";
            DBDef.CommandCreate += "    Wawi_PositionsNummer_int integer NOT NULL,\r\n";
            DBDef.CommandCreate += "    Wawi_Beleg_NumTyp bit NOT NULL,\r\n";
            DBDef.CommandCreate += "    Wawi_Pos_NumTyp bit NOT NULL,\r\n";
            DBDef.CommandCreate += "    PZN_int integer NOT NULL,\r\n";
            DBDef.CommandCreate += "    \r\n";
            DBDef.CommandCreate += "    Wawi_BelegNummer_char nvarchar(50), -- Länge wie PositionDebug.Vorgang\r\n";
            DBDef.CommandCreate += "    Wawi_PositionsNummer_char nvarchar(20),\r\n";
            DBDef.CommandCreate += "    PZN_char nvarchar(8),\r\n";
            DBDef.CommandCreate += "    \r\n";
            DBDef.CommandCreate += "    Typ integer NOT NULL,\r\n";
            DBDef.CommandCreate += "    Datum datetime NOT NULL,\r\n";
            // MengeDB and Menge are required and MengeUebrig nullable; all three use
            // decimal(10,3), so 12.5 is stored as 12.500.
            DBDef.CommandCreate += "    MengeDB DECIMAL(10,3) NOT NULL, -- aus WAWI\r\n";
            DBDef.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL, -- benutzte Menge\r\n";
            DBDef.CommandCreate += "    MengeUebrig DECIMAL(10,3) NULL, -- für andere Abrechnungen noch frei\r\n";
            DBDef.CommandCreate += "    Einzelwert DECIMAL(10,3) NOT NULL,\r\n";
            // The four count columns are nullable decimals with three places after the point and
            // have no defaults.
            DBDef.CommandCreate += "    CouponCount  decimal(10,3),\r\n";
            DBDef.CommandCreate += "    BonusCount decimal(10,3),\r\n";
            DBDef.CommandCreate += "    BeigabeCount decimal(10,3),\r\n";
            DBDef.CommandCreate += "    ProduktCount decimal(10,3),\r\n";
            // Andrucken, Storniert and ReorgFlag all start at 0 when an insert omits them.
            DBDef.CommandCreate += "    Andrucken bit NOT NULL DEFAULT 0,\r\n";
            DBDef.CommandCreate += "    Storniert BIT NOT NULL DEFAULT 0,\r\n";
            DBDef.CommandCreate += "    \r\n";
            DBDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            DBDef.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);

            DBDef = new DBDefinition();
            DBDef.Name = "PositionDebug";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE PositionDebug\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "    PositionDebugNr INT IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Each debug row must belong to an existing Position; Flag and TextInfo are optional,
            // and TextInfo is limited only by the nvarchar(max) cap.
            DBDef.CommandCreate += "    PositionNr INT NOT NULL REFERENCES Position,\r\n";
            DBDef.CommandCreate += "    Flag int,\r\n";
            DBDef.CommandCreate += "    Vorgang nvarchar(50), -- Länge wie EinzelPosition.Wawi_BelegNummer_char\r\n";
            DBDef.CommandCreate += "    TextInfo nvarchar(max)\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);
            #endregion

            #region BelegConf-Tabellen
            DBDef = new DBDefinition();
            DBDef.Name = "BelegConf";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE BelegConf\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "\tBelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // BelegNr refers to Beleg and may be NULL; the tab characters in these pieces are
            // whitespace that SQL Server ignores.
            DBDef.CommandCreate += "\tBelegNr INT REFERENCES Beleg, \r\n";
            DBDef.CommandCreate += "\t\r\n";
            // BuchungsDatum takes the server's current time from getdate() when an insert omits
            // it, and ConfStatus starts at 0.
            DBDef.CommandCreate += "\tBuchungsDatum datetime NOT NULL default getdate(),\r\n";
            DBDef.CommandCreate += "\tConfDatum datetime,\r\n";
            DBDef.CommandCreate += "\tConfStatus INT NOT NULL DEFAULT 0,\r\n";
            DBDef.CommandCreate += "\tCustomerId NVARCHAR(20),\r\n";
            DBDef.CommandCreate += "\tDeliveryNumber NVARCHAR(20),\r\n";
            DBDef.CommandCreate += "\tWarehouseJobNumber NVARCHAR(20),\r\n";
            DBDef.CommandCreate += "\tAllPositionsOk BIT,\r\n";
            // UploadSystemId has the same bigint type as the UploadSystem key but no REFERENCES
            // clause, so any value is accepted; a constraint on it would also need the
            // UploadSystem entry moved ahead of this one.
            DBDef.CommandCreate += "\tUploadSystemId bigint,\r\n";
            // UploadTries, FirstTry and LastTry are nullable with no defaults.
            DBDef.CommandCreate += "\tUploadTries int,\r\n";
            DBDef.CommandCreate += "\tFirstTry datetime,\r\n";
            DBDef.CommandCreate += "\tLastTry datetime,\r\n";
            DBDef.CommandCreate += "\tLastChanged timestamp\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);

            #endregion

            #region Protokoll-Tabelle
            DBDef = new DBDefinition();
            DBDef.Name = "Protokoll";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE Protokoll\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "    ProtokollNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            DBDef.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            DBDef.CommandCreate += "    Detailtext NVARCHAR(MAX),\r\n";
            // Node is nvarchar(16) here, while UploadSystem and ClientAliveSystem declare their
            // Node columns as nvarchar(25).
            DBDef.CommandCreate += "    Node NVARCHAR(16),\r\n";
            // BenutzerNr is an optional reference to Benutzer: NULL is allowed, and any other
            // value must name an existing user.
            DBDef.CommandCreate += "    BenutzerNr INT REFERENCES Benutzer NULL,\r\n";
            DBDef.CommandCreate += "    MaxGANr INT,\r\n";
            DBDef.CommandCreate += "    MaxPosNr INT,\r\n";
            DBDef.CommandCreate += "    Typ INTEGER\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);
            #endregion
            #region Dokument-Tabellen
            DBDef = new DBDefinition();
            DBDef.Name = "DokumentZuordnung";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE DokumentZuordnung\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "    DokumentZuordnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // IstQueue and What are required without defaults; ReorgFlag starts at 0 and BelegNr
            // optionally refers to a Beleg.
            DBDef.CommandCreate += "    IstQueue BIT NOT NULL,\r\n";
            DBDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            DBDef.CommandCreate += "    What INT NOT NULL,\r\n";
            DBDef.CommandCreate += "    BelegNr INT REFERENCES Beleg\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);

            DBDef = new DBDefinition();
            DBDef.Name = "DokumentDBInfo";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE DokumentDBInfo\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "    DokumentDBInfoNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            DBDef.CommandCreate += "    Created DATETIME NOT NULL,\r\n";
            DBDef.CommandCreate += "    DBGuid uniqueidentifier NOT NULL,\r\n";
            DBDef.CommandCreate += "    Name nvarchar(100) NOT NULL,\r\n";
            // DBVersion becomes 100 when an insert leaves it out; Created, DBGuid and Name must
            // all be supplied.
            DBDef.CommandCreate += "    DBVersion INT NOT NULL DEFAULT 100\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);

            DBDef = new DBDefinition();
            DBDef.Name = "Dokument";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE Dokument\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "    DokumentNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Dokument depends on two tables, DokumentZuordnung and DokumentDBInfo, so both
            // entries come before it; every document row must point at one row of each.
            DBDef.CommandCreate += "    DokumentZuordnungNr INT NOT NULL REFERENCES DokumentZuordnung,\r\n";
            DBDef.CommandCreate += "    SortIndex INT NOT NULL DEFAULT 0,\r\n";
            DBDef.CommandCreate += "    Typ NVARCHAR(5) NOT NULL,\r\n";
            DBDef.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            DBDef.CommandCreate += "    Seiten int NOT NULL,\r\n";
            DBDef.CommandCreate += "    Rotation int NOT NULL DEFAULT 0,\r\n";
            DBDef.CommandCreate += "    IstGeloescht BIT NOT NULL DEFAULT 0,\r\n";
            DBDef.CommandCreate += "    IstDemo BIT NOT NULL DEFAULT 0,\r\n";
            DBDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            // Because the Daten line sits behind --, Dokument has no binary content column; rows
            // carry only DokumentdatenId, a required integer with no REFERENCES clause.
            DBDef.CommandCreate += "    --Daten VARBINARY(MAX) NOT NULL,\r\n";
            DBDef.CommandCreate += "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n";
            DBDef.CommandCreate += "    DokumentdatenId INT NOT NULL\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);

            DBDef = new DBDefinition();
            DBDef.CommandIndex = "";
            // The index orders documents first by DokumentZuordnungNr and then by DokumentNr, both
            // ascending, so all documents of one assignment sit together; for example documents 9
            // and 4 of DokumentZuordnungNr 2 come out as 4, 9. The CRLF-separated pieces form one
            // statement.
            DBDef.CommandIndex += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n";
            DBDef.CommandIndex += "(\r\n";
            DBDef.CommandIndex += "  DokumentZuordnungNr ASC,\r\n";
            DBDef.CommandIndex += "  DokumentNr ASC\r\n";
            DBDef.CommandIndex += ")\r\n";
            lstCreates.Add(DBDef);

            #endregion Dokument-Tabellen

            #region TemporaryTables
            DBDef = new DBDefinition();
            DBDef.Name = "TemporaryScanChangeset";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n";
            DBDef.CommandCreate += "(\r\n";
            // As in ChangesetInformation, the key column carries the table's own name,
            // TemporaryScanChangeset.
            DBDef.CommandCreate += "\tTemporaryScanChangeset int PRIMARY KEY IDENTITY(1,1),\r\n";
            DBDef.CommandCreate += "\tChangeset bigint,\r\n";
            DBDef.CommandCreate += "\tZeilen int\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);


            DBDef = new DBDefinition();
            DBDef.Name = "TemporaryCheckDisable";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE TemporaryCheckDisable\r\n";
            DBDef.CommandCreate += "(\r\n";
            // TemporaryCheckDisable has a single nullable int column and no key, so it can hold
            // repeated values and NULL rows.
            DBDef.CommandCreate += "\tValue int\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);
            #endregion

            #region TempLockTable
            DBDef = new DBDefinition();
            DBDef.Name = "TempLockTable(Id";
            DBDef.CommandCreate = "";
            // The whole statement sits on one line and creates a table with a single nullable INT
            // column and no key.
            DBDef.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";
            lstCreates.Add(DBDef);
            #endregion
            #region DatendienstInfo-Tabelle
            DBDef = new DBDefinition();
            DBDef.Name = "DatendienstInfo";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE DatendienstInfo\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "\tDatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            DBDef.CommandCreate += "\tTyp int NOT NULL,\r\n";
            DBDef.CommandCreate += "\tDatum datetime NOT NULL,\r\n";
            DBDef.CommandCreate += "\tDateiversion nvarchar(10),\r\n";
            // Einspieldatum defaults to the insert time, while Typ, Datum, Quelle and Success are
            // required without defaults.
            DBDef.CommandCreate += "\tEinspieldatum datetime NOT NULL DEFAULT getdate(),\r\n";
            DBDef.CommandCreate += "\tQuelle int NOT NULL,\r\n";
            DBDef.CommandCreate += "\tSuccess bit NOT NULL,\r\n";
            DBDef.CommandCreate += "\tStatus nvarchar(100)\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);
            #endregion
            #region UploadSystem-Tabelle
            DBDef = new DBDefinition();
            DBDef.Name = "UploadSystem";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE UploadSystem\r\n";
            DBDef.CommandCreate += "(\r\n";
            // The identity key is bigint, so it can count far beyond the 2147483647 rows an int
            // identity allows.
            DBDef.CommandCreate += "\tUploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            DBDef.CommandCreate += "\tThreadStart datetime NOT NULL,\r\n";
            DBDef.CommandCreate += "\tThreadLastAlive datetime NOT NULL,\r\n";
            DBDef.CommandCreate += "\tThreadId nvarchar(50),\r\n";
            DBDef.CommandCreate += "\tNode nvarchar(25),\r\n";
            // DeleteFlag starts at 0, while ThreadStart and ThreadLastAlive must both be given on
            // insert.
            DBDef.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);
            #endregion
            #region ClientAliveSystem-Tabelle
            DBDef = new DBDefinition();
            DBDef.Name = "ClientAliveSystem";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "\tClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            DBDef.CommandCreate += "\tClientStart datetime NOT NULL,\r\n";
            DBDef.CommandCreate += "\tClientLastAlive datetime NOT NULL,\r\n";
            DBDef.CommandCreate += "\tClientName nvarchar(50),\r\n";
            DBDef.CommandCreate += "\tNode nvarchar(25),\r\n";
            // ClientAliveSystem mirrors UploadSystem, with a client name instead of a thread id
            // and an extra Scan flag that also starts at 0.
            DBDef.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0,\r\n";
            DBDef.CommandCreate += "\tScan bit NOT NULL DEFAULT 0,\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);
            #endregion
            #region UpdateInfo-Tabelle
            DBDef = new DBDefinition();
            DBDef.Name = "UpdateInfo";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE UpdateInfo\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "\tUpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            DBDef.CommandCreate += "\tFileSize bigint NOT NULL,\r\n";
            DBDef.CommandCreate += "\tFileName nvarchar(100),\r\n";
            DBDef.CommandCreate += "\tLastModifiedDate datetime NOT NULL,\r\n";
            // Typ is char(1), a fixed single character; FileId is required and Eingespielt starts
            // at 0.
            DBDef.CommandCreate += "\tTyp char(1) NOT NULL,\r\n";
            DBDef.CommandCreate += "\tEingespielt BIT NOT NULL DEFAULT 0,\r\n";
            DBDef.CommandCreate += "\tFileId nvarchar(50) NOT NULL,\r\n";
            DBDef.CommandCreate += "\tFileInfoVersion nvarchar(50)\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);
            #endregion
            #region LoginInfo-Tabelle
            DBDef = new DBDefinition();
            DBDef.Name = "LoginInfo";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE LoginInfo\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "\tLoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            DBDef.CommandCreate += "\tUserId int,\r\n";
            // UserId is a plain int with no REFERENCES clause, unlike the BenutzerNr columns
            // elsewhere, so it is not checked against Benutzer.
            DBDef.CommandCreate += "\tLastLoginTime datetime NOT NULL\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);
            #endregion
            #region DownloadInfo-Tabelle
            DBDef = new DBDefinition();
            DBDef.Name = "DownloadInfo";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE DownloadInfo\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "\tDownloadInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            // DownloadInfo repeats Typ, FileSize, FileName and LastModifiedDate with the same
            // types as UpdateInfo and adds CheckedTime and an optional ResultText of up to 255
            // characters.
            DBDef.CommandCreate += "\tTyp char(1) NOT NULL,\r\n";
            DBDef.CommandCreate += "\tFileSize bigint NOT NULL,\r\n";
            DBDef.CommandCreate += "\tFileName nvarchar(100),\r\n";
            DBDef.CommandCreate += "\tLastModifiedDate datetime NOT NULL,\r\n";
            DBDef.CommandCreate += "\tCheckedTime datetime NOT NULL,\r\n";
            DBDef.CommandCreate += "\tResultText nvarchar(255)\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);
            #endregion
            #region ART-Tabelle
            DBDef = new DBDefinition();
            // Unlike the other entries, the Name here keeps the square brackets of the quoted
            // identifier.
            DBDef.Name = "[ART]";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE [ART]\r\n";
            DBDef.CommandCreate += "(\r\n";
            // PZN is an int primary key without IDENTITY, since that option sits behind the --
            // comment, so every insert must supply the PZN value itself.
            DBDef.CommandCreate += "  [PZN] [int] NOT NULL PRIMARY KEY, --IDENTITY(1,1),\r\n";
            // COLLATE Latin1_General_CI_AS ties these varchar columns to a case-insensitive,
            // accent-sensitive collation whatever the database default is, so comparisons on them
            // ignore letter case.
            DBDef.CommandCreate += "  [Bezeichnung1] [varchar] (28) COLLATE Latin1_General_CI_AS NOT NULL,\r\n";
            DBDef.CommandCreate += "  [Bezeichnung2] [varchar] (28) COLLATE Latin1_General_CI_AS NULL,\r\n";
            DBDef.CommandCreate += "  [Menge] [decimal] (10, 5) NULL,\r\n";
            DBDef.CommandCreate += "  [Einheit] [varchar] (2) COLLATE Latin1_General_CI_AS NULL,\r\n";
            DBDef.CommandCreate += "  [Darreichungsform] [varchar] (3) COLLATE Latin1_General_CI_AS NULL,\r\n";
            DBDef.CommandCreate += "  [Veraenderungsdatum] [date] NULL,\r\n";
            DBDef.CommandCreate += "  [AusserVerkehr] [bit] NOT NULL,\r\n";
            // AEP, KKP, MwSt and AVP are required int columns here, unlike the decimal amounts in
            // the coupon tables.
            DBDef.CommandCreate += "  [AEP] [int] NOT NULL,\r\n";
            DBDef.CommandCreate += "  [KKP] [int] NOT NULL,\r\n";
            DBDef.CommandCreate += "  [SGAnhang3Kennz] [bit] NOT NULL,\r\n";
            // BezeichnungGesamt is computed: Bezeichnung1, a space, Menge truncated to an integer
            // and right-aligned in five characters, a space, then Einheit. For Bezeichnung1
            // 'TABLETTEN', Menge 20.5 and Einheit 'ST' it yields 'TABLETTEN    20 ST'. With
            // default settings a NULL Menge or Einheit makes the whole value NULL; decimal(10,5)
            // allows at most five integer digits, which exactly fill the field.
            DBDef.CommandCreate += "  [BezeichnungGesamt] AS ((((([Bezeichnung1]+' '))+right('     '+CONVERT([varchar],CONVERT([int],[Menge],(0)),(0)),(5)))+' ')+[Einheit]),\r\n";
            DBDef.CommandCreate += "  [MwSt] [int] NOT NULL,\r\n";
            DBDef.CommandCreate += "  [AVP] [int] NOT NULL,\r\n";
            DBDef.CommandCreate += "  GeloeschtAm datetime NULL\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);
            #endregion [ART]
            #region CouponSyncLog
            DBDef = new DBDefinition();
            DBDef.Name = "CouponSyncLog";
            DBDef.CommandCreate = "";
            DBDef.CommandCreate += "CREATE TABLE CouponSyncLog\r\n";
            DBDef.CommandCreate += "(\r\n";
            DBDef.CommandCreate += "  CouponSyncLogId [int] NOT NULL PRIMARY KEY IDENTITY(1,1),\r\n";
            // SyncedAtVersion must be supplied as a bigint, while SyncedAt defaults to the server
            // time of the insert.
            DBDef.CommandCreate += "  SyncedAtVersion bigint NOT NULL,\r\n";
            DBDef.CommandCreate += "  SyncedAt datetime NOT NULL default getdate()\r\n";
            DBDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBDef);
            #endregion
        }

        #endregion
    }
}
