/*
 * Builds SQL Server script text for the database objects of schema version 5 and appends it to
 * lists kept by the class. Seven triggers go into lstTriggers and seven views into lstViews. Four
 * schema and data changes go into lstUpgrade, and a version stamp goes into lstPostUpgrade. Each
 * trigger and view pairs a CREATE script with a drop script that first looks the name up in
 * sys.triggers or sys.views, so the drop does nothing when the object is absent. Upgrade entries
 * carry only a create command, and the methods only fill the lists without running any SQL.
 */
using System;

namespace SelsaVio.DAL
{
	/// <summary>Klasse DBVersion005.</summary>
	/// <remarks>05/2012 Version 2.0</remarks>
	/// <history>
	///   05/2012 erstellt
	/// </history>
	public partial class DBVersion005 : DBVersionBase, IDBVersionInit
	{
		/// <summary>Setzt alle Triggeranweisungen für die Definition der Datenbank.</summary>
		public void InitTriggers()
		{
			// One DBDefinition variable is reused, but each object gets a fresh instance before
			// its fields are set, so entries already added to the list keep their own text.
			DBDefinition dbdef = null;

			dbdef = new DBDefinition();

			dbdef.Name = "trInsCoupon";
			
			dbdef.CommandCreate  = "";
			dbdef.CommandCreate += "CREATE TRIGGER trInsCoupon ON Coupon\r\n";
			dbdef.CommandCreate += "AFTER INSERT AS\r\n";
			dbdef.CommandCreate += "BEGIN\r\n";
			// Only rows of the current insert that arrived without a DatendienstGuid are filled,
			// because the IN filter on inserted leaves older rows alone. newid() gives each
			// matched row its own value, and a value inserted explicitly is kept.
			dbdef.CommandCreate += "    UPDATE Coupon SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND CouponNr IN (SELECT CouponNr FROM inserted)\r\n";
			dbdef.CommandCreate += "END\r\n";

			// Löschen-Befehl
			dbdef.CommandDrop  = "";
			// The drop is guarded by a name lookup in sys.triggers, so it can run whether or not
			// the trigger exists yet.
			dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsCoupon')\r\n";
			dbdef.CommandDrop += "	DROP TRIGGER trInsCoupon\r\n";
			this.lstTriggers.Add(dbdef);

			dbdef = new DBDefinition();

			dbdef.Name = "trInsUnternehmen";
			
			dbdef.CommandCreate  = "";
			dbdef.CommandCreate += "CREATE TRIGGER trInsUnternehmen ON Unternehmen\r\n";
			dbdef.CommandCreate += "AFTER INSERT AS\r\n";
			dbdef.CommandCreate += "BEGIN\r\n";
			// Same rule as for Coupon, keyed by UnternehmenNr: a new Unternehmen row without
			// DatendienstGuid gets one from newid().
			dbdef.CommandCreate += "    UPDATE Unternehmen SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND UnternehmenNr IN (SELECT UnternehmenNr FROM inserted)\r\n";
			dbdef.CommandCreate += "END\r\n";

			// Löschen-Befehl
			dbdef.CommandDrop  = "";
			dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUnternehmen')\r\n";
			dbdef.CommandDrop += "	DROP TRIGGER trInsUnternehmen\r\n";
			this.lstTriggers.Add(dbdef);
	
			dbdef = new DBDefinition();

			dbdef.Name = "trDelDokument";
			
			dbdef.CommandCreate  = "";
			dbdef.CommandCreate += "CREATE TRIGGER trDelDokument ON Dokument\r\n";
			// As an AFTER DELETE trigger, its ROLLBACK undoes the whole statement. A delete that
			// hits documents with ReorgFlag 1 and with ReorgFlag 0 in one statement removes none
			// of them, because one row with flag 0 is enough.
			dbdef.CommandCreate += "AFTER DELETE AS\r\n";
			dbdef.CommandCreate += "BEGIN\r\n";
			dbdef.CommandCreate += "	IF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)\r\n";
			dbdef.CommandCreate += "	BEGIN\r\n";
			// Severity 16 reports the error to the caller; the ROLLBACK on the next line is what
			// actually undoes the delete.
			dbdef.CommandCreate += "		raiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)\r\n";
			dbdef.CommandCreate += "		ROLLBACK\r\n";
			dbdef.CommandCreate += "	END\r\n";
			dbdef.CommandCreate += "END\r\n";
			
			// Löschen-Befehl
			dbdef.CommandDrop  = "";
			dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trDelDokument')\r\n";
			dbdef.CommandDrop += "	DROP TRIGGER trDelDokument\r\n";
			this.lstTriggers.Add(dbdef);
	
		  dbdef = new DBDefinition();

		  dbdef.Name = "trInsUpdBeleg";
		  
			dbdef.CommandCreate  = "";
			dbdef.CommandCreate += "CREATE TRIGGER trInsUpdBeleg ON Beleg\r\n";
			// Runs for insert, update and delete on Beleg. The result of
			// spCheckConsistencyPosition can only be captured through INSERT ... EXEC, so it is
			// written into a one-column table variable.
			dbdef.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
			dbdef.CommandCreate += "BEGIN\r\n";
			dbdef.CommandCreate += "	DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
			dbdef.CommandCreate += "	\r\n";
			dbdef.CommandCreate += "	IF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
			dbdef.CommandCreate += "	BEGIN\r\n";
			dbdef.CommandCreate += "		INSERT INTO @ConsistencyCheckTable\r\n";
			dbdef.CommandCreate += "		exec spCheckConsistencyPosition\r\n";
			dbdef.CommandCreate += "	END\r\n";
			dbdef.CommandCreate += "	\r\n";
			// When TemporaryCheckDisable has any row, the procedure is skipped and the table
			// variable stays empty, so the subquery yields NULL. NULL = 0 is not true, so the ELSE
			// branch with the checks runs. Only a returned 0 rolls back at this point.
			dbdef.CommandCreate += "	IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
			dbdef.CommandCreate += "	BEGIN\r\n";
			dbdef.CommandCreate += "		ROLLBACK\r\n";
			dbdef.CommandCreate += "	END\r\n";
			dbdef.CommandCreate += "	ELSE\r\n";
			dbdef.CommandCreate += "	BEGIN\r\n";
			// @bAllOk collects the outcome of the checks below. Each failure raises its own error
			// and clears the flag, so one statement can report several messages before the single
			// ROLLBACK at the end.
			dbdef.CommandCreate += "		DECLARE @bAllOk bit\r\n";
			dbdef.CommandCreate += "		SET @bAllOk = 1\r\n";
			dbdef.CommandCreate += "		\r\n";
			// The \r\n endings matter for these -- lines. Without them, the following script text
			// would join the comment line and the server would ignore it; the same holds for the
			// trailing comments inside later lines.
			dbdef.CommandCreate += "		--DECLARE @Cnt INT  \r\n";
			dbdef.CommandCreate += "		--SELECT @Cnt = COUNT(*) FROM inserted\r\n";
			dbdef.CommandCreate += "		--DECLARE @Cnt2 INT\r\n";
			dbdef.CommandCreate += "		--SELECT @Cnt2 = COUNT(*) FROM deleted\r\n";
			dbdef.CommandCreate += "		DECLARE @OUT nvarchar(100)\r\n";
			dbdef.CommandCreate += "		\r\n";
			dbdef.CommandCreate += "		-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
			// Joining inserted to deleted on BelegNr matches only rows present both before and
			// after, which means updates; plain inserts and deletes never fail these two checks.
			// For example, Sig_Erfasser changing from NULL to 12 is rejected here, and 12 to NULL
			// by the next check.
			dbdef.CommandCreate += "		IF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
			dbdef.CommandCreate += "				WHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
			dbdef.CommandCreate += "		BEGIN\r\n";
			dbdef.CommandCreate += "			raiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
			dbdef.CommandCreate += "			SET @bAllOk = 0\r\n";
			dbdef.CommandCreate += "		END\r\n";
			dbdef.CommandCreate += "				\r\n";
			dbdef.CommandCreate += "		-- Erfasser darf nicht nachträglich entfernt werden\r\n";
			dbdef.CommandCreate += "		IF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
			dbdef.CommandCreate += "				WHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
			dbdef.CommandCreate += "		BEGIN\r\n";
			dbdef.CommandCreate += "			raiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
			dbdef.CommandCreate += "			SET @bAllOk = 0\r\n";
			dbdef.CommandCreate += "		END\r\n";
			dbdef.CommandCreate += "		\r\n";
			dbdef.CommandCreate += "		-- Erfasser darf nicht NULL bleiben\r\n";
			dbdef.CommandCreate += "		-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
			dbdef.CommandCreate += "		--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr \r\n";
			dbdef.CommandCreate += "		--		WHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
			dbdef.CommandCreate += "		\r\n";
			dbdef.CommandCreate += "		-- Beleg darf nicht nachträglich gelöscht werden\r\n";
			// EXCEPT keeps the BelegNr values found only in deleted, that is, real deletions; on
			// an update the same BelegNr is also in inserted and drops out. For example, deleting
			// BelegNr 7 with ReorgFlag 0 fails, while with ReorgFlag 1 it passes.
			dbdef.CommandCreate += "		IF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)\r\n";
			dbdef.CommandCreate += "		BEGIN\r\n";
			dbdef.CommandCreate += "			raiserror('Fehler bei der Belegüberprüfung: Gutschriftsanforderungen dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
			dbdef.CommandCreate += "			SET @bAllOk = 0\r\n";
			dbdef.CommandCreate += "		END\r\n";
			dbdef.CommandCreate += "		\r\n";
			dbdef.CommandCreate += "		-- Eigenschaften, die nie geändert werden dürfen\r\n";
			// UPDATE(column) only tells that the column was named in the statement, so the join
			// then compares old and new values, and setting Datum to its current value passes.
			// ISNULL with -1 lets a BelegNummer going from NULL to 15 count as a change. On an
			// insert the join is empty, so nothing fails.
			dbdef.CommandCreate += "		IF (UPDATE(BelegNummer) OR UPDATE(Datum) OR UPDATE(Jahr))\r\n";
			dbdef.CommandCreate += "		BEGIN\r\n";
			dbdef.CommandCreate += "			IF EXISTS(\r\n";
			dbdef.CommandCreate += "						SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
			dbdef.CommandCreate += "							WHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL\r\n";
			dbdef.CommandCreate += "							  AND (\r\n";
			dbdef.CommandCreate += "									(ISNULL(deleted.BelegNummer, -1) <> ISNULL(inserted.BelegNummer, -1)) OR\r\n";
			dbdef.CommandCreate += "									(deleted.Datum <> inserted.Datum) OR\r\n";
			dbdef.CommandCreate += "									(deleted.Jahr <> inserted.Jahr)\r\n";
			dbdef.CommandCreate += "\t\t\t\t\t\t\t\t  )\r\n";
			dbdef.CommandCreate += "					  )\r\n";
			dbdef.CommandCreate += "			BEGIN\r\n";
			dbdef.CommandCreate += "				DECLARE @ErrorText nvarchar(100)\r\n";
			dbdef.CommandCreate += "				SET @ErrorText = 'Fehler bei der Signaturüberprüfung: Die Gutschriftsanforderung darf nicht nachträglich geändert werden.'\r\n";
			dbdef.CommandCreate += "			\r\n";
			dbdef.CommandCreate += "				raiserror(@ErrorText, 16, 2)\r\n";
			dbdef.CommandCreate += "				SET @bAllOk = 0\r\n";
			dbdef.CommandCreate += "			END\r\n";
			dbdef.CommandCreate += "		END\r\n";
			dbdef.CommandCreate += "		\r\n";
			// Unlike the checks above, this one does not compare values. Any update naming
			// AbwicklerNr or Summe on a row whose previous ReorgFlag is 0 fails, even if the value
			// stays the same. Rows with ReorgFlag 1 may change, and rows in TemporaryCheckDisable
			// skip the check entirely.
			dbdef.CommandCreate += "		IF (((UPDATE(AbwicklerNr) OR UPDATE(Summe)) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)))\r\n";
			dbdef.CommandCreate += "		BEGIN\r\n";
			dbdef.CommandCreate += "			-- Eigenschaften, die nur unsigniert geändert werden dürfen\r\n";
			dbdef.CommandCreate += "			IF EXISTS(\r\n";
			dbdef.CommandCreate += "						SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
			dbdef.CommandCreate += "							WHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen,\r\n";
			dbdef.CommandCreate += "								AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
			dbdef.CommandCreate += "					)\r\n";
			dbdef.CommandCreate += "			BEGIN\r\n";
			dbdef.CommandCreate += "				DECLARE @ErrorText2 nvarchar(100)\r\n";
			dbdef.CommandCreate += "				SET @ErrorText2 = 'Fehler bei der Signaturüberprüfung: Die Gutschriftsanforderung darf nach der Signatur nicht mehr geändert werden.'-- + cast(@C as nvarchar)\r\n";
			dbdef.CommandCreate += "			\r\n";
			dbdef.CommandCreate += "				raiserror(@ErrorText2, 16, 2)\r\n";
			dbdef.CommandCreate += "				SET @bAllOk = 0\r\n";
			dbdef.CommandCreate += "			END\r\n";
			dbdef.CommandCreate += "		END\r\n";
			dbdef.CommandCreate += "		\r\n";
			// After any failed check the statement is rolled back. spUpdateChangesetInformation is
			// called only when all checks passed and TemporaryCheckDisable is empty.
			dbdef.CommandCreate += "		IF @bAllOk = 0\r\n";
			dbdef.CommandCreate += "		BEGIN\r\n";
			dbdef.CommandCreate += "			ROLLBACK\r\n";
			dbdef.CommandCreate += "		END\r\n";
			dbdef.CommandCreate += "		ELSE\r\n";
			dbdef.CommandCreate += "		BEGIN\r\n";
			dbdef.CommandCreate += "			IF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
			dbdef.CommandCreate += "			BEGIN\r\n";
			dbdef.CommandCreate += "				exec spUpdateChangesetInformation\r\n";
			dbdef.CommandCreate += "			END\r\n";
			dbdef.CommandCreate += "		END\r\n";
			dbdef.CommandCreate += "	END\r\n";
			dbdef.CommandCreate += "END\r\n";


		  // Löschen-Befehl
		  dbdef.CommandDrop  = "";
			dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBeleg')\r\n";
			dbdef.CommandDrop += "	DROP TRIGGER trInsUpdBeleg\r\n";
      this.lstTriggers.Add(dbdef);

			dbdef = new DBDefinition();

			dbdef.Name = "trInsUpdPosition";
			
 			dbdef.CommandCreate  = "";
 			// Any insert, update or delete on Position calls spUpdateChangesetInformation unless
 			// TemporaryCheckDisable holds rows. No validation happens in this trigger.
 			dbdef.CommandCreate += "CREATE TRIGGER trInsUpdPosition ON Position\r\n";
 			dbdef.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
 			dbdef.CommandCreate += "BEGIN\r\n";
 			dbdef.CommandCreate += "	IF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
 			dbdef.CommandCreate += "	BEGIN\r\n";
 			dbdef.CommandCreate += "		exec spUpdateChangesetInformation\r\n";
 			dbdef.CommandCreate += "	END\r\n";
 			dbdef.CommandCreate += "END\r\n";
			

      // Löschen-Befehl
      dbdef.CommandDrop  = "";
			dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdPosition')\r\n";
			dbdef.CommandDrop += "	DROP TRIGGER trInsUpdPosition\r\n";
			this.lstTriggers.Add(dbdef);
	

			dbdef = new DBDefinition();

			dbdef.Name = "trInsProtokoll";
			
 			dbdef.CommandCreate  = "";
 			dbdef.CommandCreate += "CREATE TRIGGER trInsProtokoll ON Protokoll\r\n";
 			dbdef.CommandCreate += "AFTER INSERT AS\r\n";
 			dbdef.CommandCreate += "BEGIN\r\n";
 			dbdef.CommandCreate += "  UPDATE Protokoll \r\n";
      // Stores the current highest BelegNummer and JournalNummer over the whole Beleg and Position
      // tables into each newly inserted Protokoll row. Several rows inserted in one statement all
      // get the same pair, and an empty table makes Max yield NULL.
      dbdef.CommandCreate += "      SET MaxGANr = (SELECT Max(BelegNummer) FROM Beleg),\r\n";
      dbdef.CommandCreate += "\t\t\t    MaxPosNr = (SELECT Max(JournalNummer) FROM Position)\r\n";
			dbdef.CommandCreate += "	WHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)\r\n";
      dbdef.CommandCreate += "END\r\n";
			

      // Löschen-Befehl
      dbdef.CommandDrop  = "";
			dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsProtokoll')\r\n";
			dbdef.CommandDrop += "	DROP TRIGGER trInsProtokoll\r\n";
			this.lstTriggers.Add(dbdef);

			dbdef = new DBDefinition();

			dbdef.Name = "trInsUpdBenutzer";
			
			dbdef.CommandCreate = "CREATE TRIGGER trInsUpdBenutzer ON Benutzer\r\n";
			dbdef.CommandCreate += "AFTER INSERT, UPDATE AS\r\n";
			dbdef.CommandCreate += "BEGIN\r\n";
			// Uniqueness is tested over the whole Benutzer table with names lowered, so it ignores
			// case. For example, "Admin" next to "admin" gives a count of 2, and the insert or
			// update is rolled back.
			dbdef.CommandCreate += "	IF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)\r\n";
			dbdef.CommandCreate += "	BEGIN\r\n";
			dbdef.CommandCreate += "	  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)\r\n";
			dbdef.CommandCreate += "	  ROLLBACK\r\n";
			dbdef.CommandCreate += "	END\r\n";
			dbdef.CommandCreate += "END\r\n";
			
			// Löschen-Befehl
			dbdef.CommandDrop = "";
			dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBenutzer')\r\n";
			dbdef.CommandDrop += "	DROP TRIGGER trInsUpdBenutzer\r\n";
			this.lstTriggers.Add(dbdef);

		}

