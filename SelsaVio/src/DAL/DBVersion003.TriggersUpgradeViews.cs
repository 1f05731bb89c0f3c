/*
 * Fills the version-3 definition lists with SQL Server T-SQL statements wrapped in DBDefinition
 * objects: triggers and views go to lstTriggers and lstViews, schema changes to lstUpgrade, and
 * the version-number update to lstPostUpgrade. Each entry carries a Name and a CommandCreate;
 * trigger and view entries also carry a CommandDrop that first checks sys.triggers or sys.views,
 * so dropping an absent object raises no error. The triggers fill in GUIDs, block deletions and
 * post-signature edits, record changesets, stamp maximum numbers and keep user names unique.
 * Within lstViews, vwBelegConf is added before vwJournal, which selects from it.
 */
namespace SelsaVio.DAL
{
  public partial class DBVersion003 : DBVersionBase, IDBVersionInit
  {
    public void InitTriggers()
    {
      // tmp is reused, but every entry gets a fresh DBDefinition before its fields are set, so
      // list entries never share one object.
      DBDefinition tmp = null;

      tmp = new DBDefinition ();
      tmp.Name = "trInsCoupon";
      tmp.CommandCreate = "";
      // Only inserted rows whose DatendienstGuid is still NULL get a new GUID, so an insert that
      // supplies its own GUID keeps it. Rows are matched by CouponNr against the inserted
      // pseudo-table.
      tmp.CommandCreate += @"CREATE TRIGGER trInsCoupon ON Coupon
AFTER INSERT AS
BEGIN
    UPDATE Coupon SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND CouponNr IN (SELECT CouponNr FROM inserted)
END
";

      tmp.CommandDrop = "";
      tmp.CommandDrop += @"IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsCoupon')
	DROP TRIGGER trInsCoupon
";

      lstTriggers.Add(tmp);

      tmp = new DBDefinition();
      tmp.Name = "trInsUnternehmen";
      tmp.CommandCreate = "";
      // Same GUID fill-in as trInsCoupon, matched by UnternehmenNr.
      tmp.CommandCreate += @"CREATE TRIGGER trInsUnternehmen ON Unternehmen
AFTER INSERT AS
BEGIN
    UPDATE Unternehmen SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND UnternehmenNr IN (SELECT UnternehmenNr FROM inserted)
END
";

      tmp.CommandDrop = "";
      tmp.CommandDrop += @"IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUnternehmen')
	DROP TRIGGER trInsUnternehmen
";

      lstTriggers.Add(tmp);

      tmp = new DBDefinition ();
      tmp.Name = "trDelDokument";
      tmp.CommandCreate = "";
      // One deleted row with ReorgFlag = 0 rolls back the whole statement. For example, deleting
      // three documents where two have ReorgFlag 1 and one has 0 keeps all three.
      tmp.CommandCreate += @"CREATE TRIGGER trDelDokument ON Dokument
AFTER DELETE AS
BEGIN
	IF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)
	BEGIN
		raiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)
		ROLLBACK
	END
END
";

      tmp.CommandDrop = "";
      tmp.CommandDrop += @"IF EXISTS(SELECT * FROM sys.triggers where name = 'trDelDokument')
	DROP TRIGGER trDelDokument
";

      lstTriggers.Add(tmp);

      tmp = new DBDefinition ();
      // trInsUpdBeleg runs spCheckConsistencyPosition only when TemporaryCheckDisable is empty and
      // rolls back if it returns 0. When checks are disabled, the table variable stays empty, the
      // subquery yields NULL, NULL = 0 is not true, and the rule checks still run.
      tmp.Name = "trInsUpdBeleg";
      // Each failed rule raises a severity 16 error and clears @bAllOk instead of rolling back at
      // once, so every broken rule is reported before the single ROLLBACK.
      // spUpdateChangesetInformation runs only when all rules pass and checks are not disabled.
      tmp.CommandCreate = "";
      // Joins of inserted and deleted on BelegNr match only updated rows, so the Sig_Erfasser
      // rules block setting or clearing the signer on update. The EXCEPT finds deleted BelegNr
      // values with ReorgFlag 0 that are absent from inserted, which means real deletions.
      // BelegNummer compares NULL as -1, so NULL to NULL passes. A SET on AbwicklerNr or Summe
      // fails for ReorgFlag 0 rows even when the value stays the same, because no values are
      // compared.
      tmp.CommandCreate += @"CREATE TRIGGER trInsUpdBeleg ON Beleg
AFTER INSERT, UPDATE, DELETE AS
BEGIN
	DECLARE @ConsistencyCheckTable TABLE(Col1 int)
	
