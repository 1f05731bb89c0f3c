/*
 * Collects the SQL Server statements that define schema version 4 as a sequence of DBDefinition
 * entries in the lstCreates list: table creations, two statements that reset the version table,
 * and nonclustered indexes. InitTables takes no input and returns nothing; it only appends, and
 * whatever reads lstCreates decides when and how the texts run. Most entries take one of three
 * shapes: a Name with a CommandCreate text, a nameless CommandUpdate text, or a nameless
 * CommandIndex text placed right after the table it indexes. The list order puts every table named
 * in a REFERENCES clause ahead of the tables that point to it, which matters when the statements
 * run in list order.
 */
using System.Linq;

namespace SelsaVio.DAL
{
    public partial class DBVersion004 : DBVersionBase, IDBVersionInit
    {
        #region Members from IDBVersionInit

        /// <summary>
        /// Appends to lstCreates without clearing it first, so calling it twice on one instance
        /// leaves every definition in the list twice. Each block follows the same recipe: create a
        /// DBDefinition, set Name, build the command text one SQL line at a time with a trailing
        /// \r\n, then Add it.
        /// </summary>
        public void InitTables()
        {
            // Every block below assigns a fresh new DBDefinition() before setting any property, so
            // a Name or command text set for one table never carries over into the next entry.
            DBDefinition dbDef = null;
            #region DBVersion

            dbDef = new DBDefinition();
            // Name repeats the table name written in the CREATE TABLE text; the update and index
            // entries further down leave Name unset.
            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE DBVersion\r\n";
            dbDef.CommandCreate += "(\r\n";
            // IDENTITY(1,1) makes SQL Server number the rows itself, starting at 1 and stepping by
            // 1, so inserts must not supply DBVersionId; the same pattern keys most tables below.
            dbDef.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            // This entry carries only CommandUpdate, with no Name and no CommandCreate. Together
            // with the next entry it first empties DBVersion and then inserts one row, so if both
            // run in list order the table ends up with exactly one version row, whatever it held
            // before.
            dbDef = new DBDefinition();
            dbDef.CommandUpdate = "";
            dbDef.CommandUpdate += "DELETE FROM DBVersion\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            dbDef.CommandUpdate = "";
            // 4.ToString() yields "4", so the stored text is INSERT INTO DBVersion(VersionsNummer)
            // VALUES (4) followed by a space and \r\n. The number is written without quotes into a
            // VARCHAR column, so SQL Server converts the integer 4 to the string '4' on insert; it
            // is the same number as in the class name.
            dbDef.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES (" + 4.ToString() + ") \r\n";
            lstCreates.Add(dbDef);

            #endregion DBVersion

            #region ChangesetInformation

            // ChangesetInformation names its key column after the table itself and has no
            // REFERENCES in either direction, so its position in the list does not depend on any
            // other entry.
            dbDef = new DBDefinition();
            dbDef.Name = "ChangesetInformation";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE ChangesetInformation\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    ChangesetInformation INT PRIMARY KEY IDENTITY(1,1),\r\n";
            dbDef.CommandCreate += "    Jahr INT,\r\n";
            dbDef.CommandCreate += "    PosLastChanged bigint,\r\n";
            dbDef.CommandCreate += "    BelegLastChanged bigint,\r\n";
            dbDef.CommandCreate += "    PositionsCount int\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            #endregion ChangesetInformation

            #region Benutzer

            dbDef = new DBDefinition();
            dbDef.Name = "Benutzer";
            dbDef.CommandCreate = "";
            // Benutzer is created before Beleg, Position and Protokoll because all three declare
            // REFERENCES Benutzer, and a foreign key cannot point at a table that does not exist
            // yet.
            dbDef.CommandCreate += "CREATE TABLE Benutzer\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    BenutzerNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    BenutzerName VARCHAR(20) NOT NULL,\r\n";
            dbDef.CommandCreate += "    Titel NVARCHAR(50),\r\n";
            dbDef.CommandCreate += "    Nachname NVARCHAR(50),\r\n";
            dbDef.CommandCreate += "    Vorname NVARCHAR(50),\r\n";
            dbDef.CommandCreate += "    Salt NVARCHAR(200),\r\n";
            dbDef.CommandCreate += "    Passwort NVARCHAR(200) NOT NULL,\r\n";
            dbDef.CommandCreate += "    IstSuperUser BIT NOT NULL,\r\n";
            // DEFAULT 0 on a NOT NULL bit lets inserts omit istDeaktiviert and get 0. AngelegtAm
            // stays nullable, so its getdate() default applies only when an insert leaves the
            // column out, not when it passes NULL explicitly.
            dbDef.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    AngelegtAm datetime DEFAULT getdate(),\r\n";
            dbDef.CommandCreate += "    LastLoginWithVersion NVARCHAR(20),\r\n";
            // A timestamp column in SQL Server is a rowversion: the server writes a new binary
            // value on every insert and update of the row, so the application never sets it and
            // can compare it to detect changes. A table may hold only one such column.
            dbDef.CommandCreate += "    LastChanged timestamp\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            #endregion Benutzer

            #region Unternehmen

            dbDef = new DBDefinition();
            dbDef.Name = "Unternehmen";
            dbDef.CommandCreate = "";
            // Unternehmen comes before UnternehmenAP, Aktion, Coupon, Beleg and Position in the
            // list, since each of them references it.
            dbDef.CommandCreate += "CREATE TABLE Unternehmen\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    UnternehmenNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    Bezeichnung NVARCHAR(250) NOT NULL,\r\n";
            // Bemerkung is NOT NULL with no DEFAULT, unlike the other NOT NULL columns here, so
            // every insert into Unternehmen must pass a value for it.
            dbDef.CommandCreate += "    Bemerkung NVARCHAR(1000) NOT NULL,\r\n";
            dbDef.CommandCreate += "    ZuHanden NVARCHAR(100),\r\n";
            dbDef.CommandCreate += "    Strasse NVARCHAR(100),\r\n";
            dbDef.CommandCreate += "    PLZ NVARCHAR(5),\r\n";
            dbDef.CommandCreate += "    Ort NVARCHAR(100),\r\n";
            dbDef.CommandCreate += "    Land NVARCHAR(50),\r\n";
            // Lines holding only spaces and \r\n add blank lines to the SQL text and change
            // nothing in the statement.
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    VerrechnungTyp INT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    Grosshandelskennung NVARCHAR(5),   \r\n";
            dbDef.CommandCreate += "    Mail NVARCHAR(100),\r\n";
            dbDef.CommandCreate += "    \r\n";
            // ExportStatus and ExportZaehler appear in this same NOT NULL DEFAULT (0) form in
            // Aktion and Coupon as well, so new rows in all three tables start at 0 when an insert
            // leaves them out.
            dbDef.CommandCreate += "    ExportStatus INT NOT NULL DEFAULT (0),\r\n";
            dbDef.CommandCreate += "    ExportZaehler INT NOT NULL DEFAULT (0),\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            // DatendienstGuid is a nullable uniqueidentifier without a unique constraint, so the
            // database accepts several rows with the same GUID, or rows with none.
            dbDef.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            #endregion Unternehmen

            #region UnternehmenAP

            dbDef = new DBDefinition();
            dbDef.Name = "UnternehmenAP";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE UnternehmenAP\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    UnternehmenAPNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // REFERENCES Unternehmen without a column list points at the primary key of
            // Unternehmen, UnternehmenNr. The column is nullable, so a row may exist with no
            // company, while any non-NULL value must match an existing UnternehmenNr.
            dbDef.CommandCreate += "    UnternehmenNr INTEGER REFERENCES Unternehmen,\r\n";
            dbDef.CommandCreate += "    Ansprechpartner NVARCHAR(100),\r\n";
            dbDef.CommandCreate += "    Telefon NVARCHAR(100),\r\n";
            dbDef.CommandCreate += "    Mail NVARCHAR(100),\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            dbDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            #endregion UnternehmenAP

            #region Aktion

            dbDef = new DBDefinition();
            dbDef.Name = "Aktion";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Aktion\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    AktionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // AbwicklerNr references Unternehmen under a different column name, so joins pair
            // AbwicklerNr with UnternehmenNr. Aktion must exist before Coupon and Beleg, which
            // both reference it.
            dbDef.CommandCreate += "    AbwicklerNr INTEGER REFERENCES Unternehmen,\r\n";
            dbDef.CommandCreate += "    Bezeichnung NVARCHAR(100),\r\n";
            dbDef.CommandCreate += "    Beschreibung nvarchar(1000),\r\n";
            dbDef.CommandCreate += "        \r\n";
            // Von, Bis and BisAbrechnung are required and BisKulanz is nullable; Coupon repeats
            // the same four dates. No CHECK constraint relates the dates to each other, so the
            // database accepts any order among them.
            dbDef.CommandCreate += "    Von datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "    Bis datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "    BisKulanz datetime,\r\n";
            dbDef.CommandCreate += "    BisAbrechnung datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    ExportStatus INT NOT NULL DEFAULT (0),\r\n";
            dbDef.CommandCreate += "    ExportZaehler INT NOT NULL DEFAULT (0),\r\n";
            dbDef.CommandCreate += "    \r\n";
            // These four bit columns default to 1 except IstDeaktiviertDD, which defaults to 0;
            // Coupon repeats them with the same defaults.
            dbDef.CommandCreate += "    ProduktausloesungApo BIT NOT NULL DEFAULT(1),\r\n";
            dbDef.CommandCreate += "    Produktausloesung BIT NOT NULL DEFAULT(1),\r\n";
            dbDef.CommandCreate += "    IstAktivApo BIT NOT NULL DEFAULT(1),\r\n";
            dbDef.CommandCreate += "    IstDeaktiviertDD BIT NOT NULL DEFAULT(0),\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            dbDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            #endregion Aktion

            #region Parameter
            // Parameter neither references nor is referenced by another table. Name, Strasse and
            // Ort are NOT NULL DEFAULT '', so an insert that omits them stores an empty string
            // instead of failing.
            dbDef = new DBDefinition();
            dbDef.Name = "Parameter";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Parameter\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    ParameterNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    Name NVARCHAR(100) NOT NULL DEFAULT '',\r\n";
            dbDef.CommandCreate += "    Strasse NVARCHAR(60) NOT NULL DEFAULT '',\r\n";
            dbDef.CommandCreate += "    Ort NVARCHAR(50) NOT NULL DEFAULT '',\r\n";
            dbDef.CommandCreate += "    Lizenz NVARCHAR(100),\r\n";

            // obsolet, Keep alive
            dbDef.CommandCreate += "    WebserviceURL nvarchar(500),\r\n";
            dbDef.CommandCreate += "    WebserviceUser nvarchar(50),\r\n";
            dbDef.CommandCreate += "    WebservicePassword nvarchar(50),\r\n";
            dbDef.CommandCreate += "    WebserviceIDF nvarchar(50),\r\n";

            dbDef.CommandCreate += "    StammURL nvarchar(500),\r\n";
            dbDef.CommandCreate += "    PVStammURL nvarchar(500),\r\n";
            // DisableAutoRotate is an INT, not a BIT, so it accepts any integer; DEFAULT 0 fills
            // it when an insert leaves it out.
            dbDef.CommandCreate += "    DisableAutoRotate INT NOT NULL DEFAULT 0,\r\n";

            // obsolet, Keep alive
            dbDef.CommandCreate += "    AVSMandantId INT NOT NULL DEFAULT -1,\r\n";
            dbDef.CommandCreate += "    AVSTNS nvarchar(50) NOT NULL DEFAULT 'avsprod.world',\r\n";
            // The defaults let inserts omit these NOT NULL columns: AVSMandantId becomes -1,
            // AVSTNS the fixed text literal, WawiTyp 0.
            dbDef.CommandCreate += "    WawiTyp INT NOT NULL DEFAULT 0,\r\n";
            // obsolet, Keep alive bis hier

            dbDef.CommandCreate += "    SicherungsstreckeAktiv BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    SicherungsstreckePfad nvarchar(500),\r\n";
            dbDef.CommandCreate += "    SicherungsstreckeBenutzer nvarchar(500),\r\n";
            dbDef.CommandCreate += "    SicherungsstreckeKennwort nvarchar(500),\r\n";
            dbDef.CommandCreate += "    BackupPath nvarchar(255),\r\n";
            // BackupTime and BackupGenerations are nullable with no default, so a freshly inserted
            // Parameter row carries NULL in both until something writes them.
            dbDef.CommandCreate += "    BackupTime datetime,\r\n";
            dbDef.CommandCreate += "    BackupGenerations int,\r\n";

            // obsolet, Keep alive
            dbDef.CommandCreate += "    CouponingAktiv BIT NOT NULL DEFAULT 1,\r\n";
            dbDef.CommandCreate += "    ProduktausloesungAktiv BIT NOT NULL DEFAULT 1,\r\n";
            // obsolet, Keep alive bis hier

            dbDef.CommandCreate += "    ZentraleInstanz BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    MailAdresse nvarchar(100),\r\n";
            dbDef.CommandCreate += "    MailUser nvarchar(100),\r\n";
            dbDef.CommandCreate += "    MailKennwort nvarchar(500),\r\n";
            dbDef.CommandCreate += "    MailURL nvarchar(200),\r\n";
            dbDef.CommandCreate += "    Mailtyp int NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    PDFDirectory nvarchar(400),\r\n";
            // StartBelegNr is NOT NULL DEFAULT 1, so a Parameter row inserted without it holds 1.
            dbDef.CommandCreate += "    StartBelegNr int NOT NULL DEFAULT 1,\r\n";
            dbDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);
            #endregion Parameter

