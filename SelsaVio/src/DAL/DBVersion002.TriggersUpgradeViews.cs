/*
 * Builds the SQL Server scripts for this database version as DBDefinition entries: seven triggers,
 * a filtered index, a version-number update and six views. InitTriggers, InitUpgrade and InitViews
 * append entries to the shared lists lstTriggers, lstUpgrade, lstPostUpgrade and lstViews, and
 * none of them run any SQL. Each trigger and view carries a CommandDrop guarded by an existence
 * check in sys.triggers or sys.views, so dropping works whether or not the object is present. The
 * triggers stamp GUIDs and maxima, block forbidden changes to Beleg, Dokument and Benutzer rows,
 * and call spCheckConsistencyPosition and spUpdateChangesetInformation unless
 * TemporaryCheckDisable holds rows.
 */
using System;

namespace SelsaVio.DAL
{
    public partial class DBVersion002: DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Fills lstTriggers with seven trigger definitions, each with a Name equal to the trigger
        /// its scripts create and drop. Every create script is one CREATE TRIGGER batch built from
        /// lines that each end in CRLF. The line breaks matter because SQL "--" comments inside the
        /// text run to the end of their line.
        /// </summary>
        public void InitTriggers()
        {
            // One variable serves all the triggers, but each block assigns a new DBDefinition
            // before filling it. Entries already added to lstTriggers are therefore never
            // overwritten by later blocks.
            DBDefinition trigger;
            #region trigger trInsCoupon
            trigger = new DBDefinition();
            trigger.Name = "trInsCoupon";
            trigger.CommandCreate = "";
            trigger.CommandCreate += "CREATE TRIGGER trInsCoupon ON Coupon\r\n";
            trigger.CommandCreate += "AFTER INSERT AS\r\n";
            trigger.CommandCreate += "BEGIN\r\n";
            // Only rows of the current insert that arrived without a DatendienstGuid get a fresh
            // newid(), and a supplied GUID is kept. Matching through inserted covers multi-row
            // inserts: inserting CouponNr 5 and 6 stamps both in one UPDATE.
            trigger.CommandCreate += "    UPDATE Coupon SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND CouponNr IN (SELECT CouponNr FROM inserted)\r\n";
            trigger.CommandCreate += "END\r\n";


            trigger.CommandDrop = "";
            // The check against sys.triggers turns the drop into a no-op when the trigger is
            // absent, so it can run on a fresh or partly built database.
            trigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsCoupon')\r\n";
            trigger.CommandDrop += "\tDROP TRIGGER trInsCoupon\r\n";

            lstTriggers.Add(trigger);
            #endregion


            #region trigger trInsUnternehmen
            trigger = new DBDefinition();
            trigger.Name = "trInsUnternehmen";
            trigger.CommandCreate = "";
            trigger.CommandCreate += "CREATE TRIGGER trInsUnternehmen ON Unternehmen\r\n";
            trigger.CommandCreate += "AFTER INSERT AS\r\n";
            trigger.CommandCreate += "BEGIN\r\n";
            // Same GUID stamping as trInsCoupon, matched on UnternehmenNr instead of CouponNr.
            trigger.CommandCreate += "    UPDATE Unternehmen SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND UnternehmenNr IN (SELECT UnternehmenNr FROM inserted)\r\n";
            trigger.CommandCreate += "END\r\n";


            trigger.CommandDrop = "";
            trigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUnternehmen')\r\n";
            trigger.CommandDrop += "\tDROP TRIGGER trInsUnternehmen\r\n";

            lstTriggers.Add(trigger);
            #endregion

            #region trigger trDelDokument
            trigger = new DBDefinition();
            trigger.Name = "trDelDokument";
            trigger.CommandCreate = "";
            trigger.CommandCreate += "CREATE TRIGGER trDelDokument ON Dokument\r\n";
            trigger.CommandCreate += "AFTER DELETE AS\r\n";
            trigger.CommandCreate += "BEGIN\r\n";

            // Datendienst-Dokumente dürfen nicht gelöscht werden (Beginn)
            trigger.CommandCreate += "\tIF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)\r\n";
            trigger.CommandCreate += "\tBEGIN\r\n";
            trigger.CommandCreate += "\t\traiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)\r\n";
            trigger.CommandCreate += "\t\tROLLBACK\r\n";
            trigger.CommandCreate += "\tEND\r\n";
            // Datendienst-Dokumente dürfen nicht gelöscht werden (Ende)

            trigger.CommandCreate += "END\r\n";


            trigger.CommandDrop = "";
            trigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trDelDokument')\r\n";
            trigger.CommandDrop += "\tDROP TRIGGER trDelDokument\r\n";

            lstTriggers.Add(trigger);
            #endregion


            #region trigger trInsUpdBeleg
            trigger = new DBDefinition();
            trigger.Name = "trInsUpdBeleg";
            trigger.CommandCreate = "";
            trigger.CommandCreate += "CREATE TRIGGER trInsUpdBeleg ON Beleg\r\n";
            // The trigger also fires on DELETE so the deletion rule below can compare deleted
            // against inserted; on a pure delete, inserted is empty.
            trigger.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            trigger.CommandCreate += "BEGIN\r\n";

            // Datendienstcheck (Beginn)
            trigger.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            trigger.CommandCreate += "\t\r\n";
            // While TemporaryCheckDisable holds any row, the procedure is skipped and
            // @ConsistencyCheckTable stays empty.
            trigger.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            trigger.CommandCreate += "\tBEGIN\r\n";
            trigger.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            trigger.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            trigger.CommandCreate += "\tEND\r\n";
            trigger.CommandCreate += "\t\r\n";
            // With an empty table the subquery yields NULL, NULL = 0 is not true, and control goes
            // to ELSE. Disabling the check therefore skips only the procedure, not the signature
            // rules. When the procedure returns 0, the statement is rolled back before any rule
            // below is evaluated.
            trigger.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            trigger.CommandCreate += "\tBEGIN\r\n";
            trigger.CommandCreate += "\t\tROLLBACK\r\n";
            trigger.CommandCreate += "\tEND\r\n";
            trigger.CommandCreate += "\tELSE\r\n";
            trigger.CommandCreate += "\tBEGIN\r\n";
            // @bAllOk collects failures. Each rule that fires raises its own error and clears the
            // flag, and a single ROLLBACK at the end undoes the statement, so one statement can
            // return several messages.
            trigger.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            trigger.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\t--DECLARE @Cnt INT  \r\n";
            trigger.CommandCreate += "\t\t--SELECT @Cnt = COUNT(*) FROM inserted\r\n";
            trigger.CommandCreate += "\t\t--DECLARE @Cnt2 INT\r\n";
            trigger.CommandCreate += "\t\t--SELECT @Cnt2 = COUNT(*) FROM deleted\r\n";
            trigger.CommandCreate += "\t\tDECLARE @OUT nvarchar(100)\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // Joining inserted to deleted on BelegNr keeps only updated rows, since inserted and
            // deleted rows have no partner. MERGE is a join hint that forces a merge join. This
            // rule rejects setting Sig_Erfasser from NULL to a value.
            trigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            trigger.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\t\t\r\n";
            trigger.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            // The mirror rule rejects clearing an existing Sig_Erfasser during an update.
            trigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            trigger.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            trigger.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            trigger.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr \r\n";
            trigger.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\t-- Beleg darf nicht nachträglich gelöscht werden\r\n";
            // A BelegNr that appears in deleted but not in inserted was really deleted, not
            // updated. EXCEPT finds those, and only rows with ReorgFlag 0 count. Example: deleting
            // Beleg 10 with ReorgFlag 0 fails, while the same delete with ReorgFlag 1 passes this
            // rule.
            trigger.CommandCreate += "\t\tIF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Gutschriftsanforderungen dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\t-- Eigenschaften, die nie geändert werden dürfen\r\n";
            // UPDATE(column) is also true on INSERT, but the join to deleted is empty then, so
            // inserts pass this rule. On a delete, UPDATE() is false and the block is skipped.
            trigger.CommandCreate += "\t\tIF (UPDATE(BelegNummer) OR UPDATE(Datum) OR UPDATE(Jahr))\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t  AND (\r\n";
            // ISNULL maps NULL to -1, so a BelegNummer change from NULL to 12 compares -1 <> 12
            // and counts as a change.
            trigger.CommandCreate += "\t\t\t\t\t\t\t\t\t(ISNULL(deleted.BelegNummer, -1) <> ISNULL(inserted.BelegNummer, -1)) OR\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Datum <> inserted.Datum) OR\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Jahr <> inserted.Jahr)\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t\t  )\r\n";
            trigger.CommandCreate += "\t\t\t\t\t  )\r\n";
            trigger.CommandCreate += "\t\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            trigger.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Die Gutschriftsanforderung darf nicht nachträglich geändert werden.'\r\n";
            trigger.CommandCreate += "\t\t\t\r\n";
            trigger.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\t\tEND\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            // Changes to AbwicklerNr and Summe are checked only while TemporaryCheckDisable is
            // empty. Once either column appears in the statement's SET list, every updated row
            // whose old ReorgFlag is 0 is rejected, whatever value is written. Rows with an old
            // ReorgFlag of 1 may be changed.
            trigger.CommandCreate += "\t\tIF (((UPDATE(AbwicklerNr) OR UPDATE(Summe)) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)))\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\t-- Eigenschaften, die nur unsigniert geändert werden dürfen\r\n";
            trigger.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            // The "--" text in this line is an SQL comment that ends at the CRLF. Without that
            // line break, the following AND condition would be commented out as well.
            trigger.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen,\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t\tAND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            trigger.CommandCreate += "\t\t\t\t\t)\r\n";
            trigger.CommandCreate += "\t\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\t\tDECLARE @ErrorText2 nvarchar(100)\r\n";
            trigger.CommandCreate += "\t\t\t\tSET @ErrorText2 = 'Fehler bei der Signaturüberprüfung: Die Gutschriftsanforderung darf nach der Signatur nicht mehr geändert werden.'-- + cast(@C as nvarchar)\r\n";
            trigger.CommandCreate += "\t\t\t\r\n";
            trigger.CommandCreate += "\t\t\t\traiserror(@ErrorText2, 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\t\tEND\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            // The rollback happens once here, after every rule has run and raised its error.
            trigger.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\tROLLBACK\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\tELSE\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            // Changeset bookkeeping runs only for accepted statements, and only while
            // TemporaryCheckDisable is empty.
            trigger.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            trigger.CommandCreate += "\t\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            trigger.CommandCreate += "\t\t\tEND\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\tEND\r\n";
            trigger.CommandCreate += "END\r\n";
            // Datendienstcheck (Ende)
            trigger.CommandDrop = "";
            trigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBeleg')\r\n";
            trigger.CommandDrop += "\tDROP TRIGGER trInsUpdBeleg\r\n";

            lstTriggers.Add(trigger);
            #endregion

            #region trigger trInsUpdPosition
            trigger = new DBDefinition();
            trigger.Name = "trInsUpdPosition";
            trigger.CommandCreate = "";
            trigger.CommandCreate += "CREATE TRIGGER trInsUpdPosition ON Position\r\n";
            trigger.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            trigger.CommandCreate += "BEGIN\r\n";

            // Kleine Änderungen im Datendienst (Beginn)
            trigger.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            trigger.CommandCreate += "\tBEGIN\r\n";
            trigger.CommandCreate += "\t\texec spUpdateChangesetInformation\r\n";
            trigger.CommandCreate += "\tEND\r\n";
            // Kleine Änderungen im Datendienst (Ende)

            trigger.CommandCreate += "END\r\n";


            trigger.CommandDrop = "";
            trigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdPosition')\r\n";
            trigger.CommandDrop += "\tDROP TRIGGER trInsUpdPosition\r\n";

            lstTriggers.Add(trigger);
            #endregion

            #region trigger trInsProtokoll
            trigger = new DBDefinition();
            trigger.Name = "trInsProtokoll";
            trigger.CommandCreate = "";
            trigger.CommandCreate += "CREATE TRIGGER trInsProtokoll ON Protokoll\r\n";
            trigger.CommandCreate += "AFTER INSERT AS\r\n";
            trigger.CommandCreate += "BEGIN\r\n";

            //// Maximalwerte der Belegnummer und Positionsnummer im Protokoll setzen (Beginn)
            trigger.CommandCreate += "  UPDATE Protokoll \r\n";
            trigger.CommandCreate += "      SET MaxGANr = (SELECT Max(BelegNummer) FROM Beleg),\r\n";
            trigger.CommandCreate += "\t\t\t    MaxPosNr = (SELECT Max(JournalNummer) FROM Position)\r\n";
            trigger.CommandCreate += "\tWHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)\r\n";
            //// Maximalwerte der Belegnummer und Positionsnummer im Protokoll setzen (Ende)

            trigger.CommandCreate += "END\r\n";


            trigger.CommandDrop = "";
            trigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsProtokoll')\r\n";
            trigger.CommandDrop += "\tDROP TRIGGER trInsProtokoll\r\n";

            lstTriggers.Add(trigger);
            #endregion

            #region trigger trInsUpdBenutzer
            trigger = new DBDefinition();
            trigger.Name = "trInsUpdBenutzer";
            trigger.CommandCreate = "";
            trigger.CommandCreate += "CREATE TRIGGER trInsUpdBenutzer ON Benutzer\r\n";
            // The trigger fires only on insert and update, since a delete cannot create a
            // duplicate name.
            trigger.CommandCreate += "AFTER INSERT, UPDATE AS\r\n";
            trigger.CommandCreate += "BEGIN\r\n";
            // Checks the entire Benutzer table, not only the changed rows, and groups on LOWER so
            // that names differing only in case clash. Example: an existing "Admin" plus an
            // inserted "admin" gives a group count of 2, and the insert is rolled back. Any
            // duplicate already in the table would block every later insert or update.
            trigger.CommandCreate += "\tIF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)\r\n";
            trigger.CommandCreate += "\tBEGIN\r\n";
            trigger.CommandCreate += "\t  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)\r\n";
            trigger.CommandCreate += "\t  ROLLBACK\r\n";
            trigger.CommandCreate += "\tEND\r\n";
            trigger.CommandCreate += "END\r\n";


            trigger.CommandDrop = "";
            trigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBenutzer')\r\n";
            trigger.CommandDrop += "\tDROP TRIGGER trInsUpdBenutzer\r\n";

            lstTriggers.Add(trigger);
            #endregion
        }