	IF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)
	BEGIN
		INSERT INTO @ConsistencyCheckTable
		exec spCheckConsistencyPosition
	END
	
	IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)
	BEGIN
		ROLLBACK
	END
	ELSE
	BEGIN
		DECLARE @bAllOk bit
		SET @bAllOk = 1
		
		--DECLARE @Cnt INT  
		--SELECT @Cnt = COUNT(*) FROM inserted
		--DECLARE @Cnt2 INT
		--SELECT @Cnt2 = COUNT(*) FROM deleted
		DECLARE @OUT nvarchar(100)
		
		-- Erfasser darf nicht nachträglich gesetzt werden
		IF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr 
				WHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))
		BEGIN
			raiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)
			SET @bAllOk = 0
		END
				
		-- Erfasser darf nicht nachträglich entfernt werden
		IF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr 
				WHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))
		BEGIN
			raiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)
			SET @bAllOk = 0
		END
		
		-- Erfasser darf nicht NULL bleiben
		-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf
		--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr 
		--		WHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))
		
		-- Beleg darf nicht nachträglich gelöscht werden
		IF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)
		BEGIN
			raiserror('Fehler bei der Belegüberprüfung: Gutschriftsanforderungen dürfen nicht mehr gelöscht werden.', 16, 2)
			SET @bAllOk = 0
		END
		
		-- Eigenschaften, die nie geändert werden dürfen
		IF (UPDATE(BelegNummer) OR UPDATE(Datum) OR UPDATE(Jahr))
		BEGIN
			IF EXISTS(
						SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr 
							WHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL
							  AND (
									(ISNULL(deleted.BelegNummer, -1) <> ISNULL(inserted.BelegNummer, -1)) OR
									(deleted.Datum <> inserted.Datum) OR
									(deleted.Jahr <> inserted.Jahr)
								  )
					  )
			BEGIN
				DECLARE @ErrorText nvarchar(100)
				SET @ErrorText = 'Fehler bei der Signaturüberprüfung: Die Gutschriftsanforderung darf nicht nachträglich geändert werden.'
			
				raiserror(@ErrorText, 16, 2)
				SET @bAllOk = 0
			END
		END
		
		IF (((UPDATE(AbwicklerNr) OR UPDATE(Summe)) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)))
		BEGIN
			-- Eigenschaften, die nur unsigniert geändert werden dürfen
			IF EXISTS(
						SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr 
							WHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen,
								AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf
					)
			BEGIN
				DECLARE @ErrorText2 nvarchar(100)
				SET @ErrorText2 = 'Fehler bei der Signaturüberprüfung: Die Gutschriftsanforderung darf nach der Signatur nicht mehr geändert werden.'-- + cast(@C as nvarchar)
			
				raiserror(@ErrorText2, 16, 2)
				SET @bAllOk = 0
			END
		END
		
		IF @bAllOk = 0
		BEGIN
			ROLLBACK
		END
		ELSE
		BEGIN
			IF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)
			BEGIN
				exec spUpdateChangesetInformation
			END
		END
	END
END
";

      // Drop guarded by an existence check in sys.triggers, like the other drop commands.
      tmp.CommandDrop = "";
      tmp.CommandDrop += @"IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBeleg')
	DROP TRIGGER trInsUpdBeleg
";

      lstTriggers.Add(tmp);

      tmp = new DBDefinition();
      tmp.Name = "trInsUpdPosition";
      tmp.CommandCreate = "";
      // Fires once per statement, even for one that affects no rows, and calls
      // spUpdateChangesetInformation unless TemporaryCheckDisable holds any row.
      tmp.CommandCreate += @"CREATE TRIGGER trInsUpdPosition ON Position
AFTER INSERT, UPDATE, DELETE AS
BEGIN
	IF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)
	BEGIN
		exec spUpdateChangesetInformation
	END
END
";

      tmp.CommandDrop = "";
      tmp.CommandDrop += @"IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdPosition')
	DROP TRIGGER trInsUpdPosition