            #region CouponInitial

            dbDef = new DBDefinition();
            dbDef.Name = "CouponInitial";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE CouponInitial\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "  CouponInitialNr int PRIMARY KEY IDENTITY(1,1),\r\n";
            // Coupon_DatendienstGuid is NOT NULL but has no REFERENCES, which is why CouponInitial
            // can be created ahead of Coupon; the database does not check that a Coupon row with
            // that GUID exists, and Coupon.DatendienstGuid is not unique, so it could not serve as
            // a foreign-key target as defined.
            dbDef.CommandCreate += "  Coupon_DatendienstGuid uniqueidentifier NOT NULL,\r\n";
            dbDef.CommandCreate += "  Ab datetime\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            #endregion CouponInitial

            #region Coupon

            dbDef = new DBDefinition();
            dbDef.Name = "Coupon";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Coupon\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "  CouponNr int PRIMARY KEY IDENTITY(1,1),\r\n";
            dbDef.CommandCreate += "  DatendienstGuid uniqueidentifier,\r\n";
            dbDef.CommandCreate += "  PZN nvarchar(8),\r\n";
            // An SQL -- comment runs only to the end of its line. The \r\n appended to each piece
            // ends it; without that line break, the remaining column definitions after it would be
            // commented out too.
            dbDef.CommandCreate += "  Bezeichnung nvarchar(250), -- Länge in Position kontrollieren!\r\n";
            dbDef.CommandCreate += "  Bemerkung nvarchar(250),\r\n";
            dbDef.CommandCreate += "  Beschreibung nvarchar(1000),\r\n";
            dbDef.CommandCreate += "  Mindestabgabe int NOT NULL DEFAULT (1),\r\n";
            // decimal(10,2) holds ten digits, two of them after the point, so the largest value is
            // 99999999.99; the decimal(5,2) columns MWSt and BeigabeMwSt top out at 999.99.
            dbDef.CommandCreate += "  Preisreduktion decimal(10,2),\r\n";
            dbDef.CommandCreate += "  CouponRefund decimal(10,2),\r\n";
            dbDef.CommandCreate += "  ArtikelBezeichnung nvarchar(250) NULL,\r\n";
            dbDef.CommandCreate += "  ArtikelAVP decimal(10,2) NULL,\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  BeigabePZN nvarchar(8),\r\n";
            dbDef.CommandCreate += "  BeigabeBezeichnung nvarchar(250),\r\n";
            dbDef.CommandCreate += "  BeigabeWert decimal(10,2),\r\n";
            dbDef.CommandCreate += "  BeigabeRefund decimal(10,2),\r\n";
            dbDef.CommandCreate += "  BeigabeAVP decimal(10,2) NULL,\r\n";
            dbDef.CommandCreate += "  BeigabeMwSt decimal(5,2),\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  BonusPZN nvarchar(8),\r\n";
            dbDef.CommandCreate += "  BonusBezeichnung nvarchar(250),\r\n";
            dbDef.CommandCreate += "  BonusPreis decimal(10,2),\r\n";
            dbDef.CommandCreate += "  BonusWert decimal(10,2),\r\n";
            dbDef.CommandCreate += "  BonusRefund decimal(10,2),\r\n";
            dbDef.CommandCreate += "  BonusAVP DECIMAL(10,2) NULL,\r\n";
            dbDef.CommandCreate += "  \r\n";
            // Square brackets quote identifiers, so [Aktion] is simply a column sharing its name
            // with the Aktion table it references. Initiator and Abwickler are both NOT NULL
            // references to Unternehmen, so each coupon needs two existing company rows, which may
            // be the same row.
            dbDef.CommandCreate += "  [Initiator] int NOT NULL REFERENCES Unternehmen,\r\n";
            dbDef.CommandCreate += "  [Abwickler] int NOT NULL REFERENCES Unternehmen,\r\n";
            dbDef.CommandCreate += "  [Aktion] int NULL REFERENCES Aktion, -- NULLABLE wegen Abwärtskompatibilität\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  Von datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "  Bis datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "  BisKulanz datetime,\r\n";
            dbDef.CommandCreate += "  BisAbrechnung datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  MWSt decimal(5,2) NOT NULL,\r\n";
            dbDef.CommandCreate += "  ProduktausloesungApo BIT NOT NULL DEFAULT(1),\r\n";
            dbDef.CommandCreate += "  Produktausloesung BIT NOT NULL DEFAULT(1),\r\n";
            dbDef.CommandCreate += "  IstAktivApo BIT NOT NULL DEFAULT(1),\r\n";
            dbDef.CommandCreate += "  IstDeaktiviertDD BIT NOT NULL DEFAULT(0),\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  ExportStatus INT NOT NULL DEFAULT (0),\r\n";
            dbDef.CommandCreate += "  ExportZaehler INT NOT NULL DEFAULT (0),\r\n";
            dbDef.CommandCreate += "  \r\n";
            // [Flag] is NOT NULL DEFAULT 0, so inserts that omit it store 0.
            dbDef.CommandCreate += "  [Flag] BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  LastChanged TimeStamp\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            #endregion Coupon

