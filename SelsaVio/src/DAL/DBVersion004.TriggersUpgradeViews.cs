/*
 * Builds the SQL Server scripts for database version 4 as plain text and adds them to the class's
 * lists: triggers to lstTriggers, column additions to lstUpgrade, the version stamp to
 * lstPostUpgrade, and views to lstViews. Each DBDefinition pairs a name with a create script.
 * Triggers and views also get a drop script that first checks sys.triggers or sys.views, so
 * dropping an object that does not exist does nothing. The methods run no SQL themselves and share
 * no state beyond those lists. Some triggers rely on the table TemporaryCheckDisable and the
 * procedures spCheckConsistencyPosition and spUpdateChangesetInformation, which must exist in the
 * database when the triggers fire.
 */
namespace SelsaVio.DAL
{
    /// <summary>
    /// Klasse, welche die Initialisierung der Datenbankelemente fuer die Version 4
    /// der DALTATRO 2.0 Datenbank vornimmt.
    /// </summary>
    public partial class DBVersion004 : DBVersionBase, SelsaVio.DAL.IDBVersionInit
    {
        /// <summary>
        /// Bestimmt die Trigger für die Version 4
        /// </summary>
        public void InitTriggers()
        {
            #region trInsCoupon

            // trInsCoupon runs once per INSERT statement on Coupon. It gives every newly inserted
            // row whose DatendienstGuid is still NULL a fresh newid(). Rows inserted with a GUID
            // keep it. Example: inserting three coupons, one of them with a GUID, leaves that one
            // as it is and fills the other two.
            DBDefinition def1 = new DBDefinition();
            def1.Name = "trInsCoupon";

            def1.CommandCreate = "";
            def1.CommandCreate += "CREATE TRIGGER trInsCoupon ON Coupon\r\n";
            def1.CommandCreate += "AFTER INSERT AS\r\n";
            def1.CommandCreate += "BEGIN\r\n";
            // The filter on CouponNr from the inserted pseudo-table limits the update to rows of
            // the current statement, so older rows with a NULL GUID are not touched.
            def1.CommandCreate += "    UPDATE Coupon SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND CouponNr IN (SELECT CouponNr FROM inserted)\r\n";
            def1.CommandCreate += "END\r\n";

            def1.CommandDrop = "";
            // Checking sys.triggers by name first lets the drop script run on a database where the
            // trigger was never created, without an error.
            def1.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsCoupon')\r\n";
            def1.CommandDrop += "\tDROP TRIGGER trInsCoupon\r\n";

            lstTriggers.Add(def1);

            #endregion

            #region trInsUnternehmen

            // trInsUnternehmen follows the same pattern as trInsCoupon for Unternehmen, keyed by
            // UnternehmenNr. Only new rows that still have a NULL DatendienstGuid get a GUID.
            DBDefinition def2 = new DBDefinition();
            def2.Name = "trInsUnternehmen";

            def2.CommandCreate = "";
            def2.CommandCreate += "CREATE TRIGGER trInsUnternehmen ON Unternehmen\r\n";
            def2.CommandCreate += "AFTER INSERT AS\r\n";
            def2.CommandCreate += "BEGIN\r\n";
            def2.CommandCreate += "    UPDATE Unternehmen SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND UnternehmenNr IN (SELECT UnternehmenNr FROM inserted)\r\n";
            def2.CommandCreate += "END\r\n";

            def2.CommandDrop = "";
            def2.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUnternehmen')\r\n";
            def2.CommandDrop += "\tDROP TRIGGER trInsUnternehmen\r\n";

            lstTriggers.Add(def2);

            #endregion

            #region trDelDokument

            // trDelDokument fires after the rows are already removed inside the transaction. It
            // undoes the whole DELETE statement if even one deleted row has ReorgFlag = 0.
            // Example: a statement deleting one row with ReorgFlag 1 and one with ReorgFlag 0 is
            // rolled back completely, including the row with flag 1. Statements that delete only
            // rows with ReorgFlag 1 go through.
            DBDefinition def3 = new DBDefinition();
            def3.Name = "trDelDokument";

            def3.CommandCreate = "";
            def3.CommandCreate += "CREATE TRIGGER trDelDokument ON Dokument\r\n";
            def3.CommandCreate += "AFTER DELETE AS\r\n";
            def3.CommandCreate += "BEGIN\r\n";
            def3.CommandCreate += "\tIF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)\r\n";
            def3.CommandCreate += "\tBEGIN\r\n";
            // Severity 16 sends the message to the client as a user error. The ROLLBACK that
            // follows then ends the surrounding transaction.
            def3.CommandCreate += "\t\traiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)\r\n";
            def3.CommandCreate += "\t\tROLLBACK\r\n";
            def3.CommandCreate += "\tEND\r\n";
            def3.CommandCreate += "END\r\n";

            def3.CommandDrop = "";
            def3.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trDelDokument')\r\n";
            def3.CommandDrop += "\tDROP TRIGGER trDelDokument\r\n";

            lstTriggers.Add(def3);

            #endregion

            #region trInsUpdBeleg

            // trInsUpdBeleg fires once per INSERT, UPDATE or DELETE statement on Beleg. It first
            // runs the position consistency check. Unless that check returns 0, it then applies a
            // series of rules, each of which only records a failure. At the end it rolls back
            // once, or it records the changeset.
            DBDefinition def4 = new DBDefinition();
            def4.Name = "trInsUpdBeleg";

            def4.CommandCreate = "";
            def4.CommandCreate += "CREATE TRIGGER trInsUpdBeleg ON Beleg\r\n";
            def4.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            def4.CommandCreate += "BEGIN\r\n";
            // The table variable catches the result set of spCheckConsistencyPosition through
            // INSERT ... EXEC, so the procedure must return rows with a single int column.
            def4.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            def4.CommandCreate += "\t\r\n";
            // Any row in TemporaryCheckDisable skips the consistency check and, further down, the
            // AbwicklerNr/Summe rule and the changeset update.
            def4.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            def4.CommandCreate += "\tBEGIN\r\n";
            def4.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            def4.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            def4.CommandCreate += "\tEND\r\n";
            def4.CommandCreate += "\t\r\n";
            // The comparison is a scalar subquery, so at most one row is expected. If the check
            // was skipped, the table is empty and the subquery gives NULL. NULL = 0 is not true,
            // so control goes to the ELSE branch. A result of 0 rolls back without any raiserror
            // message.
            def4.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            def4.CommandCreate += "\tBEGIN\r\n";
            def4.CommandCreate += "\t\tROLLBACK\r\n";
            def4.CommandCreate += "\tEND\r\n";
            def4.CommandCreate += "\tELSE\r\n";
            def4.CommandCreate += "\tBEGIN\r\n";
            // @bAllOk collects the outcome of all rules below. Each failing rule raises its own
            // error but does not stop the rest. This means one statement can report several
            // messages before the single ROLLBACK.
            def4.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            def4.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            def4.CommandCreate += "\t\t\r\n";
            def4.CommandCreate += "\t\t--DECLARE @Cnt INT  \r\n";
            def4.CommandCreate += "\t\t--SELECT @Cnt = COUNT(*) FROM inserted\r\n";
            def4.CommandCreate += "\t\t--DECLARE @Cnt2 INT\r\n";
            def4.CommandCreate += "\t\t--SELECT @Cnt2 = COUNT(*) FROM deleted\r\n";
            def4.CommandCreate += "\t\tDECLARE @OUT nvarchar(100)\r\n";
            def4.CommandCreate += "\t\t\r\n";
            def4.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // Joining inserted to deleted on BelegNr matches only rows present in both, which
            // means updated rows. Pure inserts and deletes produce no match, so the two
            // Sig_Erfasser rules apply to updates only. MERGE is a join hint that forces a merge
            // join.
            def4.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            def4.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            def4.CommandCreate += "\t\tBEGIN\r\n";
            def4.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            def4.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            def4.CommandCreate += "\t\tEND\r\n";
            def4.CommandCreate += "\t\t\t\t\r\n";
            def4.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            def4.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            def4.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            def4.CommandCreate += "\t\tBEGIN\r\n";
            def4.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            def4.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            def4.CommandCreate += "\t\tEND\r\n";
            def4.CommandCreate += "\t\t\r\n";
            def4.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            def4.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            def4.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr \r\n";
            def4.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            def4.CommandCreate += "\t\t\r\n";
            def4.CommandCreate += "\t\t-- Beleg darf nicht nachträglich gelöscht werden\r\n";
            // EXCEPT leaves the BelegNr values that are in deleted but not in inserted, so only
            // rows actually deleted qualify, not updated ones. Example: deleting Beleg 5 with
            // ReorgFlag 0 fails, while updating Beleg 5 puts it in both tables and passes this
            // rule. Deleting rows with ReorgFlag 1 is allowed.
            def4.CommandCreate += "\t\tIF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)\r\n";
            def4.CommandCreate += "\t\tBEGIN\r\n";
            def4.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Gutschriftsanforderungen dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            def4.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            def4.CommandCreate += "\t\tEND\r\n";
            def4.CommandCreate += "\t\t\r\n";
            def4.CommandCreate += "\t\t-- Eigenschaften, die nie geändert werden dürfen\r\n";
            // UPDATE(column) is true whenever the column is in the statement's SET list, even if
            // the value does not change. On INSERT it is true for every column. The join with
            // deleted therefore decides whether a value really differs, and on INSERT deleted is
            // empty, so nothing matches.
            def4.CommandCreate += "\t\tIF (UPDATE(BelegNummer) OR UPDATE(Datum) OR UPDATE(Jahr))\r\n";
            def4.CommandCreate += "\t\tBEGIN\r\n";
            def4.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            def4.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            def4.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL\r\n";
            def4.CommandCreate += "\t\t\t\t\t\t\t  AND (\r\n";
            // BelegNummer is wrapped in ISNULL(..., -1) so that a change between NULL and a value
            // counts as a difference. Datum and Jahr are compared with <> as they are.
            def4.CommandCreate += "\t\t\t\t\t\t\t\t\t(ISNULL(deleted.BelegNummer, -1) <> ISNULL(inserted.BelegNummer, -1)) OR\r\n";
            def4.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Datum <> inserted.Datum) OR\r\n";
            def4.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Jahr <> inserted.Jahr)\r\n";
            def4.CommandCreate += "\t\t\t\t\t\t\t\t  )\r\n";
            def4.CommandCreate += "\t\t\t\t\t  )\r\n";
            def4.CommandCreate += "\t\t\tBEGIN\r\n";
            def4.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            def4.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Die Gutschriftsanforderung darf nicht nachträglich geändert werden.'\r\n";
            def4.CommandCreate += "\t\t\t\r\n";
            def4.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            def4.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            def4.CommandCreate += "\t\t\tEND\r\n";
            def4.CommandCreate += "\t\tEND\r\n";
            def4.CommandCreate += "\t\t\r\n";
            // This rule does not compare old and new values. Merely naming AbwicklerNr or Summe in
            // the SET list fails for every updated row whose old ReorgFlag is 0. Example: UPDATE
            // Beleg SET Summe = Summe on such a row is rolled back. The rule is skipped while
            // TemporaryCheckDisable has rows.
            def4.CommandCreate += "\t\tIF (((UPDATE(AbwicklerNr) OR UPDATE(Summe)) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)))\r\n";
            def4.CommandCreate += "\t\tBEGIN\r\n";
            def4.CommandCreate += "\t\t\t-- Eigenschaften, die nur unsigniert geändert werden dürfen\r\n";
            def4.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            def4.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            def4.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen,\r\n";
            def4.CommandCreate += "\t\t\t\t\t\t\t\tAND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            def4.CommandCreate += "\t\t\t\t\t)\r\n";
            def4.CommandCreate += "\t\t\tBEGIN\r\n";
            def4.CommandCreate += "\t\t\t\tDECLARE @ErrorText2 nvarchar(100)\r\n";
            def4.CommandCreate += "\t\t\t\tSET @ErrorText2 = 'Fehler bei der Signaturüberprüfung: Die Gutschriftsanforderung darf nach der Signatur nicht mehr geändert werden.'-- + cast(@C as nvarchar)\r\n";
            def4.CommandCreate += "\t\t\t\r\n";
            def4.CommandCreate += "\t\t\t\traiserror(@ErrorText2, 16, 2)\r\n";
            def4.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            def4.CommandCreate += "\t\t\tEND\r\n";
            def4.CommandCreate += "\t\tEND\r\n";
            def4.CommandCreate += "\t\t\r\n";
            // All rule failures lead to this one ROLLBACK. spUpdateChangesetInformation is reached
            // only when every rule passed and checks are not disabled.
            def4.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            def4.CommandCreate += "\t\tBEGIN\r\n";
            def4.CommandCreate += "\t\t\tROLLBACK\r\n";
            def4.CommandCreate += "\t\tEND\r\n";
            def4.CommandCreate += "\t\tELSE\r\n";
            def4.CommandCreate += "\t\tBEGIN\r\n";
            def4.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            def4.CommandCreate += "\t\t\tBEGIN\r\n";
            def4.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            def4.CommandCreate += "\t\t\tEND\r\n";
            def4.CommandCreate += "\t\tEND\r\n";
            def4.CommandCreate += "\tEND\r\n";
            def4.CommandCreate += "END\r\n";

            def4.CommandDrop = "";
            def4.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBeleg')\r\n";
            def4.CommandDrop += "\tDROP TRIGGER trInsUpdBeleg\r\n";

            lstTriggers.Add(def4);

            #endregion

            #region trInsUpdPosition

            // trInsUpdPosition does no validation. After any INSERT, UPDATE or DELETE statement on
            // Position, including one that affects zero rows, it calls
            // spUpdateChangesetInformation, unless TemporaryCheckDisable holds rows.
            DBDefinition def5 = new DBDefinition();
            def5.Name = "trInsUpdPosition";

            def5.CommandCreate = "";
            def5.CommandCreate += "CREATE TRIGGER trInsUpdPosition ON Position\r\n";
            def5.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            def5.CommandCreate += "BEGIN\r\n";
            def5.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            def5.CommandCreate += "\tBEGIN\r\n";
            def5.CommandCreate += "\t\texec spUpdateChangesetInformation\r\n";
            def5.CommandCreate += "\tEND\r\n";
            def5.CommandCreate += "END\r\n";

            def5.CommandDrop = "";
            def5.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdPosition')\r\n";
            def5.CommandDrop += "\tDROP TRIGGER trInsUpdPosition\r\n";

            lstTriggers.Add(def5);

            #endregion

            #region trInsProtokoll

            // trInsProtokoll stamps each newly inserted Protokoll row with the current highest
            // BelegNummer in Beleg and the highest JournalNummer in Position. All rows inserted by
            // one statement get the same two values. If Beleg or Position is empty, MAX yields
            // NULL for that column.
            DBDefinition def6 = new DBDefinition();
            def6.Name = "trInsProtokoll";

            def6.CommandCreate = "";
            def6.CommandCreate += "CREATE TRIGGER trInsProtokoll ON Protokoll\r\n";
            def6.CommandCreate += "AFTER INSERT AS\r\n";
            def6.CommandCreate += "BEGIN\r\n";
            def6.CommandCreate += "  UPDATE Protokoll \r\n";
            def6.CommandCreate += "      SET MaxGANr = (SELECT Max(BelegNummer) FROM Beleg),\r\n";
            def6.CommandCreate += "\t\t\t    MaxPosNr = (SELECT Max(JournalNummer) FROM Position)\r\n";
            def6.CommandCreate += "\tWHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)\r\n";
            def6.CommandCreate += "END\r\n";

            def6.CommandDrop = "";
            def6.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsProtokoll')\r\n";
            def6.CommandDrop += "\tDROP TRIGGER trInsProtokoll\r\n";

            lstTriggers.Add(def6);

            #endregion

            #region trInsUpdBenutzer

            // trInsUpdBenutzer checks the whole Benutzer table after every insert or update, not
            // just the changed rows. Grouping by LOWER(BenutzerName) makes names that differ only
            // in case collide, so 'Admin' and 'admin' count as duplicates. A duplicate that
            // already exists therefore blocks every later insert or update on Benutzer.
            DBDefinition def7 = new DBDefinition();
            def7.Name = "trInsUpdBenutzer";

            def7.CommandCreate = "";
            def7.CommandCreate += "CREATE TRIGGER trInsUpdBenutzer ON Benutzer\r\n";
            def7.CommandCreate += "AFTER INSERT, UPDATE AS\r\n";
            def7.CommandCreate += "BEGIN\r\n";
            def7.CommandCreate += "\tIF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)\r\n";
            def7.CommandCreate += "\tBEGIN\r\n";
            def7.CommandCreate += "\t  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)\r\n";
            def7.CommandCreate += "\t  ROLLBACK\r\n";
            def7.CommandCreate += "\tEND\r\n";
            def7.CommandCreate += "END\r\n";

            def7.CommandDrop = "";
            def7.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBenutzer')\r\n";
            def7.CommandDrop += "\tDROP TRIGGER trInsUpdBenutzer\r\n";

            lstTriggers.Add(def7);

            #endregion
        }

        /// <summary>
        /// Bestimmt die Upgrades für die Version 4
        /// </summary>
        public void InitUpgrade()
        {
            #region Beleg.UebertragungenWebservice

            // Upgrade entries carry only a create script and no drop script, and the ALTER TABLE
            // is not guarded. Running it on a database that already has the column fails. Because
            // the column is NOT NULL with DEFAULT 0, SQL Server fills every existing Beleg row
            // with 0.
            DBDefinition def = new DBDefinition();
            def.Name = "Beleg.UebertragungenWebservice";
            def.CommandCreate = "ALTER TABLE Beleg ADD UebertragungenWebservice INTEGER NOT NULL DEFAULT 0";

            lstUpgrade.Add(def);

            #endregion


            #region Beleg.StatusLetzteUebertragung

            DBDefinition def2 = new DBDefinition();
            def2.Name = "Beleg.StatusLetzteUebertragung";
            // StatusLetzteUebertragung is nullable and has no default, so existing rows get NULL.
            def2.CommandCreate = "ALTER TABLE Beleg ADD StatusLetzteUebertragung INTEGER";

            lstUpgrade.Add(def2);

            #endregion

            #region Parameter.StartBelegNr

            DBDefinition def3 = new DBDefinition();
            def3.Name = "Parameter.StartBelegNr";
            // Like UebertragungenWebservice, the NOT NULL DEFAULT 1 fills existing Parameter rows
            // with 1. The SQL column is spelled StartbelegNr, while the definition's Name says
            // StartBelegNr.
            def3.CommandCreate = "ALTER TABLE Parameter ADD StartbelegNr int NOT NULL DEFAULT 1";

            lstUpgrade.Add(def3);

            #endregion

            #region DBVersion

            // -------  DBVersion ---------------------
            DBDefinition def4 = new DBDefinition();
            // This entry goes to lstPostUpgrade, not lstUpgrade. The UPDATE has no WHERE clause,
            // so every DBVersion row is set to 4.
            def4.Name = "DBVersion";

            def4.CommandCreate = "";
            def4.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 4\r\n";
            lstPostUpgrade.Add(def4);
            #endregion
        }

        /// <summary>
        /// Bestimmt die Views für die Version 4
        /// </summary>
        public void InitViews()
        {
            #region vwBelegConf

            // vwBelegConf returns, for each BelegNr, the BelegConf row with the highest
            // BelegConfNr. Example: if Beleg 7 has BelegConf rows 10 and 12, only row 12 and its
            // ConfStatus appear. A Beleg without any BelegConf row has no row in this view.
            DBDefinition def = new DBDefinition();
            def.Name = "vwBelegConf";

            def.CommandCreate = "";
            def.CommandCreate += "CREATE VIEW vwBelegConf AS\r\n";
            def.CommandCreate += "  SELECT BelegConf.BelegConfNr, BelegConf.BelegNr, BelegConf.ConfStatus FROM \r\n";
            def.CommandCreate += "  (\r\n";
            def.CommandCreate += "    SELECT BelegNr, Max(BelegConfNr) LastBelegConfNr FROM BelegConf\r\n";
            def.CommandCreate += "    GROUP BY BelegNr\r\n";
            def.CommandCreate += "  ) LastBelegConf\r\n";
            def.CommandCreate += "  INNER JOIN BelegConf ON BelegConf.BelegConfNr = LastBelegConf.LastBelegConfNr\r\n";

            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBelegConf')\r\n";
            def.CommandDrop += "  DROP VIEW vwBelegConf\r\n";

            lstViews.Add(def);
            #endregion

            #region vwJournal

            // vwJournal gives one row per Position. The inner join to Beleg drops positions
            // without a matching Beleg. The LEFT JOINs leave Unternehmen, Coupon, Erfasser and
            // confirmation columns NULL when nothing matches. It reads vwBelegConf, so that view
            // must exist before this one is created.
            DBDefinition def2 = new DBDefinition();
            def2.Name = "vwJournal";

            def2.CommandCreate = "";
            def2.CommandCreate += "CREATE VIEW vwJournal AS\r\n";
            def2.CommandCreate += "SELECT \r\n";
            def2.CommandCreate += "  Position.PositionNr as JournalNr,\r\n";
            def2.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
            def2.CommandCreate += "  Beleg.BelegNr,\r\n";
            def2.CommandCreate += "  Beleg.AbwicklerNr,\r\n";
            def2.CommandCreate += "  Beleg.BelegNummer,\r\n";
            def2.CommandCreate += "  Beleg.Datum,\r\n";
            def2.CommandCreate += "  Beleg.Jahr,\r\n";
            // Coalesce turns a missing confirmation into -1, so ConfStatus is never NULL even when
            // BelegConfNr is.
            def2.CommandCreate += "  Coalesce(vwBelegConf.ConfStatus, -1) AS ConfStatus,\r\n";
            def2.CommandCreate += "  vwBelegConf.BelegConfNr AS BelegConfNr,\r\n";
            def2.CommandCreate += "  Unternehmen.Bezeichnung as GPName,\r\n";
            def2.CommandCreate += "  \r\n";
            def2.CommandCreate += "  --StaerkeStueck.GesamtBezeichnung,\t\r\n";
            def2.CommandCreate += "  --StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
            def2.CommandCreate += "  --StaerkeStueck.StaerkeNr,\r\n";
            def2.CommandCreate += "  --StaerkeStueck.Staerke,\r\n";
            def2.CommandCreate += "  --StaerkeStueck.IstBestellbar,\r\n";
            def2.CommandCreate += "  --StaerkeStueck.PZN,\r\n";
            def2.CommandCreate += "  Position.Menge,\r\n";
            def2.CommandCreate += "  Position.PositionNr,\r\n";
            def2.CommandCreate += "  Coupon.CouponNr,\r\n";
            def2.CommandCreate += "  Coupon.Bezeichnung, \r\n";
            def2.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
            def2.CommandCreate += "  --Signator.BenutzerName as Signator,\r\n";
            def2.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
            def2.CommandCreate += "  Beleg.LastChanged as BelegLastChanged,\r\n";
            // HatDokument is 1 when at least one DokumentZuordnung of the Beleg has an attached
            // Dokument with IstGeloescht = 0. The DokumentNr IS NOT NULL filter discards the
            // unmatched rows of the LEFT JOIN. The subquery runs for each output row.
            def2.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
            def2.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
            // Status is the constant 1, cast to bit so that the column type is bit rather than
            // int.
            def2.CommandCreate += "  cast(1 as bit) as Status\r\n";
            def2.CommandCreate += "  FROM Position \r\n";
            def2.CommandCreate += "        INNER JOIN Beleg \r\n";
            def2.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n";
            def2.CommandCreate += "        LEFT JOIN Unternehmen \r\n";
            def2.CommandCreate += "               ON Unternehmen.UnternehmenNr = Beleg.AbwicklerNr\r\n";
            def2.CommandCreate += "        LEFT JOIN Coupon \r\n";
            def2.CommandCreate += "               ON Position.CouponNr = Coupon.CouponNr\r\n";
            def2.CommandCreate += "        LEFT JOIN CouponInhalt \r\n";
            def2.CommandCreate += "               ON Coupon.CouponNr = CouponInhalt.CouponInhaltNr\r\n";
            def2.CommandCreate += "        LEFT JOIN Benutzer as Erfasser\r\n";
            def2.CommandCreate += "               ON Position.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
            def2.CommandCreate += "        --LEFT JOIN Benutzer as Signator\r\n";
            def2.CommandCreate += "        --       ON Position.Sig_Signator = Signator.BenutzerNr\r\n";
            def2.CommandCreate += "        LEFT JOIN vwBelegConf ON Beleg.BelegNr = vwBelegConf.BelegNr\r\n";

            def2.CommandDrop = "";
            def2.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournal')\r\n";
            def2.CommandDrop += "  DROP VIEW vwJournal\r\n";

            lstViews.Add(def2);
            #endregion

            #region vwCouponVersion

            // vwCouponVersion returns exactly one row, whose MX is the largest LastChanged found
            // in seven tables. Coalesce(..., 0) makes an empty table contribute 0, so the result
            // is 0 when all seven are empty. Example: Coupon max 120, Parameter max 300, others
            // empty gives MX 300. UNION dropping equal values does not change the maximum.
            DBDefinition def3 = new DBDefinition();
            def3.Name = "vwCouponVersion";

            def3.CommandCreate = "";
            def3.CommandCreate += "CREATE VIEW vwCouponVersion\r\n";
            def3.CommandCreate += "AS\r\n";
            // The outer coalesce and the cast to bigint fix the result type as a non-NULL bigint.
            def3.CommandCreate += "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX\r\n";
            def3.CommandCreate += "  FROM\r\n";
            def3.CommandCreate += "  (\r\n";
            def3.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Aktion\r\n";
            def3.CommandCreate += "    UNION\r\n";
            def3.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Coupon\r\n";
            def3.CommandCreate += "    UNION\r\n";
            def3.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM CouponInhalt\r\n";
            def3.CommandCreate += "    UNION\r\n";
            def3.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM CouponCode\r\n";
            def3.CommandCreate += "    UNION\r\n";
            def3.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Parameter\r\n";
            def3.CommandCreate += "    UNION\r\n";
            def3.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Benutzer\r\n";
            def3.CommandCreate += "    UNION\r\n";
            def3.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Unternehmen\r\n";
            def3.CommandCreate += "  ) x\r\n";

            def3.CommandDrop = "";
            def3.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwCouponVersion')\r\n";
            def3.CommandDrop += "  DROP VIEW vwCouponVersion\r\n";

            lstViews.Add(def3);
            #endregion

            #region vwAktionMitVersion

            // vwAktionMitVersion uses the Typ, Id, RefNr, LastChanged column shape of the other
            // *MitVersion views. Every row has Typ 1 and RefNr -1.
            DBDefinition def4 = new DBDefinition();
            def4.Name = "vwAktionMitVersion";

            def4.CommandCreate = "";
            def4.CommandCreate += "CREATE VIEW vwAktionMitVersion\r\n";
            def4.CommandCreate += "AS\r\n";
            def4.CommandCreate += "  SELECT 1 AS Typ, AktionNr AS Id, -1 as RefNr, LastChanged FROM Aktion\r\n";

            def4.CommandDrop = "";
            def4.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwAktionMitVersion')\r\n";
            def4.CommandDrop += "  DROP VIEW vwAktionMitVersion  \r\n";

            lstViews.Add(def4);
            #endregion

            #region vwCouponMitVersion

            // vwCouponMitVersion lists Coupon rows as Typ 1 with RefNr -1, CouponCode rows as Typ
            // 2 and CouponInhalt rows as Typ 3. For types 2 and 3, RefNr is the owning CouponNr.
            // Rows of different parts differ in Typ, so the UNION's duplicate removal never merges
            // rows across parts.
            DBDefinition def5 = new DBDefinition();
            def5.Name = "vwCouponMitVersion";

            def5.CommandCreate = "";
            def5.CommandCreate += "CREATE VIEW vwCouponMitVersion\r\n";
            def5.CommandCreate += "AS\r\n";
            def5.CommandCreate += "  SELECT 1 AS Typ, CouponNr AS Id, -1 as RefNr, LastChanged FROM Coupon\r\n";
            def5.CommandCreate += "  UNION \r\n";
            def5.CommandCreate += "  SELECT 2 AS Typ, CouponCodeNr AS Id, CouponNr as RefNr, LastChanged FROM CouponCode \r\n";
            def5.CommandCreate += "  UNION \r\n";
            def5.CommandCreate += "  SELECT 3 AS Typ, CouponInhaltNr AS Id, CouponNr as RefNr, LastChanged FROM CouponInhalt\r\n";

            def5.CommandDrop = "";
            def5.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwCouponMitVersion')\r\n";
            def5.CommandDrop += "  DROP VIEW vwCouponMitVersion  \r\n";

            lstViews.Add(def5);
            #endregion

            #region vwUnternehmenVersion

            // vwUnternehmenVersion works like vwCouponVersion, but over Unternehmen and
            // UnternehmenAP only. It returns one row with MX 0 when both tables are empty.
            DBDefinition def6 = new DBDefinition();
            def6.Name = "vwUnternehmenVersion";

            def6.CommandCreate = "";
            def6.CommandCreate += "CREATE VIEW vwUnternehmenVersion\r\n";
            def6.CommandCreate += "AS\r\n";
            def6.CommandCreate += "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX\r\n";
            def6.CommandCreate += "  FROM\r\n";
            def6.CommandCreate += "  (\r\n";
            def6.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Unternehmen\r\n";
            def6.CommandCreate += "    UNION\r\n";
            def6.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM UnternehmenAP\r\n";
            def6.CommandCreate += "  ) x\r\n";

            def6.CommandDrop = "";
            def6.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwUnternehmenVersion')\r\n";
            def6.CommandDrop += "  DROP VIEW vwUnternehmenVersion\r\n";

            lstViews.Add(def6);
            #endregion

            #region vwUnternehmenMitVersion

            // vwUnternehmenMitVersion lists Unternehmen rows as Typ 1 with RefNr -1, and
            // UnternehmenAP rows as Typ 2 with RefNr set to their parent UnternehmenNr.
            DBDefinition def7 = new DBDefinition();
            def7.Name = "vwUnternehmenMitVersion";

            def7.CommandCreate = "";
            def7.CommandCreate += "CREATE VIEW vwUnternehmenMitVersion\r\n";
            def7.CommandCreate += "AS\r\n";
            def7.CommandCreate += "  SELECT 1 AS Typ, UnternehmenNr AS Id, -1 as RefNr, LastChanged FROM Unternehmen\r\n";
            def7.CommandCreate += "  UNION \r\n";
            def7.CommandCreate += "  SELECT 2 AS Typ, UnternehmenAPNr AS Id, UnternehmenNr as RefNr, LastChanged FROM UnternehmenAP \r\n";

            def7.CommandDrop = "";
            def7.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwUnternehmenMitVersion')\r\n";
            def7.CommandDrop += "  DROP VIEW vwUnternehmenMitVersion  \r\n";

            lstViews.Add(def7);
            #endregion
        }
    }
}