";

      lstTriggers.Add(tmp);

      tmp = new DBDefinition();
      tmp.Name = "trInsProtokoll";
      tmp.CommandCreate = "";
      // New Protokoll rows get the current maximum BelegNummer and JournalNummer over the whole
      // Beleg and Position tables. All rows from one insert get the same values, and a value is
      // NULL while its table is empty.
      tmp.CommandCreate += @"CREATE TRIGGER trInsProtokoll ON Protokoll
AFTER INSERT AS
BEGIN
  UPDATE Protokoll 
      SET MaxGANr = (SELECT Max(BelegNummer) FROM Beleg),
			    MaxPosNr = (SELECT Max(JournalNummer) FROM Position)
	WHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)
END
";

      tmp.CommandDrop = "";
      tmp.CommandDrop += @"IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsProtokoll')
	DROP TRIGGER trInsProtokoll
";

      lstTriggers.Add(tmp);

      tmp = new DBDefinition();
      tmp.Name = "trInsUpdBenutzer";
      tmp.CommandCreate = "";
      // Checks the whole Benutzer table, not just inserted rows, comparing names after LOWER.
      // Inserting "anna" next to "Anna" rolls back. If a duplicate already exists, every later
      // insert or update on Benutzer fails too.
      tmp.CommandCreate += @"CREATE TRIGGER trInsUpdBenutzer ON Benutzer
AFTER INSERT, UPDATE AS
BEGIN
	IF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)
	BEGIN
	  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)
	  ROLLBACK
	END
END
";

      tmp.CommandDrop = "";
      tmp.CommandDrop += @"IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBenutzer')
	DROP TRIGGER trInsUpdBenutzer