            #region CouponInhalt

            dbDef = new DBDefinition();
            dbDef.Name = "CouponInhalt";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE CouponInhalt\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "  CouponInhaltNr int PRIMARY KEY IDENTITY(1,1),\r\n";
            dbDef.CommandCreate += "  DatendienstGuid uniqueidentifier,\r\n";
            dbDef.CommandCreate += "  PZN nvarchar(8),\r\n";
            dbDef.CommandCreate += "  Bezeichnung nvarchar(250),\r\n";
            dbDef.CommandCreate += "  AVP decimal(10,2) NULL,\r\n";
            // CouponNr is a nullable reference to Coupon's primary key, so CouponInhalt must
            // follow Coupon in the list; rows with NULL here belong to no coupon.
            dbDef.CommandCreate += "  CouponNr int REFERENCES Coupon,\r\n";
            dbDef.CommandCreate += "  LastChanged TimeStamp\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);
            #endregion CouponInhalt

            #region CouponCode

            dbDef = new DBDefinition();
            dbDef.Name = "CouponCode";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE CouponCode\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "  CouponCodeNr int PRIMARY KEY IDENTITY(1,1),\r\n";
            // As in CouponInhalt, CouponNr is a nullable reference to Coupon, so CouponCode also
            // has to be created after Coupon.
            dbDef.CommandCreate += "  CouponNr int REFERENCES Coupon,\r\n";
            dbDef.CommandCreate += "  DatendienstGuid uniqueidentifier,\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  Code NVARCHAR(50),\r\n";
            dbDef.CommandCreate += "  CodeTyp NVARCHAR(10),\r\n";
            dbDef.CommandCreate += "  Bemerkung NVARCHAR(50),\r\n";
            dbDef.CommandCreate += "  LastChanged TimeStamp\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);
            #endregion CouponCode