        /// <summary>
        /// Fills two lists. The filtered index goes into lstUpgrade through CommandIndex alone,
        /// with no Name or drop text. The version update goes into lstPostUpgrade as a
        /// CommandCreate with Name "DBVersion".
        /// </summary>
        public void InitUpgrade()
        {
            DBDefinition postUpgrade = null;

            #region Index changes
            postUpgrade = new DBDefinition();
            postUpgrade.CommandIndex = "";
            // A nonclustered index on the six Wawi numbering columns of EinzelPosition. The WHERE
            // clause makes it a filtered index that holds only rows with Storniert = 0, so
            // cancelled rows are neither stored in it nor found through it.
            postUpgrade.CommandIndex += "CREATE NONCLUSTERED INDEX indEinzelPosition_RestMenge ON EinzelPosition\r\n";
            postUpgrade.CommandIndex += "(\r\n";
            postUpgrade.CommandIndex += "  Wawi_Beleg_NumTyp,\r\n";
            postUpgrade.CommandIndex += "  Wawi_Pos_NumTyp,\r\n";
            postUpgrade.CommandIndex += "  Wawi_BelegNummer_int,\r\n";
            postUpgrade.CommandIndex += "  Wawi_PositionsNummer_int,\r\n";
            postUpgrade.CommandIndex += "  Wawi_BelegNummer_char,\r\n";
            postUpgrade.CommandIndex += "  Wawi_PositionsNummer_char\r\n";
            postUpgrade.CommandIndex += ")\r\n";
            postUpgrade.CommandIndex += "WHERE Storniert = 0\r\n";
            lstUpgrade.Add(postUpgrade); 
            #endregion

            #region DB-Version
            postUpgrade = new DBDefinition();
            postUpgrade.Name = "DBVersion";
            postUpgrade.CommandCreate = "";
            // The UPDATE has no WHERE clause, so every row in DBVersion gets Versionsnummer 2.
            postUpgrade.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 2\r\n";
            lstPostUpgrade.Add(postUpgrade);
            #endregion
        }