		/// <summary>Setzt alle Upgradeanweisungen für die Definition der Datenbank.</summary>
		public void InitUpgrade()
		{
			DBDefinition dbdef = null;

			dbdef = new DBDefinition();

			dbdef.Name = "Beleg.UebertragungenWebservice";
		  // The new Flag column is NOT NULL with DEFAULT 0, so SQL Server fills existing Beleg
		  // rows with 0 and the ALTER also works on a filled table.
		  dbdef.CommandCreate = "ALTER TABLE Beleg ADD Flag INTEGER NOT NULL DEFAULT 0";
      lstUpgrade.Add(dbdef);

			dbdef = new DBDefinition();

			dbdef.Name = "Parameter.Automatik1";
      // The three Automatik steps only work in this sequence. The column is added nullable, every
      // row is then set to 1, and only after that can it become NOT NULL. The update fails before
      // the column exists, and the NOT NULL change fails while rows still hold NULL.
      dbdef.CommandCreate = "ALTER TABLE Parameter ADD Automatik BIT";
      lstUpgrade.Add(dbdef);

			dbdef = new DBDefinition();

			dbdef.Name = "Parameter.Automatik2";
      dbdef.CommandCreate = "UPDATE Parameter SET Automatik = 1";
      lstUpgrade.Add(dbdef);

			dbdef = new DBDefinition();

			dbdef.Name = "Parameter.Automatik3";
      dbdef.CommandCreate = "ALTER TABLE Parameter ALTER COLUMN Automatik BIT NOT NULL";
      lstUpgrade.Add(dbdef);

			dbdef = new DBDefinition();

			dbdef.Name = "DBVersion";
		  dbdef.CommandCreate = "";
			// The version stamp goes into lstPostUpgrade rather than lstUpgrade. It sets
			// Versionsnummer to 5 on every row of DBVersion.
			dbdef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 5\r\n";
			
		  this.lstPostUpgrade.Add(dbdef);
		}