            #region SicherungsstreckeHistory

            // Apart from the identity key every column in SicherungsstreckeHistory is NOT NULL
            // with no default, so each insert must supply DBName, FromPath, ToPath, CopyWhen and
            // CopyStatus; the table has no LastChanged rowversion.
            dbDef = new DBDefinition();
            dbDef.Name = "SicherungsstreckeHistory";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE SicherungsstreckeHistory\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "  SicherungsstreckeHistoryNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "  DBName NVARCHAR(500) NOT NULL,\r\n";
            dbDef.CommandCreate += "  FromPath NVARCHAR(500) NOT NULL,\r\n";
            dbDef.CommandCreate += "  ToPath NVARCHAR(500) NOT NULL,\r\n";
            dbDef.CommandCreate += "  CopyWhen datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "  CopyStatus integer NOT NULL\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            #endregion SicherungsstreckeHistory

            #region Beleg

            dbDef = new DBDefinition();
            dbDef.Name = "Beleg";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Beleg\r\n";
            dbDef.CommandCreate += "(\r\n";
            // BelegNr is the identity key, while Jahr and BelegNummer are separate NOT NULL
            // integers with no unique constraint, so the database does not stop two Beleg rows
            // from sharing a year and number.
            dbDef.CommandCreate += "    BelegNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            dbDef.CommandCreate += "    BelegNummer INTEGER NOT NULL,\r\n";
            dbDef.CommandCreate += "    Datum DATETIME NOT NULL,\r\n";
            dbDef.CommandCreate += "    AbwicklerNr INTEGER REFERENCES Unternehmen,\r\n";
            dbDef.CommandCreate += "    AktionNr INTEGER REFERENCES Aktion,\r\n";
            dbDef.CommandCreate += "    VerrechnungTyp INTEGER NOT NULL,\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    UebertragungenWebservice INTEGER NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    StatusLetzteUebertragung INTEGER,\r\n";
            dbDef.CommandCreate += "    UebertragungenMail INTEGER NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    AusdruckAnzahl INTEGER NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    Erledigt BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    Storniert BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            // The two Sig_Signator lines stay in the SQL text, but SQL Server ignores them because
            // each ends at its own \r\n; only Sig_Erfasser and Sig_Erfasser_Datum are created.
            dbDef.CommandCreate += "    --Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            dbDef.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            dbDef.CommandCreate += "    --Sig_Signator_Datum datetime,\r\n";
            dbDef.CommandCreate += "    LastChanged TIMESTAMP,\r\n";
            dbDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            // Summe is decimal(10,3), so it ranges up to 9999999.999, and as a NOT NULL column
            // without a default it must be given on every insert.
            dbDef.CommandCreate += "    Summe decimal(10,3) NOT NULL,\r\n";
            dbDef.CommandCreate += "    CouponsNewLine nvarchar(max)\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
            // The index keys on Jahr and INCLUDEs BelegNr and LastChanged, so a query filtering by
            // Jahr that reads only these columns is answered from the index without touching the
            // table rows. The entry holds only CommandIndex and comes after the Beleg entry
            // because the table must exist first.
            dbDef.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
            lstCreates.Add(dbDef); 
            #endregion Beleg