        /// <summary>
        /// Fills lstViews with six view definitions. vwBelegConf is added before vwJournal, which
        /// selects from it. SQL Server refuses CREATE VIEW when a referenced object does not exist,
        /// so that order matters if the list is created front to back.
        /// </summary>
        public void InitViews()
        {
            DBDefinition view;
            #region vwBelegConf
            view = new DBDefinition();
            view.Name = "vwBelegConf";
            view.CommandCreate = "";
            view.CommandCreate += "CREATE VIEW vwBelegConf AS\r\n";
            // For each BelegNr, the inner query takes the highest BelegConfNr, and the join
            // returns that single BelegConf row. Example: BelegNr 7 with BelegConf rows 3 and 9
            // yields only row 9 and its ConfStatus.
            view.CommandCreate += "  SELECT BelegConf.BelegConfNr, BelegConf.BelegNr, BelegConf.ConfStatus FROM \r\n";
            view.CommandCreate += "  (\r\n";
            view.CommandCreate += "    SELECT BelegNr, Max(BelegConfNr) LastBelegConfNr FROM BelegConf\r\n";
            view.CommandCreate += "    GROUP BY BelegNr\r\n";
            view.CommandCreate += "  ) LastBelegConf\r\n";
            view.CommandCreate += "  INNER JOIN BelegConf ON BelegConf.BelegConfNr = LastBelegConf.LastBelegConfNr\r\n";


            view.CommandDrop = "";
            // As with the trigger drops, the sys.views check lets this drop run whether or not the
            // view exists.
            view.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBelegConf')\r\n";
            view.CommandDrop += "  DROP VIEW vwBelegConf\r\n";

            lstViews.Add(view);
            #endregion

            #region vwJournal
            view = new DBDefinition();
            view.Name = "vwJournal";
            view.CommandCreate = "";
            view.CommandCreate += "CREATE VIEW vwJournal AS\r\n";
            view.CommandCreate += "SELECT \r\n";
            // Returns one row per Position. The INNER JOIN drops positions whose BelegNr matches
            // no Beleg, while the LEFT JOINs keep positions that have no company, coupon, Erfasser
            // or confirmation.
            view.CommandCreate += "  Position.PositionNr as JournalNr,\r\n";
            view.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
            view.CommandCreate += "  Beleg.BelegNr,\r\n";
            view.CommandCreate += "  Beleg.AbwicklerNr,\r\n";
            view.CommandCreate += "  Beleg.BelegNummer,\r\n";
            view.CommandCreate += "  Beleg.Datum,\r\n";
            view.CommandCreate += "  Beleg.Jahr,\r\n";
            // A Beleg without any BelegConf row gets ConfStatus -1 and a NULL BelegConfNr.
            view.CommandCreate += "  Coalesce(vwBelegConf.ConfStatus, -1) AS ConfStatus,\r\n";
            view.CommandCreate += "  vwBelegConf.BelegConfNr AS BelegConfNr,\r\n";
            view.CommandCreate += "  Unternehmen.Bezeichnung as GPName,\r\n";
            view.CommandCreate += "  \r\n";
            view.CommandCreate += "  --StaerkeStueck.GesamtBezeichnung,\t\r\n";
            view.CommandCreate += "  --StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
            view.CommandCreate += "  --StaerkeStueck.StaerkeNr,\r\n";
            view.CommandCreate += "  --StaerkeStueck.Staerke,\r\n";
            view.CommandCreate += "  --StaerkeStueck.IstBestellbar,\r\n";
            view.CommandCreate += "  --StaerkeStueck.PZN,\r\n";
            view.CommandCreate += "  Position.Menge,\r\n";
            view.CommandCreate += "  Position.PositionNr,\r\n";
            view.CommandCreate += "  Coupon.CouponNr,\r\n";
            view.CommandCreate += "  Coupon.Bezeichnung, \r\n";
            view.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
            view.CommandCreate += "  --Signator.BenutzerName as Signator,\r\n";
            view.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
            view.CommandCreate += "  Beleg.LastChanged as BelegLastChanged,\r\n";

            // HatDokument is 1 when this Beleg has at least one Dokument, linked through
            // DokumentZuordnung, with IstGeloescht 0. The DokumentNr IS NOT NULL condition drops
            // assignments for which the LEFT JOIN found no Dokument. The subquery is evaluated for
            // each output row.
            view.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
            view.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";

            // Status is the constant 1 typed as bit and is not read from any table.
            view.CommandCreate += "  cast(1 as bit) as Status\r\n";
            view.CommandCreate += "  FROM Position \r\n";
            view.CommandCreate += "        INNER JOIN Beleg \r\n";
            view.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n";
            view.CommandCreate += "        LEFT JOIN Unternehmen \r\n";
            view.CommandCreate += "               ON Unternehmen.UnternehmenNr = Beleg.AbwicklerNr\r\n";
            view.CommandCreate += "        LEFT JOIN Coupon \r\n";
            view.CommandCreate += "               ON Position.CouponNr = Coupon.CouponNr\r\n";
            view.CommandCreate += "        LEFT JOIN CouponInhalt \r\n";
            view.CommandCreate += "               ON Coupon.CouponNr = CouponInhalt.CouponInhaltNr\r\n";
            view.CommandCreate += "        LEFT JOIN Benutzer as Erfasser\r\n";
            view.CommandCreate += "               ON Position.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
            view.CommandCreate += "        --LEFT JOIN Benutzer as Signator\r\n";
            view.CommandCreate += "        --       ON Position.Sig_Signator = Signator.BenutzerNr\r\n";
            view.CommandCreate += "        LEFT JOIN vwBelegConf ON Beleg.BelegNr = vwBelegConf.BelegNr\r\n";


            view.CommandDrop = "";
            view.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournal')\r\n";
            view.CommandDrop += "  DROP VIEW vwJournal\r\n";

            lstViews.Add(view);
            #endregion

            #region vwCouponVersion
            view = new DBDefinition();
            view.Name = "vwCouponVersion";
            view.CommandCreate = "";
            view.CommandCreate += "CREATE VIEW vwCouponVersion\r\n";
            view.CommandCreate += "AS\r\n";
            // Combines the latest LastChanged of five tables into one number. Each inner SELECT
            // yields 0 for an empty table, the outer Max picks the highest value, and the result
            // is cast to bigint. Example: Coupon 120, Benutzer 300 and the others 0 gives 300.
            // UNION removes equal values, which does not change the maximum.
            view.CommandCreate += "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX\r\n";
            view.CommandCreate += "  FROM\r\n";
            view.CommandCreate += "  (\r\n";
            view.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Coupon\r\n";
            view.CommandCreate += "    UNION\r\n";
            view.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM CouponInhalt\r\n";
            view.CommandCreate += "    UNION\r\n";
            view.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Parameter\r\n";
            view.CommandCreate += "    UNION\r\n";
            view.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Benutzer\r\n";
            view.CommandCreate += "    UNION\r\n";
            view.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Unternehmen\r\n";
            view.CommandCreate += "  ) x\r\n";

            view.CommandDrop = "";
            view.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwCouponVersion')\r\n";
            view.CommandDrop += "  DROP VIEW vwCouponVersion\r\n";

            lstViews.Add(view);
            #endregion

            #region vwCouponMitVersion
            view = new DBDefinition();
            view.Name = "vwCouponMitVersion";
            view.CommandCreate = "";
            view.CommandCreate += "CREATE VIEW vwCouponMitVersion\r\n";
            view.CommandCreate += "AS\r\n";
            // Lists every Coupon, CouponCode and CouponInhalt row with its LastChanged. Typ 1, 2
            // or 3 tells which table Id comes from, RefNr holds the parent CouponNr, and -1 marks
            // Coupon rows, which have no parent. Because Typ differs per branch, UNION's duplicate
            // removal cannot merge rows from different tables.
            view.CommandCreate += "  SELECT 1 AS Typ, CouponNr AS Id, -1 as RefNr, LastChanged FROM Coupon\r\n";
            view.CommandCreate += "  UNION \r\n";
            view.CommandCreate += "  SELECT 2 AS Typ, CouponCodeNr AS Id, CouponNr as RefNr, LastChanged FROM CouponCode \r\n";
            view.CommandCreate += "  UNION \r\n";
            view.CommandCreate += "  SELECT 3 AS Typ, CouponInhaltNr AS Id, CouponNr as RefNr, LastChanged FROM CouponInhalt\r\n";

            view.CommandDrop = "";
            view.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwCouponMitVersion')\r\n";
            view.CommandDrop += "  DROP VIEW vwCouponMitVersion  \r\n";

            lstViews.Add(view);
            #endregion

            #region vwUnternehmenVersion
            view = new DBDefinition();
            view.Name = "vwUnternehmenVersion";
            view.CommandCreate = "";
            view.CommandCreate += "CREATE VIEW vwUnternehmenVersion\r\n";
            view.CommandCreate += "AS\r\n";
            // Same maximum as vwCouponVersion, taken over Unternehmen and UnternehmenAP only.
            view.CommandCreate += "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX\r\n";
            view.CommandCreate += "  FROM\r\n";
            view.CommandCreate += "  (\r\n";
            view.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Unternehmen\r\n";
            view.CommandCreate += "    UNION\r\n";
            view.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM UnternehmenAP\r\n";
            view.CommandCreate += "  ) x\r\n";

            view.CommandDrop = "";
            view.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwUnternehmenVersion')\r\n";
            view.CommandDrop += "  DROP VIEW vwUnternehmenVersion\r\n";

            lstViews.Add(view);
            #endregion

            #region vwUnternehmenMitVersion
            view = new DBDefinition();
            view.Name = "vwUnternehmenMitVersion";
            view.CommandCreate = "";
            view.CommandCreate += "CREATE VIEW vwUnternehmenMitVersion\r\n";
            view.CommandCreate += "AS\r\n";
            // Same layout as vwCouponMitVersion: Typ 1 for Unternehmen with RefNr -1, and Typ 2
            // for UnternehmenAP with its parent UnternehmenNr in RefNr.
            view.CommandCreate += "  SELECT 1 AS Typ, UnternehmenNr AS Id, -1 as RefNr, LastChanged FROM Unternehmen\r\n";
            view.CommandCreate += "  UNION \r\n";
            view.CommandCreate += "  SELECT 2 AS Typ, UnternehmenAPNr AS Id, UnternehmenNr as RefNr, LastChanged FROM UnternehmenAP \r\n";

            view.CommandDrop = "";
            view.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwUnternehmenMitVersion')\r\n";
            view.CommandDrop += "  DROP VIEW vwUnternehmenMitVersion  \r\n";

            lstViews.Add(view);
            #endregion
        }
    }
}
