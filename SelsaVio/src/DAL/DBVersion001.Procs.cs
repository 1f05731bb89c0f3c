/*
 * Builds the SQL Server stored procedures of this schema version as data and runs no SQL itself.
 * InitProcs makes one DBDefinition per procedure, fills its Name, its CREATE script in
 * CommandCreate and a DROP script in CommandDrop that first checks sys.procedures, and appends it
 * to the class's lstProcs list. Several procedures call others by name: scan insertion refreshes
 * client heartbeats, re-enabling the checks rebuilds the changeset row, and upload and client
 * leases share cleanup routines. Renaming any procedure therefore means updating every script that
 * calls it. The procedures cover scan queues, client and upload leases, consistency checks,
 * master-data export, the document database, updates, backups and number generation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SelsaVio.DAL
{
    public partial class DBVersion001 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Builds every procedure definition in a fixed sequence and appends each one to lstProcs.
        /// Nothing here clears the list or checks for an existing entry with the same Name, so each
        /// call of InitProcs appends the complete set again. Some procedures appear before the ones
        /// they call, for example spInsTemporaryScan before spClientAliveSystem_Alive. SQL Server
        /// accepts a CREATE PROCEDURE that calls a procedure not yet present and resolves that name
        /// only when the call runs.
        /// </summary>
        public void InitProcs()
        {
            // newProc is reused for every block, but each block assigns a fresh DBDefinition
            // before setting its fields. The objects already added to lstProcs are therefore never
            // changed by later blocks. Keep the new DBDefinition() line at the top of any block
            // you add, or the new block would overwrite the previous entry.
            DBDefinition newProc = null;
            newProc = new DBDefinition();
            // Name identifies the entry in lstProcs. It normally matches the procedure name inside
            // CommandCreate and the name checked by CommandDrop.
            newProc.Name = "UpdateGesamtBezeichnung";
            newProc.CommandCreate = "";
            // Every script line ends with \r\n, and these line breaks matter. Many lines carry
            // T-SQL -- comments, which run to the end of the line, so removing one \r\n would turn
            // the next statement into comment text. For example, the header comment on the next
            // line would swallow the DECLARE if the two shared a line.
            newProc.CommandCreate += "CREATE PROCEDURE UpdateGesamtBezeichnung(@StaerkeStueckNr INT, @Bezeichnung VARCHAR(100), @StaerkeAngabe VARCHAR(100), @HatStueckZahl BIT, @StueckZahl INT, @Einheit VARCHAR(50))\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "    -- Aktualisiert Gesamtbezeichnung bestehend aus Bezeichnung, Staerke, Stueckzahl, Einheit\r\n";
            newProc.CommandCreate += "    DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            newProc.CommandCreate += "    SET @GesamtBezeichnung = @Bezeichnung\r\n";
            // The name is built in stages. With @Bezeichnung 'Tablette', @StaerkeAngabe '  5 mg',
            // @HatStueckZahl 1, @StueckZahl 20 and @Einheit 'Stk', the result is 'Tablette 5 mg -
            // 20 Stk', and LTRIM removes the leading blanks of the strength. The piece-count part
            // is nested inside this IF. So if the strength is NULL or exactly '0', the count is
            // skipped as well and the row gets just @Bezeichnung.
            newProc.CommandCreate += "    IF @StaerkeAngabe IS NOT NULL AND @StaerkeAngabe <> '0'\r\n";
            newProc.CommandCreate += "    BEGIN \r\n";
            newProc.CommandCreate += "        SET @GesamtBezeichnung += ' ' + LTRIM(@StaerkeAngabe)\r\n";
            newProc.CommandCreate += "        IF @HatStueckZahl = 1 AND @StueckZahl IS NOT NULL\r\n";
            newProc.CommandCreate += "            SET @GesamtBezeichnung += ' - ' + CAST(@StueckZahl AS VARCHAR(10)) + ' ' + @Einheit\r\n";
            newProc.CommandCreate += "    END\r\n";
            // Only the one StaerkeStueck row with the given number is written. An unknown
            // @StaerkeStueckNr updates nothing and raises no error.
            newProc.CommandCreate += "    UPDATE StaerkeStueck SET GesamtBezeichnung = @GesamtBezeichnung WHERE StaerkeStueckNr = @StaerkeStueckNr\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            // Every drop script checks sys.procedures first, so running it when the procedure is
            // absent does nothing instead of failing. sys.procedures lists only the current
            // database, so the check and the DROP refer to the same database the script runs in.
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'UpdateGesamtBezeichnung')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE UpdateGesamtBezeichnung\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spGetJournalCS--";
            newProc.CommandCreate = "";
            // T-SQL treats everything after -- on a line as a comment. This CREATE line therefore
            // defines a procedure named spGetJournalCS with no parameter list, and that is the
            // name the drop script below checks and removes.
            newProc.CommandCreate += "CREATE PROCEDURE spGetJournalCS--(@Jahr INT)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  IF NOT EXISTS(SELECT * FROM ChangesetInformation)-- WHERE Jahr = @Jahr)\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            // An empty ChangesetInformation table yields the single string 'Empty'. So the caller
            // gets one result set with one column on both paths.
            newProc.CommandCreate += "    SELECT 'Empty'\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "  ELSE\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            // Otherwise each row becomes one string of the form count__sum. After
            // spUpdateChangesetInformation the table holds one row. With PositionsCount 120,
            // PosLastChanged 5000 and BelegLastChanged 4000 the result is '120__9000'. The string
            // changes when positions are added or removed or when a newer change stamp appears on
            // a position or a Beleg. Comparing two readings shows whether anything moved.
            newProc.CommandCreate += "    SELECT cast(PositionsCount as varchar(20)) + '__' \r\n";
            newProc.CommandCreate += "    + cast((PosLastChanged + BelegLastChanged) as varchar(20)) as Col1 \r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "    FROM ChangesetInformation --WHERE Jahr = @Jahr\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetJournalCS')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spGetJournalCS\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spGetProtokollCS";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spGetProtokollCS\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  DECLARE @ProtokollNr INT\r\n";
            // TOP 1 with a descending order assigns the highest ProtokollNr. On an empty table the
            // SELECT assigns nothing, so @ProtokollNr keeps its initial NULL and the 'empty'
            // branch runs.
            newProc.CommandCreate += "  SELECT TOP 1 @ProtokollNr = ProtokollNr FROM Protokoll ORDER BY ProtokollNr DESC\r\n";
            newProc.CommandCreate += "  IF @ProtokollNr IS NULL\r\n";
            newProc.CommandCreate += "    SELECT 'empty' as Result\r\n";
            newProc.CommandCreate += "  ELSE\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            // The marker joins the row count and the highest number. With 42 rows and highest
            // ProtokollNr 57 the result is '42__57'. Adding a row raises both parts, and deleting
            // any row lowers the count, so either change shows in the string.
            newProc.CommandCreate += "    SELECT cast(COUNT(*) as nvarchar(20)) + '__' + cast(@ProtokollNr as nvarchar(20)) as Result FROM Protokoll\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetProtokollCS')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spGetProtokollCS\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spReOrderQueue";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spReOrderQueue\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  DECLARE @iQueue INT\r\n";
            newProc.CommandCreate += "  SET @iQueue = 0\r\n";
            newProc.CommandCreate += "    \r\n";
            // Queues 0 through 7 are renumbered one after another, each with its own UPDATE. Scans
            // with a QueueId outside that range are never touched by this procedure.
            newProc.CommandCreate += "  WHILE(@iQueue < 8) -- 0-6 Belege, 7 = Benutzer\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            // Within one queue, only unclaimed scans (ClientAliveSystemId NULL) get new values, in
            // steps of 10 starting at 10. Scans held by a client keep their SortOrderId unchanged.
            newProc.CommandCreate += "    UPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            newProc.CommandCreate += "    FROM\r\n";
            newProc.CommandCreate += "    (\r\n";
            newProc.CommandCreate += "      SELECT TemporaryScanId, \r\n";
            newProc.CommandCreate += "             SortOrderID, \r\n";
            // The CASE puts ordinary values first, then the marker 0, then values at or below
            // -50000; ties break on SortOrderId, then TemporaryScanId. Example for one queue:
            // SortOrderIds 30, 0, -60000, 15 and -5 are ordered -5, 15, 30, 0, -60000 and receive
            // 10, 20, 30, 40, 50. After a run, no unclaimed scan keeps 0 or a value at or below
            // -50000. Those two groups therefore only exist between reorders.
            newProc.CommandCreate += "             ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            newProc.CommandCreate += "      FROM TemporaryScan \r\n";
            newProc.CommandCreate += "      WHERE QueueId = @iQueue \r\n";
            newProc.CommandCreate += "        AND ClientAliveSystemId IS NULL\r\n";
            newProc.CommandCreate += "    )x\r\n";
            newProc.CommandCreate += "    WHERE\r\n";
            // The join on TemporaryScanId ties each updated row to its own row number from the
            // derived table. Only rows that appear in that table, the unclaimed scans of the
            // current queue, are updated.
            newProc.CommandCreate += "    x.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            newProc.CommandCreate += "    \r\n";
            // @iQueue advances after each UPDATE, and the loop ends once it reaches 8.
            newProc.CommandCreate += "    SET @iQueue = @iQueue + 1\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spReOrderQueue')\r\n";
            newProc.CommandDrop += "DROP PROCEDURE spReOrderQueue\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spFillDatendienstId";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spFillDatendienstId\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  UPDATE Coupon\r\n";
            // newid() in an UPDATE is evaluated per row, so each row gets its own GUID. Rows that
            // already have a DatendienstGuid are left alone. A second run therefore changes
            // nothing unless rows with a NULL GUID have appeared since.
            newProc.CommandCreate += "    SET Coupon.DatendienstGuid = newid()\r\n";
            newProc.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            newProc.CommandCreate += "  UPDATE CouponInhalt\r\n";
            newProc.CommandCreate += "    SET CouponInhalt.DatendienstGuid = newid()\r\n";
            newProc.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            newProc.CommandCreate += "  UPDATE CouponCode\r\n";
            newProc.CommandCreate += "    SET CouponCode.DatendienstGuid = newid()\r\n";
            newProc.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            newProc.CommandCreate += "    \r\n";
            // Unternehmen and UnternehmenAP are filled the same way.
            // spFillDatendienstIdUnternehmen below repeats only the Unternehmen step.
            newProc.CommandCreate += "  UPDATE Unternehmen\r\n";
            newProc.CommandCreate += "    SET Unternehmen.DatendienstGuid = newid()\r\n";
            newProc.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "  UPDATE UnternehmenAP\r\n";
            newProc.CommandCreate += "    SET UnternehmenAP.DatendienstGuid = newid()\r\n";
            newProc.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstId')\r\n";
            newProc.CommandDrop += "DROP PROCEDURE spFillDatendienstId\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spKorrigiereStaerkeNr";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spKorrigiereStaerkeNr\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // The table variable maps each distinct (CouponNr, Staerke) pair to a new StaerkeNr.
            // All numbers are computed before any StaerkeStueck row changes, so the UPDATE never
            // reads numbers it has just written.
            newProc.CommandCreate += "  DECLARE @tmpTable TABLE(CouponNr int, Staerke nvarchar(50), NewStaerkeNr int)\r\n";
            newProc.CommandCreate += "  INSERT INTO @tmpTable \r\n";
            newProc.CommandCreate += "  SELECT CouponNr, Staerke, \r\n";
            // Numbers restart at 1 for each coupon and follow the strength text, ordered first by
            // length, then alphabetically. Example for one coupon with '10 mg', '5 mg' and '100
            // mg': '5 mg' (4 characters) gets 1, '10 mg' gets 2 and '100 mg' gets 3. A plain
            // alphabetical order would put '10 mg' before '5 mg'. GROUP BY collapses duplicate
            // strengths, so rows sharing a strength share a number.
            newProc.CommandCreate += "       ROW_NUMBER() OVER (PARTITION BY CouponNr ORDER BY CouponNr, LEN(Staerke), Staerke) as NewStaerkeNr\r\n";
            newProc.CommandCreate += "       FROM StaerkeStueck \r\n";
            newProc.CommandCreate += "       GROUP BY CouponNr, LEN(Staerke), Staerke\r\n";
            newProc.CommandCreate += "  UPDATE StaerkeStueck \r\n";
            newProc.CommandCreate += "  SET StaerkeNr = (SELECT NewStaerkeNr FROM @tmpTable T \r\n";
            newProc.CommandCreate += "                          WHERE T.CouponNr = StaerkeStueck.CouponNr \r\n";
            // NULL never equals NULL in T-SQL, so the extra IS NULL pair lets rows without a
            // strength find their group. GROUP BY puts all NULL strengths of a coupon into one
            // group, and since NULL sorts first in an ascending order, that group gets number 1.
            // The UPDATE has no WHERE, so every StaerkeStueck row is rewritten.
            newProc.CommandCreate += "                            AND (T.Staerke = StaerkeStueck.Staerke OR (T.Staerke IS NULL AND StaerkeStueck.Staerke IS NULL)))\r\n";
            newProc.CommandCreate += "                            \r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spKorrigiereStaerkeNr')\r\n";
            newProc.CommandDrop += "DROP PROCEDURE spKorrigiereStaerkeNr\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spFillDatendienstIdUnternehmen";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spFillDatendienstIdUnternehmen\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  UPDATE Unternehmen\r\n";
            // A GUID is set only on Unternehmen rows that have none. The same step also runs
            // inside spFillDatendienstId.
            newProc.CommandCreate += "  SET Unternehmen.DatendienstGuid = newid()\r\n";
            newProc.CommandCreate += "  WHERE DatendienstGuid IS NULL\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstIdUnternehmen')\r\n";
            newProc.CommandDrop += "DROP PROCEDURE spFillDatendienstIdUnternehmen\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spMarkAllStammdatenAsExported";
            newProc.CommandCreate = "";
            // The status codes arrive as parameters, so their numeric values live with the caller
            // and this procedure only moves rows between the codes it is given. Each UPDATE
            // compares BisAbrechnung with GETDATE() as evaluated in that statement. A coupon whose
            // BisAbrechnung is NULL matches neither < nor >, so it keeps its status in every
            // date-based step.
            newProc.CommandCreate += "CREATE PROCEDURE spMarkAllStammdatenAsExported(@ExportStatus_Neu int,\r\n";
            newProc.CommandCreate += "                                               @ExportStatus_Online int, \r\n";
            newProc.CommandCreate += "                                               @ExportStatus_Geaendert int,\r\n";
            newProc.CommandCreate += "                                               @ExportStatus_Abgelaufen int,\r\n";
            newProc.CommandCreate += "                                               @ExportStatus_AbgelaufenG int,\r\n";
            newProc.CommandCreate += "                                               @ExportStatus_Deaktiviert int,\r\n";
            newProc.CommandCreate += "                                               @ExportStatus_ZuDeaktivieren int)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  -- Online -> Abgelaufen\r\n";
            newProc.CommandCreate += "  UPDATE Coupon SET /*ExportZaehler = ExportZaehler + 1,*/ ExportStatus = @ExportStatus_Abgelaufen \r\n";
            newProc.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Online) AND BisAbrechnung < GETDATE()\r\n";
            newProc.CommandCreate += "   \r\n";
            newProc.CommandCreate += "  -- Neu, Geändert -> AbgelaufenG\r\n";
            // This step uses < and the Online step below uses >, so the two date conditions
            // exclude each other. A Neu or Geaendert coupon therefore takes at most one of the two
            // paths.
            newProc.CommandCreate += "  UPDATE Coupon SET /*ExportZaehler = ExportZaehler + 1,*/ ExportStatus = @ExportStatus_AbgelaufenG \r\n";
            newProc.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung < GETDATE()\r\n";
            newProc.CommandCreate += "   \r\n";
            newProc.CommandCreate += "  -- Neu, Geändert -> Online\r\n";
            // Neu or Geaendert coupons whose billing end is still ahead go online and have
            // ExportZaehler incremented. Example: a coupon with ExportZaehler 0 and a future
            // BisAbrechnung ends with the Online code and ExportZaehler 1. From then on,
            // spCanDeleteCoupon returns 0 for it.
            newProc.CommandCreate += "  UPDATE Coupon SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Online \r\n";
            newProc.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung > GETDATE()\r\n";
            newProc.CommandCreate += "   \r\n";
            newProc.CommandCreate += "  -- Neu, Geändert -> AbgelaufenG\r\n";
            newProc.CommandCreate += "  UPDATE Coupon SET /*ExportZaehler = ExportZaehler + 1, */ ExportStatus = @ExportStatus_AbgelaufenG\r\n";
            newProc.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung < GETDATE()\r\n";
            newProc.CommandCreate += "   \r\n";
            newProc.CommandCreate += "  -- ZuDeaktivieren -> Deaktiviert\r\n";
            // Coupons waiting for deactivation switch to Deaktiviert regardless of date, again
            // with ExportZaehler incremented.
            newProc.CommandCreate += "  UPDATE Coupon SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Deaktiviert \r\n";
            newProc.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_ZuDeaktivieren)\r\n";
            newProc.CommandCreate += "  \r\n";
            // Unternehmen rows have no date check. Every Neu or Geaendert row goes online and
            // every ZuDeaktivieren row becomes Deaktiviert, each with ExportZaehler incremented.
            // spCanDeleteUnternehmen later treats that counter as a reason to refuse deletion.
            newProc.CommandCreate += "  UPDATE Unternehmen SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Online WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert)\r\n";
            newProc.CommandCreate += "  UPDATE Unternehmen SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Deaktiviert WHERE ExportStatus IN(@ExportStatus_ZuDeaktivieren)\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spMarkAllStammdatenAsExported')\r\n";
            newProc.CommandDrop += "DROP PROCEDURE spMarkAllStammdatenAsExported\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spInsTemporaryScan";
            newProc.CommandCreate = "";
            // Inserts one scan with its image in three resolutions plus the barcode fields read
            // from it. A non-NULL @ClientAliveSystemId stores the scan as already held by that
            // client. spReOrderQueue and spDeleteTemporaryDocumentQueue then skip it until
            // spActivateDokumentsWithClientAliveSystemId releases it.
            newProc.CommandCreate += "CREATE PROCEDURE spInsTemporaryScan(@SortOrderId int, @QueueId int, @ClientAliveSystemId bigint, @Typ nvarchar(10), @ImageBytes varbinary(max), @ImageBytesLowRes varbinary(max), @ImageBytesHighRes varbinary(max), @SVNr nvarchar(50), @RezeptNr nvarchar(50), @SGVignetteNr nvarchar(50), @NAR nvarchar(50), @HERNAR nvarchar(50), @Rotation int)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // SET NOCOUNT ON suppresses the row-count message of the INSERT. The caller therefore
            // receives the identity result set first rather than a count.
            newProc.CommandCreate += "  SET NOCOUNT ON\r\n";
            newProc.CommandCreate += "  INSERT INTO TemporaryScan(SortOrderId, QueueId, ClientAliveSystemId, Typ, ImageBytes, ImageBytesLowRes, ImageBytesHighRes, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR, Rotation) \r\n";
            newProc.CommandCreate += "             VALUES(@SortOrderId, @QueueId, @ClientAliveSystemId, @Typ, @ImageBytes, @ImageBytesLowRes, @ImageBytesHighRes, @SVNr, @RezeptNr, @SGVignetteNr, @NAR, @HERNAR, @Rotation)\r\n";
            newProc.CommandCreate += "  --SELECT IDENT_CURRENT('TemporaryScan')\r\n";
            newProc.CommandCreate += "  \r\n";
            // SCOPE_IDENTITY is selected before the nested exec, so the new TemporaryScan id is
            // the first result set the caller reads.
            newProc.CommandCreate += "  SELECT SCOPE_IDENTITY() \r\n";
            newProc.CommandCreate += "  \r\n";
            // SCOPE_IDENTITY() returns a numeric(38,0) value, so the caller receives a decimal;
            // spGetUmbuchungTransaction, by contrast, casts to INT. When a client id is given, its
            // heartbeat is refreshed through spClientAliveSystem_Alive. That call also runs the
            // client cleanup and returns a second result set holding the client row.
            newProc.CommandCreate += "  IF (@ClientAliveSystemId IS NOT NULL)\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    exec spClientAliveSystem_Alive @ClientAliveSystemId\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsTemporaryScan')\r\n";
            newProc.CommandDrop += "DROP PROCEDURE spInsTemporaryScan\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spDeleteTemporaryDocumentQueue";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spDeleteTemporaryDocumentQueue(@QueueId int)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  SET NOCOUNT ON\r\n";
            // Clears a whole queue, but only its unclaimed scans. Scans that a client currently
            // holds survive and stay in the queue.
            newProc.CommandCreate += "  DELETE FROM TemporaryScan WHERE QueueId = @QueueId AND ClientAliveSystemId IS NULL\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteTemporaryDocumentQueue')\r\n";
            newProc.CommandDrop += "DROP PROCEDURE spDeleteTemporaryDocumentQueue\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spClearDokumentsWithClientAliveSystemId";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spClearDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  SET NOCOUNT ON\r\n";
            // Removes every scan held by the given client, in any queue.
            // spActivateDokumentsWithClientAliveSystemId is the counterpart that keeps them.
            newProc.CommandCreate += "  DELETE FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearDokumentsWithClientAliveSystemId')\r\n";
            newProc.CommandDrop += "DROP PROCEDURE spClearDokumentsWithClientAliveSystemId\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spActivateDokumentsWithClientAliveSystemId";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spActivateDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  SET NOCOUNT ON\r\n";
            // Releases every scan held by the client back into its queue. SortOrderId stays as it
            // was, so each scan returns to its earlier position, and spReOrderQueue includes it
            // again on its next run.
            newProc.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spActivateDokumentsWithClientAliveSystemId')\r\n";
            newProc.CommandDrop += "DROP PROCEDURE spActivateDokumentsWithClientAliveSystemId\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spCheckConsistencyBeleg";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spCheckConsistencyBeleg\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  DECLARE @AllOk BIT\r\n";
            newProc.CommandCreate += "  SET @AllOk = 1\r\n";
            // Each check raises its own error at severity 16. An error of that severity does not
            // end the procedure, so the second check still runs and both messages can reach the
            // caller from one call.
            newProc.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser IS NULL))\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfasser!', 16, 2)\r\n";
            newProc.CommandCreate += "    SET @AllOk = 0\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser_Datum IS NULL))\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
            newProc.CommandCreate += "    SET @AllOk = 0\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyBeleg')\r\n";
            newProc.CommandDrop += "DROP PROCEDURE spCheckConsistencyBeleg\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spCheckConsistencyPosition";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spCheckConsistencyPosition\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  DECLARE @AllOk BIT\r\n";
            newProc.CommandCreate += "  SET @AllOk = 1\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  DECLARE @PositionCountAll INT\r\n";
            newProc.CommandCreate += "  DECLARE @PositionCountDIST INT\r\n";
            // The first query counts all non-zero journal numbers, the second only the distinct
            // ones, and any difference means duplicates. Example: JournalNummer values 1, 2, 2 and
            // 0 give 3 and 2, so the error is raised. Zero is excluded from both counts, so any
            // number of rows with 0 never triggers it.
            newProc.CommandCreate += "  SELECT @PositionCountAll = COUNT(*) FROM (SELECT JournalNummer FROM Position WHERE JournalNummer <> 0) xAll \r\n";
            newProc.CommandCreate += "  SELECT @PositionCountDIST = COUNT(*) FROM (SELECT DISTINCT JournalNummer FROM Position WHERE JournalNummer <> 0) xDist\r\n";
            newProc.CommandCreate += "  IF (@PositionCountAll != @PositionCountDIST AND @PositionCountAll IS NOT NULL AND @PositionCountDIST IS NOT NULL)\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Journalnummern sind nicht eindeutig!', 16, 2)\r\n";
            newProc.CommandCreate += "    SET @AllOk = 0\r\n";
            newProc.CommandCreate += "  END\r\n";
            // These signature checks match those of spCheckConsistencyBeleg, applied to Position.
            // As there, each failing check raises its own error and the procedure keeps going.
            newProc.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser IS NULL))\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfasser!', 16, 2)\r\n";
            newProc.CommandCreate += "    SET @AllOk = 0\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser_Datum IS NULL))\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
            newProc.CommandCreate += "    SET @AllOk = 0\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyPosition')\r\n";
            newProc.CommandDrop += "DROP PROCEDURE spCheckConsistencyPosition\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spTempDisableConsistencyCheck";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spTempDisableConsistencyCheck\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // TemporaryCheckDisable serves as a flag table. This procedure adds a row with value 1
            // on each call, and spTempReEnableConsistencyCheck and spUpdateChangesetInformation
            // each delete all rows at once. Two disable calls therefore leave two rows, and a
            // single re-enable clears both.
            newProc.CommandCreate += "  INSERT INTO TemporaryCheckDisable VALUES(1)\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempDisableConsistencyCheck')\r\n";
            newProc.CommandDrop += "DROP PROCEDURE spTempDisableConsistencyCheck\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spTempReEnableConsistencyCheck";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spTempReEnableConsistencyCheck\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  DECLARE @bAllOk BIT\r\n";
            newProc.CommandCreate += "  SET @bAllOk = 1\r\n";
            newProc.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            // INSERT ... EXEC stores whatever result set the called procedure returns in the table
            // variable. The following IF then reads that stored value.
            newProc.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
            newProc.CommandCreate += "  \r\n";
            // The subquery is compared as a single value. With no rows it yields NULL, so the
            // comparison is not true and the branch is skipped. With more than one row it raises
            // an error.
            newProc.CommandCreate += "  IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    SET @bAllOk = 0\r\n";
            // This procedure begins no transaction of its own, so ROLLBACK undoes the transaction
            // the caller has open, including the DELETE of the flag rows above. With no
            // transaction open, the ROLLBACK itself raises an error. @bAllOk is cleared so that
            // spUpdateChangesetInformation is skipped at the end.
            newProc.CommandCreate += "    ROLLBACK\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            newProc.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    SET @bAllOk = 0\r\n";
            newProc.CommandCreate += "    ROLLBACK\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "  \r\n";
            // spUpdateChangesetInformation runs only while @bAllOk is still 1. It clears the flag
            // and runs both checks once more before rebuilding the changeset row.
            newProc.CommandCreate += "  IF(@bAllOk = 1)\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    exec spUpdateChangesetInformation\t\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempReEnableConsistencyCheck')\r\n";
            newProc.CommandDrop += "DROP PROCEDURE spTempReEnableConsistencyCheck\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spUpdateChangesetInformation";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spUpdateChangesetInformation\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // This procedure also clears the disable flag first. It then runs both consistency
            // checks, whose errors go straight to the caller, and only afterwards rebuilds
            // ChangesetInformation.
            newProc.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
            newProc.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
            newProc.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
            newProc.CommandCreate += "  \r\n";
            // The table is emptied and refilled with one zero row so that the following UPDATE
            // always has exactly one target row. An UPDATE alone would do nothing on an empty
            // table.
            newProc.CommandCreate += "  DELETE FROM ChangesetInformation\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  INSERT INTO ChangesetInformation(PosLastChanged, BelegLastChanged, PositionsCount)\r\n";
            newProc.CommandCreate += "  SELECT 0, 0, 0\r\n";
            newProc.CommandCreate += "  UPDATE ChangesetInformation\r\n";
            newProc.CommandCreate += "  SET ChangesetInformation.PosLastChanged = LastChangedPosition,\r\n";
            newProc.CommandCreate += "    ChangesetInformation.BelegLastChanged = LastChangedBeleg,\r\n";
            newProc.CommandCreate += "    ChangesetInformation.PositionsCount = PosCount\r\n";
            newProc.CommandCreate += "  FROM\r\n";
            newProc.CommandCreate += "  (\r\n";
            newProc.CommandCreate += "    SELECT --Beleg.Jahr, \r\n";
            // The aggregate has no GROUP BY, so it always yields one row, even when no positions
            // exist, and Coalesce turns those NULLs into 0. LastChanged is cast to bigint so the
            // values can be stored and added as numbers. Example: highest Position.LastChanged
            // 5000, highest Beleg.LastChanged 4000 and 120 joined rows are stored as 5000, 4000
            // and 120, which spGetJournalCS reports as '120__9000'. Only positions with a matching
            // Beleg are counted.
            newProc.CommandCreate += "             cast(Coalesce(Max(Position.LastChanged),0) as bigint) as LastChangedPosition,\r\n";
            newProc.CommandCreate += "             cast(Coalesce(Max(Beleg.LastChanged),0) as bigint) as LastChangedBeleg,\r\n";
            newProc.CommandCreate += "             Coalesce(Count(Beleg.LastChanged),0) as PosCount  \r\n";
            newProc.CommandCreate += "    FROM Position \r\n";
            newProc.CommandCreate += "    INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr\r\n";
            newProc.CommandCreate += "    --GROUP BY Beleg.Jahr\r\n";
            newProc.CommandCreate += "  ) x\r\n";
            newProc.CommandCreate += "  --WHERE x.Jahr = ChangesetInformation.Jahr\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateChangesetInformation')\r\n";
            newProc.CommandDrop += "DROP PROCEDURE spUpdateChangesetInformation\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spDoReorganisation";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spDoReorganisation(@Jahr int)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  DECLARE @Dummy int\r\n";
            newProc.CommandCreate += "  --Zu löschende Informationen\r\n";
            newProc.CommandCreate += "  --Abschluss -> OK\r\n";
            newProc.CommandCreate += "  --Beleg -> OK\r\n";
            newProc.CommandCreate += "  --BelegConf -> OK\r\n";
            newProc.CommandCreate += "  --BelegConfPosition -> OK\r\n";
            newProc.CommandCreate += "  --BelegOrigPosition -> OK\r\n";
            newProc.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht\r\n";
            newProc.CommandCreate += "  --Dokument -> OK\r\n";
            newProc.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
            newProc.CommandCreate += "  --Position -> OK\r\n";
            newProc.CommandCreate += "  --Protokoll -> OK\r\n";
            newProc.CommandCreate += "  --IF EXISTS(SELECT * FROM Beleg WHERE Jahr = @Jahr + 1 AND IstEBBeleg = 1)\r\n";
            newProc.CommandCreate += "  --BEGIN\r\n";
            newProc.CommandCreate += "  --  DECLARE @Datum0501 datetime\r\n";
            newProc.CommandCreate += "  --  SET @Datum0501 = cast(('05.01.'+cast((@Jahr + 1) as varchar(4)) + ' 00:00') as datetime)\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "  --  DECLARE @tmpLagerstandVorher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "  --  INSERT INTO @tmpLagerstandVorher\r\n";
            newProc.CommandCreate += "  --  exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  --  --Alle zur Sicherheit zurücksetzen\r\n";
            newProc.CommandCreate += "  --  UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            newProc.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            newProc.CommandCreate += "  --  UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            newProc.CommandCreate += "  --  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            newProc.CommandCreate += "  --  --Reorganisation bis zum Jahr @Jahr durchführen ... z.B.: 31.12.2008 -> alles <= 31.12.2008 löschen\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  --  --Abschlüsse zum Löschen markieren\r\n";
            newProc.CommandCreate += "  --  UPDATE Abschluss SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "  --  --Positionen und Belege zum Löschen markieren\r\n";
            newProc.CommandCreate += "  --  UPDATE Position SET ReorgFlag = 1 WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND Jahr <= @Jahr)\r\n";
            newProc.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "  --  --Referenz in Beleg-Rückbestätigungsinformationen löschen\r\n";
            newProc.CommandCreate += "  --  UPDATE BelegConf SET BelegNr = NULL WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = BelegConf.BelegNr AND ReorgFlag = 1)\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "  --  --Dokumenteinträge zum Löschen markieren\r\n";
            newProc.CommandCreate += "  --  UPDATE Dokument SET ReorgFlag = 1 \r\n";
            newProc.CommandCreate += "  --  WHERE EXISTS(SELECT * FROM DokumentZuordnung WHERE Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr \r\n";
            newProc.CommandCreate += "  --                                                   AND EXISTS(SELECT * FROM Beleg \r\n";
            newProc.CommandCreate += "  --                                                                      WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
            newProc.CommandCreate += "  --                                                                        AND ReorgFlag = 1\r\n";
            newProc.CommandCreate += "  --                                                              )\r\n";
            newProc.CommandCreate += "  --                 )\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "  --  --Dokumenteinträge löschen\r\n";
            newProc.CommandCreate += "  --  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
            newProc.CommandCreate += "                   \r\n";
            newProc.CommandCreate += "  --  --Dokumentzuordnungen löschen\r\n";
            newProc.CommandCreate += "  --  DELETE FROM DokumentZuordnung WHERE EXISTS(SELECT * FROM Beleg \r\n";
            newProc.CommandCreate += "  --                              WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
            newProc.CommandCreate += "  --                              AND ReorgFlag = 1\r\n";
            newProc.CommandCreate += "  --                         )\r\n";
            newProc.CommandCreate += "  --  --Positionen, Belege, Abschlüsse löschen\r\n";
            newProc.CommandCreate += "  --  UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            newProc.CommandCreate += "  --  UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
            newProc.CommandCreate += "  --  UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
            newProc.CommandCreate += "  --  UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "  --  --Setze KorrigiertVon auf NULL für alle Belege, für die noch ein Korrekturbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
            newProc.CommandCreate += "  --  -- Fall Altdaten: Reorg = 2012 OrignalBeleg: Ein = 2012 Beleg: KorrEin = 2013 ('Normal'-Fall)\r\n";
            newProc.CommandCreate += "  --  DECLARE @tmpTable TABLE(BelegNr int)\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "  --  INSERT INTO @tmpTable\r\n";
            newProc.CommandCreate += "  --  SELECT BelegNr FROM Beleg WHERE Korrigiert IS NOT NULL AND ReorgFlag = 0 AND EXISTS(SELECT * FROM Beleg AS OriginalBeleg WHERE Beleg.Korrigiert = OriginalBeleg.BelegNr AND OriginalBeleg.ReorgFlag = 1)\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "  --  --evtl vorhandene AnbruchZu-Referenzen aus Folgejahren zwischenspeichern\r\n";
            newProc.CommandCreate += "  --  DECLARE @tmpTablePosition TABLE(PositionNr int)\r\n";
            newProc.CommandCreate += "  --  INSERT INTO @tmpTablePosition\r\n";
            newProc.CommandCreate += "  --  SELECT PositionNr FROM Beleg INNER JOIN Position ON Beleg.BelegNr = Position.BelegNr WHERE Jahr <= @Jahr\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "  --  UPDATE Position SET AnbruchZu = NULL WHERE AnbruchZu IS NOT NULL AND AnbruchZu IN (SELECT PositionNr FROM @tmpTablePosition)\r\n";
            newProc.CommandCreate += "  --  -- illegale Jahresübergreifende Anbruchsreferenzen anzeigen:\r\n";
            newProc.CommandCreate += "  --  --SELECT * FROM \r\n";
            newProc.CommandCreate += "  --  --(SELECT Beleg.BelegNr, Jahr, PositionNr, Position.JournalNummer, Position.AnbruchZu FROM Beleg INNER JOIN Position ON Beleg.BelegNr = Position.BelegNr) xBeleg\r\n";
            newProc.CommandCreate += "  --  --INNER JOIN \r\n";
            newProc.CommandCreate += "  --  --(SELECT Beleg.BelegNr, Jahr, PositionNr, Position.JournalNummer, Position.AnbruchZu FROM Beleg INNER JOIN Position ON Beleg.BelegNr = Position.BelegNr) yBeleg\r\n";
            newProc.CommandCreate += "  --  --ON xBeleg.AnbruchZu = yBeleg.PositionNr\r\n";
            newProc.CommandCreate += "  --  --WHERE xBeleg.Jahr <> yBeleg.Jahr \r\n";
            newProc.CommandCreate += "  --  --  AND (yBeleg.Jahr <= 2006 OR xBeleg.Jahr <= 2006)\r\n";
            newProc.CommandCreate += "        \r\n";
            newProc.CommandCreate += "  --  --SELECT * FROM @tmpTable\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            newProc.CommandCreate += "  --  UPDATE Beleg SET Korrigiert = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            newProc.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "  --  DELETE FROM @tmpTable\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "  --  --Setze Korrigiert auf NULL für alle Belege, für die noch ein Originalbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
            newProc.CommandCreate += "  --  -- Fall Altdaten: Reorg = 2012 KorrekturBeleg: KorrEin = 2012 Beleg: Ein = 2013 ('Spezial'-Fall)\r\n";
            newProc.CommandCreate += "  --  INSERT INTO @tmpTable\r\n";
            newProc.CommandCreate += "  --  SELECT BelegNr FROM Beleg WHERE KorrigiertVon IS NOT NULL AND ReorgFlag = 1 AND EXISTS(SELECT * FROM Beleg AS KorrekturBeleg WHERE KorrekturBeleg.Korrigiert = Beleg.BelegNr AND KorrekturBeleg.ReorgFlag = 0)\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "  --  --SELECT * FROM @tmpTable\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            newProc.CommandCreate += "  --  UPDATE Beleg SET KorrigiertVon = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            newProc.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "   \r\n";
            newProc.CommandCreate += "  --  DELETE FROM @tmpTable\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "  --  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            newProc.CommandCreate += "  --  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
            newProc.CommandCreate += "  --  DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "  --  --Rückbestätigungsinformationen an SAP löschen\r\n";
            newProc.CommandCreate += "  --  DELETE FROM BelegConfPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegConfPosition.BelegConfNr = BelegConf.BelegConfNr AND BuchungsDatum <= @Jahr)\r\n";
            newProc.CommandCreate += "  --  DELETE FROM BelegOrigPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegOrigPosition.BelegConfNr = BelegConf.BelegConfNr AND BuchungsDatum <= @Jahr)\r\n";
            newProc.CommandCreate += "  --  DELETE FROM BelegConf WHERE BuchungsDatum <= @Jahr\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "  --  --Protokolldaten löschen\r\n";
            newProc.CommandCreate += "  --  DELETE FROM Protokoll WHERE Zeitpunkt <= @Jahr\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "  --   DECLARE @tmpLagerstandNachher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            newProc.CommandCreate += "  --   INSERT INTO @tmpLagerstandNachher\r\n";
            newProc.CommandCreate += "  --   exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            newProc.CommandCreate += "  --   IF(EXISTS(SELECT * FROM @tmpLagerstandVorher Vorher, @tmpLagerstandNachher Nachher\r\n";
            newProc.CommandCreate += "  --   WHERE Vorher.StaerkeStueckNr = Nachher.StaerkeStueckNr \r\n";
            newProc.CommandCreate += "  --     AND Vorher.Anzahl <> Nachher.Anzahl))\r\n";
            newProc.CommandCreate += "  --   BEGIN\r\n";
            newProc.CommandCreate += "  --      DECLARE @Line nvarchar(255)\r\n";
            newProc.CommandCreate += "  --      SET @Line = 'Fehler bei der Konsistenzprüfung im Rahmen der Reorganisation. Bitte wenden Sie sich an den Kundendienst!'+ CHAR(13) + CHAR(10)\r\n";
            newProc.CommandCreate += "  --      raiserror(@Line, 16, 2)\r\n";
            newProc.CommandCreate += "  --   END\r\n";
            newProc.CommandCreate += "  --   ELSE\r\n";
            newProc.CommandCreate += "  --   BEGIN\r\n";
            newProc.CommandCreate += "  --      INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
            newProc.CommandCreate += "  --      SELECT getdate(),'Reorganisation abgeschlossen.' + cast(@Jahr as nvarchar(4)) , 'SQL', 10001\r\n";
            newProc.CommandCreate += "  --    END\r\n";
            newProc.CommandCreate += "  --END\r\n";
            newProc.CommandCreate += "  --ELSE\r\n";
            newProc.CommandCreate += "  --BEGIN\r\n";
            newProc.CommandCreate += "  --  INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
            newProc.CommandCreate += "  --    SELECT getdate(),'Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierenden Jahr. Schließen Sie die Jahre zuvor bitte ab!' , 'SQL', 10001\r\n";
            newProc.CommandCreate += "  --  raiserror('Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierendem Jahr. Schließen Sie die Jahre zuvor bitte ab!', 16, 2)\r\n";
            newProc.CommandCreate += "  --  ROLLBACK\r\n";
            newProc.CommandCreate += "  --END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDoReorganisation')\r\n";
            newProc.CommandDrop += "DROP PROCEDURE spDoReorganisation\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spInsertPZNStrichcode";
            newProc.CommandCreate = "";
            // Adds one PZN-to-EAN pair. An argument longer than its declared parameter size, 7 or
            // 13 characters, is cut to fit without an error when passed to the procedure, before
            // the INSERT runs.
            newProc.CommandCreate += "CREATE PROCEDURE spInsertPZNStrichcode(@PZN nvarchar(7), @EAN nvarchar(13))\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  INSERT INTO PZNBarcode(PZN, EAN) VALUES(@PZN, @EAN)\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsertPZNStrichcode')\r\n";
            newProc.CommandDrop += "DROP PROCEDURE spInsertPZNStrichcode\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spClearPZNStrichcode";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spClearPZNStrichcode\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Removes every barcode pair. Together with spInsertPZNStrichcode, this lets a caller
            // replace the whole mapping by clearing it first and then inserting each pair.
            newProc.CommandCreate += "  DELETE FROM PZNBarcode\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearPZNStrichcode')\r\n";
            newProc.CommandDrop += "DROP PROCEDURE spClearPZNStrichcode\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spGetUmbuchungTransaction";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spGetUmbuchungTransaction(@Beschreibung nvarchar(255))\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Creates one transaction header stamped with the server time and returns its
            // identity. The value is cast to INT, so the caller receives an integer instead of
            // numeric(38,0). SCOPE_IDENTITY() covers only this procedure's own insert, not rows
            // inserted by triggers.
            newProc.CommandCreate += "  INSERT INTO UmbuchungTransaction(Datum, Beschreibung) SELECT getdate(), @Beschreibung\r\n";
            newProc.CommandCreate += "  SELECT CAST(SCOPE_IDENTITY() AS INT)\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetUmbuchungTransaction')\r\n";
            newProc.CommandDrop += "DROP PROCEDURE spGetUmbuchungTransaction\r\n";
            lstProcs.Add(newProc);
            
            newProc = new DBDefinition();
            newProc.Name = "spInsUmbuchungOrigData";
            newProc.CommandCreate = "";
            // Stores one piece of original data, identified by @DataType and @OldId, as XML text
            // together with the version number of its XML layout. @TransId is written as given,
            // without checking that a header exists. The integer returned by
            // spGetUmbuchungTransaction fits this parameter.
            newProc.CommandCreate += "CREATE PROCEDURE spInsUmbuchungOrigData(@DataType int, @OldId int, @TransId int, @XMLInformationDDVersion int, @XMLInformation nvarchar(max))\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  INSERT INTO UmbuchungOrigData(DataType, OldId, TransId, XMLInformationDDVersion, XMLInformation)\r\n";
            newProc.CommandCreate += "  VALUES(@DataType, @OldId, @TransId, @XMLInformationDDVersion, @XMLInformation)\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsUmbuchungOrigData')\r\n";
            newProc.CommandDrop += "DROP PROCEDURE spInsUmbuchungOrigData\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spDeleteNewData";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spDeleteNewData(@ALTDATEN int)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  --Zu löschende Informationen\r\n";
            newProc.CommandCreate += "  --Beleg -> OK\r\n";
            newProc.CommandCreate += "  --BelegConf -> OK\r\n";
            newProc.CommandCreate += "  --BelegConfPosition -> OK\r\n";
            newProc.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht\r\n";
            newProc.CommandCreate += "  --Dokument -> OK\r\n";
            newProc.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
            newProc.CommandCreate += "  --Position -> OK\r\n";
            newProc.CommandCreate += "  --Protokoll -> OK\r\n";
            newProc.CommandCreate += "  --StaerkeStueck -> OK\r\n";
            newProc.CommandCreate += "  --Substanzumrechnung -> OK\r\n";
            // The marking UPDATEs have no WHERE, so every row of Beleg, Position, EinzelPosition,
            // Dokument and DokumentZuordnung is flagged. The following DELETEs then empty those
            // tables, and PositionDebug is cleared unconditionally. Deletion runs from documents,
            // through single positions and positions, down to Beleg last.
            newProc.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 1 -- WHERE ReorgFlag = 1\r\n";
            newProc.CommandCreate += "  UPDATE Position SET ReorgFlag = 1 -- WHERE ReorgFlag = 1\r\n";
            newProc.CommandCreate += "  UPDATE EinzelPosition SET ReorgFlag = 1 -- WHERE ReorgFlag = 1\r\n";
            newProc.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1 -- WHERE ReorgFlag = 1\r\n";
            newProc.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1 -- WHERE ReorgFlag = 1\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
            newProc.CommandCreate += "  DELETE FROM DokumentZuordnung WHERE ReorgFlag = 1\r\n";
            newProc.CommandCreate += "  DELETE FROM EinzelPosition WHERE ReorgFlag = 1\r\n";
            newProc.CommandCreate += "  DELETE FROM PositionDebug\r\n";
            newProc.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            newProc.CommandCreate += "  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  --Alle Rückbestätigungs-Daten an SAP löschen\r\n";
            newProc.CommandCreate += "  --DELETE FROM BelegConfPosition\r\n";
            // Every BelegConf row is removed as well. Coupon, CouponCode, CouponInhalt and
            // Protokoll keep their data, because those DELETE lines sit behind -- markers.
            newProc.CommandCreate += "  DELETE FROM BelegConf\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  --DELETE FROM Coupon\r\n";
            newProc.CommandCreate += "  --DELETE FROM CouponCode\r\n";
            newProc.CommandCreate += "  --DELETE FROM CouponInhalt\r\n";
            newProc.CommandCreate += "                 \r\n";
            newProc.CommandCreate += "  --DELETE FROM Protokoll WHERE Typ <> @ALTDATEN --XYZ, 24.04.2013: nicht löschen\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteNewData')\r\n";
            newProc.CommandDrop += "DROP PROCEDURE spDeleteNewData\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spCreateDokDB";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spCreateDokDB\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
            // The document database takes the current database's name with 'Dok' appended: a main
            // database Kasse uses KasseDok. Every later step, including the dynamic SQL, uses this
            // derived name.
            newProc.CommandCreate += "  SELECT @DBName = db_name() + 'Dok'\r\n";
            newProc.CommandCreate += "  \r\n";
            // Three situations are handled. If a local DokumentDBInfo row exists, nothing happens.
            // If there is no row but the database exists, the pair is relinked. If neither exists,
            // the database is created. The relink branch copies CreatedAt, DBGuid, Name and the
            // version number out of the document database into the local table. Its FROM lists
            // both tables without a join condition, so it inserts one row per DBVersion row for
            // the matching name.
            newProc.CommandCreate += "  IF NOT EXISTS(SELECT * FROM DokumentDBInfo)\r\n";
            newProc.CommandCreate += "     AND EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    -- Datenbank existiert, aber entsprechender Eintrag in Tabelle nicht (passiert bei Übungsdatenbank: Kopie von leerer Haupt-DB, Buchung mit Dokument, Kopie von leerer Haupt-DB)\r\n";
            newProc.CommandCreate += "    --> Wieder verknüpfen\r\n";
            newProc.CommandCreate += "    DECLARE @InsertInto1 nvarchar(300)\r\n";
            newProc.CommandCreate += "    SET @InsertInto1 = 'INSERT INTO DokumentDBInfo(Created, DBGuid, Name, DBVersion) '\r\n";
            newProc.CommandCreate += "    SET @InsertInto1 = @InsertInto1 + 'SELECT CreatedAt, DBGuid, Name, Versionsnummer FROM ' +\r\n";
            newProc.CommandCreate += "                       @DBName + '.dbo.DokumentDBInfo, ' + @DBName + '.dbo.DBVersion ' + ' WHERE Name = ''' + @DBName + ''''\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "    exec(@InsertInto1)\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "  ELSE IF NOT EXISTS(SELECT * FROM DokumentDBInfo)\r\n";
            newProc.CommandCreate += "          AND NOT EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    BEGIN TRY\r\n";
            newProc.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
            newProc.CommandCreate += "      SET @DBId = newid()\r\n";
            newProc.CommandCreate += "    \r\n";
            // CREATE DATABASE cannot run inside a user transaction, so this branch needs the
            // caller to have no transaction open. Once the database exists, two tables are created
            // in it. One info row with the fresh GUID then goes into the new database and into the
            // local DokumentDBInfo, which links the pair and makes later calls skip all branches.
            newProc.CommandCreate += "      exec('CREATE DATABASE ' + @DBName)\r\n";
            newProc.CommandCreate += "      \r\n";
            newProc.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDaten ' + \r\n";
            newProc.CommandCreate += "      '( ' + \r\n";
            newProc.CommandCreate += "      '  DokumentDatenNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY, '  + \r\n";
            newProc.CommandCreate += "      '  Daten varbinary(max) ' + \r\n";
            newProc.CommandCreate += "      ') ')\r\n";
            newProc.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDBInfo'  + \r\n";
            newProc.CommandCreate += "      '('  + \r\n";
            newProc.CommandCreate += "      '  DokumentDBInfoNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY,'  + \r\n";
            newProc.CommandCreate += "      '  CreatedAt datetime NOT NULL,'  + \r\n";
            newProc.CommandCreate += "      '  DBGuid uniqueidentifier NOT NULL,'  + \r\n";
            newProc.CommandCreate += "      '  Name nvarchar(100) NOT NULL'  + \r\n";
            newProc.CommandCreate += "      ') ')\r\n";
            newProc.CommandCreate += "      \r\n";
            newProc.CommandCreate += "      DECLARE @InsertInto nvarchar(300)\r\n";
            newProc.CommandCreate += "      SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DokumentDBInfo(CreatedAt, DBGuid, Name) '\r\n";
            newProc.CommandCreate += "      SET @InsertInto = @InsertInto + 'SELECT getdate(), ''' + convert(nvarchar(max),@DBId) + ''', ''' + @DBName + ''''\r\n";
            newProc.CommandCreate += "      \r\n";
            newProc.CommandCreate += "      exec(@InsertInto)\r\n";
            newProc.CommandCreate += "      \r\n";
            newProc.CommandCreate += "      INSERT INTO DokumentDBInfo(Created, DBGuid, Name) SELECT getdate(), @DBId, @DBName\r\n";
            newProc.CommandCreate += "    END TRY\r\n";
            newProc.CommandCreate += "    BEGIN CATCH\r\n";
            newProc.CommandCreate += "      BEGIN TRY\r\n";
            // On any failure, the half-built database is dropped. The DROP can only be reached in
            // the branch entered when the database did not exist beforehand. Errors from the DROP
            // itself are swallowed by the inner empty CATCH. ERROR_MESSAGE() in the outer block
            // still reports the error that led into it, and that error is raised again at severity
            // 16 with the database name.
            newProc.CommandCreate += "        exec('DROP DATABASE ' + @DBName) -- irrtümliches DROP durch NOT EXISTS weiter oben ausgeschlossen\r\n";
            newProc.CommandCreate += "      END TRY\r\n";
            newProc.CommandCreate += "      BEGIN CATCH\r\n";
            newProc.CommandCreate += "      END CATCH\r\n";
            newProc.CommandCreate += "      \r\n";
            newProc.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
            newProc.CommandCreate += "      SET @ErrorVar = 'Fehler beim Anlegen der Dokumentendatenbank ' + @DBName + CHAR(10) + CHAR(13) + ERROR_MESSAGE()\r\n";
            newProc.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
            newProc.CommandCreate += "    END CATCH\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCreateDokDB')\r\n";
            newProc.CommandDrop += "DROP PROCEDURE spCreateDokDB\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spUpdateDokDB";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spUpdateDokDB(@SollVersion int)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
            newProc.CommandCreate += "  SELECT @DBName = db_name() + 'Dok'\r\n";
            newProc.CommandCreate += "  \r\n";
            // The upgrade runs only once a local DokumentDBInfo row exists, which spCreateDokDB
            // writes when it links or creates the document database. Each call applies just the
            // step named by @SollVersion, 101 or 102; any other value does nothing. The steps
            // cannot be repeated: running 101 twice fails on the ALTER TABLE because the column
            // already exists, and the CATCH reports that as an error naming the database. Each
            // step must therefore run once, 101 before 102.
            newProc.CommandCreate += "  IF EXISTS(SELECT * FROM DokumentDBInfo)\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    BEGIN TRY\r\n";
            newProc.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
            newProc.CommandCreate += "      SET @DBId = newid()\r\n";
            newProc.CommandCreate += "      \r\n";
            newProc.CommandCreate += "      IF(@SollVersion = 101)\r\n";
            newProc.CommandCreate += "      BEGIN\r\n";
            // Step 101 adds the UebungsModus column, defaulting to 0, to existing document rows.
            // It then creates the DBVersion table inside the document database, records 101 there,
            // and mirrors the version into the local DokumentDBInfo row.
            newProc.CommandCreate += "        exec('ALTER TABLE '+ @DBName + '.dbo.DokumentDaten ADD UebungsModus BIT NOT NULL DEFAULT 0')\r\n";
            newProc.CommandCreate += "        exec('CREATE TABLE '+ @DBName + '.dbo.DBVersion'  + \r\n";
            newProc.CommandCreate += "        '('  + \r\n";
            newProc.CommandCreate += "        '  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY, ' + \r\n";
            newProc.CommandCreate += "        '  Versionsnummer INT NOT NULL'  + \r\n";
            newProc.CommandCreate += "        ') ')\r\n";
            newProc.CommandCreate += "        \r\n";
            newProc.CommandCreate += "        DECLARE @InsertInto nvarchar(200)\r\n";
            newProc.CommandCreate += "        SET @InsertInto = 'INSERT INTO ' + @DBName + '.dbo.DBVersion(Versionsnummer) '\r\n";
            newProc.CommandCreate += "        SET @InsertInto = @InsertInto + ' VALUES(101)'\r\n";
            newProc.CommandCreate += "        \r\n";
            newProc.CommandCreate += "        exec(@InsertInto)\r\n";
            newProc.CommandCreate += "        \r\n";
            newProc.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
            newProc.CommandCreate += "      END\r\n";
            newProc.CommandCreate += "      IF(@SollVersion = 102)\r\n";
            newProc.CommandCreate += "      BEGIN\r\n";
            // Step 102 runs as separate dynamic batches, each beginning with use, because a use
            // inside exec changes the database only for that batch. It sets the database owner,
            // adds users for three logins when missing, and grants their roles. It then records
            // 102 in both places and switches the document database to the simple recovery model.
            newProc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'exec sp_changedbowner ''sa''')\r\n";
            newProc.CommandCreate += "      \r\n";
            newProc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''ProgC'') ' + \r\n";
            newProc.CommandCreate += "             'CREATE USER [ProgC] FOR LOGIN [ProgC]')\r\n";
            newProc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''ProgAdminC'') ' + \r\n";
            newProc.CommandCreate += "             'CREATE USER [ProgAdminC] FOR LOGIN [ProgAdminC]')\r\n";
            newProc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Bridalin'') ' + \r\n";
            newProc.CommandCreate += "             'CREATE USER [Bridalin] FOR LOGIN [Bridalin]')\r\n";
            newProc.CommandCreate += "             \r\n";
            newProc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datareader'', @membername=N''ProgC''')\r\n";
            newProc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datawriter'', @membername=N''ProgC''')\r\n";
            newProc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''ProgAdminC''')\r\n";
            newProc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''Bridalin''')\r\n";
            newProc.CommandCreate += "        exec('UPDATE ' + @DBName + '.dbo.DBVersion SET Versionsnummer = 102')\r\n";
            newProc.CommandCreate += "        \r\n";
            newProc.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
            newProc.CommandCreate += "        exec('ALTER DATABASE [' + @DBName + '] SET RECOVERY SIMPLE WITH NO_WAIT')\r\n";
            newProc.CommandCreate += "      END\r\n";
            newProc.CommandCreate += "      \r\n";
            newProc.CommandCreate += "    END TRY\r\n";
            newProc.CommandCreate += "    BEGIN CATCH\r\n";
            newProc.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
            newProc.CommandCreate += "      SET @ErrorVar = 'Fehler beim Aktualisieren der Dokumentendatenbank ' + @DBName + '.' + CHAR(10) + CHAR(13) + ERROR_MESSAGE()\r\n";
            newProc.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
            newProc.CommandCreate += "    END CATCH\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateDokDB')\r\n";
            newProc.CommandDrop += "DROP PROCEDURE spUpdateDokDB\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spUploadSystemTryGetId";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spUploadSystemTryGetId(@ThreadId nvarchar(50), @Node nvarchar(25), @KillOther bit)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            // Selecting with HOLDLOCK and TABLOCKX takes an exclusive lock on the whole
            // UploadSystem table and holds it until the current transaction ends. Inside a
            // caller's transaction, this serializes every procedure that starts the same way. In
            // autocommit mode each statement is its own transaction, so the lock ends with this
            // INSERT.
            newProc.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  -- alte Threads entfernen\r\n";
            // With @KillOther 1, every registered upload thread is evicted and its documents in
            // work go to 6 (UPLOAD_CANCELED) with their owner cleared. Otherwise only stale
            // threads are evicted: those whose ThreadLastAlive is more than 5 minutes old or more
            // than 5 minutes ahead of the server clock. Their documents go to 2 (ERROR_UPLOAD).
            // Example: a thread last alive 7 minutes ago is removed, while one seen 2 minutes ago
            // stays.
            newProc.CommandCreate += "  IF(@KillOther = 1)\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 6 --UPLOAD_CANCELED\r\n";
            newProc.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            newProc.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "  ELSE\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
            newProc.CommandCreate += "      WHERE ThreadLastAlive < dateadd(mi, -5, getdate()) -- 15 Minuten Gültigkeit pro Thread\r\n";
            newProc.CommandCreate += "         OR ThreadLastAlive > dateadd(mi, 5, getdate())  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            newProc.CommandCreate += "         \r\n";
            newProc.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            newProc.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            newProc.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "      \r\n";
            // This UPDATE runs after either branch. It catches any flagged thread that still owns
            // documents at this point and hands those documents back with status 2 before the
            // flagged rows are deleted.
            newProc.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            newProc.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            newProc.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
            newProc.CommandCreate += "  \r\n";
            // The caller is registered only when no thread is left after the cleanup, so at most
            // one upload thread is registered at a time. A live thread holding the slot means the
            // procedure returns no result set at all.
            newProc.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM UploadSystem))\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    INSERT INTO UploadSystem(ThreadStart, ThreadLastAlive, ThreadId, Node)\r\n";
            newProc.CommandCreate += "    SELECT getdate(), getdate(), @ThreadId, @Node\r\n";
            newProc.CommandCreate += "    \r\n";
            // SCOPE_IDENTITY() refers to the row just inserted by this call, so the new thread
            // receives its own row.
            newProc.CommandCreate += "    SELECT * FROM UploadSystem WHERE UploadSystemId = SCOPE_IDENTITY()\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTryGetId')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spUploadSystemTryGetId\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spUploadSystemDie";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spUploadSystemDie(@ThreadId nvarchar(50), @Node nvarchar(25))\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            newProc.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  -- alte Threads entfernen\r\n";
            newProc.CommandCreate += "  \r\n";
            // Unregisters the caller's thread by its ThreadId and hands back its in-work documents
            // with status 2 (ERROR_UPLOAD). spUploadSystemTakeBeleg can then pick them up again.
            // The same table-lock pattern as in spUploadSystemTryGetId guards these steps.
            newProc.CommandCreate += "  UPDATE UploadSystem SET DeleteFlag = 1 WHERE ThreadId = @ThreadId\r\n";
            newProc.CommandCreate += "      \r\n";
            newProc.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            newProc.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            newProc.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemDie')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spUploadSystemDie\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spUploadSystemAlive";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spUploadSystemAlive(@ThreadId nvarchar(50))\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            newProc.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            newProc.CommandCreate += "  \r\n";
            // Refreshes the heartbeat that spUploadSystemTryGetId compares against its 5-minute
            // window, then returns the thread's row. An empty result means no row with this
            // ThreadId exists any longer, for example after another caller evicted it with
            // @KillOther.
            newProc.CommandCreate += "  UPDATE UploadSystem SET ThreadLastAlive = getdate() WHERE ThreadId = @ThreadId\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemAlive')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spUploadSystemAlive\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spUploadSystemSetBelegStatus";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spUploadSystemSetBelegStatus(@BelegConfNr int, @ConfStatus int)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Sets a status directly by number. It takes no UploadSystem lock and does not check
            // which thread holds the document.
            newProc.CommandCreate += "    UPDATE BelegConf SET ConfStatus = @ConfStatus\r\n";
            newProc.CommandCreate += "      WHERE BelegConfNr = @BelegConfNr \r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemSetBelegStatus')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spUploadSystemSetBelegStatus\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spUploadSystemTakeBeleg";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spUploadSystemTakeBeleg(@ThreadId nvarchar(50), @MinId int, @Specific bit)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  --LOCKING\r\n";
            newProc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            newProc.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            newProc.CommandCreate += "  --LOCKING ENDE\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  \r\n";
            // Only a registered thread may take work. An unknown @ThreadId returns no result set
            // and changes nothing.
            newProc.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
            newProc.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "    DECLARE @BelegConfNr int\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "    IF(@Specific = 0)\r\n";
            newProc.CommandCreate += "    BEGIN\r\n";
            // In normal mode, the lowest BelegConfNr above @MinId is taken from documents with
            // status 1, 2 or 6 that were not tried in the last 60 minutes and have fewer than 15
            // attempts. Example: with @MinId 100, document 101 tried 30 minutes ago and document
            // 105 never tried, 105 is taken. Passing the number just returned as the next @MinId
            // moves forward through the candidates.
            newProc.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
            newProc.CommandCreate += "        AND BelegConfNr > @MinId AND (LastTry IS NULL OR LastTry < dateadd(mi, -60, getdate()))\r\n";
            newProc.CommandCreate += "        AND (UploadTries < 15 OR UploadTries IS NULL)\r\n";
            newProc.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
            newProc.CommandCreate += "    END\r\n";
            newProc.CommandCreate += "    ELSE\r\n";
            newProc.CommandCreate += "    BEGIN\r\n";
            // In specific mode, exactly document @MinId is taken if its status is 1, 2 or 6. The
            // 60-minute pause and the 15-attempt limit do not apply here.
            newProc.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
            newProc.CommandCreate += "        AND BelegConfNr = @MinId\r\n";
            newProc.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
            newProc.CommandCreate += "    END\r\n";
            newProc.CommandCreate += "      \r\n";
            // @BelegConfNr stays NULL when the SELECT finds no row, because an assigning SELECT
            // without rows leaves the variable unchanged. A found document is set to 5 (UPLOADING)
            // and tagged with the thread's UploadSystemId before its number is returned.
            // spUploadSystemPutBeleg and the cleanup procedures match on that tag.
            newProc.CommandCreate += "    IF(@BelegConfNr IS NOT NULL)  \r\n";
            newProc.CommandCreate += "    BEGIN\r\n";
            newProc.CommandCreate += "      UPDATE BelegConf SET ConfStatus = 5 --UPLOADING\r\n";
            newProc.CommandCreate += "                ,UploadSystemId = @UploadSystemId\r\n";
            newProc.CommandCreate += "       WHERE BelegConfNr = @BelegConfNr \r\n";
            newProc.CommandCreate += "      \r\n";
            newProc.CommandCreate += "      SELECT @BelegConfNr as BelegConfNr\r\n";
            newProc.CommandCreate += "    END\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTakeBeleg')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spUploadSystemTakeBeleg\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spUploadSystemPutBeleg";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spUploadSystemPutBeleg(@ThreadId nvarchar(50), @BelegConfNr int, @Status int)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  --LOCKING\r\n";
            newProc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            newProc.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            newProc.CommandCreate += "  --LOCKING ENDE\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
            newProc.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            newProc.CommandCreate += "  \r\n";
            // Records the outcome of one attempt. FirstTry is written only on the first attempt
            // and LastTry on every attempt. UploadTries counts up from NULL as if from 0, so a
            // document on its first try ends with 1. spUploadSystemTakeBeleg reads these values
            // for its 60-minute and 15-attempt filters.
            newProc.CommandCreate += "    UPDATE BelegConf SET ConfStatus = @Status, \r\n";
            newProc.CommandCreate += "                 UploadSystemId = NULL, \r\n";
            newProc.CommandCreate += "                 FirstTry = Coalesce(FirstTry,getdate()),\r\n";
            newProc.CommandCreate += "                 LastTry = getdate(),\r\n";
            newProc.CommandCreate += "                 UploadTries = Coalesce(UploadTries,0) + 1\r\n";
            newProc.CommandCreate += "                 \r\n";
            // The update applies only while this thread still owns the document. If a cleanup has
            // already cleared UploadSystemId, or the status has meanwhile been set to 9
            // (NACHTR_KORRIGIERT), no row matches and the document keeps its current state.
            newProc.CommandCreate += "     WHERE BelegConfNr = @BelegConfNr AND UploadSystemId = @UploadSystemId\r\n";
            newProc.CommandCreate += "     AND ConfStatus <> 9 -- NACHTR_KORRIGIERT --nicht mehr umsetzen, wenn nachträglich korrigiert\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemPutBeleg')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spUploadSystemPutBeleg\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spBelegConfGetChanged";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spBelegConfGetChanged(@currentLastChanged bigint)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Returns every BelegConf row whose LastChanged, read as a bigint, is above the given
            // value. Example: with @currentLastChanged 9000, rows stamped 9001 and higher come
            // back. Keeping the highest returned value for the next call yields only newer changes
            // each time.
            newProc.CommandCreate += "  SELECT BelegConfNr, CAST(LastChanged as bigint) as LastChanged \r\n";
            newProc.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetChanged')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spBelegConfGetChanged\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spBelegConfGetStatusUpdates";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spBelegConfGetStatusUpdates(@currentLastChanged bigint)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Uses the same filter as spBelegConfGetChanged, with ConfStatus added so status
            // changes can be applied without reading each row again.
            newProc.CommandCreate += "  SELECT BelegConfNr, ConfStatus, CAST(LastChanged as bigint) as LastChanged \r\n";
            newProc.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetStatusUpdates')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spBelegConfGetStatusUpdates\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spBelegConfGetUeberfaellige";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spBelegConfGetUeberfaellige\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  DECLARE @tempDate datetime, @tempDateMinus1 datetime\r\n";
            newProc.CommandCreate += "  DECLARE @Day int, @Month int, @Year int\r\n";
            newProc.CommandCreate += "  DECLARE @DayMinus1 int, @MonthMinus1 int, @YearMinus1 int\r\n";
            // Today's and yesterday's dates are both split into day, month and year, so the
            // comparisons ignore the time of day. dateadd handles month and year boundaries: on
            // the first day of a month, yesterday falls in the previous month.
            newProc.CommandCreate += "  SET @tempDate = getdate()\r\n";
            newProc.CommandCreate += "  SET @tempDateMinus1 = dateadd(d, -1, @tempDate)\r\n";
            newProc.CommandCreate += "  SET @Day = DAY(@tempdate)\r\n";
            newProc.CommandCreate += "  SET @Month = MONTH(@tempdate)\r\n";
            newProc.CommandCreate += "  SET @Year = YEAR(@tempdate)\r\n";
            newProc.CommandCreate += "  SET @DayMinus1 = DAY(@tempdateMinus1)\r\n";
            newProc.CommandCreate += "  SET @MonthMinus1 = MONTH(@tempdateMinus1)\r\n";
            newProc.CommandCreate += "  SET @YearMinus1 = YEAR(@tempdateMinus1)\r\n";
            // Selects documents outside statuses 3, 4, 7 and 9 whose first attempt fell on
            // yesterday's calendar day and whose latest attempt fell on today's. A document first
            // tried two days ago does not appear, nor does one with no attempt today.
            newProc.CommandCreate += "  SELECT * FROM BelegConf WHERE ConfStatus NOT IN (3,4,7,9) -- UPLOAD_OK, UPLOAD_DIFFERENT, MANUAL, NACHTR_KORRIGIERT\r\n";
            newProc.CommandCreate += "                AND DAY(FirstTry) = @DayMinus1 AND MONTH(FirstTry) = @MonthMinus1 AND YEAR(FirstTry) = @YearMinus1\r\n";
            newProc.CommandCreate += "                AND DAY(LastTry) = @Day AND MONTH(LastTry) = @Month AND YEAR(LastTry) = @Year\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetUeberfaellige')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spBelegConfGetUeberfaellige\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spClientAliveSystem_GetId";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GetId(@ClientName nvarchar(50), @Node nvarchar(25), @KillOther bit, @Scan bit)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            // This takes the same exclusive table lock as the UploadSystem procedures, here on
            // ClientAliveSystem. Every procedure of this family starts this way except
            // spClientAliveSystem_CleanupThreads and spClientAliveSystem_DeleteDBUpdLock.
            newProc.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 0\r\n";
            newProc.CommandCreate += "  \r\n";
            // Clients are identified by the pair ClientName and Node. An existing registration
            // only has its ClientLastAlive refreshed, and no result set is returned. A new
            // registration is inserted with the @Scan flag, which decides the timeout in
            // spClientAliveSystem_CleanupThreads: 1 minute for 0, 15 minutes for 1.
            newProc.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientName = @ClientName AND Node = @Node\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  IF (NOT EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientName = @ClientName AND Node = @Node))\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    INSERT INTO ClientAliveSystem(ClientStart, ClientLastAlive, ClientName, Node, Scan)\r\n";
            newProc.CommandCreate += "    SELECT getdate(), getdate(), @ClientName, @Node, @Scan\r\n";
            newProc.CommandCreate += "    \r\n";
            // SCOPE_IDENTITY() refers to the row this call just inserted, so the new client
            // receives its own row and id.
            newProc.CommandCreate += "    SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = SCOPE_IDENTITY()\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GetId')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GetId\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spClientAliveSystem_Alive";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Alive(@ClientAliveSystemId bigint)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            newProc.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            newProc.CommandCreate += "  \r\n";
            // The heartbeat is written before the cleanup runs, so the caller's own row is fresh
            // and survives it. If the order were reversed, a client late by more than its timeout
            // would be deleted by its own keep-alive call. The final SELECT is empty when the id
            // had already been removed.
            newProc.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Alive')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Alive\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spClientAliveSystem_Die";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Die(@ClientAliveSystemId bigint)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            newProc.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            newProc.CommandCreate += "  \r\n";
            // Deletes the client's registration and then cleans out other stale clients. Scans in
            // TemporaryScan that still carry this id are not touched here. They stay held until
            // spActivateDokumentsWithClientAliveSystemId or
            // spClearDokumentsWithClientAliveSystemId handles them.
            newProc.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Die')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Die\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spClientAliveSystem_MarkTemporaryScanWithThread";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            newProc.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            newProc.CommandCreate += "  \r\n";
            // Claims one scan for a client. The heartbeat is refreshed first. The scan is then
            // assigned only if the client is registered and the scan is unclaimed, and the result
            // is a single Success value: 1 for a claim, 0 otherwise.
            newProc.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  IF (EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId) AND\r\n";
            newProc.CommandCreate += "    EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL))\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            // The UPDATE repeats ClientAliveSystemId IS NULL, so on its own it can never take over
            // a scan that another client holds.
            newProc.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = @ClientAliveSystemId WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL\r\n";
            newProc.CommandCreate += "    SELECT 1 as Success\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "  ELSE\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    SELECT 0 as Success\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_MarkTemporaryScanWithThread')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spClientAliveSystem_GiveBackTemporaryScanWithThread";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int, @SortOrderId int)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            newProc.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            // Returns a held scan to its queue with the given SortOrderId, but only if this client
            // holds it. On this path Success is a string, the @@ROWCOUNT of the UPDATE followed by
            // '_1', so one released scan yields '1_1'. The failure path returns the integer 0, so
            // the column type differs between the two paths.
            newProc.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = @SortOrderId\r\n";
            newProc.CommandCreate += "      WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
            newProc.CommandCreate += "      \r\n";
            newProc.CommandCreate += "    SELECT cast(@@ROWCOUNT as nvarchar) + '_1' as Success\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "  ELSE\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    SELECT 0 as Success\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GiveBackTemporaryScanWithThread')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spClientAliveSystem_DeleteTemporaryScanWithThread";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            newProc.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            // Deletes a scan only while this client holds it and returns 1. In any other case,
            // including a scan that is already gone, it returns 0.
            newProc.CommandCreate += "    DELETE FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
            newProc.CommandCreate += "    SELECT 1 as Success\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "  ELSE\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    SELECT 0 as Success\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_DeleteTemporaryScanWithThread')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spClientAliveSystem_CleanupThreads";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_CleanupThreads(@KillAll bit)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  IF(@KillAll = 1)\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    -- alle neuen Threads entfernen\r\n";
            // @KillAll 1 flags every non-scanning client (Scan 0) at once, whatever its age.
            // Scanning clients are kept.
            newProc.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Scan = 0\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "  ELSE\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    -- alte Threads entfernen\r\n";
            newProc.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
            // Otherwise each client gets a window around the server clock: 1 minute for Scan 0 and
            // 15 minutes for Scan 1. The window applies in both directions, so clients stamped in
            // the future are removed too. Example: a Scan 0 client last seen 90 seconds ago is
            // removed, while a Scan 1 client seen 10 minutes ago stays. A row with Scan NULL
            // matches neither statement and is kept.
            newProc.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -1, getdate()) -- 1 Minuten Gültigkeit pro Thread\r\n";
            newProc.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 1, getdate()))  -- und alle die > 1 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            newProc.CommandCreate += "          AND Scan = 0\r\n";
            newProc.CommandCreate += "         \r\n";
            newProc.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
            newProc.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -15, getdate()) -- 15 Minuten Gültigkeit pro Thread für Scans\r\n";
            newProc.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 15, getdate()))  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            newProc.CommandCreate += "          AND Scan = 1\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  --UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
            newProc.CommandCreate += "  --  WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
            newProc.CommandCreate += "      \r\n";
            // All flagged rows go in one DELETE, including rows flagged before this call. This
            // procedure takes no lock of its own; spClientAliveSystem_Alive and
            // spClientAliveSystem_Die call it after taking the table lock.
            newProc.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_CleanupThreads')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_CleanupThreads\r\n";
            lstProcs.Add(newProc);
            
            newProc = new DBDefinition();
            newProc.Name = "spClientAliveSystem_DeleteDBUpdLock";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteDBUpdLock(@Node nvarchar(25))\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // In LIKE, _ matches any single character and % matches any run of characters. The
            // pattern therefore matches @Node followed by text containing UPD with at least one
            // character on each side. Example: for @Node 'PC1', the nodes 'PC1_UPD_2' and
            // 'PC1xUPDy' both match, while 'PC2_UPD_2' does not. A NULL @Node makes the pattern
            // NULL and flags nothing.
            newProc.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Node LIKE @Node + '%_UPD_%'\r\n";
            newProc.CommandCreate += "  --UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
            newProc.CommandCreate += "  --  WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
            newProc.CommandCreate += "      \r\n";
            newProc.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spClientAliveSystem_DeleteDBUpdLock')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteDBUpdLock\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spGetTemporaryScanBarcodeInfo";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spGetTemporaryScanBarcodeInfo(@ClientAliveSystemId bigint)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Returns the barcode fields of every scan the client holds, without the image
            // columns.
            newProc.CommandCreate += "  SELECT TemporaryScanId, QueueId, ClientAliveSystemId, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR \r\n";
            newProc.CommandCreate += "  FROM TemporaryScan \r\n";
            newProc.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetTemporaryScanBarcodeInfo')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spGetTemporaryScanBarcodeInfo\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spMoveTemporaryScansToOtherQueue";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spMoveTemporaryScansToOtherQueue(@ClientAliveSystemId bigint, @QueueId int)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Moves every scan a client holds into another queue. Ownership and SortOrderId are
            // kept, so in the new queue these scans sort by their old values among the scans
            // already there.
            newProc.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId\r\n";
            newProc.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveTemporaryScansToOtherQueue')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spMoveTemporaryScansToOtherQueue\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spMoveSingleTemporaryScanToOtherQueue";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spMoveSingleTemporaryScanToOtherQueue(@TemporaryScanId int, @QueueId int)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  DECLARE @SortOrderId INT\r\n";
            // The scan is placed after the current last entry of the target queue: the highest
            // SortOrderId there plus 5, or 10 for an empty queue. Example: a highest value of 40
            // gives 45, which falls between the steps of 10 that spReOrderQueue assigns. The
            // maximum also counts claimed scans, and the moved scan itself if it is already in
            // that queue.
            newProc.CommandCreate += "  SELECT @SortOrderId = Coalesce(Max(SortOrderId) + 5, 10) FROM TemporaryScan WHERE QueueId = @QueueId\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId, SortOrderId = @SortOrderId\r\n";
            newProc.CommandCreate += "  WHERE TemporaryScanId = @TemporaryScanId\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveSingleTemporaryScanToOtherQueue')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spMoveSingleTemporaryScanToOtherQueue\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spCheckLBBarcodeFound";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spCheckLBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Answers, as a bit, whether any scan held by the client carries a NAR or HERNAR
            // value.
            newProc.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (NAR IS NOT NULL OR HERNAR IS NOT NULL))\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "  ELSE\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckLBBarcodeFound')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spCheckLBBarcodeFound\r\n";
            lstProcs.Add(newProc);
            
            newProc = new DBDefinition();
            newProc.Name = "spCheckKBBarcodeFound";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spCheckKBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Same shape as spCheckLBBarcodeFound, but testing SVNr, RezeptNr and SGVignetteNr
            // instead.
            newProc.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (SVNr IS NOT NULL OR RezeptNr IS NOT NULL OR SGVignetteNr IS NOT NULL))\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "  ELSE\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckKBBarcodeFound')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spCheckKBBarcodeFound\r\n";
            lstProcs.Add(newProc);
            
            newProc = new DBDefinition();
            newProc.Name = "spDeleteAllCouponandUnternehmen";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spDeleteAllCouponandUnternehmen(@Yes bit)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Master data may only be removed while no Position exists. Otherwise a severity-16
            // error is raised and nothing is deleted. spCanDeleteAllCouponandUnternehmen answers
            // the same question as a bit without raising an error.
            newProc.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    raiserror('Der Coupon- / Unternehmenstamm konnte nicht gelöscht werden, da bereits Buchungen vorhanden sind!', 16, 2)\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "  ELSE\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            // @Yes must be 1 for anything to happen; any other value returns silently. The DELETEs
            // run in the order CouponCode, CouponInhalt, Coupon, UnternehmenAP, Unternehmen.
            // Afterwards the bookkeeping rows of type 'S' and the DatendienstInfo rows of types 3
            // and 4 are cleared.
            newProc.CommandCreate += "    IF (@Yes = 1)\r\n";
            newProc.CommandCreate += "    BEGIN\r\n";
            newProc.CommandCreate += "      DELETE FROM CouponCode\r\n";
            newProc.CommandCreate += "      DELETE FROM CouponInhalt\r\n";
            newProc.CommandCreate += "      DELETE FROM Coupon\r\n";
            newProc.CommandCreate += "      DELETE FROM UnternehmenAP\r\n";
            newProc.CommandCreate += "      DELETE FROM Unternehmen\r\n";
            newProc.CommandCreate += "      \r\n";
            newProc.CommandCreate += "      DELETE FROM UpdateInfo WHERE Typ = 'S'\r\n";
            newProc.CommandCreate += "      DELETE FROM DownloadInfo WHERE Typ = 'S'\r\n";
            newProc.CommandCreate += "      DELETE FROM DatendienstInfo WHERE (Typ = 3 OR Typ = 4) -- TYP_XML_UNTERN, TYP_XML_COUP\r\n";
            newProc.CommandCreate += "      \r\n";
            newProc.CommandCreate += "      --SELECT * FROM DownloadInfo\r\n";
            newProc.CommandCreate += "      --SELECT * FROM UpdateInfo\r\n";
            newProc.CommandCreate += "      --SELECT * FROM Datendienstinfo\r\n";
            newProc.CommandCreate += "    END\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteAllCouponandUnternehmen')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spDeleteAllCouponandUnternehmen\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spDeleteAllPV";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spDeleteAllPV(@Yes bit)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Unlike the Coupon and Unternehmen variant, this procedure has no Position check.
            // With @Yes 1, Art is emptied and the bookkeeping rows for types 'P' and 'O' and
            // DatendienstInfo types 6 and 7 are removed.
            newProc.CommandCreate += "  IF (@Yes = 1)\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    DELETE FROM Art\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "    DELETE FROM UpdateInfo WHERE (Typ = 'P' OR Typ = 'O')\r\n";
            newProc.CommandCreate += "    DELETE FROM DownloadInfo WHERE (Typ = 'P' OR Typ = 'O')\r\n";
            newProc.CommandCreate += "    DELETE FROM DatendienstInfo WHERE (Typ = 6 OR Typ = 7) --TYP_PV_VOLL, TYP_PV_VOLL\r\n";
            newProc.CommandCreate += "    \r\n";
            newProc.CommandCreate += "    --SELECT * FROM DownloadInfo\r\n";
            newProc.CommandCreate += "    --SELECT * FROM UpdateInfo\r\n";
            newProc.CommandCreate += "    --SELECT * FROM Datendienstinfo\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteAllPV')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spDeleteAllPV\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spCanDeleteAllCouponandUnternehmen";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spCanDeleteAllCouponandUnternehmen\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Returns 1 only while the Position table is empty, the same condition that lets
            // spDeleteAllCouponandUnternehmen proceed.
            newProc.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "  ELSE\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteAllCouponandUnternehmen')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spCanDeleteAllCouponandUnternehmen\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spCanDeleteUnternehmen";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spCanDeleteUnternehmen(@UnternehmenNr INT)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // A company counts as in use, giving 0, when a Beleg or Position refers to it, when a
            // Coupon names it as Abwickler or Initiator, or when it has been exported at least
            // once. Example: a company with no references, but already set online by
            // spMarkAllStammdatenAsExported, has ExportZaehler 1 and cannot be deleted.
            newProc.CommandCreate += "  IF (EXISTS(SELECT * FROM Beleg WHERE AbwicklerNr = @UnternehmenNr)\r\n";
            newProc.CommandCreate += "      OR EXISTS(SELECT * FROM Position WHERE InitiatorNr = @UnternehmenNr)\r\n";
            newProc.CommandCreate += "      OR EXISTS(SELECT * FROM Coupon WHERE Abwickler = @UnternehmenNr OR Initiator = @UnternehmenNr)\r\n";
            newProc.CommandCreate += "      OR EXISTS(SELECT * FROM Unternehmen WHERE UnternehmenNr = @UnternehmenNr AND ExportZaehler > 0))\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "  ELSE\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteUnternehmen')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spCanDeleteUnternehmen\r\n";
            lstProcs.Add(newProc);
            
            newProc = new DBDefinition();
            newProc.Name = "spCanDeleteCoupon";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spCanDeleteCoupon(@CouponNr INT)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  IF (--EXISTS(SELECT * FROM Beleg WHERE UnternehmenNr = @CouponNr)\r\n";
            newProc.CommandCreate += "      --OR \r\n";
            // For coupons, only the export counter decides. Once spMarkAllStammdatenAsExported has
            // raised ExportZaehler above 0, the result is 0.
            newProc.CommandCreate += "      EXISTS(SELECT * FROM Coupon WHERE CouponNr = @CouponNr AND ExportZaehler > 0))\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "  ELSE\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteCoupon')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spCanDeleteCoupon\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            // Name keeps the schema and brackets, while the drop script checks the bare name,
            // which is how sys.procedures stores it.
            newProc.Name = "[dbo].[spCanDeleteBenutzer]";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE [dbo].[spCanDeleteBenutzer](@BenutzerNr INT)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // A user who signed any Beleg or who appears in Protokoll gets 0.
            newProc.CommandCreate += "  IF (EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser = @BenutzerNr)\r\n";
            newProc.CommandCreate += "      OR EXISTS(SELECT * FROM Protokoll WHERE BenutzerNr = @BenutzerNr))\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "  ELSE\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteBenutzer')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spCanDeleteBenutzer\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spUpdate_GetLastUpdate";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spUpdate_GetLastUpdate(@Typ char)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // @Typ is declared char without a length, which T-SQL treats as char(1), so a longer
            // argument is cut to its first character. The latest row is the one with the highest
            // UpdateInfoId, not the latest date.
            newProc.CommandCreate += "  SELECT TOP 1 * FROM UpdateInfo WHERE Typ = @Typ ORDER BY UpdateInfoId DESC\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_GetLastUpdate')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spUpdate_GetLastUpdate\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spUpdate_GetFirstNewUpdate";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spUpdate_GetFirstNewUpdate(@Typ char)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  -- SELECT * FROM UpdateInfo\r\n";
            // Returns the oldest update of the type that has not yet been applied. Marking it with
            // spUpdate_SetEingespielt makes the next call return the following one, so alternating
            // the two steps works through pending updates in insertion order. An empty result
            // means none is left.
            newProc.CommandCreate += "  SELECT TOP 1 * FROM UpdateInfo WHERE Typ = @Typ AND Eingespielt = 0 ORDER BY UpdateInfoId ASC\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_GetFirstNewUpdate')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spUpdate_GetFirstNewUpdate\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spUpdate_SetEingespielt";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spUpdate_SetEingespielt(@UpdateInfoId int)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  UPDATE UpdateInfo SET Eingespielt = 1 WHERE UpdateInfoId = @UpdateInfoId\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_SetEingespielt')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spUpdate_SetEingespielt\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spUpdate_InsLastUpdate";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spUpdate_InsLastUpdate(@FileSize bigint, @FileName nvarchar(100), @LastModifiedDate datetime, @Typ char, @FileId nvarchar(100), @FileInfoVersion nvarchar(50))\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Eingespielt is not among the inserted columns, so its initial value comes from the
            // table definition. spUpdate_GetFirstNewUpdate finds the row only if that value is 0.
            newProc.CommandCreate += "  INSERT INTO UpdateInfo(FileSize, [FileName], LastModifiedDate, Typ, FileId, FileInfoVersion)\r\n";
            newProc.CommandCreate += "                  VALUES(@FileSize, @FileName, @LastModifiedDate, @Typ, @FileId, @FileInfoVersion)\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_InsLastUpdate')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spUpdate_InsLastUpdate\r\n";
            lstProcs.Add(newProc);
            
            newProc = new DBDefinition();
            newProc.Name = "spGetLastEingespieltenDatendienst";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spGetLastEingespieltenDatendienst\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Returns up to ten of the newest successful DatendienstInfo rows of types 3 and 4,
            // newest Datum first.
            newProc.CommandCreate += "  SELECT TOP 10 * FROM DatendienstInfo \r\n";
            newProc.CommandCreate += "    WHERE (Typ = 3 OR Typ = 4) -- TYP_XML_LIEF, TYP_XML_SM\r\n";
            newProc.CommandCreate += "      AND Success = 1\r\n";
            newProc.CommandCreate += "  ORDER BY Datum DESC\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastEingespieltenDatendienst')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spGetLastEingespieltenDatendienst\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spUpdateInfo_GetOldFilesToDelete";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spUpdateInfo_GetOldFilesToDelete(@Typ_PV_Incr char(1), @Typ_Stamm char(1))\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  SELECT * FROM UpdateInfo \r\n";
            // Every row is a candidate unless one of these conditions keeps it: it is the newest
            // row of its type, an unapplied row of one of the two passed types, or the newest
            // applied row of one of those two types. Example for the Stamm type with ids 1 and 2
            // applied and 3 pending: 3 is kept as newest and as pending, 2 as newest applied, so
            // only 1 is returned.
            newProc.CommandCreate += "  WHERE UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo GROUP BY Typ)\r\n";
            newProc.CommandCreate += "    AND UpdateInfoId NOT IN(SELECT UpdateInfoId FROM UpdateInfo WHERE Typ = @Typ_PV_Incr AND Eingespielt = 0) -- keine noch nicht eingespielten inkrementellen Datendienste\r\n";
            newProc.CommandCreate += "    AND UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo WHERE Typ = @Typ_PV_Incr AND Eingespielt = 1) -- der letzte inkrementelle eingespielte bleibt auch\r\n";
            newProc.CommandCreate += "    AND UpdateInfoId NOT IN(SELECT UpdateInfoId FROM UpdateInfo WHERE Typ = @Typ_Stamm AND Eingespielt = 0) -- keine noch nicht eingespielten Datendienste\r\n";
            newProc.CommandCreate += "    AND UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo WHERE Typ = @Typ_Stamm AND Eingespielt = 1) -- der letzte eingespielte Datendienst bleibt auch\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdateInfo_GetOldFilesToDelete')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spUpdateInfo_GetOldFilesToDelete\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spUpdate_DeleteUpdateInfo";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spUpdate_DeleteUpdateInfo(@UpdateInfoId int)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Removes only the UpdateInfo row with this id. Files on disk are not touched here.
            newProc.CommandCreate += "  DELETE FROM UpdateInfo WHERE UpdateInfoId = @UpdateInfoId\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_DeleteUpdateInfo')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spUpdate_DeleteUpdateInfo\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spBackup_GetBackupHistory";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupHistory\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  DECLARE @tmpBackup TABLE(DBName nvarchar(255), LastBackup datetime, DBCreateDate datetime)\r\n";
            newProc.CommandCreate += "  INSERT INTO @tmpBackup(DBName, LastBackup, DBCreateDate)\r\n";
            newProc.CommandCreate += "  SELECT  \r\n";
            newProc.CommandCreate += "     --CONVERT(CHAR(100), SERVERPROPERTY('Servername')) AS Server, \r\n";
            // For each database in the backup history, this collects the finish time of its newest
            // backup of type 'D', which msdb uses for full database backups, together with its
            // creation date.
            newProc.CommandCreate += "     msdb.dbo.backupset.database_name,  \r\n";
            newProc.CommandCreate += "     MAX(msdb.dbo.backupset.backup_finish_date) AS last_db_backup_date,\r\n";
            newProc.CommandCreate += "     MAX(msdb.dbo.backupset.database_creation_date) AS DBCreateDate\r\n";
            newProc.CommandCreate += "  FROM   msdb.dbo.backupmediafamily  \r\n";
            newProc.CommandCreate += "     INNER JOIN msdb.dbo.backupset ON msdb.dbo.backupmediafamily.media_set_id = msdb.dbo.backupset.media_set_id  \r\n";
            newProc.CommandCreate += "     INNER JOIN sys.databases ON msdb.dbo.backupset.database_name = sys.databases.name -- Bereits gelöschte Datenbank hier ausfiltern, da diese sonst immer zum Sichern vorgeschlagen werden\r\n";
            newProc.CommandCreate += "  WHERE  msdb..backupset.type = 'D' \r\n";
            newProc.CommandCreate += "  GROUP BY \r\n";
            newProc.CommandCreate += "     msdb.dbo.backupset.database_name  \r\n";
            newProc.CommandCreate += "  ORDER BY  \r\n";
            newProc.CommandCreate += "     msdb.dbo.backupset.database_name \r\n";
            newProc.CommandCreate += "   \r\n";
            newProc.CommandCreate += "  INSERT INTO @tmpBackup\r\n";
            // Databases without any full backup are added with a NULL LastBackup. Names matching
            // '%_Upd' are then removed. Because _ matches one character, this removes every name
            // ending in Upd that has at least one character in front, such as 'KasseUpd' as well
            // as 'Kasse_Upd'. The four system databases are removed last.
            newProc.CommandCreate += "  SELECT name, NULL, create_date FROM sys.databases WHERE name NOT IN (SELECT DBName FROM @tmpBackup)\r\n";
            newProc.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName LIKE '%_Upd'\r\n";
            newProc.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName IN ('master', 'model', 'msdb', 'tempdb')\r\n";
            newProc.CommandCreate += "  SELECT t.*, CopyWhen, CopyStatus FROM \r\n";
            newProc.CommandCreate += "  (\r\n";
            newProc.CommandCreate += "    SELECT Status.DBName, Letzter.CopyStatus, Erfolgreich.CopyWhen\r\n";
            newProc.CommandCreate += "    FROM\r\n";
            newProc.CommandCreate += "        (SELECT DBName, \r\n";
            newProc.CommandCreate += "                MAX(SicherungsstreckeHistoryNr) LetzterSicherungsstreckeHistoryNr, \r\n";
            // Per database, this finds the newest history entry and the newest entry with
            // CopyStatus 1. Erfolgreich is a left join, so a database with no successful copy keeps
            // the status of its last attempt and shows NULL for CopyWhen.
            newProc.CommandCreate += "                MAX(CASE WHEN CopyStatus = 1 THEN SicherungsstreckeHistoryNr ELSE NULL END) ErfolgreichSicherungsstreckeHistoryNr\r\n";
            newProc.CommandCreate += "        FROM SicherungsstreckeHistory\r\n";
            newProc.CommandCreate += "        GROUP BY DBName) Status\r\n";
            newProc.CommandCreate += "        INNER JOIN SicherungsstreckeHistory Letzter ON Status.LetzterSicherungsstreckeHistoryNr = Letzter.SicherungsstreckeHistoryNr\r\n";
            newProc.CommandCreate += "        LEFT JOIN SicherungsstreckeHistory Erfolgreich ON Status.ErfolgreichSicherungsstreckeHistoryNr = Erfolgreich.SicherungsstreckeHistoryNr\r\n";
            newProc.CommandCreate += "  ) x\r\n";
            // The RIGHT JOIN keeps every database from the list. Databases without any copy
            // history get NULL for CopyWhen and CopyStatus.
            newProc.CommandCreate += "  RIGHT JOIN @tmpBackup t\r\n";
            newProc.CommandCreate += "  ON t.DBName = x.DBName\r\n";
            newProc.CommandCreate += "  ORDER BY DBName\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupHistory')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupHistory\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spBackup_GetBackupFiles";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupFiles(@Path nvarchar(255))\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  CREATE TABLE #FileInfo(ID INT IDENTITY(1,1), Name VARCHAR(200), Depth INT, IsFile BIT)\r\n";
            newProc.CommandCreate += "  INSERT INTO #FileInfo(Name, depth, IsFile)\r\n";
            // xp_dirtree with depth 1 and file flag 1 lists the entries directly inside @Path,
            // both folders and files, into the temporary table.
            newProc.CommandCreate += "  exec master.dbo.xp_dirtree @Path, 1, 1\r\n";
            // Only files whose name matches '%_at_%.bak' are returned, and _ stands for any single
            // character. 'Kasse_at_0800.bak' matches, and so does 'Data1.bak', where 'at' sits
            // between 'D' and 'a'.
            newProc.CommandCreate += "  SELECT * FROM #FileInfo WHERE IsFile = 1 AND Name LIKE '%_at_%.bak'\r\n";
            // The temporary table is dropped explicitly here. It would also disappear when the
            // procedure ends.
            newProc.CommandCreate += "  DROP TABLE #FileInfo\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupFiles')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupFiles\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spBackup_DeleteBackupFile";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spBackup_DeleteBackupFile(@Path nvarchar(255))\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // xp_delete_file with type 0 treats @Path as a backup file and deletes it.
            newProc.CommandCreate += "  exec master.dbo.xp_delete_file 0, @Path\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_DeleteBackupFile')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spBackup_DeleteBackupFile\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spBackup_ListDrives";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spBackup_ListDrives\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  DECLARE @tmpTable TABLE(drive nvarchar(255), Typ nvarchar(255), MBFree int)\r\n";
            newProc.CommandCreate += "  \r\n";
            // xp_fixeddrives lists fixed drives with their free megabytes, and with argument 2 it
            // lists removable drives. Each list is labelled right after its insert by filling the
            // Typ values that are still empty, so the second label only reaches rows from the
            // second call. A drive reported by both calls is merged by GROUP BY, and MIN picks
            // 'Festplatte' because it sorts before 'Wechseldatenträger'.
            newProc.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
            newProc.CommandCreate += "  exec master.dbo.xp_fixeddrives \r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Festplatte' WHERE Typ IS NULL\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
            newProc.CommandCreate += "  exec master.dbo.xp_fixeddrives 2 -- Wechseldatenträger\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Wechseldatenträger' WHERE Typ IS NULL\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  SELECT drive, Min(Typ) as Typ, Min(MBFree) as MBFree from @tmpTable GROUP BY drive\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_ListDrives')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spBackup_ListDrives\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spBackup_GetSettings";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spBackup_GetSettings\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Returns the backup and copy settings stored in Parameter, one row per Parameter row.
            newProc.CommandCreate += "  SELECT BackupPath, BackupTime, BackupGenerations, \r\n";
            newProc.CommandCreate += "         SicherungsstreckeAktiv,\r\n";
            newProc.CommandCreate += "         SicherungsstreckePfad,\r\n";
            newProc.CommandCreate += "         SicherungsstreckeBenutzer,\r\n";
            newProc.CommandCreate += "         SicherungsstreckeKennwort\r\n";
            newProc.CommandCreate += "   FROM Parameter\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetSettings')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spBackup_GetSettings\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spSettings_GetURL";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spSettings_GetURL\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Returns both update source URLs from Parameter, one row per Parameter row.
            newProc.CommandCreate += "  SELECT StammURL, PVStammURL FROM Parameter\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSettings_GetURL')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spSettings_GetURL\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spBackup_SetLastLogin";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spBackup_SetLastLogin(@UserId int)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Each login adds a new row. spBackup_GetLastLogin returns the row with the highest
            // LoginInfoId.
            newProc.CommandCreate += "  INSERT INTO LoginInfo(UserId, LastLoginTime) VALUES(@UserId, getdate())\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_SetLastLogin')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spBackup_SetLastLogin\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spBackup_GetLastLogin";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spBackup_GetLastLogin\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  SELECT TOP 1 LastLoginTime FROM LoginInfo ORDER BY LoginInfoId DESC\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetLastLogin')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spBackup_GetLastLogin\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spDeleteDownloadInfo";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spDeleteDownloadInfo(@DownloadInfoId int)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  DELETE FROM DownloadInfo WHERE DownloadInfoId = @DownloadInfoId\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteDownloadInfo')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spDeleteDownloadInfo\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spSetLastDownloadInfo";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spSetLastDownloadInfo(@Typ char, @FileSize bigint, @FileName nvarchar(100), @LastModifiedDate datetime, @CheckedTime datetime, @ResultText nvarchar(255))\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Appends a download check result without replacing anything. spGetLastDownloadInfo
            // picks the newest row per type.
            newProc.CommandCreate += "  INSERT INTO DownloadInfo(Typ, FileSize, FileName, LastModifiedDate, CheckedTime, ResultText)\r\n";
            newProc.CommandCreate += "  VALUES(@Typ, @FileSize, @FileName, @LastModifiedDate, @CheckedTime, @ResultText)\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSetLastDownloadInfo')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spSetLastDownloadInfo\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spGetLastDownloadInfo";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spGetLastDownloadInfo(@Typ char)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  -- nach 3 Tagen Download erneut versuchen\r\n";
            // Entries marked 'Downloaded' expire after three days, for all types, before the
            // newest entry for @Typ is read. Example: a 'Downloaded' row checked four days ago is
            // deleted. The call then returns an older row or none, so the file no longer counts as
            // fetched.
            newProc.CommandCreate += "  DELETE FROM DownloadInfo WHERE CheckedTime < (dateadd(d, -3, getdate())) AND ResultText = 'Downloaded'\r\n";
            newProc.CommandCreate += "  SELECT TOP 1 * FROM DownloadInfo WHERE Typ = @Typ ORDER BY DownloadInfoId DESC\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastDownloadInfo')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spGetLastDownloadInfo\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spInsSicherungsstreckeHistory";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spInsSicherungsstreckeHistory(@DBName nvarchar(500), @FromPath nvarchar(500), @ToPath nvarchar(500), @CopyWhen datetime, @CopyStatus int)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Before the new entry is written, earlier entries for the same database still at
            // CopyStatus 2 are set to 0. If the new entry itself has status 2, the database is
            // left with at most one pending copy. spGetSicherungsstreckeToDo returns that copy and
            // spFinishSicherungsstreckeToDo closes it.
            newProc.CommandCreate += "  UPDATE SicherungsstreckeHistory SET CopyStatus = 0 WHERE CopyStatus = 2 AND DBName = @DBName --alle vorigen auf Fehler setzen\r\n";
            newProc.CommandCreate += "  INSERT INTO SicherungsstreckeHistory(DBName, FromPath, ToPath, CopyWhen, CopyStatus)\r\n";
            newProc.CommandCreate += "       VALUES(@DBName, @FromPath, @ToPath, @CopyWhen, @CopyStatus)\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spInsSicherungsstreckeHistory')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spInsSicherungsstreckeHistory\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spGetSicherungsstreckeToDo";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spGetSicherungsstreckeToDo\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Returns every pending entry with status 2, across all databases.
            newProc.CommandCreate += "  SELECT * FROM SicherungsstreckeHistory WHERE CopyStatus = 2\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetSicherungsstreckeToDo')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spGetSicherungsstreckeToDo\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spFinishSicherungsstreckeToDo";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spFinishSicherungsstreckeToDo(@SicherungsstreckeHistoryNr int, @CopyStatus int, @CopyWhen datetime)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Writes the final status and time of one entry. spBackup_GetBackupHistory treats
            // status 1 as the last successful copy.
            newProc.CommandCreate += "  UPDATE SicherungsstreckeHistory SET CopyStatus = @CopyStatus, CopyWhen = @CopyWhen\r\n";
            newProc.CommandCreate += "    WHERE SicherungsstreckeHistoryNr = @SicherungsstreckeHistoryNr\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spFinishSicherungsstreckeToDo')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spFinishSicherungsstreckeToDo\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spDoExportChecks";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spDoExportChecks(@CouponNr INT, @ExportStatus_ZuDeaktivieren INT, @ExportStatus_Deaktiviert INT, \r\n";
            newProc.CommandCreate += "                                  @VerrechnungTyp_Mail INT, @VerrechnungTyp_Webservice INT, @VerrechnungTyp_Papier INT, @VerrechnungTyp_Keine INT)\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  \r\n";
            newProc.CommandCreate += "  --ExportStatus von Abwickler und Initiator darf nicht Deaktiviert oder ZuDeaktivieren sein.\r\n";
            // Each SELECT produces one message per problem found for the coupon, and UNION merges
            // them into one list without duplicate messages. The result column takes its name from
            // the first SELECT, which has no alias, so the later 'as Fehler' aliases do not name
            // it. An empty result means every check passed.
            newProc.CommandCreate += "  SELECT \r\n";
            newProc.CommandCreate += "  'Das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' wird für einen aktiven Coupon referenziert, ist aber deaktiviert.'\r\n";
            // Both the Initiator and the Abwickler are checked against the two deactivation codes
            // passed in.
            newProc.CommandCreate += "           FROM Unternehmen WHERE (   UnternehmenNr IN (SELECT Initiator FROM Coupon WHERE CouponNr = @CouponNr)\r\n";
            newProc.CommandCreate += "                                   OR UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
            newProc.CommandCreate += "                              AND (ExportStatus = @ExportStatus_Deaktiviert OR ExportStatus = @ExportStatus_ZuDeaktivieren)\r\n";
            newProc.CommandCreate += "  UNION                              \r\n";
            newProc.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt die Mail-Adresse zur Abrechnung per Mail.' as Fehler\r\n";
            newProc.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
            // Data counts as missing when it is NULL, empty or only spaces: Coalesce turns NULL
            // into '' and LTRIM/RTRIM strip blanks, so ' ' fails too. Each requirement is tested
            // only for the Abwickler and only for the billing type that needs it. Mail needs Mail,
            // Webservice needs Grosshandelskennung, and Papier needs Strasse, PLZ, Ort and Land.
            newProc.CommandCreate += "                            AND Coalesce(LTRIM(RTRIM(Mail)), '') = ''      \r\n";
            newProc.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Mail\r\n";
            newProc.CommandCreate += "  UNION                              \r\n";
            newProc.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt die GH-Kennung zur Abrechnung per Webservice.' as Fehler\r\n";
            newProc.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
            newProc.CommandCreate += "                            AND Coalesce(LTRIM(RTRIM(Grosshandelskennung)), '') = ''                          \r\n";
            newProc.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Webservice\r\n";
            newProc.CommandCreate += "  UNION                              \r\n";
            newProc.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt die Straße zur Abrechnung mittels Papierbeleg.' as Fehler\r\n";
            newProc.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
            newProc.CommandCreate += "                            AND (   Coalesce(LTRIM(RTRIM(Strasse)), '') = '')\r\n";
            newProc.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Papier\r\n";
            newProc.CommandCreate += "  UNION                              \r\n";
            newProc.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt die PLZ zur Abrechnung mittels Papierbeleg.' as Fehler\r\n";
            newProc.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
            newProc.CommandCreate += "                            AND (Coalesce(LTRIM(RTRIM(PLZ)), '') = '')\r\n";
            newProc.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Papier\r\n";
            newProc.CommandCreate += "  UNION                              \r\n";
            newProc.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt der Ort zur Abrechnung mittels Papierbeleg.' as Fehler\r\n";
            newProc.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
            newProc.CommandCreate += "                            AND (Coalesce(LTRIM(RTRIM(Ort)), '') = '')\r\n";
            newProc.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Papier\r\n";
            newProc.CommandCreate += "  UNION                              \r\n";
            newProc.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt das Land zur Abrechnung mittels Papierbeleg.' as Fehler\r\n";
            newProc.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
            newProc.CommandCreate += "                            AND (Coalesce(LTRIM(RTRIM(Land)), '') = '')\r\n";
            newProc.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Papier\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDoExportChecks')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spDoExportChecks\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spGetNext_Position_JournalNummer";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spGetNext_Position_JournalNummer\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Returns the highest JournalNummer plus one, or 1 on an empty table. The number is
            // not reserved and becomes taken only when a Position row with it is saved. Duplicate
            // numbers are what spCheckConsistencyPosition reports.
            newProc.CommandCreate += "  SELECT Coalesce(Max(JournalNummer), 0) + 1 as Nummer FROM Position\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetNext_Position_JournalNummer')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spGetNext_Position_JournalNummer\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spGetNext_Beleg_BelegNummer";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spGetNext_Beleg_BelegNummer\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Uses the same scheme for BelegNummer in Beleg: highest plus one, or 1 when empty,
            // with nothing reserved.
            newProc.CommandCreate += "  SELECT Coalesce(Max(BelegNummer), 0) + 1 as Nummer FROM Beleg\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetNext_Beleg_BelegNummer')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spGetNext_Beleg_BelegNummer\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spGetLetzteAbrechnungProCoupon";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spGetLetzteAbrechnungProCoupon\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  SELECT x.CouponNr, x.Bezeichnung, \r\n";
            newProc.CommandCreate += "         Beleg.BelegNr, AbgerechnetBis, Beleg.BelegNummer\r\n";
            newProc.CommandCreate += "  FROM\r\n";
            newProc.CommandCreate += "  (\r\n";
            newProc.CommandCreate += "    SELECT Coupon.CouponNr,\r\n";
            newProc.CommandCreate += "           Coupon.Bezeichnung,\r\n";
            // For each coupon, the latest DatumBis and the highest BelegNr are two separate maxima
            // over non-cancelled positions in non-cancelled Belege, so they can come from
            // different Belege. The outer join then fetches the BelegNummer of the highest
            // BelegNr.
            newProc.CommandCreate += "           MAX(DatumBis) as AbgerechnetBis,      \r\n";
            newProc.CommandCreate += "           MAX(Position.BelegNr) as MaxBelegNr\r\n";
            newProc.CommandCreate += "      FROM Coupon\r\n";
            newProc.CommandCreate += "      LEFT JOIN Position ON Position.CouponNr = Coupon.CouponNr\r\n";
            newProc.CommandCreate += "      LEFT JOIN Beleg ON Beleg.BelegNr = Position.BelegNr\r\n";
            // These WHERE conditions test columns of the left-joined tables. Coupons without such
            // a position are therefore filtered out rather than returned with NULLs.
            newProc.CommandCreate += "      WHERE Position.Storniert = 0\r\n";
            newProc.CommandCreate += "        AND Beleg.Storniert = 0\r\n";
            newProc.CommandCreate += "    GROUP BY Coupon.CouponNr, Coupon.Bezeichnung\r\n";
            newProc.CommandCreate += "  ) x LEFT JOIN Beleg ON Beleg.BelegNr = x.MaxBelegNr\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLetzteAbrechnungProCoupon')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spGetLetzteAbrechnungProCoupon\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spGetCouponAbrechnungen";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spGetCouponAbrechnungen\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            newProc.CommandCreate += "  SELECT Coupon.CouponNr,\r\n";
            newProc.CommandCreate += "         --Coupon.Bezeichnung,\r\n";
            newProc.CommandCreate += "         Position.BelegNr\r\n";
            newProc.CommandCreate += "    FROM Coupon\r\n";
            newProc.CommandCreate += "    LEFT JOIN Position ON Position.CouponNr = Coupon.CouponNr\r\n";
            newProc.CommandCreate += "    LEFT JOIN Beleg ON Beleg.BelegNr = Position.BelegNr\r\n";
            // Returns one row per non-cancelled position of a non-cancelled Beleg, so a Beleg with
            // several positions for one coupon appears several times. As above, coupons without
            // such positions do not appear.
            newProc.CommandCreate += "    WHERE Position.Storniert = 0\r\n";
            newProc.CommandCreate += "      AND Beleg.Storniert = 0\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetCouponAbrechnungen')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spGetCouponAbrechnungen\r\n";
            lstProcs.Add(newProc);
            
            newProc = new DBDefinition();
            newProc.Name = "spWawiSynced";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spWawiSynced\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Stores the current MX value of vwCouponVersion as the version at which the last sync
            // happened. spWawiNeedSync compares against the newest of these entries.
            newProc.CommandCreate += "  INSERT INTO CouponSyncLog(SyncedAtVersion)\r\n";
            newProc.CommandCreate += "  SELECT MX From vwCouponVersion\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spWawiSynced')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spWawiSynced\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spWawiNeedSync";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spWawiNeedSync\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Returns 0 only when all three conditions hold: a sync has been logged, Parameter has
            // WawiTyp 10 or 30, and the newest logged version equals the current MX. Example:
            // logged 500 with current 500 gives 0, and once MX becomes 501 the result is 1. If the
            // view yields NULL, the comparison is not true and the result is 1.
            newProc.CommandCreate += "  IF EXISTS(SELECT * FROM CouponSyncLog) AND\r\n";
            newProc.CommandCreate += "     EXISTS(SELECT * FROM Parameter WHERE WawiTyp = 10 OR WawiTyp = 30) AND -- derzeit sind nur DALTATRO und DALTATRO2 möglich\r\n";
            newProc.CommandCreate += "     (SELECT TOP 1 SyncedAtVersion FROM CouponSyncLog ORDER BY CouponSyncLogId DESC) = (SELECT MX From vwCouponVersion)\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    SELECT CAST(0 as INT) as NeedToSync\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "  ELSE\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    SELECT CAST(1 as INT) as NeedToSync\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spWawiNeedSync')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spWawiNeedSync\r\n";
            lstProcs.Add(newProc);

            newProc = new DBDefinition();
            newProc.Name = "spArtikelStammNeeded";
            newProc.CommandCreate = "";
            newProc.CommandCreate += "CREATE PROCEDURE spArtikelStammNeeded\r\n";
            newProc.CommandCreate += "AS\r\n";
            newProc.CommandCreate += "BEGIN\r\n";
            // Returns 1 when any Parameter row has ZentraleInstanz set to 1, and 0 otherwise. An
            // empty Parameter table also gives 0.
            newProc.CommandCreate += "  IF EXISTS(SELECT * FROM Parameter P WHERE P.ZentraleInstanz = 1)\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    SELECT CAST(1 as INT) as ArtikelStammNeeded\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "  ELSE\r\n";
            newProc.CommandCreate += "  BEGIN\r\n";
            newProc.CommandCreate += "    SELECT CAST(0 as INT) as ArtikelStammNeeded\r\n";
            newProc.CommandCreate += "  END\r\n";
            newProc.CommandCreate += "END\r\n";
            newProc.CommandDrop = "";
            newProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spArtikelStammNeeded')\r\n";
            newProc.CommandDrop += "  DROP PROCEDURE spArtikelStammNeeded\r\n";
            lstProcs.Add(newProc);
        }
    }
}