            #region Position

            dbDef = new DBDefinition();
            dbDef.Name = "Position";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Position\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    PositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            // Position requires BelegNr, CouponNr and InitiatorNr, so Beleg, Coupon and
            // Unternehmen all have to be created earlier in the list.
            dbDef.CommandCreate += "    BelegNr INTEGER NOT NULL REFERENCES Beleg,\r\n";
            dbDef.CommandCreate += "    CouponNr INTEGER NOT NULL REFERENCES Coupon,\r\n";
            dbDef.CommandCreate += "    InitiatorNr INTEGER NOT NULL REFERENCES Unternehmen,\r\n";
            dbDef.CommandCreate += "    PositionsNummer INTEGER NOT NULL,\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    DatumVon datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "    DatumBis datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "    \r\n";
            // The ---Coupon/Beigabe/Bonus remark is an SQL comment closed by the \r\n; PositionTyp
            // itself is a plain INTEGER with no CHECK, so the database accepts any value.
            dbDef.CommandCreate += "    PositionTyp INTEGER NOT NULL, ---Coupon/Beigabe/Bonus\r\n";
            dbDef.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            dbDef.CommandCreate += "    Bezeichnung nvarchar(250),\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL,\r\n";
            // Menge, Verrechnungspreis and Verrechnungswert are independent NOT NULL decimal(10,3)
            // columns; nothing in the schema computes or checks Verrechnungswert from the other
            // two.
            dbDef.CommandCreate += "    Verrechnungspreis DECIMAL(10,3) NOT NULL,\r\n";
            dbDef.CommandCreate += "    Verrechnungswert DECIMAL(10,3) NOT NULL,\r\n";
            dbDef.CommandCreate += "    MwSt DECIMAL(5,2) NOT NULL,\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            dbDef.CommandCreate += "    --Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            dbDef.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            dbDef.CommandCreate += "    --Sig_Signator_Datum datetime,\r\n";
            dbDef.CommandCreate += "    LastChanged TIMESTAMP,\r\n";
            dbDef.CommandCreate += "    Storniert BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
            // Keying on BelegNr and then PositionNr lets the server seek the positions of one
            // Beleg and return them in PositionNr order without a separate sort.
            dbDef.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
            // This second index on Position pairs BelegNr with the LastChanged rowversion, so
            // lookups per Beleg that compare rowversions can be served from the index.
            dbDef.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
            // A single-column index on JournalNummer, which has no uniqueness constraint, so
            // several positions may share a number and a lookup can return more than one row.
            dbDef.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
            lstCreates.Add(dbDef);

            #endregion Position

            #region EinzelPosition

            dbDef = new DBDefinition();
            dbDef.Name = "EinzelPosition";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE EinzelPosition\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    EinzelPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // EinzelPosition references Position twice, both times through Position's primary key:
            // PositionNr is required, PositionSubNr is nullable, and any non-NULL value in either
            // must match an existing position.
            dbDef.CommandCreate += "    PositionNr INTEGER NOT NULL REFERENCES Position,\r\n";
            dbDef.CommandCreate += "    PositionSubNr INTEGER REFERENCES Position,\r\n";
            dbDef.CommandCreate += "    \r\n";
            // Each WAWI number is held in a NOT NULL integer column here and in a nullable text
            // column below, next to the bit columns Wawi_Beleg_NumTyp and Wawi_Pos_NumTyp; the
            // schema stores both forms and does not tie them together.
            dbDef.CommandCreate += "    Wawi_BelegNummer_int integer NOT NULL,\r\n";
            dbDef.CommandCreate += "    Wawi_PositionsNummer_int integer NOT NULL,\r\n";
            dbDef.CommandCreate += "    Wawi_Beleg_NumTyp bit NOT NULL,\r\n";
            dbDef.CommandCreate += "    Wawi_Pos_NumTyp bit NOT NULL,\r\n";
            dbDef.CommandCreate += "    PZN_int integer NOT NULL,\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    Wawi_BelegNummer_char nvarchar(50), -- Länge wie PositionDebug.Vorgang\r\n";
            dbDef.CommandCreate += "    Wawi_PositionsNummer_char nvarchar(20),\r\n";
            dbDef.CommandCreate += "    PZN_char nvarchar(8),\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    Typ integer NOT NULL,\r\n";
            dbDef.CommandCreate += "    Datum datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "    MengeDB DECIMAL(10,3) NOT NULL, -- aus WAWI\r\n";
            dbDef.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL, -- benutzte Menge\r\n";
            dbDef.CommandCreate += "    MengeUebrig DECIMAL(10,3) NULL, -- für andere Abrechnungen noch frei\r\n";
            dbDef.CommandCreate += "    Einzelwert DECIMAL(10,3) NOT NULL,\r\n";
            dbDef.CommandCreate += "    CouponCount  decimal(10,3),\r\n";
            dbDef.CommandCreate += "    BonusCount decimal(10,3),\r\n";
            dbDef.CommandCreate += "    BeigabeCount decimal(10,3),\r\n";
            dbDef.CommandCreate += "    ProduktCount decimal(10,3),\r\n";
            dbDef.CommandCreate += "    Andrucken bit NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    Storniert BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
            // WHERE Storniert = 0 makes this a filtered index holding only rows with Storniert =
            // 0; the optimizer uses it only for queries whose predicate includes that condition,
            // and rows switched to Storniert = 1 leave it. A seek needs the key columns in this
            // order from the left: the two bit columns, then the integer numbers, then the text
            // numbers.
            dbDef.CommandIndex += "CREATE NONCLUSTERED INDEX indEinzelPosition_RestMenge ON EinzelPosition\r\n";
            dbDef.CommandIndex += "(\r\n";
            dbDef.CommandIndex += "  Wawi_Beleg_NumTyp,\r\n";
            dbDef.CommandIndex += "  Wawi_Pos_NumTyp,\r\n";
            dbDef.CommandIndex += "  Wawi_BelegNummer_int,\r\n";
            dbDef.CommandIndex += "  Wawi_PositionsNummer_int,\r\n";
            dbDef.CommandIndex += "  Wawi_BelegNummer_char,\r\n";
            dbDef.CommandIndex += "  Wawi_PositionsNummer_char\r\n";
            dbDef.CommandIndex += ")\r\n";
            dbDef.CommandIndex += "WHERE Storniert = 0\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            lstCreates.Add(dbDef);
            #endregion EinzelPosition

