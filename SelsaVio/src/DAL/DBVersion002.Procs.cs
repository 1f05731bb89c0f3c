/*
 * Fills the class's lstProcs list with one DBDefinition per stored procedure. Each entry holds the
 * procedure name, a T-SQL CREATE PROCEDURE script and a DROP script that first checks
 * sys.procedures, so dropping a missing procedure does nothing. InitProcs only builds strings and
 * appends objects; it runs no SQL itself. The scripts form groups that call or feed one another
 * inside the database: a scan queue claimed through ClientAliveSystem heartbeats, a single upload
 * slot in UploadSystem that hands out BelegConf rows, consistency checks that refresh
 * ChangesetInformation, coupon export status changes, update and download bookkeeping, and backup
 * helpers. Procedures that call others can be created in any order, because SQL Server resolves a
 * called procedure's name only when the caller runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Threading;

namespace SelsaVio.DAL
{
    public partial class DBVersion002 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Appends the definitions in a fixed order. Each block creates a fresh DBDefinition, sets
        /// Name, builds CommandCreate and CommandDrop by concatenation and adds the object, so the
        /// list ends with one entry per block in source order. Nothing here clears lstProcs or
        /// checks it for existing names, so calling the method twice adds every definition a second
        /// time.
        /// </summary>
        public void InitProcs()
        {
            // def is given a new instance before each block rather than reused. Add stores the
            // object reference, so mutating one shared instance would leave every list entry
            // showing the last procedure.
            DBDefinition def = null;

            //procedures
            def = new DBDefinition();
            // Creates UpdateGesamtBezeichnung, which builds one StaerkeStueck row's
            // GesamtBezeichnung from the parts passed in rather than from the row's stored
            // columns. The caller supplies every piece, and the row identified by @StaerkeStueckNr
            // receives the composed text. If no row has that number, the UPDATE changes nothing
            // and raises no error.
            def.Name = "UpdateGesamtBezeichnung";
            def.CommandCreate = "";
            // Every fragment ends in \r\n so the script keeps its line structure. This matters
            // because a T-SQL -- comment runs to the end of its line. Without the breaks, a
            // trailing comment such as the one on spGetJournalCS's IF line would swallow every
            // statement after it.
            def.CommandCreate += "CREATE PROCEDURE UpdateGesamtBezeichnung(@StaerkeStueckNr INT, @Bezeichnung VARCHAR(100), @StaerkeAngabe VARCHAR(100), @HatStueckZahl BIT, @StueckZahl INT, @Einheit VARCHAR(50))\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "    -- Aktualisiert Gesamtbezeichnung bestehend aus Bezeichnung, Staerke, Stueckzahl, Einheit\r\n";
            def.CommandCreate += "    DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            def.CommandCreate += "    SET @GesamtBezeichnung = @Bezeichnung\r\n";
            // The strength is appended only when it is present and is not the literal text '0'.
            // LTRIM drops leading blanks. Example: Bezeichnung 'Tablette', StaerkeAngabe ' 500
            // mg', HatStueckZahl 1, StueckZahl 20 and Einheit 'Stk' give 'Tablette 500 mg - 20
            // Stk'. With StaerkeAngabe '0' the result is just 'Tablette'.
            def.CommandCreate += "    IF @StaerkeAngabe IS NOT NULL AND @StaerkeAngabe <> '0'\r\n";
            def.CommandCreate += "    BEGIN \r\n";
            def.CommandCreate += "        SET @GesamtBezeichnung += ' ' + LTRIM(@StaerkeAngabe)\r\n";
            // The count test sits inside the strength block, so a piece count never appears
            // without a strength. With StaerkeAngabe NULL, HatStueckZahl 1 and StueckZahl 20, the
            // name stays the bare Bezeichnung. HatStueckZahl must be exactly 1; 0 or NULL skips
            // the count.
            def.CommandCreate += "        IF @HatStueckZahl = 1 AND @StueckZahl IS NOT NULL\r\n";
            def.CommandCreate += "            SET @GesamtBezeichnung += ' - ' + CAST(@StueckZahl AS VARCHAR(10)) + ' ' + @Einheit\r\n";
            def.CommandCreate += "    END\r\n";
            def.CommandCreate += "    UPDATE StaerkeStueck SET GesamtBezeichnung = @GesamtBezeichnung WHERE StaerkeStueckNr = @StaerkeStueckNr\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            // The drop is guarded by a lookup of the bare procedure name in sys.procedures, so
            // running it when the procedure is absent is a no-op instead of an error. Every block
            // in this method uses the same shape.
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'UpdateGesamtBezeichnung')\r\n";
            def.CommandDrop += "  DROP PROCEDURE UpdateGesamtBezeichnung\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            def.Name = "spGetJournalCS--";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spGetJournalCS--(@Jahr INT)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            // Returns one row in either case: the text 'Empty' when ChangesetInformation holds no
            // row, otherwise a marker built from that table. The -- on this line comments out only
            // the rest of this line, because the fragment ends in \r\n, so the BEGIN below still
            // belongs to the IF.
            def.CommandCreate += "  IF NOT EXISTS(SELECT * FROM ChangesetInformation)-- WHERE Jahr = @Jahr)\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    SELECT 'Empty'\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "  ELSE\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            // The marker is PositionsCount, two underscores, then the sum of the two LastChanged
            // values as text. With PositionsCount 3, PosLastChanged 900 and BelegLastChanged 400
            // it reads '3__1300'. spUpdateChangesetInformation keeps ChangesetInformation at one
            // row, so a reader gets one string and can compare it with an earlier result to see
            // whether postings changed in count or stamp.
            def.CommandCreate += "    SELECT cast(PositionsCount as varchar(20)) + '__' \r\n";
            def.CommandCreate += "    + cast((PosLastChanged + BelegLastChanged) as varchar(20)) as Col1 \r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "    FROM ChangesetInformation --WHERE Jahr = @Jahr\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetJournalCS')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spGetJournalCS\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spGetProtokollCS, a change marker for Protokoll. The highest ProtokollNr is
            // read first; on an empty table the variable stays NULL and the result is 'empty'.
            def.Name = "spGetProtokollCS";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spGetProtokollCS\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DECLARE @ProtokollNr INT\r\n";
            def.CommandCreate += "  SELECT TOP 1 @ProtokollNr = ProtokollNr FROM Protokoll ORDER BY ProtokollNr DESC\r\n";
            def.CommandCreate += "  IF @ProtokollNr IS NULL\r\n";
            def.CommandCreate += "    SELECT 'empty' as Result\r\n";
            def.CommandCreate += "  ELSE\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            // Otherwise the result is the row count, two underscores and the highest number: 17
            // rows with top number 120 give '17__120'. Using both parts means that deleting one
            // row and adding another still changes the text, because the top number moves even
            // when the count stays the same.
            def.CommandCreate += "    SELECT cast(COUNT(*) as nvarchar(20)) + '__' + cast(@ProtokollNr as nvarchar(20)) as Result FROM Protokoll\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetProtokollCS')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spGetProtokollCS\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spReOrderQueue, which renumbers SortOrderId inside each of the queues 0
            // through 7 to 10, 20, 30 and so on, closing gaps left by inserts, moves and
            // give-backs. Only rows not claimed by a client (ClientAliveSystemId NULL) are
            // renumbered. Claimed rows keep their values, and queue ids of 8 or higher are never
            // touched.
            def.Name = "spReOrderQueue";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spReOrderQueue\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DECLARE @iQueue INT\r\n";
            def.CommandCreate += "  SET @iQueue = 0\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "  WHILE(@iQueue < 8) -- 0-6 Belege, 7 = Benutzer\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    UPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            def.CommandCreate += "    FROM\r\n";
            def.CommandCreate += "    (\r\n";
            def.CommandCreate += "      SELECT TemporaryScanId, \r\n";
            def.CommandCreate += "             SortOrderID, \r\n";
            // The CASE sorts rows into three bands before the normal sort: ordinary values first,
            // then rows with SortOrderId 0, then rows at or below -50000. Inside a band the lower
            // SortOrderId comes first and TemporaryScanId breaks ties, so the order is fully
            // determined. Example for one queue: the values 35, 0, -5, 12 and -60000 are ordered
            // -5, 12, 35, 0, -60000 and receive 10, 20, 30, 40 and 50.
            def.CommandCreate += "             ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            def.CommandCreate += "      FROM TemporaryScan \r\n";
            def.CommandCreate += "      WHERE QueueId = @iQueue \r\n";
            def.CommandCreate += "        AND ClientAliveSystemId IS NULL\r\n";
            def.CommandCreate += "    )x\r\n";
            def.CommandCreate += "    WHERE\r\n";
            // The derived row is joined back to the table by TemporaryScanId, so each row gets
            // exactly its own ROW_NUMBER. The numbers are computed from the rows as they were
            // before the update, so assignments made earlier in the same statement do not disturb
            // later ones.
            def.CommandCreate += "    x.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "    SET @iQueue = @iQueue + 1\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spReOrderQueue')\r\n";
            def.CommandDrop += "DROP PROCEDURE spReOrderQueue\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spFillDatendienstId, which gives a fresh GUID to every row without a
            // DatendienstGuid in Coupon, CouponInhalt, CouponCode, Unternehmen and UnternehmenAP.
            // newid() is evaluated per row, so each row gets its own value. Rows that already have
            // a GUID keep it, so a second run changes nothing.
            def.Name = "spFillDatendienstId";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spFillDatendienstId\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  UPDATE Coupon\r\n";
            def.CommandCreate += "    SET Coupon.DatendienstGuid = newid()\r\n";
            def.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            def.CommandCreate += "  UPDATE CouponInhalt\r\n";
            def.CommandCreate += "    SET CouponInhalt.DatendienstGuid = newid()\r\n";
            def.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            def.CommandCreate += "  UPDATE CouponCode\r\n";
            def.CommandCreate += "    SET CouponCode.DatendienstGuid = newid()\r\n";
            def.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "  UPDATE Unternehmen\r\n";
            def.CommandCreate += "    SET Unternehmen.DatendienstGuid = newid()\r\n";
            def.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "  UPDATE UnternehmenAP\r\n";
            def.CommandCreate += "    SET UnternehmenAP.DatendienstGuid = newid()\r\n";
            def.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstId')\r\n";
            def.CommandDrop += "DROP PROCEDURE spFillDatendienstId\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spKorrigiereStaerkeNr, which renumbers StaerkeNr for every StaerkeStueck
            // row. Within one CouponNr, equal Staerke texts share a number, and the numbers run 1,
            // 2, 3 over the distinct texts.
            def.Name = "spKorrigiereStaerkeNr";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spKorrigiereStaerkeNr\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DECLARE @tmpTable TABLE(CouponNr int, Staerke nvarchar(50), NewStaerkeNr int)\r\n";
            def.CommandCreate += "  INSERT INTO @tmpTable \r\n";
            def.CommandCreate += "  SELECT CouponNr, Staerke, \r\n";
            // Grouping by CouponNr and Staerke yields one row per distinct strength. Numbers are
            // assigned by length first and text second, which puts '5 mg' before '10 mg' before
            // '100 mg', where plain text order would give '10 mg', '100 mg', '5 mg'. Example: one
            // coupon with rows '10 mg', '5 mg', '10 mg', '100 mg' gets 2, 1, 2, 3. A NULL Staerke
            // has a NULL length, sorts first and gets 1.
            def.CommandCreate += "       ROW_NUMBER() OVER (PARTITION BY CouponNr ORDER BY CouponNr, LEN(Staerke), Staerke) as NewStaerkeNr\r\n";
            def.CommandCreate += "       FROM StaerkeStueck \r\n";
            def.CommandCreate += "       GROUP BY CouponNr, LEN(Staerke), Staerke\r\n";
            def.CommandCreate += "  UPDATE StaerkeStueck \r\n";
            def.CommandCreate += "  SET StaerkeNr = (SELECT NewStaerkeNr FROM @tmpTable T \r\n";
            def.CommandCreate += "                          WHERE T.CouponNr = StaerkeStueck.CouponNr \r\n";
            // The NULL branch is needed because Staerke = Staerke is not true when both sides are
            // NULL; without it, rows with no strength would get StaerkeNr NULL from the subquery.
            // The UPDATE has no WHERE, so every row of the table is rewritten.
            def.CommandCreate += "                            AND (T.Staerke = StaerkeStueck.Staerke OR (T.Staerke IS NULL AND StaerkeStueck.Staerke IS NULL)))\r\n";
            def.CommandCreate += "                            \r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spKorrigiereStaerkeNr')\r\n";
            def.CommandDrop += "DROP PROCEDURE spKorrigiereStaerkeNr\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spFillDatendienstIdUnternehmen, the same per-row GUID fill as
            // spFillDatendienstId but limited to Unternehmen; the other four tables are left as
            // they are.
            def.Name = "spFillDatendienstIdUnternehmen";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spFillDatendienstIdUnternehmen\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  UPDATE Unternehmen\r\n";
            def.CommandCreate += "  SET Unternehmen.DatendienstGuid = newid()\r\n";
            def.CommandCreate += "  WHERE DatendienstGuid IS NULL\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstIdUnternehmen')\r\n";
            def.CommandDrop += "DROP PROCEDURE spFillDatendienstIdUnternehmen\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spMarkStammdatenAsAbgelaufen. The status codes come in as parameters instead
            // of literals, so the numbering is kept by the calling code. Only Coupon rows in the
            // Online status whose BisAbrechnung lies before the server's current time move to
            // Abgelaufen. A NULL BisAbrechnung makes the comparison unknown, so such rows stay
            // Online.
            def.Name = "spMarkStammdatenAsAbgelaufen";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spMarkStammdatenAsAbgelaufen(@ExportStatus_Online int, \r\n";
            def.CommandCreate += "                                              @ExportStatus_Abgelaufen int)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "\t-- Online -> Abgelaufen\r\n";
            def.CommandCreate += "\tUPDATE Coupon SET /*ExportZaehler = ExportZaehler + 1,*/ ExportStatus = @ExportStatus_Abgelaufen \r\n";
            def.CommandCreate += "      WHERE ExportStatus IN(@ExportStatus_Online) AND BisAbrechnung < GETDATE()\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spMarkStammdatenAsAbgelaufen')\r\n";
            def.CommandDrop += "DROP PROCEDURE spMarkStammdatenAsAbgelaufen\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spMarkAllStammdatenAsExported, which applies every coupon and company status
            // change of one export in sequence. All seven status codes are parameters, and each
            // later UPDATE sees the statuses written by the earlier ones. ExportZaehler rises only
            // on the steps that publish or deactivate, not on moves into the expired states.
            def.Name = "spMarkAllStammdatenAsExported";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spMarkAllStammdatenAsExported(@ExportStatus_Neu int,\r\n";
            def.CommandCreate += "                                               @ExportStatus_Online int, \r\n";
            def.CommandCreate += "                                               @ExportStatus_Geaendert int,\r\n";
            def.CommandCreate += "                                               @ExportStatus_Abgelaufen int,\r\n";
            def.CommandCreate += "                                               @ExportStatus_AbgelaufenG int,\r\n";
            def.CommandCreate += "                                               @ExportStatus_Deaktiviert int,\r\n";
            def.CommandCreate += "                                               @ExportStatus_ZuDeaktivieren int)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  -- Online -> Abgelaufen\r\n";
            // Expired Online coupons go to Abgelaufen first, with ExportZaehler left unchanged.
            def.CommandCreate += "  UPDATE Coupon SET /*ExportZaehler = ExportZaehler + 1,*/ ExportStatus = @ExportStatus_Abgelaufen \r\n";
            def.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Online) AND BisAbrechnung < GETDATE()\r\n";
            def.CommandCreate += "   \r\n";
            def.CommandCreate += "  -- Neu, Geändert -> AbgelaufenG\r\n";
            // Neu or Geaendert coupons already past BisAbrechnung go to AbgelaufenG before the
            // publish step, so that step can only pick up unexpired ones. Example: a Geaendert
            // coupon that ended yesterday becomes AbgelaufenG, and its ExportZaehler stays the
            // same.
            def.CommandCreate += "  UPDATE Coupon SET /*ExportZaehler = ExportZaehler + 1,*/ ExportStatus = @ExportStatus_AbgelaufenG \r\n";
            def.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung < GETDATE()\r\n";
            def.CommandCreate += "   \r\n";
            def.CommandCreate += "  -- Neu, Geändert -> Online\r\n";
            // Unexpired Neu or Geaendert coupons become Online and count one export. Example: a
            // Neu coupon ending tomorrow with ExportZaehler 0 leaves this step Online with 1. Once
            // ExportZaehler is above 0, spCanDeleteCoupon reports the coupon as not deletable.
            def.CommandCreate += "  UPDATE Coupon SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Online \r\n";
            def.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung > GETDATE()\r\n";
            def.CommandCreate += "   \r\n";
            def.CommandCreate += "  -- Neu, Geändert -> AbgelaufenG\r\n";
            def.CommandCreate += "  UPDATE Coupon SET /*ExportZaehler = ExportZaehler + 1, */ ExportStatus = @ExportStatus_AbgelaufenG\r\n";
            def.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung < GETDATE()\r\n";
            def.CommandCreate += "   \r\n";
            def.CommandCreate += "  -- ZuDeaktivieren -> Deaktiviert\r\n";
            // Coupons flagged ZuDeaktivieren become Deaktiviert regardless of BisAbrechnung, and
            // count one export.
            def.CommandCreate += "  UPDATE Coupon SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Deaktiviert \r\n";
            def.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_ZuDeaktivieren)\r\n";
            def.CommandCreate += "  \r\n";
            // Companies have no expiry check: Neu or Geaendert become Online and ZuDeaktivieren
            // become Deaktiviert. Each change adds one to ExportZaehler, which
            // spCanDeleteUnternehmen then treats as a reason to refuse deletion.
            def.CommandCreate += "  UPDATE Unternehmen SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Online WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert)\r\n";
            def.CommandCreate += "  UPDATE Unternehmen SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Deaktiviert WHERE ExportStatus IN(@ExportStatus_ZuDeaktivieren)\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spMarkAllStammdatenAsExported')\r\n";
            def.CommandDrop += "DROP PROCEDURE spMarkAllStammdatenAsExported\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spInsTemporaryScan, which stores one scanned image set with its barcode
            // fields in TemporaryScan and returns the new TemporaryScanId. A non-NULL
            // @ClientAliveSystemId inserts the row already claimed by that client. NULL inserts it
            // unclaimed into queue @QueueId at position @SortOrderId.
            def.Name = "spInsTemporaryScan";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spInsTemporaryScan(@SortOrderId int, @QueueId int, @ClientAliveSystemId bigint, @Typ nvarchar(10), @ImageBytes varbinary(max), @ImageBytesLowRes varbinary(max), @ImageBytesHighRes varbinary(max), @SVNr nvarchar(50), @RezeptNr nvarchar(50), @SGVignetteNr nvarchar(50), @NAR nvarchar(50), @HERNAR nvarchar(50), @Rotation int)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            // NOCOUNT ON suppresses the row-count message of the INSERT, so the first result a
            // reader sees is the id.
            def.CommandCreate += "  SET NOCOUNT ON\r\n";
            def.CommandCreate += "  INSERT INTO TemporaryScan(SortOrderId, QueueId, ClientAliveSystemId, Typ, ImageBytes, ImageBytesLowRes, ImageBytesHighRes, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR, Rotation) \r\n";
            def.CommandCreate += "             VALUES(@SortOrderId, @QueueId, @ClientAliveSystemId, @Typ, @ImageBytes, @ImageBytesLowRes, @ImageBytesHighRes, @SVNr, @RezeptNr, @SGVignetteNr, @NAR, @HERNAR, @Rotation)\r\n";
            def.CommandCreate += "  --SELECT IDENT_CURRENT('TemporaryScan')\r\n";
            def.CommandCreate += "  \r\n";
            // SCOPE_IDENTITY returns the identity generated by the INSERT above in this scope,
            // unaffected by rows other sessions insert into TemporaryScan at the same time. Its
            // type is numeric, so a client reads a decimal rather than an int. This result comes
            // before the heartbeat call, whose own result set follows as a second one.
            def.CommandCreate += "  SELECT SCOPE_IDENTITY() \r\n";
            def.CommandCreate += "  \r\n";
            // When the scan arrives already claimed, the claiming client's heartbeat is refreshed
            // through spClientAliveSystem_Alive. That call also runs the stale-client cleanup and
            // returns the client's row as an extra result set.
            def.CommandCreate += "  IF (@ClientAliveSystemId IS NOT NULL)\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    exec spClientAliveSystem_Alive @ClientAliveSystemId\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsTemporaryScan')\r\n";
            def.CommandDrop += "DROP PROCEDURE spInsTemporaryScan\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spDeleteTemporaryDocumentQueue, which empties one queue of its unclaimed
            // scans. Rows claimed by a client stay, whatever their queue.
            def.Name = "spDeleteTemporaryDocumentQueue";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spDeleteTemporaryDocumentQueue(@QueueId int)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  SET NOCOUNT ON\r\n";
            def.CommandCreate += "  DELETE FROM TemporaryScan WHERE QueueId = @QueueId AND ClientAliveSystemId IS NULL\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteTemporaryDocumentQueue')\r\n";
            def.CommandDrop += "DROP PROCEDURE spDeleteTemporaryDocumentQueue\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spClearDokumentsWithClientAliveSystemId, which deletes every scan claimed by
            // one client id across all queues and leaves unclaimed rows alone.
            def.Name = "spClearDokumentsWithClientAliveSystemId";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spClearDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  SET NOCOUNT ON\r\n";
            def.CommandCreate += "  DELETE FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearDokumentsWithClientAliveSystemId')\r\n";
            def.CommandDrop += "DROP PROCEDURE spClearDokumentsWithClientAliveSystemId\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spActivateDokumentsWithClientAliveSystemId, which releases all scans claimed
            // by one client by setting ClientAliveSystemId back to NULL. Queue and SortOrderId are
            // kept. The released rows become visible again to spReOrderQueue and
            // spDeleteTemporaryDocumentQueue, and can be claimed again through
            // spClientAliveSystem_MarkTemporaryScanWithThread.
            def.Name = "spActivateDokumentsWithClientAliveSystemId";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spActivateDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  SET NOCOUNT ON\r\n";
            def.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spActivateDokumentsWithClientAliveSystemId')\r\n";
            def.CommandDrop += "DROP PROCEDURE spActivateDokumentsWithClientAliveSystemId\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spCheckConsistencyBeleg, which reports missing capture data on Beleg rows as
            // errors and returns no result set.
            def.Name = "spCheckConsistencyBeleg";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spCheckConsistencyBeleg\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DECLARE @AllOk BIT\r\n";
            def.CommandCreate += "  SET @AllOk = 1\r\n";
            def.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser IS NULL))\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            // RAISERROR with severity 16 outside a TRY block sends the error to the client but
            // lets the procedure continue. Both checks therefore run, and one call can deliver
            // both messages.
            def.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfasser!', 16, 2)\r\n";
            def.CommandCreate += "    SET @AllOk = 0\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser_Datum IS NULL))\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
            def.CommandCreate += "    SET @AllOk = 0\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyBeleg')\r\n";
            def.CommandDrop += "DROP PROCEDURE spCheckConsistencyBeleg\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spCheckConsistencyPosition, which reports duplicate journal numbers and
            // missing capture data on Position rows as severity 16 errors, continuing after each
            // one.
            def.Name = "spCheckConsistencyPosition";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spCheckConsistencyPosition\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DECLARE @AllOk BIT\r\n";
            def.CommandCreate += "  SET @AllOk = 1\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  DECLARE @PositionCountAll INT\r\n";
            def.CommandCreate += "  DECLARE @PositionCountDIST INT\r\n";
            // Duplicates are found by counting: the number of non-zero JournalNummer values is
            // compared with the number of distinct ones. Example: the numbers 1, 2, 2 and 3 give 4
            // against 3 and raise the error. Any number of rows with 0 or NULL is ignored, since
            // neither passes <> 0.
            def.CommandCreate += "  SELECT @PositionCountAll = COUNT(*) FROM (SELECT JournalNummer FROM Position WHERE JournalNummer <> 0) xAll \r\n";
            def.CommandCreate += "  SELECT @PositionCountDIST = COUNT(*) FROM (SELECT DISTINCT JournalNummer FROM Position WHERE JournalNummer <> 0) xDist\r\n";
            def.CommandCreate += "  IF (@PositionCountAll != @PositionCountDIST AND @PositionCountAll IS NOT NULL AND @PositionCountDIST IS NOT NULL)\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Journalnummern sind nicht eindeutig!', 16, 2)\r\n";
            def.CommandCreate += "    SET @AllOk = 0\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser IS NULL))\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfasser!', 16, 2)\r\n";
            def.CommandCreate += "    SET @AllOk = 0\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser_Datum IS NULL))\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
            def.CommandCreate += "    SET @AllOk = 0\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyPosition')\r\n";
            def.CommandDrop += "DROP PROCEDURE spCheckConsistencyPosition\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spTempDisableConsistencyCheck, which only adds a row with value 1 to
            // TemporaryCheckDisable. Each call adds another row. spTempReEnableConsistencyCheck
            // and spUpdateChangesetInformation delete all rows at once, so one re-enable clears
            // any number of disables.
            def.Name = "spTempDisableConsistencyCheck";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spTempDisableConsistencyCheck\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  INSERT INTO TemporaryCheckDisable VALUES(1)\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempDisableConsistencyCheck')\r\n";
            def.CommandDrop += "DROP PROCEDURE spTempDisableConsistencyCheck\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spTempReEnableConsistencyCheck, the closing step to
            // spTempDisableConsistencyCheck. It removes the disable rows and runs both checks.
            // When neither check marks a failure, it rebuilds the changeset row through
            // spUpdateChangesetInformation.
            def.Name = "spTempReEnableConsistencyCheck";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spTempReEnableConsistencyCheck\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DECLARE @bAllOk BIT\r\n";
            def.CommandCreate += "  SET @bAllOk = 1\r\n";
            // The disable rows are removed before the checks run, so the checks and the changeset
            // refresh below see the re-enabled state.
            def.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            def.CommandCreate += "  \r\n";
            // INSERT ... EXEC captures any result rows of the check procedure in the table
            // variable, and the second capture below appends to the same table. @bAllOk stays 1
            // only when neither comparison finds the value 0.
            def.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            def.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    SET @bAllOk = 0\r\n";
            def.CommandCreate += "    ROLLBACK\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            def.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    SET @bAllOk = 0\r\n";
            def.CommandCreate += "    ROLLBACK\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "  \r\n";
            // The changeset refresh runs only on the success path, after both checks. It deletes
            // the disable rows and runs the checks once more itself.
            def.CommandCreate += "  IF(@bAllOk = 1)\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    exec spUpdateChangesetInformation\t\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempReEnableConsistencyCheck')\r\n";
            def.CommandDrop += "DROP PROCEDURE spTempReEnableConsistencyCheck\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spUpdateChangesetInformation, which rebuilds the single ChangesetInformation
            // row read by the journal marker procedure defined earlier in this method.
            def.Name = "spUpdateChangesetInformation";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spUpdateChangesetInformation\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            // The disable rows are cleared and both checks run first. Their errors are reported
            // but, at severity 16, do not stop the rebuild that follows.
            def.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
            def.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
            def.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
            def.CommandCreate += "  \r\n";
            // The sequence is delete, then insert a zero row, then update it. This leaves exactly
            // one row even if earlier runs left several.
            def.CommandCreate += "  DELETE FROM ChangesetInformation\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  INSERT INTO ChangesetInformation(PosLastChanged, BelegLastChanged, PositionsCount)\r\n";
            def.CommandCreate += "  SELECT 0, 0, 0\r\n";
            def.CommandCreate += "  UPDATE ChangesetInformation\r\n";
            def.CommandCreate += "  SET ChangesetInformation.PosLastChanged = LastChangedPosition,\r\n";
            def.CommandCreate += "    ChangesetInformation.BelegLastChanged = LastChangedBeleg,\r\n";
            def.CommandCreate += "    ChangesetInformation.PositionsCount = PosCount\r\n";
            // The derived table is an aggregate without GROUP BY, so it always has exactly one
            // row. That is why the UPDATE needs no join condition: the single ChangesetInformation
            // row simply takes its values.
            def.CommandCreate += "  FROM\r\n";
            def.CommandCreate += "  (\r\n";
            def.CommandCreate += "    SELECT --Beleg.Jahr, \r\n";
            // MAX over no rows is NULL, so Coalesce turns an empty posting table into 0, while
            // COUNT is never NULL. Example: three positions on two Belege, with the highest
            // position LastChanged at 900 and the highest Beleg LastChanged at 400, store (900,
            // 400, 3), which the marker procedure then shows as '3__1300'.
            def.CommandCreate += "             cast(Coalesce(Max(Position.LastChanged),0) as bigint) as LastChangedPosition,\r\n";
            def.CommandCreate += "             cast(Coalesce(Max(Beleg.LastChanged),0) as bigint) as LastChangedBeleg,\r\n";
            def.CommandCreate += "             Coalesce(Count(Beleg.LastChanged),0) as PosCount  \r\n";
            def.CommandCreate += "    FROM Position \r\n";
            def.CommandCreate += "    INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr\r\n";
            def.CommandCreate += "    --GROUP BY Beleg.Jahr\r\n";
            def.CommandCreate += "  ) x\r\n";
            def.CommandCreate += "  --WHERE x.Jahr = ChangesetInformation.Jahr\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateChangesetInformation')\r\n";
            def.CommandDrop += "DROP PROCEDURE spUpdateChangesetInformation\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            def.Name = "spDoReorganisation";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spDoReorganisation(@Jahr int)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DECLARE @Dummy int\r\n";
            def.CommandCreate += "  --Zu löschende Informationen\r\n";
            def.CommandCreate += "  --Abschluss -> OK\r\n";
            def.CommandCreate += "  --Beleg -> OK\r\n";
            def.CommandCreate += "  --BelegConf -> OK\r\n";
            def.CommandCreate += "  --BelegConfPosition -> OK\r\n";
            def.CommandCreate += "  --BelegOrigPosition -> OK\r\n";
            def.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht\r\n";
            def.CommandCreate += "  --Dokument -> OK\r\n";
            def.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
            def.CommandCreate += "  --Position -> OK\r\n";
            def.CommandCreate += "  --Protokoll -> OK\r\n";
            def.CommandCreate += "  --IF EXISTS(SELECT * FROM Beleg WHERE Jahr = @Jahr + 1 AND IstEBBeleg = 1)\r\n";
            def.CommandCreate += "  --BEGIN\r\n";
            def.CommandCreate += "  --  DECLARE @Datum0501 datetime\r\n";
            def.CommandCreate += "  --  SET @Datum0501 = cast(('05.01.'+cast((@Jahr + 1) as varchar(4)) + ' 00:00') as datetime)\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "  --  DECLARE @tmpLagerstandVorher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "  --  INSERT INTO @tmpLagerstandVorher\r\n";
            def.CommandCreate += "  --  exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  --  --Alle zur Sicherheit zurücksetzen\r\n";
            def.CommandCreate += "  --  UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            def.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            def.CommandCreate += "  --  UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            def.CommandCreate += "  --  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            def.CommandCreate += "  --  --Reorganisation bis zum Jahr @Jahr durchführen ... z.B.: 31.12.2008 -> alles <= 31.12.2008 löschen\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  --  --Abschlüsse zum Löschen markieren\r\n";
            def.CommandCreate += "  --  UPDATE Abschluss SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "  --  --Positionen und Belege zum Löschen markieren\r\n";
            def.CommandCreate += "  --  UPDATE Position SET ReorgFlag = 1 WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND Jahr <= @Jahr)\r\n";
            def.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "  --  --Referenz in Beleg-Rückbestätigungsinformationen löschen\r\n";
            def.CommandCreate += "  --  UPDATE BelegConf SET BelegNr = NULL WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = BelegConf.BelegNr AND ReorgFlag = 1)\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "  --  --Dokumenteinträge zum Löschen markieren\r\n";
            def.CommandCreate += "  --  UPDATE Dokument SET ReorgFlag = 1 \r\n";
            def.CommandCreate += "  --  WHERE EXISTS(SELECT * FROM DokumentZuordnung WHERE Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr \r\n";
            def.CommandCreate += "  --                                                   AND EXISTS(SELECT * FROM Beleg \r\n";
            def.CommandCreate += "  --                                                                      WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
            def.CommandCreate += "  --                                                                        AND ReorgFlag = 1\r\n";
            def.CommandCreate += "  --                                                              )\r\n";
            def.CommandCreate += "  --                 )\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "  --  --Dokumenteinträge löschen\r\n";
            def.CommandCreate += "  --  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
            def.CommandCreate += "                   \r\n";
            def.CommandCreate += "  --  --Dokumentzuordnungen löschen\r\n";
            def.CommandCreate += "  --  DELETE FROM DokumentZuordnung WHERE EXISTS(SELECT * FROM Beleg \r\n";
            def.CommandCreate += "  --                              WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
            def.CommandCreate += "  --                              AND ReorgFlag = 1\r\n";
            def.CommandCreate += "  --                         )\r\n";
            def.CommandCreate += "  --  --Positionen, Belege, Abschlüsse löschen\r\n";
            def.CommandCreate += "  --  UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            def.CommandCreate += "  --  UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
            def.CommandCreate += "  --  UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
            def.CommandCreate += "  --  UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "  --  --Setze KorrigiertVon auf NULL für alle Belege, für die noch ein Korrekturbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
            def.CommandCreate += "  --  -- Fall Altdaten: Reorg = 2012 OrignalBeleg: Ein = 2012 Beleg: KorrEin = 2013 ('Normal'-Fall)\r\n";
            def.CommandCreate += "  --  DECLARE @tmpTable TABLE(BelegNr int)\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "  --  INSERT INTO @tmpTable\r\n";
            def.CommandCreate += "  --  SELECT BelegNr FROM Beleg WHERE Korrigiert IS NOT NULL AND ReorgFlag = 0 AND EXISTS(SELECT * FROM Beleg AS OriginalBeleg WHERE Beleg.Korrigiert = OriginalBeleg.BelegNr AND OriginalBeleg.ReorgFlag = 1)\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "  --  --evtl vorhandene AnbruchZu-Referenzen aus Folgejahren zwischenspeichern\r\n";
            def.CommandCreate += "  --  DECLARE @tmpTablePosition TABLE(PositionNr int)\r\n";
            def.CommandCreate += "  --  INSERT INTO @tmpTablePosition\r\n";
            def.CommandCreate += "  --  SELECT PositionNr FROM Beleg INNER JOIN Position ON Beleg.BelegNr = Position.BelegNr WHERE Jahr <= @Jahr\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "  --  UPDATE Position SET AnbruchZu = NULL WHERE AnbruchZu IS NOT NULL AND AnbruchZu IN (SELECT PositionNr FROM @tmpTablePosition)\r\n";
            def.CommandCreate += "  --  -- illegale Jahresübergreifende Anbruchsreferenzen anzeigen:\r\n";
            def.CommandCreate += "  --  --SELECT * FROM \r\n";
            def.CommandCreate += "  --  --(SELECT Beleg.BelegNr, Jahr, PositionNr, Position.JournalNummer, Position.AnbruchZu FROM Beleg INNER JOIN Position ON Beleg.BelegNr = Position.BelegNr) xBeleg\r\n";
            def.CommandCreate += "  --  --INNER JOIN \r\n";
            def.CommandCreate += "  --  --(SELECT Beleg.BelegNr, Jahr, PositionNr, Position.JournalNummer, Position.AnbruchZu FROM Beleg INNER JOIN Position ON Beleg.BelegNr = Position.BelegNr) yBeleg\r\n";
            def.CommandCreate += "  --  --ON xBeleg.AnbruchZu = yBeleg.PositionNr\r\n";
            def.CommandCreate += "  --  --WHERE xBeleg.Jahr <> yBeleg.Jahr \r\n";
            def.CommandCreate += "  --  --  AND (yBeleg.Jahr <= 2006 OR xBeleg.Jahr <= 2006)\r\n";
            def.CommandCreate += "        \r\n";
            def.CommandCreate += "  --  --SELECT * FROM @tmpTable\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            def.CommandCreate += "  --  UPDATE Beleg SET Korrigiert = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            def.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "  --  DELETE FROM @tmpTable\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "  --  --Setze Korrigiert auf NULL für alle Belege, für die noch ein Originalbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
            def.CommandCreate += "  --  -- Fall Altdaten: Reorg = 2012 KorrekturBeleg: KorrEin = 2012 Beleg: Ein = 2013 ('Spezial'-Fall)\r\n";
            def.CommandCreate += "  --  INSERT INTO @tmpTable\r\n";
            def.CommandCreate += "  --  SELECT BelegNr FROM Beleg WHERE KorrigiertVon IS NOT NULL AND ReorgFlag = 1 AND EXISTS(SELECT * FROM Beleg AS KorrekturBeleg WHERE KorrekturBeleg.Korrigiert = Beleg.BelegNr AND KorrekturBeleg.ReorgFlag = 0)\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "  --  --SELECT * FROM @tmpTable\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            def.CommandCreate += "  --  UPDATE Beleg SET KorrigiertVon = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            def.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "   \r\n";
            def.CommandCreate += "  --  DELETE FROM @tmpTable\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "  --  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            def.CommandCreate += "  --  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
            def.CommandCreate += "  --  DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "  --  --Rückbestätigungsinformationen an SAP löschen\r\n";
            def.CommandCreate += "  --  DELETE FROM BelegConfPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegConfPosition.BelegConfNr = BelegConf.BelegConfNr AND BuchungsDatum <= @Jahr)\r\n";
            def.CommandCreate += "  --  DELETE FROM BelegOrigPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegOrigPosition.BelegConfNr = BelegConf.BelegConfNr AND BuchungsDatum <= @Jahr)\r\n";
            def.CommandCreate += "  --  DELETE FROM BelegConf WHERE BuchungsDatum <= @Jahr\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "  --  --Protokolldaten löschen\r\n";
            def.CommandCreate += "  --  DELETE FROM Protokoll WHERE Zeitpunkt <= @Jahr\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "  --   DECLARE @tmpLagerstandNachher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            def.CommandCreate += "  --   INSERT INTO @tmpLagerstandNachher\r\n";
            def.CommandCreate += "  --   exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            def.CommandCreate += "  --   IF(EXISTS(SELECT * FROM @tmpLagerstandVorher Vorher, @tmpLagerstandNachher Nachher\r\n";
            def.CommandCreate += "  --   WHERE Vorher.StaerkeStueckNr = Nachher.StaerkeStueckNr \r\n";
            def.CommandCreate += "  --     AND Vorher.Anzahl <> Nachher.Anzahl))\r\n";
            def.CommandCreate += "  --   BEGIN\r\n";
            def.CommandCreate += "  --      DECLARE @Line nvarchar(255)\r\n";
            def.CommandCreate += "  --      SET @Line = 'Fehler bei der Konsistenzprüfung im Rahmen der Reorganisation. Bitte wenden Sie sich an den Kundendienst!'+ CHAR(13) + CHAR(10)\r\n";
            def.CommandCreate += "  --      raiserror(@Line, 16, 2)\r\n";
            def.CommandCreate += "  --   END\r\n";
            def.CommandCreate += "  --   ELSE\r\n";
            def.CommandCreate += "  --   BEGIN\r\n";
            def.CommandCreate += "  --      INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
            def.CommandCreate += "  --      SELECT getdate(),'Reorganisation abgeschlossen.' + cast(@Jahr as nvarchar(4)) , 'SQL', 10001\r\n";
            def.CommandCreate += "  --    END\r\n";
            def.CommandCreate += "  --END\r\n";
            def.CommandCreate += "  --ELSE\r\n";
            def.CommandCreate += "  --BEGIN\r\n";
            def.CommandCreate += "  --  INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
            def.CommandCreate += "  --    SELECT getdate(),'Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierenden Jahr. Schließen Sie die Jahre zuvor bitte ab!' , 'SQL', 10001\r\n";
            def.CommandCreate += "  --  raiserror('Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierendem Jahr. Schließen Sie die Jahre zuvor bitte ab!', 16, 2)\r\n";
            def.CommandCreate += "  --  ROLLBACK\r\n";
            def.CommandCreate += "  --END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDoReorganisation')\r\n";
            def.CommandDrop += "DROP PROCEDURE spDoReorganisation\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spInsertPZNStrichcode, which adds one PZN/EAN pair to PZNBarcode with no
            // duplicate check. Together with spClearPZNStrichcode below, which deletes every row,
            // the table can be reloaded as a whole. Values longer than 7 and 13 characters are cut
            // to those lengths when bound to the parameters.
            def.Name = "spInsertPZNStrichcode";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spInsertPZNStrichcode(@PZN nvarchar(7), @EAN nvarchar(13))\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  INSERT INTO PZNBarcode(PZN, EAN) VALUES(@PZN, @EAN)\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsertPZNStrichcode')\r\n";
            def.CommandDrop += "DROP PROCEDURE spInsertPZNStrichcode\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            def.Name = "spClearPZNStrichcode";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spClearPZNStrichcode\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DELETE FROM PZNBarcode\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearPZNStrichcode')\r\n";
            def.CommandDrop += "DROP PROCEDURE spClearPZNStrichcode\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spGetUmbuchungTransaction, which opens a new UmbuchungTransaction row
            // stamped with the server time and the given description, and returns its identity.
            def.Name = "spGetUmbuchungTransaction";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spGetUmbuchungTransaction(@Beschreibung nvarchar(255))\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  INSERT INTO UmbuchungTransaction(Datum, Beschreibung) SELECT getdate(), @Beschreibung\r\n";
            // SCOPE_IDENTITY is numeric; the CAST hands the caller an int, the same type as the
            // @TransId parameter of spInsUmbuchungOrigData below.
            def.CommandCreate += "  SELECT CAST(SCOPE_IDENTITY() AS INT)\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetUmbuchungTransaction')\r\n";
            def.CommandDrop += "DROP PROCEDURE spGetUmbuchungTransaction\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spInsUmbuchungOrigData, which stores one record per call: a data type code,
            // the old id, the transaction id, and the XML text with its format version. Nothing is
            // checked or deduplicated, so repeated calls store repeated rows.
            def.Name = "spInsUmbuchungOrigData";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spInsUmbuchungOrigData(@DataType int, @OldId int, @TransId int, @XMLInformationDDVersion int, @XMLInformation nvarchar(max))\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  INSERT INTO UmbuchungOrigData(DataType, OldId, TransId, XMLInformationDDVersion, XMLInformation)\r\n";
            def.CommandCreate += "  VALUES(@DataType, @OldId, @TransId, @XMLInformationDDVersion, @XMLInformation)\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsUmbuchungOrigData')\r\n";
            def.CommandDrop += "DROP PROCEDURE spInsUmbuchungOrigData\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spDeleteNewData, which removes all posting data: Beleg, Position,
            // EinzelPosition, documents and their assignments, PositionDebug and BelegConf. The
            // active statements do not touch Coupon, company or Protokoll rows.
            def.Name = "spDeleteNewData";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spDeleteNewData(@ALTDATEN int)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  --Zu löschende Informationen\r\n";
            def.CommandCreate += "  --Beleg -> OK\r\n";
            def.CommandCreate += "  --BelegConf -> OK\r\n";
            def.CommandCreate += "  --BelegConfPosition -> OK\r\n";
            def.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht\r\n";
            def.CommandCreate += "  --Dokument -> OK\r\n";
            def.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
            def.CommandCreate += "  --Position -> OK\r\n";
            def.CommandCreate += "  --Protokoll -> OK\r\n";
            def.CommandCreate += "  --StaerkeStueck -> OK\r\n";
            def.CommandCreate += "  --Substanzumrechnung -> OK\r\n";
            // Each UPDATE has its filter behind --, so every row of the five tables is flagged,
            // and the DELETEs below remove exactly the flagged rows.
            def.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 1 -- WHERE ReorgFlag = 1\r\n";
            def.CommandCreate += "  UPDATE Position SET ReorgFlag = 1 -- WHERE ReorgFlag = 1\r\n";
            def.CommandCreate += "  UPDATE EinzelPosition SET ReorgFlag = 1 -- WHERE ReorgFlag = 1\r\n";
            def.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1 -- WHERE ReorgFlag = 1\r\n";
            def.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1 -- WHERE ReorgFlag = 1\r\n";
            def.CommandCreate += "  \r\n";
            // Deletion runs from documents and detail tables to Position and finally Beleg. Where
            // these tables reference one another through foreign keys, this order removes
            // referencing rows before the rows they point to.
            def.CommandCreate += "  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
            def.CommandCreate += "  DELETE FROM DokumentZuordnung WHERE ReorgFlag = 1\r\n";
            def.CommandCreate += "  DELETE FROM EinzelPosition WHERE ReorgFlag = 1\r\n";
            def.CommandCreate += "  DELETE FROM PositionDebug\r\n";
            def.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            def.CommandCreate += "  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  --Alle Rückbestätigungs-Daten an SAP löschen\r\n";
            def.CommandCreate += "  --DELETE FROM BelegConfPosition\r\n";
            // Every BelegConf row is deleted; BelegConfPosition is not deleted by an active
            // statement.
            def.CommandCreate += "  DELETE FROM BelegConf\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  --DELETE FROM Coupon\r\n";
            def.CommandCreate += "  --DELETE FROM CouponCode\r\n";
            def.CommandCreate += "  --DELETE FROM CouponInhalt\r\n";
            def.CommandCreate += "                 \r\n";
            def.CommandCreate += "  --DELETE FROM Protokoll WHERE Typ <> @ALTDATEN --XYZ, 24.04.2013: nicht löschen\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteNewData')\r\n";
            def.CommandDrop += "DROP PROCEDURE spDeleteNewData\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spCreateDokDB, which makes sure a document database named after the current
            // database plus 'Dok' exists and is registered in DokumentDBInfo. Example: in database
            // 'Apo' the name is 'ApoDok'. There are three cases: no registration but the database
            // exists, neither exists, or a registration exists, in which case nothing is done.
            def.Name = "spCreateDokDB";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spCreateDokDB\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
            def.CommandCreate += "  SELECT @DBName = db_name() + 'Dok'\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  IF NOT EXISTS(SELECT * FROM DokumentDBInfo)\r\n";
            def.CommandCreate += "     AND EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    -- Datenbank existiert, aber entsprechender Eintrag in Tabelle nicht (passiert bei Übungsdatenbank: Kopie von leerer Haupt-DB, Buchung mit Dokument, Kopie von leerer Haupt-DB)\r\n";
            def.CommandCreate += "    --> Wieder verknüpfen\r\n";
            def.CommandCreate += "    DECLARE @InsertInto1 nvarchar(300)\r\n";
            def.CommandCreate += "    SET @InsertInto1 = 'INSERT INTO DokumentDBInfo(Created, DBGuid, Name, DBVersion) '\r\n";
            def.CommandCreate += "    SET @InsertInto1 = @InsertInto1 + 'SELECT CreatedAt, DBGuid, Name, Versionsnummer FROM ' +\r\n";
            // In the re-link case the registration is copied from the document database's own
            // DokumentDBInfo and DBVersion tables. The two tables are listed without a join
            // condition, so each info row pairs with each version row, limited by Name. With one
            // row in each, this gives one registration row that carries the version number.
            def.CommandCreate += "                       @DBName + '.dbo.DokumentDBInfo, ' + @DBName + '.dbo.DBVersion ' + ' WHERE Name = ''' + @DBName + ''''\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "    exec(@InsertInto1)\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "  ELSE IF NOT EXISTS(SELECT * FROM DokumentDBInfo)\r\n";
            def.CommandCreate += "          AND NOT EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    BEGIN TRY\r\n";
            def.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
            def.CommandCreate += "      SET @DBId = newid()\r\n";
            def.CommandCreate += "    \r\n";
            // Dynamic SQL is needed throughout because a database name cannot be a variable in
            // CREATE DATABASE or in a three-part table name, so the name is spliced into the
            // statement text.
            def.CommandCreate += "      exec('CREATE DATABASE ' + @DBName)\r\n";
            def.CommandCreate += "      \r\n";
            def.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDaten ' + \r\n";
            def.CommandCreate += "      '( ' + \r\n";
            def.CommandCreate += "      '  DokumentDatenNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY, '  + \r\n";
            def.CommandCreate += "      '  Daten varbinary(max) ' + \r\n";
            def.CommandCreate += "      ') ')\r\n";
            def.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDBInfo'  + \r\n";
            def.CommandCreate += "      '('  + \r\n";
            def.CommandCreate += "      '  DokumentDBInfoNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY,'  + \r\n";
            def.CommandCreate += "      '  CreatedAt datetime NOT NULL,'  + \r\n";
            def.CommandCreate += "      '  DBGuid uniqueidentifier NOT NULL,'  + \r\n";
            def.CommandCreate += "      '  Name nvarchar(100) NOT NULL'  + \r\n";
            def.CommandCreate += "      ') ')\r\n";
            def.CommandCreate += "      \r\n";
            // The same new GUID is written into the document database's info row and into the
            // local registration, so both records carry one identifier. The document database gets
            // no DBVersion table here; spUpdateDokDB with 101 creates it.
            def.CommandCreate += "      DECLARE @InsertInto nvarchar(300)\r\n";
            def.CommandCreate += "      SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DokumentDBInfo(CreatedAt, DBGuid, Name) '\r\n";
            def.CommandCreate += "      SET @InsertInto = @InsertInto + 'SELECT getdate(), ''' + convert(nvarchar(max),@DBId) + ''', ''' + @DBName + ''''\r\n";
            def.CommandCreate += "      \r\n";
            def.CommandCreate += "      exec(@InsertInto)\r\n";
            def.CommandCreate += "      \r\n";
            def.CommandCreate += "      INSERT INTO DokumentDBInfo(Created, DBGuid, Name) SELECT getdate(), @DBId, @DBName\r\n";
            def.CommandCreate += "    END TRY\r\n";
            def.CommandCreate += "    BEGIN CATCH\r\n";
            // On failure the half-created database is dropped, and any error from that drop is
            // swallowed by the empty inner CATCH. The original error message is then raised again
            // at severity 16, with the database name in front of it.
            def.CommandCreate += "      BEGIN TRY\r\n";
            def.CommandCreate += "        exec('DROP DATABASE ' + @DBName) -- irrtümliches DROP durch NOT EXISTS weiter oben ausgeschlossen\r\n";
            def.CommandCreate += "      END TRY\r\n";
            def.CommandCreate += "      BEGIN CATCH\r\n";
            def.CommandCreate += "      END CATCH\r\n";
            def.CommandCreate += "      \r\n";
            def.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
            def.CommandCreate += "      SET @ErrorVar = 'Fehler beim Anlegen der Dokumentendatenbank ' + @DBName + CHAR(10) + CHAR(13) + ERROR_MESSAGE()\r\n";
            def.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
            def.CommandCreate += "    END CATCH\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCreateDokDB')\r\n";
            def.CommandDrop += "DROP PROCEDURE spCreateDokDB\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spUpdateDokDB, which applies one schema step to the document database,
            // chosen by @SollVersion; values other than 101 and 102 do nothing. It acts only when
            // the local DokumentDBInfo has a row. Each call applies one step, so bringing a
            // database to 102 needs a call with 101 and then one with 102, since step 102 updates
            // the DBVersion table that step 101 creates.
            def.Name = "spUpdateDokDB";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spUpdateDokDB(@SollVersion int)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
            def.CommandCreate += "  SELECT @DBName = db_name() + 'Dok'\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  IF EXISTS(SELECT * FROM DokumentDBInfo)\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    BEGIN TRY\r\n";
            def.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
            def.CommandCreate += "      SET @DBId = newid()\r\n";
            def.CommandCreate += "      \r\n";
            // Step 101 adds UebungsModus with default 0, so existing rows read 0. It then creates
            // DBVersion, stores 101 there and records 101 in the local registration.
            def.CommandCreate += "      IF(@SollVersion = 101)\r\n";
            def.CommandCreate += "      BEGIN\r\n";
            def.CommandCreate += "        exec('ALTER TABLE '+ @DBName + '.dbo.DokumentDaten ADD UebungsModus BIT NOT NULL DEFAULT 0')\r\n";
            def.CommandCreate += "        exec('CREATE TABLE '+ @DBName + '.dbo.DBVersion'  + \r\n";
            def.CommandCreate += "        '('  + \r\n";
            def.CommandCreate += "        '  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY, ' + \r\n";
            def.CommandCreate += "        '  Versionsnummer INT NOT NULL'  + \r\n";
            def.CommandCreate += "        ') ')\r\n";
            def.CommandCreate += "        \r\n";
            def.CommandCreate += "        DECLARE @InsertInto nvarchar(200)\r\n";
            def.CommandCreate += "        SET @InsertInto = 'INSERT INTO ' + @DBName + '.dbo.DBVersion(Versionsnummer) '\r\n";
            def.CommandCreate += "        SET @InsertInto = @InsertInto + ' VALUES(101)'\r\n";
            def.CommandCreate += "        \r\n";
            def.CommandCreate += "        exec(@InsertInto)\r\n";
            def.CommandCreate += "        \r\n";
            def.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
            def.CommandCreate += "      END\r\n";
            def.CommandCreate += "      IF(@SollVersion = 102)\r\n";
            def.CommandCreate += "      BEGIN\r\n";
            // Each statement starts with its own use, because a use inside exec() switches
            // database only for that dynamic batch. Without it, the user and role statements would
            // run in the current database.
            def.CommandCreate += "        exec('use ' + @DBName + '; ' + 'exec sp_changedbowner ''sa''')\r\n";
            def.CommandCreate += "      \r\n";
            // Users are created only when missing, so step 102 can run again without failing on
            // existing users; three logins are mapped this way.
            def.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''ProgC'') ' + \r\n";
            def.CommandCreate += "             'CREATE USER [ProgC] FOR LOGIN [ProgC]')\r\n";
            def.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''ProgAdminC'') ' + \r\n";
            def.CommandCreate += "             'CREATE USER [ProgAdminC] FOR LOGIN [ProgAdminC]')\r\n";
            def.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Bridalin'') ' + \r\n";
            def.CommandCreate += "             'CREATE USER [Bridalin] FOR LOGIN [Bridalin]')\r\n";
            def.CommandCreate += "             \r\n";
            // Role grants: the first login gets the read and write roles, and the other two get
            // db_owner.
            def.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datareader'', @membername=N''ProgC''')\r\n";
            def.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datawriter'', @membername=N''ProgC''')\r\n";
            def.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''ProgAdminC''')\r\n";
            def.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''Bridalin''')\r\n";
            def.CommandCreate += "        exec('UPDATE ' + @DBName + '.dbo.DBVersion SET Versionsnummer = 102')\r\n";
            def.CommandCreate += "        \r\n";
            def.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
            // After the version is recorded in both places, the recovery model is switched to
            // simple.
            def.CommandCreate += "        exec('ALTER DATABASE [' + @DBName + '] SET RECOVERY SIMPLE WITH NO_WAIT')\r\n";
            def.CommandCreate += "      END\r\n";
            def.CommandCreate += "      \r\n";
            def.CommandCreate += "    END TRY\r\n";
            // A failure in either step is raised again with the database name in front. Statements
            // that already ran before the error are not undone here.
            def.CommandCreate += "    BEGIN CATCH\r\n";
            def.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
            def.CommandCreate += "      SET @ErrorVar = 'Fehler beim Aktualisieren der Dokumentendatenbank ' + @DBName + '.' + CHAR(10) + CHAR(13) + ERROR_MESSAGE()\r\n";
            def.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
            def.CommandCreate += "    END CATCH\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateDokDB')\r\n";
            def.CommandDrop += "DROP PROCEDURE spUpdateDokDB\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spUploadSystemTryGetId, which hands out the upload worker slot. Stale
            // holders, or all holders, are removed first and their BelegConf rows released. A new
            // UploadSystem row is then inserted and returned only if the table is empty, so a
            // caller gets no result set while another live holder exists.
            def.Name = "spUploadSystemTryGetId";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spUploadSystemTryGetId(@ThreadId nvarchar(50), @Node nvarchar(25), @KillOther bit)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            // Reading UploadSystem with HOLDLOCK and TABLOCKX takes an exclusive table lock held
            // until the enclosing transaction ends. Each UploadSystem procedure starts this way so
            // their updates do not interleave.
            def.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  -- alte Threads entfernen\r\n";
            // With @KillOther 1 every holder is dropped, and the BelegConf rows it was uploading
            // get status 6 and lose their link to it.
            def.CommandCreate += "  IF(@KillOther = 1)\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 6 --UPLOAD_CANCELED\r\n";
            def.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            def.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            def.CommandCreate += "  END\r\n";
            // Otherwise only holders whose heartbeat lies more than five minutes in the past or
            // more than five minutes in the future are dropped, and their BelegConf rows get
            // status 2. Example: a holder last alive 2 minutes ago is kept and the caller gets
            // nothing; one last alive 7 minutes ago is removed and the caller gets the new slot.
            def.CommandCreate += "  ELSE\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
            def.CommandCreate += "      WHERE ThreadLastAlive < dateadd(mi, -5, getdate()) -- 15 Minuten Gültigkeit pro Thread\r\n";
            def.CommandCreate += "         OR ThreadLastAlive > dateadd(mi, 5, getdate())  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            def.CommandCreate += "         \r\n";
            def.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            def.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            def.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "      \r\n";
            def.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            def.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            def.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            def.CommandCreate += "    \r\n";
            // Flagged rows are deleted only after their BelegConf rows have been detached, so no
            // BelegConf keeps an UploadSystemId pointing at a deleted holder.
            def.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
            def.CommandCreate += "  \r\n";
            // The insert happens only on an empty table, so rows created here never exceed one at
            // a time. The returned row carries the new UploadSystemId and the caller's ThreadId,
            // by which the later procedures find it.
            def.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM UploadSystem))\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    INSERT INTO UploadSystem(ThreadStart, ThreadLastAlive, ThreadId, Node)\r\n";
            def.CommandCreate += "    SELECT getdate(), getdate(), @ThreadId, @Node\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "    SELECT * FROM UploadSystem WHERE UploadSystemId = SCOPE_IDENTITY()\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTryGetId')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spUploadSystemTryGetId\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spUploadSystemDie, which removes the caller's slot by ThreadId under the
            // same table lock. Its BelegConf rows go back to status 2 and are detached, which
            // makes them eligible again for spUploadSystemTakeBeleg.
            def.Name = "spUploadSystemDie";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spUploadSystemDie(@ThreadId nvarchar(50), @Node nvarchar(25))\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            def.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  -- alte Threads entfernen\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  UPDATE UploadSystem SET DeleteFlag = 1 WHERE ThreadId = @ThreadId\r\n";
            def.CommandCreate += "      \r\n";
            def.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            def.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            def.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemDie')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spUploadSystemDie\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spUploadSystemAlive, the heartbeat: it stamps ThreadLastAlive with the
            // server time and returns the caller's row. An empty result means the slot no longer
            // exists, for example after another caller's spUploadSystemTryGetId dropped it as
            // stale or with @KillOther.
            def.Name = "spUploadSystemAlive";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spUploadSystemAlive(@ThreadId nvarchar(50))\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            def.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  UPDATE UploadSystem SET ThreadLastAlive = getdate() WHERE ThreadId = @ThreadId\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemAlive')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spUploadSystemAlive\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spUploadSystemSetBelegStatus, which writes a status straight onto one
            // BelegConf row. It skips the table lock, the holder check and the try counters that
            // spUploadSystemPutBeleg applies.
            def.Name = "spUploadSystemSetBelegStatus";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spUploadSystemSetBelegStatus(@BelegConfNr int, @ConfStatus int)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "    UPDATE BelegConf SET ConfStatus = @ConfStatus\r\n";
            def.CommandCreate += "      WHERE BelegConfNr = @BelegConfNr \r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemSetBelegStatus')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spUploadSystemSetBelegStatus\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spUploadSystemTakeBeleg, which claims one BelegConf row for upload by the
            // calling holder: status becomes 5, UploadSystemId is set, and the claimed number is
            // returned. A caller whose ThreadId has no slot, or for whom nothing qualifies, gets
            // no result set.
            def.Name = "spUploadSystemTakeBeleg";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spUploadSystemTakeBeleg(@ThreadId nvarchar(50), @MinId int, @Specific bit)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  --LOCKING\r\n";
            def.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            def.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            def.CommandCreate += "  --LOCKING ENDE\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
            def.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "    DECLARE @BelegConfNr int\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "    IF(@Specific = 0)\r\n";
            def.CommandCreate += "    BEGIN\r\n";
            // Normal mode picks the lowest number above @MinId in status 1, 2 or 6 that was not
            // tried within the last 60 minutes and has fewer than 15 tries. Example with @MinId 0:
            // row 4 in status 3 is skipped, row 5 in status 2 tried 30 minutes ago is skipped, and
            // row 6 in status 1, never tried, is taken. Passing the last taken number as @MinId
            // walks forward through the table.
            def.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
            def.CommandCreate += "        AND BelegConfNr > @MinId AND (LastTry IS NULL OR LastTry < dateadd(mi, -60, getdate()))\r\n";
            def.CommandCreate += "        AND (UploadTries < 15 OR UploadTries IS NULL)\r\n";
            def.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
            def.CommandCreate += "    END\r\n";
            def.CommandCreate += "    ELSE\r\n";
            def.CommandCreate += "    BEGIN\r\n";
            // Specific mode takes exactly @MinId if it is in status 1, 2 or 6, ignoring the
            // 60-minute wait and the 15-try limit.
            def.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
            def.CommandCreate += "        AND BelegConfNr = @MinId\r\n";
            def.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
            def.CommandCreate += "    END\r\n";
            def.CommandCreate += "      \r\n";
            // @BelegConfNr stays NULL when no row matched, so nothing is claimed and nothing is
            // returned.
            def.CommandCreate += "    IF(@BelegConfNr IS NOT NULL)  \r\n";
            def.CommandCreate += "    BEGIN\r\n";
            def.CommandCreate += "      UPDATE BelegConf SET ConfStatus = 5 --UPLOADING\r\n";
            def.CommandCreate += "                ,UploadSystemId = @UploadSystemId\r\n";
            def.CommandCreate += "       WHERE BelegConfNr = @BelegConfNr \r\n";
            def.CommandCreate += "      \r\n";
            def.CommandCreate += "      SELECT @BelegConfNr as BelegConfNr\r\n";
            def.CommandCreate += "    END\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTakeBeleg')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spUploadSystemTakeBeleg\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spUploadSystemPutBeleg, which reports the outcome of an upload. It writes
            // @Status, detaches the row, sets FirstTry only on the first report, stamps LastTry,
            // and adds one to UploadTries; NULL counts as 0, so the first report gives 1.
            def.Name = "spUploadSystemPutBeleg";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spUploadSystemPutBeleg(@ThreadId nvarchar(50), @BelegConfNr int, @Status int)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  --LOCKING\r\n";
            def.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            def.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            def.CommandCreate += "  --LOCKING ENDE\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
            def.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "    UPDATE BelegConf SET ConfStatus = @Status, \r\n";
            def.CommandCreate += "                 UploadSystemId = NULL, \r\n";
            def.CommandCreate += "                 FirstTry = Coalesce(FirstTry,getdate()),\r\n";
            def.CommandCreate += "                 LastTry = getdate(),\r\n";
            def.CommandCreate += "                 UploadTries = Coalesce(UploadTries,0) + 1\r\n";
            def.CommandCreate += "                 \r\n";
            // The row is updated only while it is still claimed by the caller's slot and not in
            // status 9. If the slot was dropped as stale in between, the cleanup already reset the
            // row to status 2 with no UploadSystemId, so a late report changes nothing. After 15
            // counted tries, the normal mode of spUploadSystemTakeBeleg no longer picks the row.
            def.CommandCreate += "     WHERE BelegConfNr = @BelegConfNr AND UploadSystemId = @UploadSystemId\r\n";
            def.CommandCreate += "     AND ConfStatus <> 9 -- NACHTR_KORRIGIERT --nicht mehr umsetzen, wenn nachträglich korrigiert\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemPutBeleg')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spUploadSystemPutBeleg\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spBelegConfGetChanged, which returns BelegConfNr and LastChanged as bigint
            // for rows changed after a given value. Example: with stored values 100, 250 and 300
            // and @currentLastChanged 250, only the 300 row comes back. Passing the highest value
            // received on the next call returns only newer changes.
            def.Name = "spBelegConfGetChanged";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spBelegConfGetChanged(@currentLastChanged bigint)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  SELECT BelegConfNr, CAST(LastChanged as bigint) as LastChanged \r\n";
            def.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetChanged')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spBelegConfGetChanged\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Same filter as spBelegConfGetChanged, with ConfStatus added to each row.
            def.Name = "spBelegConfGetStatusUpdates";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spBelegConfGetStatusUpdates(@currentLastChanged bigint)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  SELECT BelegConfNr, ConfStatus, CAST(LastChanged as bigint) as LastChanged \r\n";
            def.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetStatusUpdates')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spBelegConfGetStatusUpdates\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spBelegConfGetUeberfaellige, which lists BelegConf rows outside the final
            // statuses 3, 4, 7 and 9 whose first upload try fell on yesterday's calendar day and
            // whose last try falls on today's. Day, month and year are compared separately, so the
            // time of day does not matter. Example: called on day D at 08:00, a row first tried on
            // D-1 at 23:50 and last tried on D at 07:00 qualifies; one first tried on D-2 does
            // not.
            def.Name = "spBelegConfGetUeberfaellige";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spBelegConfGetUeberfaellige\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DECLARE @tempDate datetime, @tempDateMinus1 datetime\r\n";
            def.CommandCreate += "  DECLARE @Day int, @Month int, @Year int\r\n";
            def.CommandCreate += "  DECLARE @DayMinus1 int, @MonthMinus1 int, @YearMinus1 int\r\n";
            def.CommandCreate += "  SET @tempDate = getdate()\r\n";
            def.CommandCreate += "  SET @tempDateMinus1 = dateadd(d, -1, @tempDate)\r\n";
            def.CommandCreate += "  SET @Day = DAY(@tempdate)\r\n";
            def.CommandCreate += "  SET @Month = MONTH(@tempdate)\r\n";
            def.CommandCreate += "  SET @Year = YEAR(@tempdate)\r\n";
            def.CommandCreate += "  SET @DayMinus1 = DAY(@tempdateMinus1)\r\n";
            def.CommandCreate += "  SET @MonthMinus1 = MONTH(@tempdateMinus1)\r\n";
            def.CommandCreate += "  SET @YearMinus1 = YEAR(@tempdateMinus1)\r\n";
            def.CommandCreate += "  SELECT * FROM BelegConf WHERE ConfStatus NOT IN (3,4,7,9) -- UPLOAD_OK, UPLOAD_DIFFERENT, MANUAL, NACHTR_KORRIGIERT\r\n";
            def.CommandCreate += "                AND DAY(FirstTry) = @DayMinus1 AND MONTH(FirstTry) = @MonthMinus1 AND YEAR(FirstTry) = @YearMinus1\r\n";
            def.CommandCreate += "                AND DAY(LastTry) = @Day AND MONTH(LastTry) = @Month AND YEAR(LastTry) = @Year\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetUeberfaellige')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spBelegConfGetUeberfaellige\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spClientAliveSystem_GetId, which registers a client by name and node under
            // an exclusive lock on ClientAliveSystem and returns the new row. If a row for that
            // name and node already exists, its heartbeat is refreshed and no result set is
            // returned.
            def.Name = "spClientAliveSystem_GetId";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GetId(@ClientName nvarchar(50), @Node nvarchar(25), @KillOther bit, @Scan bit)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            def.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            def.CommandCreate += "  \r\n";
            // All DeleteFlag values are reset first, so flags left by an interrupted cleanup
            // cannot make the DELETE below remove rows.
            def.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 0\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientName = @ClientName AND Node = @Node\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  IF (NOT EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientName = @ClientName AND Node = @Node))\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            // The stored @Scan value later decides whether the one-minute or the fifteen-minute
            // timeout of spClientAliveSystem_CleanupThreads applies to this client.
            def.CommandCreate += "    INSERT INTO ClientAliveSystem(ClientStart, ClientLastAlive, ClientName, Node, Scan)\r\n";
            def.CommandCreate += "    SELECT getdate(), getdate(), @ClientName, @Node, @Scan\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "    SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = SCOPE_IDENTITY()\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GetId')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GetId\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spClientAliveSystem_Alive, the client heartbeat. Under the table lock it
            // stamps ClientLastAlive, removes stale clients through
            // spClientAliveSystem_CleanupThreads and returns the caller's row. Because the stamp
            // comes first, the caller is never removed as stale here; an empty result means the id
            // is not registered.
            def.Name = "spClientAliveSystem_Alive";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Alive(@ClientAliveSystemId bigint)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            def.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Alive')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Alive\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spClientAliveSystem_Die, which deletes one registration and then cleans up
            // stale ones. TemporaryScan rows claimed under that id keep it;
            // spActivateDokumentsWithClientAliveSystemId or
            // spClearDokumentsWithClientAliveSystemId act on those.
            def.Name = "spClientAliveSystem_Die";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Die(@ClientAliveSystemId bigint)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            def.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Die')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Die\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spClientAliveSystem_MarkTemporaryScanWithThread, which lets a registered
            // client claim one unclaimed scan and answers Success 1 or 0. The exclusive lock on
            // ClientAliveSystem makes concurrent callers of these procedures run one at a time.
            def.Name = "spClientAliveSystem_MarkTemporaryScanWithThread";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            def.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            def.CommandCreate += "  \r\n";
            // Both conditions must hold: the client id is registered, and the scan exists
            // unclaimed. A missing scan, a scan claimed by anyone (including the caller), or an
            // unknown client all give 0.
            def.CommandCreate += "  IF (EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId) AND\r\n";
            def.CommandCreate += "    EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL))\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            // The unclaimed test is repeated in the UPDATE, so this statement does not overwrite a
            // claimed row.
            def.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = @ClientAliveSystemId WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL\r\n";
            def.CommandCreate += "    SELECT 1 as Success\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "  ELSE\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    SELECT 0 as Success\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_MarkTemporaryScanWithThread')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spClientAliveSystem_GiveBackTemporaryScanWithThread, which releases a scan
            // the caller holds and sets a new SortOrderId, so the caller chooses where the scan
            // re-enters its queue. spReOrderQueue later spreads it onto the 10-step grid.
            def.Name = "spClientAliveSystem_GiveBackTemporaryScanWithThread";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int, @SortOrderId int)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            def.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = @SortOrderId\r\n";
            def.CommandCreate += "      WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
            def.CommandCreate += "      \r\n";
            // On success the answer is text: the updated row count followed by '_1', normally
            // '1_1'. The failure answer is the integer 0, so a reader of Success must accept both
            // a string and a number.
            def.CommandCreate += "    SELECT cast(@@ROWCOUNT as nvarchar) + '_1' as Success\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "  ELSE\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    SELECT 0 as Success\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GiveBackTemporaryScanWithThread')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spClientAliveSystem_DeleteTemporaryScanWithThread, which deletes a scan only
            // if the calling client holds it. It answers 1 on success, or 0 when the scan is
            // missing or held by someone else.
            def.Name = "spClientAliveSystem_DeleteTemporaryScanWithThread";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            def.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    DELETE FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
            def.CommandCreate += "    SELECT 1 as Success\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "  ELSE\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    SELECT 0 as Success\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_DeleteTemporaryScanWithThread')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spClientAliveSystem_CleanupThreads, which flags and deletes client
            // registrations. It takes no lock itself; spClientAliveSystem_Alive and
            // spClientAliveSystem_Die call it while holding the ClientAliveSystem table lock.
            def.Name = "spClientAliveSystem_CleanupThreads";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_CleanupThreads(@KillAll bit)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            // With @KillAll 1, every non-scanning client (Scan 0) is removed regardless of its
            // heartbeat, and scanning clients stay.
            def.CommandCreate += "  IF(@KillAll = 1)\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    -- alle neuen Threads entfernen\r\n";
            def.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Scan = 0\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "  ELSE\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    -- alte Threads entfernen\r\n";
            // Otherwise the timeout depends on Scan: one minute either way for Scan 0 and fifteen
            // minutes for Scan 1, with a heartbeat far in the future counted as stale too.
            // Example: a Scan 0 client last alive 90 seconds ago is removed, while a Scan 1 client
            // last alive 10 minutes ago is kept. Rows with Scan NULL match neither branch and
            // stay.
            def.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
            def.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -1, getdate()) -- 1 Minuten Gültigkeit pro Thread\r\n";
            def.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 1, getdate()))  -- und alle die > 1 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            def.CommandCreate += "          AND Scan = 0\r\n";
            def.CommandCreate += "         \r\n";
            def.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
            def.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -15, getdate()) -- 15 Minuten Gültigkeit pro Thread für Scans\r\n";
            def.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 15, getdate()))  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            def.CommandCreate += "          AND Scan = 1\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  --UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
            def.CommandCreate += "  --  WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
            def.CommandCreate += "      \r\n";
            // Only flagged rows are deleted. TemporaryScan rows claimed by the removed clients
            // keep their ClientAliveSystemId.
            def.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_CleanupThreads')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_CleanupThreads\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spClientAliveSystem_DeleteDBUpdLock, which removes registrations whose Node
            // starts with @Node and contains UPD further on. In LIKE the underscore matches any
            // single character, so '%_UPD_%' needs at least one character before and after UPD.
            // With @Node 'PC1', both 'PC1_UPD_7' and 'PC1xUPDy' match. It runs without the table
            // lock the other ClientAliveSystem procedures take.
            def.Name = "spClientAliveSystem_DeleteDBUpdLock";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteDBUpdLock(@Node nvarchar(25))\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Node LIKE @Node + '%_UPD_%'\r\n";
            def.CommandCreate += "  --UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
            def.CommandCreate += "  --  WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
            def.CommandCreate += "      \r\n";
            def.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spClientAliveSystem_DeleteDBUpdLock')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteDBUpdLock\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spGetTemporaryScanBarcodeInfo, which returns only the ids, queue and barcode
            // fields of the scans one client holds, leaving out the three image columns.
            def.Name = "spGetTemporaryScanBarcodeInfo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spGetTemporaryScanBarcodeInfo(@ClientAliveSystemId bigint)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  SELECT TemporaryScanId, QueueId, ClientAliveSystemId, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR \r\n";
            def.CommandCreate += "  FROM TemporaryScan \r\n";
            def.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetTemporaryScanBarcodeInfo')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spGetTemporaryScanBarcodeInfo\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spMoveTemporaryScansToOtherQueue, which moves every scan held by a client to
            // another queue, keeping SortOrderId and the claim. Until the scans are released,
            // spReOrderQueue leaves them alone.
            def.Name = "spMoveTemporaryScansToOtherQueue";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spMoveTemporaryScansToOtherQueue(@ClientAliveSystemId bigint, @QueueId int)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId\r\n";
            def.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveTemporaryScansToOtherQueue')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spMoveTemporaryScansToOtherQueue\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spMoveSingleTemporaryScanToOtherQueue, which moves one scan, held or not, to
            // the end of another queue.
            def.Name = "spMoveSingleTemporaryScanToOtherQueue";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spMoveSingleTemporaryScanToOtherQueue(@TemporaryScanId int, @QueueId int)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DECLARE @SortOrderId INT\r\n";
            // The new position is five past the highest SortOrderId in the target queue, or 10
            // when that queue is empty. Example: a target maximum of 40 gives 45, which
            // spReOrderQueue later turns into the next multiple of 10. If the target's highest
            // value is 0, the scan gets 5 and, being in the ordinary band, sorts ahead of the 0
            // rows.
            def.CommandCreate += "  SELECT @SortOrderId = Coalesce(Max(SortOrderId) + 5, 10) FROM TemporaryScan WHERE QueueId = @QueueId\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId, SortOrderId = @SortOrderId\r\n";
            def.CommandCreate += "  WHERE TemporaryScanId = @TemporaryScanId\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveSingleTemporaryScanToOtherQueue')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spMoveSingleTemporaryScanToOtherQueue\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spCheckLBBarcodeFound, which answers bit 1 when any scan held by the client
            // carries NAR or HERNAR. Only NULL counts as missing, so an empty string counts as
            // found.
            def.Name = "spCheckLBBarcodeFound";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spCheckLBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (NAR IS NOT NULL OR HERNAR IS NOT NULL))\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "  ELSE\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckLBBarcodeFound')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spCheckLBBarcodeFound\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Same shape as spCheckLBBarcodeFound, testing SVNr, RezeptNr and SGVignetteNr
            // instead.
            def.Name = "spCheckKBBarcodeFound";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spCheckKBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (SVNr IS NOT NULL OR RezeptNr IS NOT NULL OR SGVignetteNr IS NOT NULL))\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "  ELSE\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckKBBarcodeFound')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spCheckKBBarcodeFound\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spDeleteAllCouponandUnternehmen, which wipes the coupon and company master
            // data and the related bookkeeping rows, but only when no Position exists and @Yes is
            // 1.
            def.Name = "spDeleteAllCouponandUnternehmen";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spDeleteAllCouponandUnternehmen(@Yes bit)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            // Any Position row blocks the wipe with a severity 16 error, and nothing is deleted.
            // spCanDeleteAllCouponandUnternehmen asks the same question without raising an error.
            def.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    raiserror('Der Coupon- / Unternehmenstamm konnte nicht gelöscht werden, da bereits Buchungen vorhanden sind!', 16, 2)\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "  ELSE\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            // @Yes 0 or NULL deletes nothing and reports nothing.
            def.CommandCreate += "    IF (@Yes = 1)\r\n";
            def.CommandCreate += "    BEGIN\r\n";
            // Codes and contents are deleted before Coupon, and contact persons before
            // Unternehmen, so referencing rows go before the rows they refer to. The info rows of
            // type 'S' and of types 3 and 4 are deleted with them.
            def.CommandCreate += "      DELETE FROM CouponCode\r\n";
            def.CommandCreate += "      DELETE FROM CouponInhalt\r\n";
            def.CommandCreate += "      DELETE FROM Coupon\r\n";
            def.CommandCreate += "      DELETE FROM UnternehmenAP\r\n";
            def.CommandCreate += "      DELETE FROM Unternehmen\r\n";
            def.CommandCreate += "      \r\n";
            def.CommandCreate += "      DELETE FROM UpdateInfo WHERE Typ = 'S'\r\n";
            def.CommandCreate += "      DELETE FROM DownloadInfo WHERE Typ = 'S'\r\n";
            def.CommandCreate += "      DELETE FROM DatendienstInfo WHERE (Typ = 3 OR Typ = 4) -- TYP_XML_UNTERN, TYP_XML_COUP\r\n";
            def.CommandCreate += "      \r\n";
            def.CommandCreate += "      --SELECT * FROM DownloadInfo\r\n";
            def.CommandCreate += "      --SELECT * FROM UpdateInfo\r\n";
            def.CommandCreate += "      --SELECT * FROM Datendienstinfo\r\n";
            def.CommandCreate += "    END\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteAllCouponandUnternehmen')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spDeleteAllCouponandUnternehmen\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spDeleteAllPV, which with @Yes 1 deletes every Art row and the UpdateInfo,
            // DownloadInfo and DatendienstInfo rows of types 'P', 'O', 6 and 7. It has no Position
            // guard.
            def.Name = "spDeleteAllPV";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spDeleteAllPV(@Yes bit)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  IF (@Yes = 1)\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    DELETE FROM Art\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "    DELETE FROM UpdateInfo WHERE (Typ = 'P' OR Typ = 'O')\r\n";
            def.CommandCreate += "    DELETE FROM DownloadInfo WHERE (Typ = 'P' OR Typ = 'O')\r\n";
            def.CommandCreate += "    DELETE FROM DatendienstInfo WHERE (Typ = 6 OR Typ = 7) --TYP_PV_VOLL, TYP_PV_VOLL\r\n";
            def.CommandCreate += "    \r\n";
            def.CommandCreate += "    --SELECT * FROM DownloadInfo\r\n";
            def.CommandCreate += "    --SELECT * FROM UpdateInfo\r\n";
            def.CommandCreate += "    --SELECT * FROM Datendienstinfo\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteAllPV')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spDeleteAllPV\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spCanDeleteAllCouponandUnternehmen, which answers bit 1 exactly when
            // Position is empty, the same condition under which spDeleteAllCouponandUnternehmen
            // proceeds.
            def.Name = "spCanDeleteAllCouponandUnternehmen";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spCanDeleteAllCouponandUnternehmen\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "  ELSE\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteAllCouponandUnternehmen')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spCanDeleteAllCouponandUnternehmen\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spCanDeleteUnternehmen, which answers 0 when the company is AbwicklerNr in a
            // Beleg, InitiatorNr in a Position, Abwickler or Initiator in a Coupon, or has been
            // exported at least once (ExportZaehler above 0); otherwise it answers 1. Example: a
            // new company that no coupon uses and that spMarkAllStammdatenAsExported never
            // published answers 1.
            def.Name = "spCanDeleteUnternehmen";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spCanDeleteUnternehmen(@UnternehmenNr INT)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  IF (EXISTS(SELECT * FROM Beleg WHERE AbwicklerNr = @UnternehmenNr)\r\n";
            def.CommandCreate += "      OR EXISTS(SELECT * FROM Position WHERE InitiatorNr = @UnternehmenNr)\r\n";
            def.CommandCreate += "      OR EXISTS(SELECT * FROM Coupon WHERE Abwickler = @UnternehmenNr OR Initiator = @UnternehmenNr)\r\n";
            def.CommandCreate += "      OR EXISTS(SELECT * FROM Unternehmen WHERE UnternehmenNr = @UnternehmenNr AND ExportZaehler > 0))\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "  ELSE\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteUnternehmen')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spCanDeleteUnternehmen\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spCanDeleteCoupon. Its only active test is ExportZaehler above 0, so a
            // coupon that was never exported answers 1.
            def.Name = "spCanDeleteCoupon";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spCanDeleteCoupon(@CouponNr INT)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  IF (--EXISTS(SELECT * FROM Beleg WHERE UnternehmenNr = @CouponNr)\r\n";
            def.CommandCreate += "      --OR \r\n";
            def.CommandCreate += "      EXISTS(SELECT * FROM Coupon WHERE CouponNr = @CouponNr AND ExportZaehler > 0))\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "  ELSE\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteCoupon')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spCanDeleteCoupon\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Name here carries schema and brackets, unlike the other entries, while the drop
            // check compares with the bare name, which is the form sys.procedures.name holds. The
            // procedure answers 0 when the user is Sig_Erfasser on any Beleg or appears as
            // BenutzerNr in Protokoll, otherwise 1.
            def.Name = "[dbo].[spCanDeleteBenutzer]";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE [dbo].[spCanDeleteBenutzer](@BenutzerNr INT)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  IF (EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser = @BenutzerNr)\r\n";
            def.CommandCreate += "      OR EXISTS(SELECT * FROM Protokoll WHERE BenutzerNr = @BenutzerNr))\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "  ELSE\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteBenutzer')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spCanDeleteBenutzer\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spUpdate_GetLastUpdate, which returns the newest UpdateInfo row of one type
            // by highest id, applied or not; no matching row gives an empty result. @Typ is a
            // single char, so a longer code is cut to its first character.
            def.Name = "spUpdate_GetLastUpdate";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spUpdate_GetLastUpdate(@Typ char)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  SELECT TOP 1 * FROM UpdateInfo WHERE Typ = @Typ ORDER BY UpdateInfoId DESC\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_GetLastUpdate')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spUpdate_GetLastUpdate\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spUpdate_GetFirstNewUpdate, which returns the oldest row of the type not yet
            // applied. Paired with spUpdate_SetEingespielt, repeated calls step through pending
            // updates in arrival order.
            def.Name = "spUpdate_GetFirstNewUpdate";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spUpdate_GetFirstNewUpdate(@Typ char)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  -- SELECT * FROM UpdateInfo\r\n";
            def.CommandCreate += "  SELECT TOP 1 * FROM UpdateInfo WHERE Typ = @Typ AND Eingespielt = 0 ORDER BY UpdateInfoId ASC\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_GetFirstNewUpdate')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spUpdate_GetFirstNewUpdate\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Marks one row as applied, which removes it from spUpdate_GetFirstNewUpdate's choice;
            // an unknown id changes nothing.
            def.Name = "spUpdate_SetEingespielt";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spUpdate_SetEingespielt(@UpdateInfoId int)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  UPDATE UpdateInfo SET Eingespielt = 1 WHERE UpdateInfoId = @UpdateInfoId\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_SetEingespielt')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spUpdate_SetEingespielt\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spUpdate_InsLastUpdate, which records one file's size, name, modification
            // time, type and ids. Eingespielt is not supplied here.
            def.Name = "spUpdate_InsLastUpdate";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spUpdate_InsLastUpdate(@FileSize bigint, @FileName nvarchar(100), @LastModifiedDate datetime, @Typ char, @FileId nvarchar(100), @FileInfoVersion nvarchar(50))\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  INSERT INTO UpdateInfo(FileSize, [FileName], LastModifiedDate, Typ, FileId, FileInfoVersion)\r\n";
            def.CommandCreate += "                  VALUES(@FileSize, @FileName, @LastModifiedDate, @Typ, @FileId, @FileInfoVersion)\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_InsLastUpdate')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spUpdate_InsLastUpdate\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spGetLastEingespieltenDatendienst, which returns at most the ten newest
            // successful DatendienstInfo rows of types 3 and 4, newest Datum first. These are the
            // same type codes that spDeleteAllCouponandUnternehmen removes.
            def.Name = "spGetLastEingespieltenDatendienst";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spGetLastEingespieltenDatendienst\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  SELECT TOP 10 * FROM DatendienstInfo \r\n";
            def.CommandCreate += "    WHERE (Typ = 3 OR Typ = 4) -- TYP_XML_LIEF, TYP_XML_SM\r\n";
            def.CommandCreate += "      AND Success = 1\r\n";
            def.CommandCreate += "  ORDER BY Datum DESC\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastEingespieltenDatendienst')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spGetLastEingespieltenDatendienst\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spUpdateInfo_GetOldFilesToDelete, which lists UpdateInfo rows that may be
            // deleted. Held back are the newest row of every type, every unapplied row of the two
            // given types, and the newest applied row of each of those two. Example for the Stamm
            // type with ids 1 and 2 applied and 3 unapplied: 3 stays as newest and unapplied, 2 as
            // newest applied, and only 1 is listed.
            def.Name = "spUpdateInfo_GetOldFilesToDelete";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spUpdateInfo_GetOldFilesToDelete(@Typ_PV_Incr char(1), @Typ_Stamm char(1))\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  SELECT * FROM UpdateInfo \r\n";
            def.CommandCreate += "  WHERE UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo GROUP BY Typ)\r\n";
            def.CommandCreate += "    AND UpdateInfoId NOT IN(SELECT UpdateInfoId FROM UpdateInfo WHERE Typ = @Typ_PV_Incr AND Eingespielt = 0) -- keine noch nicht eingespielten inkrementellen Datendienste\r\n";
            // If one of the two types has no applied row, its MAX subquery yields NULL. NOT IN
            // against a list holding NULL is never true, so the whole result is then empty.
            def.CommandCreate += "    AND UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo WHERE Typ = @Typ_PV_Incr AND Eingespielt = 1) -- der letzte inkrementelle eingespielte bleibt auch\r\n";
            def.CommandCreate += "    AND UpdateInfoId NOT IN(SELECT UpdateInfoId FROM UpdateInfo WHERE Typ = @Typ_Stamm AND Eingespielt = 0) -- keine noch nicht eingespielten Datendienste\r\n";
            def.CommandCreate += "    AND UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo WHERE Typ = @Typ_Stamm AND Eingespielt = 1) -- der letzte eingespielte Datendienst bleibt auch\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdateInfo_GetOldFilesToDelete')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spUpdateInfo_GetOldFilesToDelete\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            def.Name = "spUpdate_DeleteUpdateInfo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spUpdate_DeleteUpdateInfo(@UpdateInfoId int)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DELETE FROM UpdateInfo WHERE UpdateInfoId = @UpdateInfoId\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_DeleteUpdateInfo')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spUpdate_DeleteUpdateInfo\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spBackup_GetBackupHistory, which returns one row per user database on the
            // server with its last full backup time, its creation date and the latest off-site
            // copy status from SicherungsstreckeHistory.
            def.Name = "spBackup_GetBackupHistory";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupHistory\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DECLARE @tmpBackup TABLE(DBName nvarchar(255), LastBackup datetime, DBCreateDate datetime)\r\n";
            def.CommandCreate += "  INSERT INTO @tmpBackup(DBName, LastBackup, DBCreateDate)\r\n";
            def.CommandCreate += "  SELECT  \r\n";
            def.CommandCreate += "     --CONVERT(CHAR(100), SERVERPROPERTY('Servername')) AS Server, \r\n";
            // Type 'D' limits msdb's history to full database backups, and MAX per name gives the
            // most recent finish time. The join to sys.databases drops history of databases that
            // no longer exist.
            def.CommandCreate += "     msdb.dbo.backupset.database_name,  \r\n";
            def.CommandCreate += "     MAX(msdb.dbo.backupset.backup_finish_date) AS last_db_backup_date,\r\n";
            def.CommandCreate += "     MAX(msdb.dbo.backupset.database_creation_date) AS DBCreateDate\r\n";
            def.CommandCreate += "  FROM   msdb.dbo.backupmediafamily  \r\n";
            def.CommandCreate += "     INNER JOIN msdb.dbo.backupset ON msdb.dbo.backupmediafamily.media_set_id = msdb.dbo.backupset.media_set_id  \r\n";
            def.CommandCreate += "     INNER JOIN sys.databases ON msdb.dbo.backupset.database_name = sys.databases.name -- Bereits gelöschte Datenbank hier ausfiltern, da diese sonst immer zum Sichern vorgeschlagen werden\r\n";
            def.CommandCreate += "  WHERE  msdb..backupset.type = 'D' \r\n";
            def.CommandCreate += "  GROUP BY \r\n";
            def.CommandCreate += "     msdb.dbo.backupset.database_name  \r\n";
            def.CommandCreate += "  ORDER BY  \r\n";
            def.CommandCreate += "     msdb.dbo.backupset.database_name \r\n";
            def.CommandCreate += "   \r\n";
            // Databases with no full backup are added with a NULL LastBackup, so they appear too.
            def.CommandCreate += "  INSERT INTO @tmpBackup\r\n";
            def.CommandCreate += "  SELECT name, NULL, create_date FROM sys.databases WHERE name NOT IN (SELECT DBName FROM @tmpBackup)\r\n";
            // The underscore is a LIKE wildcard, so any name that ends in 'Upd' with at least one
            // character before it is removed. The four system databases are removed next.
            def.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName LIKE '%_Upd'\r\n";
            def.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName IN ('master', 'model', 'msdb', 'tempdb')\r\n";
            def.CommandCreate += "  SELECT t.*, CopyWhen, CopyStatus FROM \r\n";
            def.CommandCreate += "  (\r\n";
            def.CommandCreate += "    SELECT Status.DBName, Letzter.CopyStatus, Erfolgreich.CopyWhen\r\n";
            def.CommandCreate += "    FROM\r\n";
            // Per database, the highest history number gives the latest copy attempt, and the
            // highest number with CopyStatus 1 gives the latest success. Example: rows 5 (status
            // 1) and 8 (status 0) give CopyStatus 0 from row 8 and CopyWhen from row 5.
            def.CommandCreate += "        (SELECT DBName, \r\n";
            def.CommandCreate += "                MAX(SicherungsstreckeHistoryNr) LetzterSicherungsstreckeHistoryNr, \r\n";
            def.CommandCreate += "                MAX(CASE WHEN CopyStatus = 1 THEN SicherungsstreckeHistoryNr ELSE NULL END) ErfolgreichSicherungsstreckeHistoryNr\r\n";
            def.CommandCreate += "        FROM SicherungsstreckeHistory\r\n";
            def.CommandCreate += "        GROUP BY DBName) Status\r\n";
            def.CommandCreate += "        INNER JOIN SicherungsstreckeHistory Letzter ON Status.LetzterSicherungsstreckeHistoryNr = Letzter.SicherungsstreckeHistoryNr\r\n";
            def.CommandCreate += "        LEFT JOIN SicherungsstreckeHistory Erfolgreich ON Status.ErfolgreichSicherungsstreckeHistoryNr = Erfolgreich.SicherungsstreckeHistoryNr\r\n";
            def.CommandCreate += "  ) x\r\n";
            // The RIGHT JOIN keeps every database from the table variable; databases without copy
            // history get NULL CopyStatus and CopyWhen.
            def.CommandCreate += "  RIGHT JOIN @tmpBackup t\r\n";
            def.CommandCreate += "  ON t.DBName = x.DBName\r\n";
            def.CommandCreate += "  ORDER BY DBName\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupHistory')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupHistory\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spBackup_GetBackupFiles, which lists backup files directly in @Path.
            // xp_dirtree with depth 1 and file flag 1 returns one level with an IsFile column, and
            // a temp table receives its rows through INSERT ... EXEC.
            def.Name = "spBackup_GetBackupFiles";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupFiles(@Path nvarchar(255))\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  CREATE TABLE #FileInfo(ID INT IDENTITY(1,1), Name VARCHAR(200), Depth INT, IsFile BIT)\r\n";
            def.CommandCreate += "  INSERT INTO #FileInfo(Name, depth, IsFile)\r\n";
            def.CommandCreate += "  exec master.dbo.xp_dirtree @Path, 1, 1\r\n";
            // Folders are dropped through IsFile. In the pattern the underscores match any single
            // character, so the files returned contain 'at' with a character on each side and end
            // in '.bak'.
            def.CommandCreate += "  SELECT * FROM #FileInfo WHERE IsFile = 1 AND Name LIKE '%_at_%.bak'\r\n";
            def.CommandCreate += "  DROP TABLE #FileInfo\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupFiles')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupFiles\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spBackup_DeleteBackupFile; xp_delete_file with first argument 0 deletes the
            // backup file at @Path.
            def.Name = "spBackup_DeleteBackupFile";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spBackup_DeleteBackupFile(@Path nvarchar(255))\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  exec master.dbo.xp_delete_file 0, @Path\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_DeleteBackupFile')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spBackup_DeleteBackupFile\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spBackup_ListDrives, which combines two xp_fixeddrives calls into one list
            // with drive letter, type label and free megabytes.
            def.Name = "spBackup_ListDrives";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spBackup_ListDrives\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DECLARE @tmpTable TABLE(drive nvarchar(255), Typ nvarchar(255), MBFree int)\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
            def.CommandCreate += "  exec master.dbo.xp_fixeddrives \r\n";
            def.CommandCreate += "  \r\n";
            // Labels are assigned by filling in NULL Typ after each insert, so the first batch is
            // marked 'Festplatte' before the second insert adds unlabeled rows.
            def.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Festplatte' WHERE Typ IS NULL\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
            def.CommandCreate += "  exec master.dbo.xp_fixeddrives 2 -- Wechseldatenträger\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Wechseldatenträger' WHERE Typ IS NULL\r\n";
            def.CommandCreate += "  \r\n";
            // A drive returned by both calls appears once. MIN picks 'Festplatte' over
            // 'Wechseldatenträger', because F sorts before W, and picks the smaller of the two
            // free-space figures.
            def.CommandCreate += "  SELECT drive, Min(Typ) as Typ, Min(MBFree) as MBFree from @tmpTable GROUP BY drive\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_ListDrives')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spBackup_ListDrives\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spBackup_GetSettings, which returns the backup path, time and generation
            // count along with the off-site copy settings, one row per Parameter row.
            def.Name = "spBackup_GetSettings";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spBackup_GetSettings\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  SELECT BackupPath, BackupTime, BackupGenerations, \r\n";
            def.CommandCreate += "         SicherungsstreckeAktiv,\r\n";
            def.CommandCreate += "         SicherungsstreckePfad,\r\n";
            def.CommandCreate += "         SicherungsstreckeBenutzer,\r\n";
            def.CommandCreate += "         SicherungsstreckeKennwort\r\n";
            def.CommandCreate += "   FROM Parameter\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetSettings')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spBackup_GetSettings\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spSettings_GetURL, which returns the two download URL columns, one row per
            // Parameter row.
            def.Name = "spSettings_GetURL";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spSettings_GetURL\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  SELECT StammURL, PVStammURL FROM Parameter\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSettings_GetURL')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spSettings_GetURL\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spBackup_SetLastLogin, which appends one login with the server time.
            // spBackup_GetLastLogin below returns the time of the row with the highest id, which
            // is the latest insert rather than necessarily the latest time.
            def.Name = "spBackup_SetLastLogin";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spBackup_SetLastLogin(@UserId int)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  INSERT INTO LoginInfo(UserId, LastLoginTime) VALUES(@UserId, getdate())\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_SetLastLogin')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spBackup_SetLastLogin\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            def.Name = "spBackup_GetLastLogin";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spBackup_GetLastLogin\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  SELECT TOP 1 LastLoginTime FROM LoginInfo ORDER BY LoginInfoId DESC\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetLastLogin')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spBackup_GetLastLogin\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            def.Name = "spDeleteDownloadInfo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spDeleteDownloadInfo(@DownloadInfoId int)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  DELETE FROM DownloadInfo WHERE DownloadInfoId = @DownloadInfoId\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteDownloadInfo')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spDeleteDownloadInfo\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spSetLastDownloadInfo, which appends one download check result. Rows are
            // never updated, so the latest state is the row with the highest id.
            def.Name = "spSetLastDownloadInfo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spSetLastDownloadInfo(@Typ char, @FileSize bigint, @FileName nvarchar(100), @LastModifiedDate datetime, @CheckedTime datetime, @ResultText nvarchar(255))\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  INSERT INTO DownloadInfo(Typ, FileSize, FileName, LastModifiedDate, CheckedTime, ResultText)\r\n";
            def.CommandCreate += "  VALUES(@Typ, @FileSize, @FileName, @LastModifiedDate, @CheckedTime, @ResultText)\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSetLastDownloadInfo')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spSetLastDownloadInfo\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            def.Name = "spGetLastDownloadInfo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spGetLastDownloadInfo(@Typ char)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  -- nach 3 Tagen Download erneut versuchen\r\n";
            // Before reading, rows marked 'Downloaded' and checked more than three days ago are
            // deleted for every type. Example: if the newest row of type 'S' is a 'Downloaded' row
            // from four days ago, it is removed, and the result becomes the next older row or
            // nothing, which lets the download be attempted again.
            def.CommandCreate += "  DELETE FROM DownloadInfo WHERE CheckedTime < (dateadd(d, -3, getdate())) AND ResultText = 'Downloaded'\r\n";
            def.CommandCreate += "  SELECT TOP 1 * FROM DownloadInfo WHERE Typ = @Typ ORDER BY DownloadInfoId DESC\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastDownloadInfo')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spGetLastDownloadInfo\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spInsSicherungsstreckeHistory, which records a copy attempt for one
            // database.
            def.Name = "spInsSicherungsstreckeHistory";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spInsSicherungsstreckeHistory(@DBName nvarchar(500), @FromPath nvarchar(500), @ToPath nvarchar(500), @CopyWhen datetime, @CopyStatus int)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            // Earlier pending rows (status 2) of the same database are turned into failures
            // (status 0) before the insert, so when the new row is pending it is the only pending
            // row of that database.
            def.CommandCreate += "  UPDATE SicherungsstreckeHistory SET CopyStatus = 0 WHERE CopyStatus = 2 AND DBName = @DBName --alle vorigen auf Fehler setzen\r\n";
            def.CommandCreate += "  INSERT INTO SicherungsstreckeHistory(DBName, FromPath, ToPath, CopyWhen, CopyStatus)\r\n";
            def.CommandCreate += "       VALUES(@DBName, @FromPath, @ToPath, @CopyWhen, @CopyStatus)\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spInsSicherungsstreckeHistory')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spInsSicherungsstreckeHistory\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spGetSicherungsstreckeToDo, which lists all pending copies (status 2) across
            // databases. spFinishSicherungsstreckeToDo below writes the final status and time for
            // one of them by its number, and spBackup_GetBackupHistory treats status 1 as success.
            def.Name = "spGetSicherungsstreckeToDo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spGetSicherungsstreckeToDo\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  SELECT * FROM SicherungsstreckeHistory WHERE CopyStatus = 2\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetSicherungsstreckeToDo')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spGetSicherungsstreckeToDo\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            def.Name = "spFinishSicherungsstreckeToDo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spFinishSicherungsstreckeToDo(@SicherungsstreckeHistoryNr int, @CopyStatus int, @CopyWhen datetime)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  UPDATE SicherungsstreckeHistory SET CopyStatus = @CopyStatus, CopyWhen = @CopyWhen\r\n";
            def.CommandCreate += "    WHERE SicherungsstreckeHistoryNr = @SicherungsstreckeHistoryNr\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spFinishSicherungsstreckeToDo')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spFinishSicherungsstreckeToDo\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spDoExportChecks, which returns one text row per problem found for a
            // coupon's companies; an empty result means no problem was found.
            def.Name = "spDoExportChecks";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spDoExportChecks(@CouponNr INT, @ExportStatus_ZuDeaktivieren INT, @ExportStatus_Deaktiviert INT, \r\n";
            def.CommandCreate += "                                  @VerrechnungTyp_Mail INT, @VerrechnungTyp_Webservice INT, @VerrechnungTyp_Papier INT, @VerrechnungTyp_Keine INT)\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  \r\n";
            def.CommandCreate += "  --ExportStatus von Abwickler und Initiator darf nicht Deaktiviert oder ZuDeaktivieren sein.\r\n";
            // A UNION takes its column name from the first SELECT, which has no alias, so the
            // result column is unnamed and must be read by position. UNION also removes identical
            // messages.
            def.CommandCreate += "  SELECT \r\n";
            def.CommandCreate += "  'Das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' wird für einen aktiven Coupon referenziert, ist aber deaktiviert.'\r\n";
            // The first check flags an Initiator or Abwickler of the coupon whose status is
            // Deaktiviert or ZuDeaktivieren.
            def.CommandCreate += "           FROM Unternehmen WHERE (   UnternehmenNr IN (SELECT Initiator FROM Coupon WHERE CouponNr = @CouponNr)\r\n";
            def.CommandCreate += "                                   OR UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
            def.CommandCreate += "                              AND (ExportStatus = @ExportStatus_Deaktiviert OR ExportStatus = @ExportStatus_ZuDeaktivieren)\r\n";
            def.CommandCreate += "  UNION                              \r\n";
            def.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt die Mail-Adresse zur Abrechnung per Mail.' as Fehler\r\n";
            def.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
            // Each remaining check applies only to the coupon's Abwickler, and only for the
            // billing type it concerns. Blank or whitespace-only values count as missing because
            // of the trims and Coalesce. Example: VerrechnungTyp Mail with Mail '  ' yields the
            // mail message, and a paper-billing company missing both PLZ and Ort yields two rows.
            def.CommandCreate += "                            AND Coalesce(LTRIM(RTRIM(Mail)), '') = ''      \r\n";
            def.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Mail\r\n";
            def.CommandCreate += "  UNION                              \r\n";
            def.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt die GH-Kennung zur Abrechnung per Webservice.' as Fehler\r\n";
            def.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
            def.CommandCreate += "                            AND Coalesce(LTRIM(RTRIM(Grosshandelskennung)), '') = ''                          \r\n";
            def.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Webservice\r\n";
            def.CommandCreate += "  UNION                              \r\n";
            def.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt die Straße zur Abrechnung mittels Papierbeleg.' as Fehler\r\n";
            def.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
            def.CommandCreate += "                            AND (   Coalesce(LTRIM(RTRIM(Strasse)), '') = '')\r\n";
            def.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Papier\r\n";
            def.CommandCreate += "  UNION                              \r\n";
            def.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt die PLZ zur Abrechnung mittels Papierbeleg.' as Fehler\r\n";
            def.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
            def.CommandCreate += "                            AND (Coalesce(LTRIM(RTRIM(PLZ)), '') = '')\r\n";
            def.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Papier\r\n";
            def.CommandCreate += "  UNION                              \r\n";
            def.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt der Ort zur Abrechnung mittels Papierbeleg.' as Fehler\r\n";
            def.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
            def.CommandCreate += "                            AND (Coalesce(LTRIM(RTRIM(Ort)), '') = '')\r\n";
            def.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Papier\r\n";
            def.CommandCreate += "  UNION                              \r\n";
            def.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt das Land zur Abrechnung mittels Papierbeleg.' as Fehler\r\n";
            def.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
            def.CommandCreate += "                            AND (Coalesce(LTRIM(RTRIM(Land)), '') = '')\r\n";
            def.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Papier\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDoExportChecks')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spDoExportChecks\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spGetNext_Position_JournalNummer, which returns the highest JournalNummer
            // plus 1, or 1 on an empty table. Example: a maximum of 41 gives 42.
            def.Name = "spGetNext_Position_JournalNummer";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spGetNext_Position_JournalNummer\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  SELECT Coalesce(Max(JournalNummer), 0) + 1 as Nummer FROM Position\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetNext_Position_JournalNummer')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spGetNext_Position_JournalNummer\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Same scheme for BelegNummer in Beleg: the maximum plus 1, or 1 when Beleg is empty.
            def.Name = "spGetNext_Beleg_BelegNummer";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spGetNext_Beleg_BelegNummer\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  SELECT Coalesce(Max(BelegNummer), 0) + 1 as Nummer FROM Beleg\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetNext_Beleg_BelegNummer')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spGetNext_Beleg_BelegNummer\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spGetLetzteAbrechnungProCoupon, which returns, per coupon, the latest
            // DatumBis and the Beleg with the highest BelegNr, counting only positions and Belege
            // with Storniert 0.
            def.Name = "spGetLetzteAbrechnungProCoupon";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spGetLetzteAbrechnungProCoupon\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  SELECT x.CouponNr, x.Bezeichnung, \r\n";
            def.CommandCreate += "         Beleg.BelegNr, AbgerechnetBis, Beleg.BelegNummer\r\n";
            def.CommandCreate += "  FROM\r\n";
            def.CommandCreate += "  (\r\n";
            def.CommandCreate += "    SELECT Coupon.CouponNr,\r\n";
            def.CommandCreate += "           Coupon.Bezeichnung,\r\n";
            // Both maxima are taken independently, so the Beleg shown is the highest-numbered one,
            // which need not be the one carrying the latest DatumBis. Example: Beleg 10 with the
            // later DatumBis and Beleg 12 with an earlier one give AbgerechnetBis from 10 and
            // BelegNr 12.
            def.CommandCreate += "           MAX(DatumBis) as AbgerechnetBis,      \r\n";
            def.CommandCreate += "           MAX(Position.BelegNr) as MaxBelegNr\r\n";
            def.CommandCreate += "      FROM Coupon\r\n";
            def.CommandCreate += "      LEFT JOIN Position ON Position.CouponNr = Coupon.CouponNr\r\n";
            def.CommandCreate += "      LEFT JOIN Beleg ON Beleg.BelegNr = Position.BelegNr\r\n";
            def.CommandCreate += "      WHERE Position.Storniert = 0\r\n";
            def.CommandCreate += "        AND Beleg.Storniert = 0\r\n";
            def.CommandCreate += "    GROUP BY Coupon.CouponNr, Coupon.Bezeichnung\r\n";
            def.CommandCreate += "  ) x LEFT JOIN Beleg ON Beleg.BelegNr = x.MaxBelegNr\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLetzteAbrechnungProCoupon')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spGetLetzteAbrechnungProCoupon\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spGetCouponAbrechnungen, which returns one row per qualifying position with
            // its coupon and Beleg. A coupon with three positions on one Beleg yields three
            // identical pairs.
            def.Name = "spGetCouponAbrechnungen";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spGetCouponAbrechnungen\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  SELECT Coupon.CouponNr,\r\n";
            def.CommandCreate += "         --Coupon.Bezeichnung,\r\n";
            def.CommandCreate += "         Position.BelegNr\r\n";
            def.CommandCreate += "    FROM Coupon\r\n";
            def.CommandCreate += "    LEFT JOIN Position ON Position.CouponNr = Coupon.CouponNr\r\n";
            def.CommandCreate += "    LEFT JOIN Beleg ON Beleg.BelegNr = Position.BelegNr\r\n";
            def.CommandCreate += "    WHERE Position.Storniert = 0\r\n";
            def.CommandCreate += "      AND Beleg.Storniert = 0\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetCouponAbrechnungen')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spGetCouponAbrechnungen\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spWawiSynced, which logs the current MX of vwCouponVersion as the synced
            // version. spWawiNeedSync below compares the newest log entry with that value.
            def.Name = "spWawiSynced";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spWawiSynced\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  INSERT INTO CouponSyncLog(SyncedAtVersion)\r\n";
            def.CommandCreate += "  SELECT MX From vwCouponVersion\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spWawiSynced')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spWawiSynced\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            def.Name = "spWawiNeedSync";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spWawiNeedSync\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            // NeedToSync is 0 only when a log entry exists, a Parameter row has WawiTyp 10 or 30,
            // and the newest logged version equals the current MX. Every other case answers 1,
            // including other WawiTyp values. Example: logged 500, current 500 and WawiTyp 10 give
            // 0; a current value of 501 gives 1.
            def.CommandCreate += "  IF EXISTS(SELECT * FROM CouponSyncLog) AND\r\n";
            def.CommandCreate += "     EXISTS(SELECT * FROM Parameter WHERE WawiTyp = 10 OR WawiTyp = 30) AND -- derzeit sind nur DALTATRO und DALTATRO2 möglich\r\n";
            def.CommandCreate += "     (SELECT TOP 1 SyncedAtVersion FROM CouponSyncLog ORDER BY CouponSyncLogId DESC) = (SELECT MX From vwCouponVersion)\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    SELECT CAST(0 as INT) as NeedToSync\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "  ELSE\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    SELECT CAST(1 as INT) as NeedToSync\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spWawiNeedSync')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spWawiNeedSync\r\n";
            lstProcs.Add(def);

            def = new DBDefinition();
            // Creates spArtikelStammNeeded, which answers 1 when any Parameter row has
            // ZentraleInstanz 1, otherwise 0.
            def.Name = "spArtikelStammNeeded";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE PROCEDURE spArtikelStammNeeded\r\n";
            def.CommandCreate += "AS\r\n";
            def.CommandCreate += "BEGIN\r\n";
            def.CommandCreate += "  IF EXISTS(SELECT * FROM Parameter P WHERE P.ZentraleInstanz = 1)\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    SELECT CAST(1 as INT) as ArtikelStammNeeded\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "  ELSE\r\n";
            def.CommandCreate += "  BEGIN\r\n";
            def.CommandCreate += "    SELECT CAST(0 as INT) as ArtikelStammNeeded\r\n";
            def.CommandCreate += "  END\r\n";
            def.CommandCreate += "END\r\n";
            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spArtikelStammNeeded')\r\n";
            def.CommandDrop += "  DROP PROCEDURE spArtikelStammNeeded\r\n";
            lstProcs.Add(def);
        }
    }
}
