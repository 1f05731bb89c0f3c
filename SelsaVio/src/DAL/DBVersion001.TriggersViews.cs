/*
 * Builds the SQL Server scripts for database version 001's triggers and views, and registers each
 * one as a DBDefinition in lstTriggers or lstViews. Each definition holds a name, a CREATE script
 * assembled line by line with CRLF endings, and a drop script. The drop script first checks
 * sys.triggers or sys.views, so it can run whether or not the object exists. The triggers depend
 * on the TemporaryCheckDisable table and the procedures spCheckConsistencyPosition and
 * spUpdateChangesetInformation.
 */
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace SelsaVio.DAL
{
  public partial class DBVersion001 : DBVersionBase, IDBVersionInit
  {
    /// <summary>
    /// Every trigger follows the same steps: create a new DBDefinition, set Name, concatenate
    /// CommandCreate, add a guarded CommandDrop, then Add it to lstTriggers. The name in Name, in
    /// the CREATE statement and in the drop guard must match, or the drop script will test for one
    /// object and remove another.
    /// </summary>
    public void InitTriggers()
    {
      DBDefinition lTrigger = null;
 
      #region Trigger trInsCoupon
      // After an insert into Coupon, this trigger fills DatendienstGuid for the new rows that left
      // it NULL. Rows inserted with a GUID keep it, and rows outside the inserted set are not
      // touched. newid() is evaluated per row, so a three-row insert gets three different GUIDs.
      lTrigger = new DBDefinition();
      lTrigger.Name = "trInsCoupon";

      lTrigger.CommandCreate = "";
      lTrigger.CommandCreate += "CREATE TRIGGER trInsCoupon ON Coupon\r\n";
      lTrigger.CommandCreate += "AFTER INSERT AS\r\n";
      lTrigger.CommandCreate += "BEGIN\r\n";
      lTrigger.CommandCreate += "    UPDATE Coupon SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND CouponNr IN (SELECT CouponNr FROM inserted)\r\n";
      lTrigger.CommandCreate += "END\r\n";

      lTrigger.CommandDrop = "";
      lTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsCoupon')\r\n";
      lTrigger.CommandDrop += "\tDROP TRIGGER trInsCoupon\r\n";

      lstTriggers.Add(lTrigger);
      #endregion

      #region Trigger trInsUnternehmen
      // Same pattern as trInsCoupon, applied to Unternehmen and keyed on UnternehmenNr.
      lTrigger = new DBDefinition();
      lTrigger.Name = "trInsUnternehmen";

      lTrigger.CommandCreate = "";
      lTrigger.CommandCreate += "CREATE TRIGGER trInsUnternehmen ON Unternehmen\r\n";
      lTrigger.CommandCreate += "AFTER INSERT AS\r\n";
      lTrigger.CommandCreate += "BEGIN\r\n";
      lTrigger.CommandCreate += "    UPDATE Unternehmen SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND UnternehmenNr IN (SELECT UnternehmenNr FROM inserted)\r\n";
      lTrigger.CommandCreate += "END\r\n";

      lTrigger.CommandDrop = "";
      lTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUnternehmen')\r\n";
      lTrigger.CommandDrop += "\tDROP TRIGGER trInsUnternehmen\r\n";

      lstTriggers.Add(lTrigger);
      #endregion
      #region Trigger trDelDokument
      // Blocks document deletion. If any deleted row has ReorgFlag = 0, the trigger raises a
      // severity 16 error and rolls back. The rollback covers the whole statement, so in a
      // three-row delete where one row has ReorgFlag 0, all three rows stay. A delete passes only
      // when every deleted row has a nonzero ReorgFlag.
      lTrigger = new DBDefinition();
      lTrigger.Name = "trDelDokument";

      lTrigger.CommandCreate = "";
      lTrigger.CommandCreate += "CREATE TRIGGER trDelDokument ON Dokument\r\n";
      lTrigger.CommandCreate += "AFTER DELETE AS\r\n";
      lTrigger.CommandCreate += "BEGIN\r\n";
      lTrigger.CommandCreate += "\tIF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)\r\n";
      lTrigger.CommandCreate += "\tBEGIN\r\n";
      lTrigger.CommandCreate += "\t\traiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)\r\n";
      lTrigger.CommandCreate += "\t\tROLLBACK\r\n";
      lTrigger.CommandCreate += "\tEND\r\n";
      lTrigger.CommandCreate += "END\r\n";

      lTrigger.CommandDrop = "";
      lTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trDelDokument')\r\n";
      lTrigger.CommandDrop += "\tDROP TRIGGER trDelDokument\r\n";

      lstTriggers.Add(lTrigger);
      #endregion

      #region Trigger trInsUpdBeleg
      // One trigger handles insert, update and delete on Beleg. It first runs the position
      // consistency procedure and rolls back if that reports 0. It then runs a series of signature
      // and immutability checks. It makes a single rollback decision at the end and, on success,
      // refreshes changeset information.
      lTrigger = new DBDefinition();
      lTrigger.Name = "trInsUpdBeleg";

      lTrigger.CommandCreate = "";
      lTrigger.CommandCreate += "CREATE TRIGGER trInsUpdBeleg ON Beleg\r\n";
      lTrigger.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
      lTrigger.CommandCreate += "BEGIN\r\n";
      // INSERT ... EXEC captures the procedure's result set in this table variable, so the result
      // needs one int column. When TemporaryCheckDisable holds any row, the procedure is skipped
      // and the table stays empty. The scalar subquery then yields NULL, NULL = 0 is not true, and
      // the ELSE branch runs.
      lTrigger.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
      lTrigger.CommandCreate += "\t\r\n";
      lTrigger.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
      lTrigger.CommandCreate += "\tBEGIN\r\n";
      lTrigger.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
      lTrigger.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
      lTrigger.CommandCreate += "\tEND\r\n";
      lTrigger.CommandCreate += "\t\r\n";
      lTrigger.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
      lTrigger.CommandCreate += "\tBEGIN\r\n";
      lTrigger.CommandCreate += "\t\tROLLBACK\r\n";
      lTrigger.CommandCreate += "\tEND\r\n";
      lTrigger.CommandCreate += "\tELSE\r\n";
      lTrigger.CommandCreate += "\tBEGIN\r\n";
      // Each failed check raises its own message and clears @bAllOk instead of rolling back at
      // once. One statement can therefore report several violations before the single ROLLBACK
      // further down.
      lTrigger.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
      lTrigger.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
      lTrigger.CommandCreate += "\t\t\r\n";
      lTrigger.CommandCreate += "\t\t--DECLARE @Cnt INT  \r\n";
      lTrigger.CommandCreate += "\t\t--SELECT @Cnt = COUNT(*) FROM inserted\r\n";
      lTrigger.CommandCreate += "\t\t--DECLARE @Cnt2 INT\r\n";
      lTrigger.CommandCreate += "\t\t--SELECT @Cnt2 = COUNT(*) FROM deleted\r\n";
      lTrigger.CommandCreate += "\t\tDECLARE @OUT nvarchar(100)\r\n";
      lTrigger.CommandCreate += "\t\t\r\n";
      lTrigger.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
      // Joining inserted to deleted on BelegNr matches only rows present in both tables, that is,
      // updated rows. Pure inserts and deletes produce no match here. A Sig_Erfasser change from
      // NULL to a value is rejected. MERGE is a join hint that forces a merge join.
      lTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
      lTrigger.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
      lTrigger.CommandCreate += "\t\tBEGIN\r\n";
      lTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
      lTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
      lTrigger.CommandCreate += "\t\tEND\r\n";
      lTrigger.CommandCreate += "\t\t\t\t\r\n";
      lTrigger.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
      // This is the reverse check: an updated row whose Sig_Erfasser goes from a value to NULL is
      // rejected.
      lTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
      lTrigger.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
      lTrigger.CommandCreate += "\t\tBEGIN\r\n";
      lTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
      lTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
      lTrigger.CommandCreate += "\t\tEND\r\n";
      lTrigger.CommandCreate += "\t\t\r\n";
      lTrigger.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
      lTrigger.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
      lTrigger.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr \r\n";
      lTrigger.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
      lTrigger.CommandCreate += "\t\t\r\n";
      lTrigger.CommandCreate += "\t\t-- Beleg darf nicht nachträglich gelöscht werden\r\n";
      // EXCEPT keeps the BelegNr values found in deleted but not in inserted, which are the rows
      // actually removed. An updated row appears in both tables and drops out. For example,
      // deleting BelegNr 5 with ReorgFlag 0 fails, while updating BelegNr 5 leaves the EXCEPT
      // empty.
      lTrigger.CommandCreate += "\t\tIF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)\r\n";
      lTrigger.CommandCreate += "\t\tBEGIN\r\n";
      lTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Gutschriftsanforderungen dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
      lTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
      lTrigger.CommandCreate += "\t\tEND\r\n";
      lTrigger.CommandCreate += "\t\t\r\n";
      lTrigger.CommandCreate += "\t\t-- Eigenschaften, die nie geändert werden dürfen\r\n";
      // UPDATE(col) only says whether the column was named in the statement. The inner query then
      // compares actual old and new values, so SET Datum = Datum passes. ISNULL(..., -1) makes
      // NULL-to-NULL count as equal for BelegNummer. Datum and Jahr are compared directly, so a
      // row where either side is NULL does not match.
      lTrigger.CommandCreate += "\t\tIF (UPDATE(BelegNummer) OR UPDATE(Datum) OR UPDATE(Jahr))\r\n";
      lTrigger.CommandCreate += "\t\tBEGIN\r\n";
      lTrigger.CommandCreate += "\t\t\tIF EXISTS(\r\n";
      lTrigger.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
      lTrigger.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL\r\n";
      lTrigger.CommandCreate += "\t\t\t\t\t\t\t  AND (\r\n";
      lTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t(ISNULL(deleted.BelegNummer, -1) <> ISNULL(inserted.BelegNummer, -1)) OR\r\n";
      lTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Datum <> inserted.Datum) OR\r\n";
      lTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Jahr <> inserted.Jahr)\r\n";
      lTrigger.CommandCreate += "\t\t\t\t\t\t\t\t  )\r\n";
      lTrigger.CommandCreate += "\t\t\t\t\t  )\r\n";
      lTrigger.CommandCreate += "\t\t\tBEGIN\r\n";
      lTrigger.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
      lTrigger.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Die Gutschriftsanforderung darf nicht nachträglich geändert werden.'\r\n";
      lTrigger.CommandCreate += "\t\t\t\r\n";
      lTrigger.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
      lTrigger.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
      lTrigger.CommandCreate += "\t\t\tEND\r\n";
      lTrigger.CommandCreate += "\t\tEND\r\n";
      lTrigger.CommandCreate += "\t\t\r\n";
      // This branch runs only when AbwicklerNr or Summe is named in the statement and checks are
      // not disabled. Any updated row whose old ReorgFlag is 0 is then rejected, whether or not
      // the value changed. UPDATE Beleg SET Summe = Summe on such a row fails. Inserts pass
      // because the join finds no deleted counterpart.
      lTrigger.CommandCreate += "\t\tIF (((UPDATE(AbwicklerNr) OR UPDATE(Summe)) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)))\r\n";
      lTrigger.CommandCreate += "\t\tBEGIN\r\n";
      lTrigger.CommandCreate += "\t\t\t-- Eigenschaften, die nur unsigniert geändert werden dürfen\r\n";
      lTrigger.CommandCreate += "\t\t\tIF EXISTS(\r\n";
      lTrigger.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
      lTrigger.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen,\r\n";
      lTrigger.CommandCreate += "\t\t\t\t\t\t\t\tAND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
      lTrigger.CommandCreate += "\t\t\t\t\t)\r\n";
      lTrigger.CommandCreate += "\t\t\tBEGIN\r\n";
      lTrigger.CommandCreate += "\t\t\t\tDECLARE @ErrorText2 nvarchar(100)\r\n";
      lTrigger.CommandCreate += "\t\t\t\tSET @ErrorText2 = 'Fehler bei der Signaturüberprüfung: Die Gutschriftsanforderung darf nach der Signatur nicht mehr geändert werden.'-- + cast(@C as nvarchar)\r\n";
      lTrigger.CommandCreate += "\t\t\t\r\n";
      lTrigger.CommandCreate += "\t\t\t\traiserror(@ErrorText2, 16, 2)\r\n";
      lTrigger.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
      lTrigger.CommandCreate += "\t\t\tEND\r\n";
      lTrigger.CommandCreate += "\t\tEND\r\n";
      lTrigger.CommandCreate += "\t\t\r\n";
      // The single rollback point for all the checks above. spUpdateChangesetInformation runs only
      // when every check passed and TemporaryCheckDisable is empty.
      lTrigger.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
      lTrigger.CommandCreate += "\t\tBEGIN\r\n";
      lTrigger.CommandCreate += "\t\t\tROLLBACK\r\n";
      lTrigger.CommandCreate += "\t\tEND\r\n";
      lTrigger.CommandCreate += "\t\tELSE\r\n";
      lTrigger.CommandCreate += "\t\tBEGIN\r\n";
      lTrigger.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
      lTrigger.CommandCreate += "\t\t\tBEGIN\r\n";
      lTrigger.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
      lTrigger.CommandCreate += "\t\t\tEND\r\n";
      lTrigger.CommandCreate += "\t\tEND\r\n";
      lTrigger.CommandCreate += "\tEND\r\n";
      lTrigger.CommandCreate += "END\r\n";

      lTrigger.CommandDrop = "";
      lTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBeleg')\r\n";
      lTrigger.CommandDrop += "\tDROP TRIGGER trInsUpdBeleg\r\n";

      lstTriggers.Add(lTrigger);
      #endregion
      #region Trigger trInsUpdPosition
      // This trigger runs no checks of its own. Any insert, update or delete on Position calls
      // spUpdateChangesetInformation, unless TemporaryCheckDisable contains at least one row. The
      // mere presence of a row in that table acts as the switch.
      lTrigger = new DBDefinition();
      lTrigger.Name = "trInsUpdPosition";

      lTrigger.CommandCreate = "";
      lTrigger.CommandCreate += "CREATE TRIGGER trInsUpdPosition ON Position\r\n";
      lTrigger.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
      lTrigger.CommandCreate += "BEGIN\r\n";

      lTrigger.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
      lTrigger.CommandCreate += "\tBEGIN\r\n";
      lTrigger.CommandCreate += "\t\texec spUpdateChangesetInformation\r\n";
      lTrigger.CommandCreate += "\tEND\r\n";

      lTrigger.CommandCreate += "END\r\n";

      lTrigger.CommandDrop = "";
      lTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdPosition')\r\n";
      lTrigger.CommandDrop += "\tDROP TRIGGER trInsUpdPosition\r\n";

      lstTriggers.Add(lTrigger);
      #endregion

      #region Trigger trInsProtokoll
      // After an insert into Protokoll, each new row is stamped with the current maximum
      // BelegNummer across all of Beleg and the maximum JournalNummer across all of Position. If
      // those maxima are 120 and 450, every row in the insert gets 120 and 450. An empty Beleg or
      // Position table leaves the matching column NULL.
      lTrigger = new DBDefinition();
      lTrigger.Name = "trInsProtokoll";

      lTrigger.CommandCreate = "";
      lTrigger.CommandCreate += "CREATE TRIGGER trInsProtokoll ON Protokoll\r\n";
      lTrigger.CommandCreate += "AFTER INSERT AS\r\n";
      lTrigger.CommandCreate += "BEGIN\r\n";
      lTrigger.CommandCreate += "  UPDATE Protokoll \r\n";
      lTrigger.CommandCreate += "      SET MaxGANr = (SELECT Max(BelegNummer) FROM Beleg),\r\n";
      lTrigger.CommandCreate += "\t\t\t    MaxPosNr = (SELECT Max(JournalNummer) FROM Position)\r\n";
      lTrigger.CommandCreate += "\tWHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)\r\n";
      lTrigger.CommandCreate += "END\r\n";

      lTrigger.CommandDrop = "";
      lTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsProtokoll')\r\n";
      lTrigger.CommandDrop += "\tDROP TRIGGER trInsProtokoll\r\n";

      lstTriggers.Add(lTrigger);
      #endregion

      #region Trigger trInsUpdBenutzer
      // After each insert or update, the whole Benutzer table is checked for names that differ
      // only in letter case, by grouping on LOWER(BenutzerName). "Admin" and "admin" together
      // raise an error and roll back. Because the check scans every row, not just the new ones, an
      // existing duplicate blocks any later insert or update.
      lTrigger = new DBDefinition();
      lTrigger.Name = "trInsUpdBenutzer";

      lTrigger.CommandCreate = "";
      lTrigger.CommandCreate += "CREATE TRIGGER trInsUpdBenutzer ON Benutzer\r\n";
      lTrigger.CommandCreate += "AFTER INSERT, UPDATE AS\r\n";
      lTrigger.CommandCreate += "BEGIN\r\n";
      lTrigger.CommandCreate += "\tIF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)\r\n";
      lTrigger.CommandCreate += "\tBEGIN\r\n";
      lTrigger.CommandCreate += "\t  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)\r\n";
      lTrigger.CommandCreate += "\t  ROLLBACK\r\n";
      lTrigger.CommandCreate += "\tEND\r\n";
      lTrigger.CommandCreate += "END\r\n";

      lTrigger.CommandDrop = "";
      lTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBenutzer')\r\n";
      lTrigger.CommandDrop += "\tDROP TRIGGER trInsUpdBenutzer\r\n";

      lstTriggers.Add(lTrigger);
      #endregion
    }
    /// <summary>
    /// Uses the same build-and-register pattern as InitTriggers, with drop guards checking
    /// sys.views. vwBelegConf is added before vwJournal, which selects from it. A consumer that
    /// creates views in list order therefore finds vwBelegConf already in place.
    /// </summary>
    public void InitViews()
    {
      DBDefinition lView = null;

      #region View vwBelegConf
      // For each BelegNr, the inner query finds the highest BelegConfNr, and the join returns that
      // BelegConf row with its ConfStatus. If BelegNr 7 has BelegConfNr 3 and 9, only row 9
      // appears. A Beleg without any BelegConf row is absent from the view.
      lView = new DBDefinition();
      lView.Name = "vwBelegConf";

      lView.CommandCreate = "";
      lView.CommandCreate += "CREATE VIEW vwBelegConf AS\r\n";
      lView.CommandCreate += "  SELECT BelegConf.BelegConfNr, BelegConf.BelegNr, BelegConf.ConfStatus FROM \r\n";
      lView.CommandCreate += "  (\r\n";
      lView.CommandCreate += "    SELECT BelegNr, Max(BelegConfNr) LastBelegConfNr FROM BelegConf\r\n";
      lView.CommandCreate += "    GROUP BY BelegNr\r\n";
      lView.CommandCreate += "  ) LastBelegConf\r\n";
      lView.CommandCreate += "  INNER JOIN BelegConf ON BelegConf.BelegConfNr = LastBelegConf.LastBelegConfNr\r\n";

      lView.CommandDrop = "";
      lView.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBelegConf')\r\n";
      lView.CommandDrop += "  DROP VIEW vwBelegConf\r\n";
      lstViews.Add(lView);
      #endregion
      #region View vwJournal
      // Returns one row per Position. The inner join to Beleg drops positions that have no
      // matching Beleg. All the other joins are LEFT joins, so a missing company, coupon, user or
      // confirmation yields NULLs rather than losing the row. ConfStatus falls back to -1 when
      // vwBelegConf has no row for the Beleg.
      lView = new DBDefinition();
      lView.Name = "vwJournal";
      
      lView.CommandCreate = "";
      lView.CommandCreate += "CREATE VIEW vwJournal AS\r\n";
      lView.CommandCreate += "SELECT \r\n";
      lView.CommandCreate += "  Position.PositionNr as JournalNr,\r\n";
      lView.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
      lView.CommandCreate += "  Beleg.BelegNr,\r\n";
      lView.CommandCreate += "  Beleg.AbwicklerNr,\r\n";
      lView.CommandCreate += "  Beleg.BelegNummer,\r\n";
      lView.CommandCreate += "  Beleg.Datum,\r\n";
      lView.CommandCreate += "  Beleg.Jahr,\r\n";
      lView.CommandCreate += "  Coalesce(vwBelegConf.ConfStatus, -1) AS ConfStatus,\r\n";
      lView.CommandCreate += "  vwBelegConf.BelegConfNr AS BelegConfNr,\r\n";
      lView.CommandCreate += "  Unternehmen.Bezeichnung as GPName,\r\n";
      lView.CommandCreate += "  \r\n";
      lView.CommandCreate += "  --StaerkeStueck.GesamtBezeichnung,\t\r\n";
      lView.CommandCreate += "  --StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
      lView.CommandCreate += "  --StaerkeStueck.StaerkeNr,\r\n";
      lView.CommandCreate += "  --StaerkeStueck.Staerke,\r\n";
      lView.CommandCreate += "  --StaerkeStueck.IstBestellbar,\r\n";
      lView.CommandCreate += "  --StaerkeStueck.PZN,\r\n";
      lView.CommandCreate += "  Position.Menge,\r\n";
      lView.CommandCreate += "  Position.PositionNr,\r\n";
      lView.CommandCreate += "  Coupon.CouponNr,\r\n";
      lView.CommandCreate += "  Coupon.Bezeichnung, \r\n";
      lView.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
      lView.CommandCreate += "  --Signator.BenutzerName as Signator,\r\n";
      lView.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
      lView.CommandCreate += "  Beleg.LastChanged as BelegLastChanged,\r\n";
      // Counts the document assignments of this Beleg that actually have a Dokument row, since the
      // LEFT JOIN leaves DokumentNr NULL otherwise, and that have IstGeloescht = 0. Any count
      // above zero maps to 1, otherwise 0.
      lView.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
      lView.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
      // Status is a constant bit 1 on every row.
      lView.CommandCreate += "  cast(1 as bit) as Status\r\n";
      lView.CommandCreate += "  FROM Position \r\n";
      lView.CommandCreate += "        INNER JOIN Beleg \r\n";
      lView.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n";
      lView.CommandCreate += "        LEFT JOIN Unternehmen \r\n";
      lView.CommandCreate += "               ON Unternehmen.UnternehmenNr = Beleg.AbwicklerNr\r\n";
      lView.CommandCreate += "        LEFT JOIN Coupon \r\n";
      lView.CommandCreate += "               ON Position.CouponNr = Coupon.CouponNr\r\n";
      lView.CommandCreate += "        LEFT JOIN CouponInhalt \r\n";
      lView.CommandCreate += "               ON Coupon.CouponNr = CouponInhalt.CouponInhaltNr\r\n";
      lView.CommandCreate += "        LEFT JOIN Benutzer as Erfasser\r\n";
      lView.CommandCreate += "               ON Position.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
      lView.CommandCreate += "        --LEFT JOIN Benutzer as Signator\r\n";
      lView.CommandCreate += "        --       ON Position.Sig_Signator = Signator.BenutzerNr\r\n";
      lView.CommandCreate += "        LEFT JOIN vwBelegConf ON Beleg.BelegNr = vwBelegConf.BelegNr\r\n";

      lView.CommandDrop = "";
      lView.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournal')\r\n";
      lView.CommandDrop += "  DROP VIEW vwJournal\r\n";
      lstViews.Add(lView);
      #endregion

      #region View vwCouponVersion
      // Returns a single row with one bigint column, MX: the largest LastChanged across Coupon,
      // CouponInhalt, Parameter, Benutzer and Unternehmen. Coalesce turns an empty table's NULL
      // maximum into 0, so MX is 0 only when no table has a nonzero value. A change that raises
      // LastChanged in any of the five tables raises MX.
      lView = new DBDefinition();
      lView.Name = "vwCouponVersion";

      lView.CommandCreate = "";
      lView.CommandCreate += "CREATE VIEW vwCouponVersion\r\n";
      lView.CommandCreate += "AS\r\n";
      lView.CommandCreate += "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX\r\n";
      lView.CommandCreate += "  FROM\r\n";
      lView.CommandCreate += "  (\r\n";
      lView.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Coupon\r\n";
      lView.CommandCreate += "    UNION\r\n";
      lView.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM CouponInhalt\r\n";
      lView.CommandCreate += "    UNION\r\n";
      lView.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Parameter\r\n";
      lView.CommandCreate += "    UNION\r\n";
      lView.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Benutzer\r\n";
      lView.CommandCreate += "    UNION\r\n";
      lView.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Unternehmen\r\n";
      lView.CommandCreate += "  ) x\r\n";

      lView.CommandDrop = "";
      lView.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwCouponVersion')\r\n";
      lView.CommandDrop += "  DROP VIEW vwCouponVersion\r\n";
      lstViews.Add(lView);
      #endregion
      #region View vwCouponMitVersion
      // Lists every row of Coupon, CouponCode and CouponInhalt with its LastChanged value. Typ
      // tells the source table apart: 1 for Coupon, 2 for CouponCode, 3 for CouponInhalt. RefNr
      // holds the parent CouponNr, or -1 for a Coupon row. UNION removes duplicates, but because
      // Typ differs per table, rows from different tables never merge.
      lView = new DBDefinition();
      lView.Name = "vwCouponMitVersion";

      lView.CommandCreate = "";
      lView.CommandCreate += "CREATE VIEW vwCouponMitVersion\r\n";
      lView.CommandCreate += "AS\r\n";
      lView.CommandCreate += "  SELECT 1 AS Typ, CouponNr AS Id, -1 as RefNr, LastChanged FROM Coupon\r\n";
      lView.CommandCreate += "  UNION \r\n";
      lView.CommandCreate += "  SELECT 2 AS Typ, CouponCodeNr AS Id, CouponNr as RefNr, LastChanged FROM CouponCode \r\n";
      lView.CommandCreate += "  UNION \r\n";
      lView.CommandCreate += "  SELECT 3 AS Typ, CouponInhaltNr AS Id, CouponNr as RefNr, LastChanged FROM CouponInhalt\r\n";      

      lView.CommandDrop = "";
      lView.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwCouponMitVersion')\r\n";
      lView.CommandDrop += "  DROP VIEW vwCouponMitVersion  \r\n";
      lstViews.Add(lView);
      #endregion

      #region View vwUnternehmenVersion
      // Same scheme as vwCouponVersion, limited to Unternehmen and UnternehmenAP, with 0 when both
      // tables give no value.
      lView = new DBDefinition();
      lView.Name = "vwUnternehmenVersion";

      lView.CommandCreate = "";
      lView.CommandCreate += "CREATE VIEW vwUnternehmenVersion\r\n";
      lView.CommandCreate += "AS\r\n";
      lView.CommandCreate += "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX\r\n";
      lView.CommandCreate += "  FROM\r\n";
      lView.CommandCreate += "  (\r\n";
      lView.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Unternehmen\r\n";
      lView.CommandCreate += "    UNION\r\n";
      lView.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM UnternehmenAP\r\n";      
      lView.CommandCreate += "  ) x\r\n";

      lView.CommandDrop = "";
      lView.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwUnternehmenVersion')\r\n";
      lView.CommandDrop += "  DROP VIEW vwUnternehmenVersion\r\n";
      lstViews.Add(lView);
      #endregion
      #region View vwUnternehmenMitVersion
      // Same scheme as vwCouponMitVersion: Typ 1 rows are Unternehmen with RefNr -1, and Typ 2
      // rows are UnternehmenAP with their parent UnternehmenNr as RefNr.
      lView = new DBDefinition();
      lView.Name = "vwUnternehmenMitVersion";

      lView.CommandCreate = "";
      lView.CommandCreate += "CREATE VIEW vwUnternehmenMitVersion\r\n";
      lView.CommandCreate += "AS\r\n";
      lView.CommandCreate += "  SELECT 1 AS Typ, UnternehmenNr AS Id, -1 as RefNr, LastChanged FROM Unternehmen\r\n";
      lView.CommandCreate += "  UNION \r\n";
      lView.CommandCreate += "  SELECT 2 AS Typ, UnternehmenAPNr AS Id, UnternehmenNr as RefNr, LastChanged FROM UnternehmenAP \r\n";      

      lView.CommandDrop = "";
      lView.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwUnternehmenMitVersion')\r\n";
      lView.CommandDrop += "  DROP VIEW vwUnternehmenMitVersion  \r\n";
      lstViews.Add(lView);
      #endregion
    }  
  }
}