            #region Logging
            dbDef = new DBDefinition();
            // PositionDebug references Position and is therefore placed after it; PositionNr is
            // required, so every debug row belongs to an existing position.
            dbDef.Name = "PositionDebug";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE PositionDebug\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    PositionDebugNr INT IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    PositionNr INT NOT NULL REFERENCES Position,\r\n";
            dbDef.CommandCreate += "    Flag int,\r\n";
            dbDef.CommandCreate += "    Vorgang nvarchar(50), -- Länge wie EinzelPosition.Wawi_BelegNummer_char\r\n";
            dbDef.CommandCreate += "    TextInfo nvarchar(max)\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);
            #endregion Logging

            #region BelegConf

            dbDef = new DBDefinition();
            dbDef.Name = "BelegConf";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE BelegConf\r\n";
            dbDef.CommandCreate += "(\r\n";
            // The BelegConf text indents with \t instead of spaces; whitespace inside the SQL has
            // no effect on the statement.
            dbDef.CommandCreate += "\tBelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "\tBelegNr INT REFERENCES Beleg, \r\n";
            dbDef.CommandCreate += "\t\r\n";
            // BuchungsDatum is NOT NULL with a getdate() default, so an insert that omits it gets
            // the server's current time, while ConfDatum stays NULL until written.
            dbDef.CommandCreate += "\tBuchungsDatum datetime NOT NULL default getdate(),\r\n";
            dbDef.CommandCreate += "\tConfDatum datetime,\r\n";
            dbDef.CommandCreate += "\tConfStatus INT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "\tCustomerId NVARCHAR(20),\r\n";
            dbDef.CommandCreate += "\tDeliveryNumber NVARCHAR(20),\r\n";
            dbDef.CommandCreate += "\tWarehouseJobNumber NVARCHAR(20),\r\n";
            dbDef.CommandCreate += "\tAllPositionsOk BIT,\r\n";
            // UploadSystemId has the same bigint type as UploadSystem.UploadSystemId but no
            // REFERENCES, so the database does not check it; UploadSystem is created later in the
            // list, so adding such a reference would also mean moving UploadSystem ahead of
            // BelegConf.
            dbDef.CommandCreate += "\tUploadSystemId bigint,\r\n";
            dbDef.CommandCreate += "\tUploadTries int,\r\n";
            dbDef.CommandCreate += "\tFirstTry datetime,\r\n";
            dbDef.CommandCreate += "\tLastTry datetime,\r\n";
            dbDef.CommandCreate += "\tLastChanged timestamp\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);
            #endregion BelegConf

            #region Protokoll
            dbDef = new DBDefinition();
            dbDef.Name = "Protokoll";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Protokoll\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    ProtokollNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            dbDef.CommandCreate += "    Detailtext NVARCHAR(MAX),\r\n";
            dbDef.CommandCreate += "    Node NVARCHAR(16),\r\n";
            // The NULL after the REFERENCES clause only marks the column as nullable, so protocol
            // rows can be written without a user while any given BenutzerNr must exist in
            // Benutzer.
            dbDef.CommandCreate += "    BenutzerNr INT REFERENCES Benutzer NULL,\r\n";
            dbDef.CommandCreate += "    MaxGANr INT,\r\n";
            dbDef.CommandCreate += "    MaxPosNr INT,\r\n";
            dbDef.CommandCreate += "    Typ INTEGER\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);
            #endregion Protokoll

            #region DokumentZuordnung
            dbDef = new DBDefinition();
            dbDef.Name = "DokumentZuordnung";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE DokumentZuordnung\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    DokumentZuordnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // IstQueue and What are NOT NULL without defaults, so every insert must supply them;
            // BelegNr is a nullable reference to Beleg.
            dbDef.CommandCreate += "    IstQueue BIT NOT NULL,\r\n";
            dbDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    What INT NOT NULL,\r\n";
            dbDef.CommandCreate += "    BelegNr INT REFERENCES Beleg\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);
            #endregion DokumentZuordnung

            #region DokumentDBInfo