		/// <summary>Setzt alle Viewanweisungen für die Definition der Datenbank.</summary>
		public void InitViews()
		{
			DBDefinition dbdef = null;

		  dbdef = new DBDefinition();
		  dbdef.Name = "vwBelegConf";
		  
      dbdef.CommandCreate  = "";
      // Picks, for each BelegNr, the BelegConf row with the highest BelegConfNr. For example,
      // Beleg 7 with conf rows 3 and 9 yields only row 9 with its ConfStatus, and a Beleg without
      // any conf row does not appear.
      dbdef.CommandCreate += "CREATE VIEW vwBelegConf AS\r\n";
      dbdef.CommandCreate += "  SELECT BelegConf.BelegConfNr, BelegConf.BelegNr, BelegConf.ConfStatus FROM \r\n";
      dbdef.CommandCreate += "  (\r\n";
      dbdef.CommandCreate += "    SELECT BelegNr, Max(BelegConfNr) LastBelegConfNr FROM BelegConf\r\n";
      dbdef.CommandCreate += "    GROUP BY BelegNr\r\n";
      dbdef.CommandCreate += "  ) LastBelegConf\r\n";
      dbdef.CommandCreate += "  INNER JOIN BelegConf ON BelegConf.BelegConfNr = LastBelegConf.LastBelegConfNr\r\n";


      // Löschen-Befehl
      dbdef.CommandDrop = "";
      // The drop is guarded by a name lookup in sys.views, just as the trigger drops use
      // sys.triggers.
      dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBelegConf')\r\n";
      dbdef.CommandDrop += "  DROP VIEW vwBelegConf\r\n";
      this.lstViews.Add(dbdef);

		  dbdef = new DBDefinition();
		  dbdef.Name = "vwJournal";
		  
		  dbdef.CommandCreate  = "";
		  // vwJournal reads vwBelegConf, which is added to lstViews ahead of it and has to exist
		  // when this view is created. The result has one row per Position joined to its Beleg.
		  // The LEFT JOINs keep positions that lack a company, coupon, user or conf row.
		  dbdef.CommandCreate += "CREATE VIEW vwJournal AS\r\n";
      dbdef.CommandCreate += "SELECT \r\n";
      dbdef.CommandCreate += "  Position.PositionNr as JournalNr,\r\n";
      dbdef.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
      dbdef.CommandCreate += "  Beleg.BelegNr,\r\n";
      dbdef.CommandCreate += "  Beleg.AbwicklerNr,\r\n";
      dbdef.CommandCreate += "  Beleg.BelegNummer,\r\n";
      dbdef.CommandCreate += "  Beleg.Datum,\r\n";
      dbdef.CommandCreate += "  Beleg.Jahr,\r\n";
      // ConfStatus becomes -1 when the Beleg has no row in vwBelegConf, so the column is never
      // NULL.
      dbdef.CommandCreate += "  Coalesce(vwBelegConf.ConfStatus, -1) AS ConfStatus,\r\n";
      dbdef.CommandCreate += "  vwBelegConf.BelegConfNr AS BelegConfNr,\r\n";
      dbdef.CommandCreate += "  Unternehmen.Bezeichnung as GPName,\r\n";
      dbdef.CommandCreate += "  \r\n";
      dbdef.CommandCreate += "  --StaerkeStueck.GesamtBezeichnung,\t\r\n";
      dbdef.CommandCreate += "  --StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
      dbdef.CommandCreate += "  --StaerkeStueck.StaerkeNr,\r\n";
      dbdef.CommandCreate += "  --StaerkeStueck.Staerke,\r\n";
      dbdef.CommandCreate += "  --StaerkeStueck.IstBestellbar,\r\n";
      dbdef.CommandCreate += "  --StaerkeStueck.PZN,\r\n";
      dbdef.CommandCreate += "  Position.Menge,\r\n";
      dbdef.CommandCreate += "  Position.PositionNr,\r\n";
      dbdef.CommandCreate += "  Coupon.CouponNr,\r\n";
      dbdef.CommandCreate += "  Coupon.Bezeichnung, \r\n";
      dbdef.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
      dbdef.CommandCreate += "  --Signator.BenutzerName as Signator,\r\n";
      dbdef.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
      dbdef.CommandCreate += "  Beleg.LastChanged as BelegLastChanged,\r\n";
      // HatDokument is 1 when at least one DokumentZuordnung of the Beleg has a document with
      // IstGeloescht = 0. An assignment without a document gets DokumentNr NULL through the LEFT
      // JOIN and is not counted.
      dbdef.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
      dbdef.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
      // Status is a constant bit 1 on every row.
      dbdef.CommandCreate += "  cast(1 as bit) as Status\r\n";
      dbdef.CommandCreate += "  FROM Position \r\n";
      dbdef.CommandCreate += "        INNER JOIN Beleg \r\n";
      dbdef.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n";
      dbdef.CommandCreate += "        LEFT JOIN Unternehmen \r\n";
      dbdef.CommandCreate += "               ON Unternehmen.UnternehmenNr = Beleg.AbwicklerNr\r\n";
      dbdef.CommandCreate += "        LEFT JOIN Coupon \r\n";
      dbdef.CommandCreate += "               ON Position.CouponNr = Coupon.CouponNr\r\n";
      dbdef.CommandCreate += "        LEFT JOIN CouponInhalt \r\n";
      dbdef.CommandCreate += "               ON Coupon.CouponNr = CouponInhalt.CouponInhaltNr\r\n";
      dbdef.CommandCreate += "        LEFT JOIN Benutzer as Erfasser\r\n";
      dbdef.CommandCreate += "               ON Position.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
      dbdef.CommandCreate += "        --LEFT JOIN Benutzer as Signator\r\n";
      dbdef.CommandCreate += "        --       ON Position.Sig_Signator = Signator.BenutzerNr\r\n";
      dbdef.CommandCreate += "        LEFT JOIN vwBelegConf ON Beleg.BelegNr = vwBelegConf.BelegNr\r\n";



      // Löschen-Befehl
      dbdef.CommandDrop = "";
      dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournal')\r\n";
      dbdef.CommandDrop += "  DROP VIEW vwJournal\r\n";
      this.lstViews.Add(dbdef);

			dbdef = new DBDefinition();
			dbdef.Name = "vwCouponVersion";
		  
			dbdef.CommandCreate  = "";
			dbdef.CommandCreate += "CREATE VIEW vwCouponVersion\r\n";
			dbdef.CommandCreate += "AS\r\n";
      // Each table contributes its highest LastChanged, or 0 when it is empty, and the outer Max
      // picks the largest, cast to bigint. For example, Aktion at 120, an empty Coupon at 0 and
      // the rest at 80 give MX 120. The view returns exactly one row.
      dbdef.CommandCreate += "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX\r\n";
      dbdef.CommandCreate += "  FROM\r\n";
      dbdef.CommandCreate += "  (\r\n";
      dbdef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Aktion\r\n";
      dbdef.CommandCreate += "    UNION\r\n";
      dbdef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Coupon\r\n";
      dbdef.CommandCreate += "    UNION\r\n";
      dbdef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM CouponInhalt\r\n";
      dbdef.CommandCreate += "    UNION\r\n";
      dbdef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM CouponCode\r\n";
      dbdef.CommandCreate += "    UNION\r\n";
      dbdef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Parameter\r\n";
      dbdef.CommandCreate += "    UNION\r\n";
      dbdef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Benutzer\r\n";
      dbdef.CommandCreate += "    UNION\r\n";
      dbdef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Unternehmen\r\n";
      dbdef.CommandCreate += "  ) x\r\n";



			// Löschen-Befehl
			dbdef.CommandDrop = "";
			dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwCouponVersion')\r\n";
			dbdef.CommandDrop += "  DROP VIEW vwCouponVersion\r\n";
			this.lstViews.Add(dbdef);

			dbdef = new DBDefinition();
			dbdef.Name = "vwAktionMitVersion";
		  
			dbdef.CommandCreate  = "";
			dbdef.CommandCreate += "CREATE VIEW vwAktionMitVersion\r\n";
			dbdef.CommandCreate += "AS\r\n";
      // Uses the same four columns as the other MitVersion views (Typ, Id, RefNr, LastChanged),
      // with Typ 1 and RefNr fixed to -1 for every Aktion row.
      dbdef.CommandCreate += "  SELECT 1 AS Typ, AktionNr AS Id, -1 as RefNr, LastChanged FROM Aktion\r\n";


			// Löschen-Befehl
			dbdef.CommandDrop = "";
			dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwAktionMitVersion')\r\n";
      dbdef.CommandDrop += "  DROP VIEW vwAktionMitVersion  \r\n";
			this.lstViews.Add(dbdef);
			
		  dbdef = new DBDefinition();
			dbdef.Name = "vwCouponMitVersion";
		  
      dbdef.CommandCreate  = "";
      dbdef.CommandCreate += "CREATE VIEW vwCouponMitVersion\r\n";
      dbdef.CommandCreate += "AS\r\n";
      // Typ tells the source table apart: 1 for Coupon, 2 for CouponCode, 3 for CouponInhalt. For
      // 2 and 3, RefNr carries the CouponNr the row points to. Because Typ differs per branch,
      // UNION's duplicate removal never merges rows from different tables.
      dbdef.CommandCreate += "  SELECT 1 AS Typ, CouponNr AS Id, -1 as RefNr, LastChanged FROM Coupon\r\n";
      dbdef.CommandCreate += "  UNION \r\n";
      dbdef.CommandCreate += "  SELECT 2 AS Typ, CouponCodeNr AS Id, CouponNr as RefNr, LastChanged FROM CouponCode \r\n";
      dbdef.CommandCreate += "  UNION \r\n";
      dbdef.CommandCreate += "  SELECT 3 AS Typ, CouponInhaltNr AS Id, CouponNr as RefNr, LastChanged FROM CouponInhalt\r\n";


			// Löschen-Befehl
			dbdef.CommandDrop = "";
			dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwCouponMitVersion')\r\n";
      dbdef.CommandDrop += "  DROP VIEW vwCouponMitVersion  \r\n";
			this.lstViews.Add(dbdef);

			dbdef = new DBDefinition();
			dbdef.Name = "vwUnternehmenVersion";
		  
			dbdef.CommandCreate  = "";
			dbdef.CommandCreate += "CREATE VIEW vwUnternehmenVersion\r\n";
			dbdef.CommandCreate += "AS\r\n";
      // Same max-of-maxima as vwCouponVersion, limited to Unternehmen and UnternehmenAP, and again
      // a single row with 0 when both are empty.
      dbdef.CommandCreate += "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX\r\n";
      dbdef.CommandCreate += "  FROM\r\n";
      dbdef.CommandCreate += "  (\r\n";
      dbdef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Unternehmen\r\n";
      dbdef.CommandCreate += "    UNION\r\n";
      dbdef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM UnternehmenAP\r\n";
      dbdef.CommandCreate += "  ) x\r\n";



			// Löschen-Befehl
			dbdef.CommandDrop = "";
			dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwUnternehmenVersion')\r\n";
			dbdef.CommandDrop += "  DROP VIEW vwUnternehmenVersion\r\n";
			this.lstViews.Add(dbdef);

			dbdef = new DBDefinition();
			dbdef.Name = "vwUnternehmenMitVersion";
		  
			dbdef.CommandCreate  = "";
      dbdef.CommandCreate += "CREATE VIEW vwUnternehmenMitVersion\r\n";
      dbdef.CommandCreate += "AS\r\n";
      // Typ 1 marks Unternehmen rows with RefNr -1. Typ 2 marks UnternehmenAP rows, whose RefNr is
      // the UnternehmenNr they reference.
      dbdef.CommandCreate += "  SELECT 1 AS Typ, UnternehmenNr AS Id, -1 as RefNr, LastChanged FROM Unternehmen\r\n";
      dbdef.CommandCreate += "  UNION \r\n";
      dbdef.CommandCreate += "  SELECT 2 AS Typ, UnternehmenAPNr AS Id, UnternehmenNr as RefNr, LastChanged FROM UnternehmenAP \r\n";


			// Löschen-Befehl
			dbdef.CommandDrop = "";
			dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwUnternehmenMitVersion')\r\n";
      dbdef.CommandDrop += "  DROP VIEW vwUnternehmenMitVersion  \r\n";
			this.lstViews.Add(dbdef);				
		}
  }
}