";

      lstTriggers.Add (tmp);

    }

    /// <summary>
    /// Upgrade entries set only CommandCreate, with no drop command.
    /// </summary>
    public void InitUpgrade()
    {
      DBDefinition tmp = null;

      tmp = new DBDefinition ();
      tmp.Name = "Aktion";
      tmp.CommandCreate = "";
      // LastChanged is a timestamp (rowversion) column that SQL Server changes on every write.
      // vwCouponVersion and vwAktionMitVersion read it.
      tmp.CommandCreate += @"CREATE TABLE Aktion
(
    AktionNr INTEGER IDENTITY(1,1) PRIMARY KEY,
    AbwicklerNr INTEGER REFERENCES Unternehmen,
    Bezeichnung NVARCHAR(100),
    Beschreibung nvarchar(1000),
        
    Von datetime NOT NULL,
    Bis datetime NOT NULL,
    BisKulanz datetime,
    BisAbrechnung datetime NOT NULL,
    
    ExportStatus INT NOT NULL DEFAULT (0),
    ExportZaehler INT NOT NULL DEFAULT (0),
    
    ProduktausloesungApo BIT NOT NULL DEFAULT(1),
    Produktausloesung BIT NOT NULL DEFAULT(1),
    IstAktivApo BIT NOT NULL DEFAULT(1),
    IstDeaktiviertDD BIT NOT NULL DEFAULT(0),
    
    DatendienstGuid uniqueidentifier,
    LastChanged TimeStamp
)
";

      lstUpgrade.Add (tmp);

      tmp = new DBDefinition();
      tmp.Name = "Coupon.Aktion";
      // The column is nullable, so existing Coupon rows stay valid after the reference to Aktion
      // is added.
      tmp.CommandCreate = "ALTER TABLE Coupon ADD [Aktion] int NULL REFERENCES Aktion";

      lstUpgrade.Add(tmp);

      tmp = new DBDefinition();
      tmp.Name = "Coupon.Flag";
      // NOT NULL with DEFAULT 0 makes SQL Server fill existing rows with 0 when the column is
      // added.
      tmp.CommandCreate = "ALTER TABLE Coupon ADD [Flag] BIT NOT NULL DEFAULT 0";

      lstUpgrade.Add(tmp);

      tmp = new DBDefinition();
      tmp.Name = "CouponCode.CodeTyp";
      tmp.CommandCreate = "ALTER TABLE CouponCode ADD CodeTyp NVARCHAR(10)";

      lstUpgrade.Add(tmp);

      tmp = new DBDefinition();
      tmp.Name = "Beleg.Aktion";
      // The entry is named "Beleg.Aktion", but the column it adds is AktionNr.
      tmp.CommandCreate = "ALTER TABLE Beleg ADD AktionNr INTEGER REFERENCES Aktion";

      lstUpgrade.Add(tmp);

      tmp = new DBDefinition();
      tmp.Name = "DBVersion";
      tmp.CommandCreate = "";
      // This entry goes into lstPostUpgrade, a separate list from the schema changes above.
      tmp.CommandCreate += @"UPDATE DBVersion SET Versionsnummer = 3
";

      lstPostUpgrade.Add(tmp);
    }

    public void InitViews()
    {
      DBDefinition tmp = null;

      tmp = new DBDefinition ();
      tmp.Name = "vwBelegConf";
      tmp.CommandCreate = "";
      // For each BelegNr, takes the highest BelegConfNr and joins back for its row. For example,
      // with BelegConfNr 4 and 9 for Beleg 2, the view returns row 9's ConfStatus.
      tmp.CommandCreate += @"CREATE VIEW vwBelegConf AS
  SELECT BelegConf.BelegConfNr, BelegConf.BelegNr, BelegConf.ConfStatus FROM 
  (
    SELECT BelegNr, Max(BelegConfNr) LastBelegConfNr FROM BelegConf
    GROUP BY BelegNr
  ) LastBelegConf
  INNER JOIN BelegConf ON BelegConf.BelegConfNr = LastBelegConf.LastBelegConfNr
";

      tmp.CommandDrop = "";
      tmp.CommandDrop += @"IF EXISTS(SELECT * FROM sys.views where name = 'vwBelegConf')
  DROP VIEW vwBelegConf
";

      lstViews.Add (tmp);

      tmp = new DBDefinition();
      tmp.Name = "vwJournal";
      tmp.CommandCreate = "";
      // Returns one row per Position that has a Beleg, since that join is INNER. ConfStatus
      // becomes -1 when no BelegConf exists. HatDokument is 1 when at least one linked Dokument
      // has IstGeloescht = 0. Status is always bit 1.
      tmp.CommandCreate += @"CREATE VIEW vwJournal AS
SELECT 
  Position.PositionNr as JournalNr,
  Position.JournalNummer as JournalNummer,
  Beleg.BelegNr,
  Beleg.AbwicklerNr,
  Beleg.BelegNummer,
  Beleg.Datum,
  Beleg.Jahr,
  Coalesce(vwBelegConf.ConfStatus, -1) AS ConfStatus,
  vwBelegConf.BelegConfNr AS BelegConfNr,
  Unternehmen.Bezeichnung as GPName,
  
  --StaerkeStueck.GesamtBezeichnung,	
  --StaerkeStueck.StueckZahl as StueckZahlPkg,
  --StaerkeStueck.StaerkeNr,
  --StaerkeStueck.Staerke,
  --StaerkeStueck.IstBestellbar,
  --StaerkeStueck.PZN,
  Position.Menge,
  Position.PositionNr,
  Coupon.CouponNr,
  Coupon.Bezeichnung, 
  Erfasser.BenutzerName as Erfasser,
  --Signator.BenutzerName as Signator,
  Position.LastChanged as PosLastChanged,
  Beleg.LastChanged as BelegLastChanged,
  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr
						WHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,
  cast(1 as bit) as Status
  FROM Position 
        INNER JOIN Beleg 
               ON Position.BelegNr = Beleg.BelegNr
        LEFT JOIN Unternehmen 
               ON Unternehmen.UnternehmenNr = Beleg.AbwicklerNr
        LEFT JOIN Coupon 
               ON Position.CouponNr = Coupon.CouponNr
        LEFT JOIN CouponInhalt 
               ON Coupon.CouponNr = CouponInhalt.CouponInhaltNr
        LEFT JOIN Benutzer as Erfasser
               ON Position.Sig_Erfasser = Erfasser.BenutzerNr
        --LEFT JOIN Benutzer as Signator
        --       ON Position.Sig_Signator = Signator.BenutzerNr
        LEFT JOIN vwBelegConf ON Beleg.BelegNr = vwBelegConf.BelegNr
";

      tmp.CommandDrop = "";
      tmp.CommandDrop += @"IF EXISTS(SELECT * FROM sys.views where name = 'vwJournal')
  DROP VIEW vwJournal
";

      lstViews.Add(tmp);


      tmp = new DBDefinition ();
      tmp.Name = "vwCouponVersion";
      tmp.CommandCreate = "";
      // Takes the highest rowversion across seven tables as a bigint. Each Coalesce gives 0 for an
      // empty table, and any write to one of these tables raises the result, so callers can
      // compare it to spot changes. UNION drops duplicate values, which does not change the
      // maximum.
      tmp.CommandCreate += @"CREATE VIEW vwCouponVersion
AS
  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX
  FROM
  (
    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Aktion
    UNION
    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Coupon
    UNION
    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM CouponInhalt
    UNION
    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM CouponCode
    UNION
    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Parameter
    UNION
    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Benutzer
    UNION
    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Unternehmen
  ) x
";

      tmp.CommandDrop = "";
      tmp.CommandDrop += @"IF EXISTS(SELECT * FROM sys.views where name = 'vwCouponVersion')
  DROP VIEW vwCouponVersion
";

      lstViews.Add (tmp);


      tmp = new DBDefinition();
      tmp.Name = "vwAktionMitVersion";
      tmp.CommandCreate = "";
      // Typ 1 and RefNr -1 give the same column shape as the other *MitVersion views.
      tmp.CommandCreate += @"CREATE VIEW vwAktionMitVersion
AS
  SELECT 1 AS Typ, AktionNr AS Id, -1 as RefNr, LastChanged FROM Aktion
";

      tmp.CommandDrop = "";
      tmp.CommandDrop += @"IF EXISTS(SELECT * FROM sys.views where name = 'vwAktionMitVersion')
  DROP VIEW vwAktionMitVersion  
";

      lstViews.Add(tmp);

      tmp = new DBDefinition();
      tmp.Name = "vwCouponMitVersion";
      tmp.CommandCreate = "";
      // Typ 1 marks coupons, 2 codes and 3 contents. RefNr points to the parent CouponNr and is -1
      // for the top-level coupon. The differing Typ keeps UNION from merging rows across tables.
      tmp.CommandCreate += @"CREATE VIEW vwCouponMitVersion
AS
  SELECT 1 AS Typ, CouponNr AS Id, -1 as RefNr, LastChanged FROM Coupon
  UNION 
  SELECT 2 AS Typ, CouponCodeNr AS Id, CouponNr as RefNr, LastChanged FROM CouponCode 
  UNION 
  SELECT 3 AS Typ, CouponInhaltNr AS Id, CouponNr as RefNr, LastChanged FROM CouponInhalt
";

      tmp.CommandDrop = "";
      tmp.CommandDrop += @"IF EXISTS(SELECT * FROM sys.views where name = 'vwCouponMitVersion')
  DROP VIEW vwCouponMitVersion  
";

      lstViews.Add(tmp);

      tmp = new DBDefinition();
      tmp.Name = "vwUnternehmenVersion";
      tmp.CommandCreate = "";
      // Same rowversion maximum as vwCouponVersion, limited to Unternehmen and UnternehmenAP.
      tmp.CommandCreate += @"CREATE VIEW vwUnternehmenVersion
AS
  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX
  FROM
  (
    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Unternehmen
    UNION
    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM UnternehmenAP
  ) x
";

      tmp.CommandDrop = "";
      tmp.CommandDrop += @"IF EXISTS(SELECT * FROM sys.views where name = 'vwUnternehmenVersion')
  DROP VIEW vwUnternehmenVersion
";

      lstViews.Add(tmp);

      tmp = new DBDefinition();
      tmp.Name = "vwUnternehmenMitVersion";
      tmp.CommandCreate = "";
      // Typ 1 marks companies with RefNr -1. Typ 2 marks UnternehmenAP rows, whose RefNr is their
      // UnternehmenNr.
      tmp.CommandCreate += @"CREATE VIEW vwUnternehmenMitVersion
AS
  SELECT 1 AS Typ, UnternehmenNr AS Id, -1 as RefNr, LastChanged FROM Unternehmen
  UNION 
  SELECT 2 AS Typ, UnternehmenAPNr AS Id, UnternehmenNr as RefNr, LastChanged FROM UnternehmenAP 
";

      tmp.CommandDrop = "";
      tmp.CommandDrop += @"IF EXISTS(SELECT * FROM sys.views where name = 'vwUnternehmenMitVersion')
  DROP VIEW vwUnternehmenMitVersion  
";

      lstViews.Add(tmp);

    }
  }
}