            dbDef = new DBDefinition();
            dbDef.Name = "DokumentDBInfo";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE DokumentDBInfo\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    DokumentDBInfoNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    Created DATETIME NOT NULL,\r\n";
            dbDef.CommandCreate += "    DBGuid uniqueidentifier NOT NULL,\r\n";
            dbDef.CommandCreate += "    Name nvarchar(100) NOT NULL,\r\n";
            // This DBVersion column belongs to DokumentDBInfo and has no link to the DBVersion
            // table above; rows inserted without it get 100.
            dbDef.CommandCreate += "    DBVersion INT NOT NULL DEFAULT 100\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            #endregion DokumentDBInfo

            #region Dokument
            dbDef = new DBDefinition();
            dbDef.Name = "Dokument";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Dokument\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    DokumentNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Dokument needs DokumentZuordnung and DokumentDBInfo, the two entries before it;
            // DokumentdatenId is NOT NULL but has no REFERENCES, so the database does not check
            // its value.
            dbDef.CommandCreate += "    DokumentZuordnungNr INT NOT NULL REFERENCES DokumentZuordnung,\r\n";
            dbDef.CommandCreate += "    SortIndex INT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    Typ NVARCHAR(5) NOT NULL,\r\n";
            dbDef.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            dbDef.CommandCreate += "    Seiten int NOT NULL,\r\n";
            dbDef.CommandCreate += "    Rotation int NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    IstGeloescht BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    IstDemo BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            // The commented-out Daten line is not part of the created table; the -- is closed by
            // its own \r\n so DokumentDBInfoNr after it is still created.
            dbDef.CommandCreate += "    --Daten VARBINARY(MAX) NOT NULL,\r\n";
            dbDef.CommandCreate += "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n";
            dbDef.CommandCreate += "    DokumentdatenId INT NOT NULL\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
            // Keying on DokumentZuordnungNr and then DokumentNr lets the documents of one
            // assignment be found and read in DokumentNr order without a sort.
            dbDef.CommandIndex += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n";
            dbDef.CommandIndex += "(\r\n";
            dbDef.CommandIndex += "  DokumentZuordnungNr ASC,\r\n";
            dbDef.CommandIndex += "  DokumentNr ASC\r\n";
            dbDef.CommandIndex += ")\r\n";  
            lstCreates.Add(dbDef);
            #endregion Dokument

            #region TemporaryScanChangeset

            dbDef = new DBDefinition();
            dbDef.Name = "TemporaryScanChangeset";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n";
            dbDef.CommandCreate += "(\r\n";
            // As in ChangesetInformation, the key column carries the table's own name; Changeset
            // and Zeilen are nullable.
            dbDef.CommandCreate += "\tTemporaryScanChangeset int PRIMARY KEY IDENTITY(1,1),\r\n";
            dbDef.CommandCreate += "\tChangeset bigint,\r\n";
            dbDef.CommandCreate += "\tZeilen int\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            #endregion TemporaryScanChangeset

            #region TemporaryCheckDisable

            dbDef = new DBDefinition();
            dbDef.Name = "TemporaryCheckDisable";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE TemporaryCheckDisable\r\n";
            dbDef.CommandCreate += "(\r\n";
            // TemporaryCheckDisable has a single nullable int column and no primary key, so it
            // accepts any number of rows, duplicates included.
            dbDef.CommandCreate += "\tValue int\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            #endregion TemporaryCheckDisable

            #region TempLockTable

            dbDef = new DBDefinition();
            dbDef.Name = "TempLockTable(Id";
            dbDef.CommandCreate = "";
            // TempLockTable is created on a single line with one INT column and no key.
            dbDef.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";
            lstCreates.Add(dbDef);
            #endregion TempLockTable

            #region DatendienstInfo

            dbDef = new DBDefinition();
            dbDef.Name = "DatendienstInfo";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE DatendienstInfo\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "\tDatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            dbDef.CommandCreate += "\tTyp int NOT NULL,\r\n";
            dbDef.CommandCreate += "\tDatum datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "\tDateiversion nvarchar(10),\r\n";
            // Einspieldatum defaults to the server time when omitted; Success is NOT NULL without
            // a default, so inserts must state it.
            dbDef.CommandCreate += "\tEinspieldatum datetime NOT NULL DEFAULT getdate(),\r\n";
            dbDef.CommandCreate += "\tQuelle int NOT NULL,\r\n";
            dbDef.CommandCreate += "\tSuccess bit NOT NULL,\r\n";
            dbDef.CommandCreate += "\tStatus nvarchar(100)\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            #endregion DatendienstInfo

            #region UploadSystem

            dbDef = new DBDefinition();
            dbDef.Name = "UploadSystem";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE UploadSystem\r\n";
            dbDef.CommandCreate += "(\r\n";
            // The key is a bigint identity; ThreadStart and ThreadLastAlive must be given on
            // insert, and DeleteFlag starts at 0 when omitted.
            dbDef.CommandCreate += "\tUploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            dbDef.CommandCreate += "\tThreadStart datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "\tThreadLastAlive datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "\tThreadId nvarchar(50),\r\n";
            dbDef.CommandCreate += "\tNode nvarchar(25),\r\n";
            dbDef.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            #endregion UploadSystem

            #region ClientAliveSystem

            dbDef = new DBDefinition();
            dbDef.Name = "ClientAliveSystem";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n";
            dbDef.CommandCreate += "(\r\n";
            // ClientAliveSystem follows the UploadSystem layout with Client* columns, plus a Scan
            // bit that, like DeleteFlag, defaults to 0.
            dbDef.CommandCreate += "\tClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            dbDef.CommandCreate += "\tClientStart datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "\tClientLastAlive datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "\tClientName nvarchar(50),\r\n";
            dbDef.CommandCreate += "\tNode nvarchar(25),\r\n";
            dbDef.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "\tScan bit NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            #endregion ClientAliveSystem

            #region UpdateInfo

            dbDef = new DBDefinition();
            dbDef.Name = "UpdateInfo";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE UpdateInfo\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "\tUpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            dbDef.CommandCreate += "\tFileSize bigint NOT NULL,\r\n";
            dbDef.CommandCreate += "\tFileName nvarchar(100),\r\n";
            dbDef.CommandCreate += "\tLastModifiedDate datetime NOT NULL,\r\n";
            // Typ is char(1), a fixed-length single character, and NOT NULL, so every row needs
            // exactly one character; a longer value is rejected with a truncation error under SQL
            // Server's default settings.
            dbDef.CommandCreate += "\tTyp char(1) NOT NULL,\r\n";
            dbDef.CommandCreate += "\tEingespielt BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "\tFileId nvarchar(50) NOT NULL,\r\n";
            dbDef.CommandCreate += "\tFileInfoVersion nvarchar(50)\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            #endregion UpdateInfo

            #region LoginInfo

            dbDef = new DBDefinition();
            dbDef.Name = "LoginInfo";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE LoginInfo\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "\tLoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            // UserId is a plain int with no REFERENCES to Benutzer, so the database does not check
            // that the user exists.
            dbDef.CommandCreate += "\tUserId int,\r\n";
            dbDef.CommandCreate += "\tLastLoginTime datetime NOT NULL\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            #endregion LoginInfo

            #region DownloadInfo

            dbDef = new DBDefinition();
            dbDef.Name = "DownloadInfo";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE DownloadInfo\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "\tDownloadInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            dbDef.CommandCreate += "\tTyp char(1) NOT NULL,\r\n";
            dbDef.CommandCreate += "\tFileSize bigint NOT NULL,\r\n";
            dbDef.CommandCreate += "\tFileName nvarchar(100),\r\n";
            dbDef.CommandCreate += "\tLastModifiedDate datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "\tCheckedTime datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "\tResultText nvarchar(255)\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);
            #endregion DownloadInfo

            #region ART

            dbDef = new DBDefinition();
            // Unlike the other entries, Name carries the square brackets exactly as the CREATE
            // statement writes the table name.
            dbDef.Name = "[ART]";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE [ART]\r\n";
            dbDef.CommandCreate += "(\r\n";
            // PZN is the primary key without IDENTITY, so callers supply each number and a
            // duplicate insert fails; the -- remark after it ends at the \r\n.
            dbDef.CommandCreate += "  [PZN] [int] NOT NULL PRIMARY KEY, --IDENTITY(1,1),\r\n";
            // COLLATE Latin1_General_CI_AS fixes case-insensitive, accent-sensitive comparison for
            // these varchar columns regardless of the database default; joining them with columns
            // of another collation may need an explicit COLLATE.
            dbDef.CommandCreate += "  [Bezeichnung1] [varchar] (28) COLLATE Latin1_General_CI_AS NOT NULL,\r\n";
            dbDef.CommandCreate += "  [Bezeichnung2] [varchar] (28) COLLATE Latin1_General_CI_AS NULL,\r\n";
            dbDef.CommandCreate += "  [Menge] [decimal] (10, 5) NULL,\r\n";
            dbDef.CommandCreate += "  [Einheit] [varchar] (2) COLLATE Latin1_General_CI_AS NULL,\r\n";
            dbDef.CommandCreate += "  [Darreichungsform] [varchar] (3) COLLATE Latin1_General_CI_AS NULL,\r\n";
            dbDef.CommandCreate += "  [Veraenderungsdatum] [date] NULL,\r\n";
            dbDef.CommandCreate += "  [AusserVerkehr] [bit] NOT NULL,\r\n";
            dbDef.CommandCreate += "  [AEP] [int] NOT NULL,\r\n";
            dbDef.CommandCreate += "  [KKP] [int] NOT NULL,\r\n";
            dbDef.CommandCreate += "  [SGAnhang3Kennz] [bit] NOT NULL,\r\n";
            // BezeichnungGesamt is a computed column without PERSISTED, so SQL Server evaluates it
            // on read: Bezeichnung1, a space, Menge cut to int and right-aligned in five
            // characters, a space, Einheit. Example: 'ABC', 20.50000 and 'ST' give 'ABC' + ' ' + '
            // 20' + ' ' + 'ST' = 'ABC    20 ST'. With Menge or Einheit NULL the result is NULL
            // under the default concatenation setting.
            dbDef.CommandCreate += "  [BezeichnungGesamt] AS ((((([Bezeichnung1]+' '))+right('     '+CONVERT([varchar],CONVERT([int],[Menge],(0)),(0)),(5)))+' ')+[Einheit]),\r\n";
            dbDef.CommandCreate += "  [MwSt] [int] NOT NULL,\r\n";
            dbDef.CommandCreate += "  [AVP] [int] NOT NULL,\r\n";
            // GeloeschtAm is nullable, so rows start with NULL there until a value is written.
            dbDef.CommandCreate += "  GeloeschtAm datetime NULL\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);
            #endregion ART

            #region CouponSyncLog
            dbDef = new DBDefinition();
            dbDef.Name = "CouponSyncLog";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE CouponSyncLog\r\n";
            dbDef.CommandCreate += "(\r\n";
            // CouponSyncLog is the last entry; SyncedAtVersion must be given on insert, while
            // SyncedAt falls back to the server time via getdate().
            dbDef.CommandCreate += "  CouponSyncLogId [int] NOT NULL PRIMARY KEY IDENTITY(1,1),\r\n";
            dbDef.CommandCreate += "  SyncedAtVersion bigint NOT NULL,\r\n";
            dbDef.CommandCreate += "  SyncedAt datetime NOT NULL default getdate()\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);
            #endregion CouponSyncLog
        }

        #endregion
    }
}
