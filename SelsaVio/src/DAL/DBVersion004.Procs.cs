/*
 * Registers the definitions of the stored procedures for this database version: InitProcs builds
 * one DBDefinition per procedure, fills Name, a CREATE PROCEDURE script assembled line by line,
 * and a DROP script guarded by a lookup in sys.procedures, then appends each one to lstProcs. The
 * procedures cover the scan queue in TemporaryScan, heartbeat coordination of upload threads and
 * clients, consistency checks and the ChangesetInformation snapshot, export status changes of
 * master data, the separate document database, backup and download bookkeeping, and checks on
 * coupons before export. Several scripts call one another by exec. For example,
 * spTempReEnableConsistencyCheck runs both consistency checks and then
 * spUpdateChangesetInformation, and spInsTemporaryScan runs spClientAliveSystem_Alive, which runs
 * spClientAliveSystem_CleanupThreads, so a calling procedure can only run once its callees exist.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace SelsaVio.DAL
{
  public partial class DBVersion004 : DBVersionBase, IDBVersionInit
  {
    #region IDBVersionInit Members

    /// <summary>
    /// Every block assigns a new DBDefinition, sets Name, CommandCreate and CommandDrop, and adds
    /// it to lstProcs in the order the blocks appear. CREATE PROCEDURE must be the first statement
    /// in its batch, so each CommandCreate has to be executed as a batch of its own, with nothing
    /// put before it. The drop scripts test sys.procedures first, so running one when the procedure
    /// is absent does nothing. A procedure that execs a callee defined further down can still be
    /// created, because SQL Server resolves the callee only when the caller runs.
    /// </summary>
    public void InitProcs()
    {
      // The variable gets a new instance before every block. lstProcs keeps references, so reusing
      // one instance without new would overwrite the entry already added instead of adding
      // another.
      DBDefinition objDB = null;

      objDB = new DBDefinition();
      // Name is the procedure name used in the scripts. The drop check compares it against
      // sys.procedures.name, which holds the bare name without schema or brackets.
      objDB.Name = "UpdateGesamtBezeichnung";
      objDB.CommandCreate = "";
      // Joins the parts into one display text. With @Bezeichnung 'Tablette', @StaerkeAngabe ' 500
      // mg', @HatStueckZahl 1, @StueckZahl 20 and @Einheit 'Stk', the result is 'Tablette 500 mg -
      // 20 Stk'; LTRIM has removed the strength's leading blank. The text is then written to the
      // StaerkeStueck row whose number is @StaerkeStueckNr, and an unknown number updates nothing.
      objDB.CommandCreate += "CREATE PROCEDURE UpdateGesamtBezeichnung(@StaerkeStueckNr INT, @Bezeichnung VARCHAR(100), @StaerkeAngabe VARCHAR(100), @HatStueckZahl BIT, @StueckZahl INT, @Einheit VARCHAR(50))\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "    -- Aktualisiert Gesamtbezeichnung bestehend aus Bezeichnung, Staerke, Stueckzahl, Einheit\r\n";
      objDB.CommandCreate += "    DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
      objDB.CommandCreate += "    SET @GesamtBezeichnung = @Bezeichnung\r\n";
      // A NULL strength or the text '0' skips the whole block, so the piece count is left out too,
      // even when @HatStueckZahl is 1. The result is then @Bezeichnung alone.
      objDB.CommandCreate += "    IF @StaerkeAngabe IS NOT NULL AND @StaerkeAngabe <> '0'\r\n";
      objDB.CommandCreate += "    BEGIN \r\n";
      objDB.CommandCreate += "        SET @GesamtBezeichnung += ' ' + LTRIM(@StaerkeAngabe)\r\n";
      objDB.CommandCreate += "        IF @HatStueckZahl = 1 AND @StueckZahl IS NOT NULL\r\n";
      // The parts can add up to 265 characters (100 + 1 + 100 + 3 + 10 + 1 + 50), more than the
      // 250 of @GesamtBezeichnung, and the assignment cuts off the excess. Under the default
      // CONCAT_NULL_YIELDS_NULL setting, a NULL @Einheit or @Bezeichnung turns the whole text into
      // NULL.
      objDB.CommandCreate += "            SET @GesamtBezeichnung += ' - ' + CAST(@StueckZahl AS VARCHAR(10)) + ' ' + @Einheit\r\n";
      objDB.CommandCreate += "    END\r\n";
      objDB.CommandCreate += "    UPDATE StaerkeStueck SET GesamtBezeichnung = @GesamtBezeichnung WHERE StaerkeStueckNr = @StaerkeStueckNr\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'UpdateGesamtBezeichnung')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE UpdateGesamtBezeichnung\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      objDB.Name = "spGetJournalCS--";
      objDB.CommandCreate = "";
      // The two dashes start a T-SQL line comment, so the server ignores the rest of this line,
      // parameter list included. It creates a procedure named spGetJournalCS with no parameters,
      // which is the name the drop script checks, while Name keeps the dashes as written.
      objDB.CommandCreate += "CREATE PROCEDURE spGetJournalCS--(@Jahr INT)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      // The dashes before WHERE turn the year filter into a comment, so this check and the select
      // below cover every row of ChangesetInformation. When the table is empty, the single result
      // is the string 'Empty' in an unnamed column.
      objDB.CommandCreate += "  IF NOT EXISTS(SELECT * FROM ChangesetInformation)-- WHERE Jahr = @Jahr)\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SELECT 'Empty'\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  ELSE\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      // Builds a change stamp from the position count, two underscores, and the sum of the two
      // LastChanged values. With PositionsCount 120, PosLastChanged 5000 and BelegLastChanged
      // 7000, the row reads '120__12000'. spUpdateChangesetInformation leaves exactly one row in
      // this table, so one stamp comes back.
      objDB.CommandCreate += "    SELECT cast(PositionsCount as varchar(20)) + '__' \r\n";
      objDB.CommandCreate += "    + cast((PosLastChanged + BelegLastChanged) as varchar(20)) as Col1 \r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "    FROM ChangesetInformation --WHERE Jahr = @Jahr\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetJournalCS')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spGetJournalCS\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      objDB.Name = "spGetProtokollCS";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spGetProtokollCS\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DECLARE @ProtokollNr INT\r\n";
      // SELECT TOP 1 into a variable leaves @ProtokollNr NULL when Protokoll has no rows, which is
      // how the empty case is detected; otherwise it holds the highest ProtokollNr.
      objDB.CommandCreate += "  SELECT TOP 1 @ProtokollNr = ProtokollNr FROM Protokoll ORDER BY ProtokollNr DESC\r\n";
      objDB.CommandCreate += "  IF @ProtokollNr IS NULL\r\n";
      objDB.CommandCreate += "    SELECT 'empty' as Result\r\n";
      objDB.CommandCreate += "  ELSE\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      // With 42 rows and a highest ProtokollNr of 57, the result is '42__57'. The empty marker
      // here is lowercase 'empty' in a column named Result, while spGetJournalCS returns 'Empty',
      // so callers comparing the strings must match each one exactly.
      objDB.CommandCreate += "    SELECT cast(COUNT(*) as nvarchar(20)) + '__' + cast(@ProtokollNr as nvarchar(20)) as Result FROM Protokoll\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetProtokollCS')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spGetProtokollCS\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Renumbers the SortOrderId of every unclaimed scan, queue by queue, to 10, 20, 30 and so
      // on, keeping the relative order apart from the special values handled in the ranking.
      // Claimed rows keep their value. The gaps of ten leave room for values such as Max + 5,
      // which spMoveSingleTemporaryScanToOtherQueue writes.
      objDB.Name = "spReOrderQueue";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spReOrderQueue\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DECLARE @iQueue INT\r\n";
      objDB.CommandCreate += "  SET @iQueue = 0\r\n";
      objDB.CommandCreate += "    \r\n";
      // The loop visits QueueId 0 through 7 only; scans in any other queue are never renumbered.
      objDB.CommandCreate += "  WHILE(@iQueue < 8) -- 0-6 Belege, 7 = Benutzer\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      // The UPDATE joins a derived table back on TemporaryScanId and writes each row its own rank,
      // so one statement renumbers a whole queue.
      objDB.CommandCreate += "    UPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
      objDB.CommandCreate += "    FROM\r\n";
      objDB.CommandCreate += "    (\r\n";
      objDB.CommandCreate += "      SELECT TemporaryScanId, \r\n";
      objDB.CommandCreate += "             SortOrderID, \r\n";
      // The CASE puts ordinary values first, rows with SortOrderId 0 next, and rows at or below
      // -50000 last; within each group, SortOrderId and then TemporaryScanId break ties. Example:
      // values 5, 0, -60000 and 3 become 3 → 10, 5 → 20, 0 → 30 and -60000 → 40. After one run
      // every value is a positive multiple of ten, so a zero or very negative value keeps its
      // special place only until the next reorder.
      objDB.CommandCreate += "             ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
      objDB.CommandCreate += "      FROM TemporaryScan \r\n";
      objDB.CommandCreate += "      WHERE QueueId = @iQueue \r\n";
      // Rows with a ClientAliveSystemId are held by a client and are left out of both the ranking
      // and the update.
      objDB.CommandCreate += "        AND ClientAliveSystemId IS NULL\r\n";
      objDB.CommandCreate += "    )x\r\n";
      objDB.CommandCreate += "    WHERE\r\n";
      objDB.CommandCreate += "    x.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "    SET @iQueue = @iQueue + 1\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spReOrderQueue')\r\n";
      objDB.CommandDrop += "DROP PROCEDURE spReOrderQueue\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Gives every row that still lacks a DatendienstGuid a fresh NEWID in Aktion, Coupon,
      // CouponInhalt, CouponCode, Unternehmen and UnternehmenAP. Rows that already have a value
      // are untouched, so a second run only fills new gaps and never changes an existing
      // identifier. NEWID is evaluated per row, so each updated row gets its own value.
      objDB.Name = "spFillDatendienstId";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spFillDatendienstId\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  UPDATE Aktion \r\n";
      objDB.CommandCreate += "    SET Aktion.DatendienstGuid = NEWID()\r\n";
      objDB.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
      objDB.CommandCreate += "  UPDATE Coupon\r\n";
      objDB.CommandCreate += "    SET Coupon.DatendienstGuid = newid()\r\n";
      objDB.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
      objDB.CommandCreate += "  UPDATE CouponInhalt\r\n";
      objDB.CommandCreate += "    SET CouponInhalt.DatendienstGuid = newid()\r\n";
      objDB.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
      objDB.CommandCreate += "  UPDATE CouponCode\r\n";
      objDB.CommandCreate += "    SET CouponCode.DatendienstGuid = newid()\r\n";
      objDB.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "  UPDATE Unternehmen\r\n";
      objDB.CommandCreate += "    SET Unternehmen.DatendienstGuid = newid()\r\n";
      objDB.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "  UPDATE UnternehmenAP\r\n";
      objDB.CommandCreate += "    SET UnternehmenAP.DatendienstGuid = newid()\r\n";
      objDB.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstId')\r\n";
      objDB.CommandDrop += "DROP PROCEDURE spFillDatendienstId\r\n";
      lstProcs.Add(objDB);
    
      objDB = new DBDefinition();
      // Recomputes StaerkeNr for every StaerkeStueck row as the rank of its Staerke text among the
      // distinct strengths of the same coupon.
      objDB.Name = "spKorrigiereStaerkeNr";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spKorrigiereStaerkeNr\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DECLARE @tmpTable TABLE(CouponNr int, Staerke nvarchar(50), NewStaerkeNr int)\r\n";
      objDB.CommandCreate += "  INSERT INTO @tmpTable \r\n";
      objDB.CommandCreate += "  SELECT CouponNr, Staerke, \r\n";
      // ROW_NUMBER is evaluated after the GROUP BY, so each distinct Staerke per coupon gets one
      // number. Ordering by length before text gives a numeric-looking order for strengths with
      // the same unit: '5mg', '10mg' and '100mg' become 1, 2 and 3, whereas a plain text sort
      // would give '100mg', '10mg', '5mg'. A NULL Staerke has a NULL length, sorts first and so
      // gets number 1.
      objDB.CommandCreate += "       ROW_NUMBER() OVER (PARTITION BY CouponNr ORDER BY CouponNr, LEN(Staerke), Staerke) as NewStaerkeNr\r\n";
      objDB.CommandCreate += "       FROM StaerkeStueck \r\n";
      objDB.CommandCreate += "       GROUP BY CouponNr, LEN(Staerke), Staerke\r\n";
      objDB.CommandCreate += "  UPDATE StaerkeStueck \r\n";
      // The UPDATE has no WHERE, so every row is rewritten. The subquery matches on coupon and
      // text and treats two NULLs as equal, so rows without a strength find their number too
      // instead of receiving NULL.
      objDB.CommandCreate += "  SET StaerkeNr = (SELECT NewStaerkeNr FROM @tmpTable T \r\n";
      objDB.CommandCreate += "                          WHERE T.CouponNr = StaerkeStueck.CouponNr \r\n";
      objDB.CommandCreate += "                            AND (T.Staerke = StaerkeStueck.Staerke OR (T.Staerke IS NULL AND StaerkeStueck.Staerke IS NULL)))\r\n";
      objDB.CommandCreate += "                            \r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spKorrigiereStaerkeNr')\r\n";
      objDB.CommandDrop += "DROP PROCEDURE spKorrigiereStaerkeNr\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Same guid fill as spFillDatendienstId, limited to Unternehmen.
      objDB.Name = "spFillDatendienstIdUnternehmen";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spFillDatendienstIdUnternehmen\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  UPDATE Unternehmen\r\n";
      objDB.CommandCreate += "  SET Unternehmen.DatendienstGuid = newid()\r\n";
      objDB.CommandCreate += "  WHERE DatendienstGuid IS NULL\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstIdUnternehmen')\r\n";
      objDB.CommandDrop += "DROP PROCEDURE spFillDatendienstIdUnternehmen\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Moves Coupon and Aktion rows from the Online status to the Abgelaufen status once
      // BisAbrechnung lies before the current time. Both status codes are passed in, so the
      // procedure holds no status numbers itself. A NULL BisAbrechnung never satisfies the
      // comparison, so such rows stay Online, and ExportZaehler is not changed.
      objDB.Name = "spMarkStammdatenAsAbgelaufen";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spMarkStammdatenAsAbgelaufen(@ExportStatus_Online int, \r\n";
      objDB.CommandCreate += "                                              @ExportStatus_Abgelaufen int)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "\t-- Online -> Abgelaufen\r\n";
      objDB.CommandCreate += "  UPDATE Coupon SET /*ExportZaehler = ExportZaehler + 1,*/ ExportStatus = @ExportStatus_Abgelaufen \r\n";
      objDB.CommandCreate += "      WHERE ExportStatus IN(@ExportStatus_Online) AND BisAbrechnung < GETDATE()\r\n";
      objDB.CommandCreate += "      \r\n";
      objDB.CommandCreate += "  UPDATE Aktion SET /*ExportZaehler = ExportZaehler + 1,*/ ExportStatus = @ExportStatus_Abgelaufen \r\n";
      objDB.CommandCreate += "      WHERE ExportStatus IN(@ExportStatus_Online) AND BisAbrechnung < GETDATE()\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spMarkStammdatenAsAbgelaufen')\r\n";
      objDB.CommandDrop += "DROP PROCEDURE spMarkStammdatenAsAbgelaufen\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Applies the status changes that follow an export, first for Aktion, then Coupon, then
      // Unternehmen, all keyed by status codes passed in. For Aktion and Coupon: expired Online
      // rows become Abgelaufen, expired Neu or Geändert rows become AbgelaufenG, current Neu or
      // Geändert rows become Online, and ZuDeaktivieren rows become Deaktiviert. ExportZaehler
      // rises only on the moves to Online and to Deaktiviert, and that counter is what
      // spCanDeleteUnternehmen, spCanDeleteAktion and spCanDeleteCoupon test before allowing
      // deletion.
      objDB.Name = "spMarkAllStammdatenAsExported";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spMarkAllStammdatenAsExported(@ExportStatus_Neu int,\r\n";
      objDB.CommandCreate += "                                               @ExportStatus_Online int, \r\n";
      objDB.CommandCreate += "                                               @ExportStatus_Geaendert int,\r\n";
      objDB.CommandCreate += "                                               @ExportStatus_Abgelaufen int,\r\n";
      objDB.CommandCreate += "                                               @ExportStatus_AbgelaufenG int,\r\n";
      objDB.CommandCreate += "                                               @ExportStatus_Deaktiviert int,\r\n";
      objDB.CommandCreate += "                                               @ExportStatus_ZuDeaktivieren int)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  -- Online -> Abgelaufen\r\n";
      objDB.CommandCreate += "  UPDATE Aktion SET /*ExportZaehler = ExportZaehler + 1,*/ ExportStatus = @ExportStatus_Abgelaufen \r\n";
      objDB.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Online) AND BisAbrechnung < GETDATE()\r\n";
      objDB.CommandCreate += "   \r\n";
      objDB.CommandCreate += "  -- Neu, Geändert -> AbgelaufenG\r\n";
      // This step runs before the move to Online, so an expired Neu or Geändert row is taken out
      // first and is neither counted nor set Online. GETDATE is evaluated once per statement, for
      // all its rows.
      objDB.CommandCreate += "  UPDATE Aktion SET /*ExportZaehler = ExportZaehler + 1,*/ ExportStatus = @ExportStatus_AbgelaufenG \r\n";
      objDB.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung < GETDATE()\r\n";
      objDB.CommandCreate += "   \r\n";
      objDB.CommandCreate += "  -- Neu, Geändert -> Online\r\n";
      // Only rows whose BisAbrechnung lies in the future reach Online. A NULL BisAbrechnung fails
      // both comparisons, so such a Neu or Geändert row keeps its status and is not counted.
      objDB.CommandCreate += "  UPDATE Aktion SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Online \r\n";
      objDB.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung > GETDATE()\r\n";
      objDB.CommandCreate += "   \r\n";
      objDB.CommandCreate += "  -- Neu, Geändert -> AbgelaufenG\r\n";
      objDB.CommandCreate += "  UPDATE Aktion SET /*ExportZaehler = ExportZaehler + 1, */ ExportStatus = @ExportStatus_AbgelaufenG\r\n";
      objDB.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung < GETDATE()\r\n";
      objDB.CommandCreate += "   \r\n";
      objDB.CommandCreate += "  -- ZuDeaktivieren -> Deaktiviert\r\n";
      // Deactivation ignores dates: every ZuDeaktivieren row becomes Deaktiviert and its counter
      // rises by one.
      objDB.CommandCreate += "  UPDATE Aktion SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Deaktiviert \r\n";
      objDB.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_ZuDeaktivieren)\r\n";
      objDB.CommandCreate += "   \r\n";
      objDB.CommandCreate += "  ---------------------------------------------------------------------------------------------------\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  -- Online -> Abgelaufen\r\n";
      objDB.CommandCreate += "  UPDATE Coupon SET /*ExportZaehler = ExportZaehler + 1,*/ ExportStatus = @ExportStatus_Abgelaufen \r\n";
      objDB.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Online) AND BisAbrechnung < GETDATE()\r\n";
      objDB.CommandCreate += "   \r\n";
      objDB.CommandCreate += "  -- Neu, Geändert -> AbgelaufenG\r\n";
      objDB.CommandCreate += "  UPDATE Coupon SET /*ExportZaehler = ExportZaehler + 1,*/ ExportStatus = @ExportStatus_AbgelaufenG \r\n";
      objDB.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung < GETDATE()\r\n";
      objDB.CommandCreate += "   \r\n";
      objDB.CommandCreate += "  -- Neu, Geändert -> Online\r\n";
      objDB.CommandCreate += "  UPDATE Coupon SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Online \r\n";
      objDB.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung > GETDATE()\r\n";
      objDB.CommandCreate += "   \r\n";
      objDB.CommandCreate += "  -- Neu, Geändert -> AbgelaufenG\r\n";
      objDB.CommandCreate += "  UPDATE Coupon SET /*ExportZaehler = ExportZaehler + 1, */ ExportStatus = @ExportStatus_AbgelaufenG\r\n";
      objDB.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung < GETDATE()\r\n";
      objDB.CommandCreate += "   \r\n";
      objDB.CommandCreate += "  -- ZuDeaktivieren -> Deaktiviert\r\n";
      objDB.CommandCreate += "  UPDATE Coupon SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Deaktiviert \r\n";
      objDB.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_ZuDeaktivieren)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  ---------------------------------------------------------------------------------------------------\r\n";
      objDB.CommandCreate += "   \r\n";
      // Unternehmen has no date rule: all Neu or Geändert rows go Online and ZuDeaktivieren rows
      // go Deaktiviert, each with the counter raised.
      objDB.CommandCreate += "  UPDATE Unternehmen SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Online WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert)\r\n";
      objDB.CommandCreate += "  UPDATE Unternehmen SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Deaktiviert WHERE ExportStatus IN(@ExportStatus_ZuDeaktivieren)\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spMarkAllStammdatenAsExported')\r\n";
      objDB.CommandDrop += "DROP PROCEDURE spMarkAllStammdatenAsExported\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      // Stores one scanned image in three resolutions, with its barcode fields and rotation, in
      // TemporaryScan and returns the new TemporaryScanId. A non-NULL @ClientAliveSystemId inserts
      // the row already held by that client, which keeps it out of spReOrderQueue and
      // spDeleteTemporaryDocumentQueue until it is released.
      objDB.Name = "spInsTemporaryScan";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spInsTemporaryScan(@SortOrderId int, @QueueId int, @ClientAliveSystemId bigint, @Typ nvarchar(10), @ImageBytes varbinary(max), @ImageBytesLowRes varbinary(max), @ImageBytesHighRes varbinary(max), @SVNr nvarchar(50), @RezeptNr nvarchar(50), @SGVignetteNr nvarchar(50), @NAR nvarchar(50), @HERNAR nvarchar(50), @Rotation int)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      // NOCOUNT stops the row-count messages of the INSERT, so only the result sets below reach
      // the caller.
      objDB.CommandCreate += "  SET NOCOUNT ON\r\n";
      objDB.CommandCreate += "  INSERT INTO TemporaryScan(SortOrderId, QueueId, ClientAliveSystemId, Typ, ImageBytes, ImageBytesLowRes, ImageBytesHighRes, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR, Rotation) \r\n";
      objDB.CommandCreate += "             VALUES(@SortOrderId, @QueueId, @ClientAliveSystemId, @Typ, @ImageBytes, @ImageBytesLowRes, @ImageBytesHighRes, @SVNr, @RezeptNr, @SGVignetteNr, @NAR, @HERNAR, @Rotation)\r\n";
      objDB.CommandCreate += "  --SELECT IDENT_CURRENT('TemporaryScan')\r\n";
      objDB.CommandCreate += "  \r\n";
      // SCOPE_IDENTITY() belongs to this scope and is selected before the nested exec, so it is
      // the first result set the caller reads. It comes back as numeric, so the caller must
      // convert it.
      objDB.CommandCreate += "  SELECT SCOPE_IDENTITY() \r\n";
      objDB.CommandCreate += "  \r\n";
      // When a client id is given, the nested call refreshes that client's heartbeat and runs the
      // stale-client cleanup. It also returns the client's row as a second result set after the
      // identity.
      objDB.CommandCreate += "  IF (@ClientAliveSystemId IS NOT NULL)\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    exec spClientAliveSystem_Alive @ClientAliveSystemId\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsTemporaryScan')\r\n";
      objDB.CommandDrop += "DROP PROCEDURE spInsTemporaryScan\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      // Empties one queue of the scans no client holds; held rows in the same queue survive.
      objDB.Name = "spDeleteTemporaryDocumentQueue";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spDeleteTemporaryDocumentQueue(@QueueId int)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  SET NOCOUNT ON\r\n";
      objDB.CommandCreate += "  DELETE FROM TemporaryScan WHERE QueueId = @QueueId AND ClientAliveSystemId IS NULL\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteTemporaryDocumentQueue')\r\n";
      objDB.CommandDrop += "DROP PROCEDURE spDeleteTemporaryDocumentQueue\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Removes every scan held by the given client, whatever queue it is in.
      objDB.Name = "spClearDokumentsWithClientAliveSystemId";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spClearDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  SET NOCOUNT ON\r\n";
      objDB.CommandCreate += "  DELETE FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearDokumentsWithClientAliveSystemId')\r\n";
      objDB.CommandDrop += "DROP PROCEDURE spClearDokumentsWithClientAliveSystemId\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Releases every scan held by the given client by clearing its ClientAliveSystemId. QueueId
      // and SortOrderId stay as they were, so the scans rejoin their queues at their old places
      // and are included in the next spReOrderQueue run.
      objDB.Name = "spActivateDokumentsWithClientAliveSystemId";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spActivateDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  SET NOCOUNT ON\r\n";
      objDB.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spActivateDokumentsWithClientAliveSystemId')\r\n";
      objDB.CommandDrop += "DROP PROCEDURE spActivateDokumentsWithClientAliveSystemId\r\n";
      lstProcs.Add(objDB);
      

      objDB = new DBDefinition();
      // Checks that every Beleg has an Erfasser and an Erfassungsdatum. RAISERROR with severity 16
      // reports a problem to the caller but does not stop execution, so both checks always run and
      // each failing one raises its own message. The return value is 1 when both pass and 0
      // otherwise; callers read it through exec @var = procedure, as
      // spTempReEnableConsistencyCheck does.
      objDB.Name = "spCheckConsistencyBeleg";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spCheckConsistencyBeleg\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DECLARE @AllOk BIT\r\n";
      objDB.CommandCreate += "  SET @AllOk = 1\r\n";
      objDB.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser IS NULL))\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfasser!', 16, 2)\r\n";
      objDB.CommandCreate += "    SET @AllOk = 0\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser_Datum IS NULL))\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
      objDB.CommandCreate += "    SET @AllOk = 0\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  RETURN @AllOk\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyBeleg')\r\n";
      objDB.CommandDrop += "DROP PROCEDURE spCheckConsistencyBeleg\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      objDB.Name = "spCheckConsistencyPosition";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spCheckConsistencyPosition\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DECLARE @AllOk BIT\r\n";
      objDB.CommandCreate += "  SET @AllOk = 1\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  DECLARE @PositionCountAll INT\r\n";
      objDB.CommandCreate += "  DECLARE @PositionCountDIST INT\r\n";
      // Compares the count of non-zero JournalNummer values with the count of distinct ones; the
      // two differ exactly when a number repeats. Example: values 1, 2, 2 and 0 give 3 against 2
      // and raise the error. Rows with 0 or NULL fail the <> 0 test, so they may repeat freely.
      objDB.CommandCreate += "  SELECT @PositionCountAll = COUNT(*) FROM (SELECT JournalNummer FROM Position WHERE JournalNummer <> 0) xAll \r\n";
      objDB.CommandCreate += "  SELECT @PositionCountDIST = COUNT(*) FROM (SELECT DISTINCT JournalNummer FROM Position WHERE JournalNummer <> 0) xDist\r\n";
      objDB.CommandCreate += "  IF (@PositionCountAll != @PositionCountDIST AND @PositionCountAll IS NOT NULL AND @PositionCountDIST IS NOT NULL)\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Journalnummern sind nicht eindeutig!', 16, 2)\r\n";
      objDB.CommandCreate += "    SET @AllOk = 0\r\n";
      objDB.CommandCreate += "  END\r\n";
      // As in spCheckConsistencyBeleg, each failing check raises its own severity-16 message and
      // execution continues; the return value sums up all three checks.
      objDB.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser IS NULL))\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfasser!', 16, 2)\r\n";
      objDB.CommandCreate += "    SET @AllOk = 0\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser_Datum IS NULL))\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
      objDB.CommandCreate += "    SET @AllOk = 0\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  RETURN @AllOk\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyPosition')\r\n";
      objDB.CommandDrop += "DROP PROCEDURE spCheckConsistencyPosition\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Inserts a marker row into TemporaryCheckDisable. Each call adds another row, and
      // spTempReEnableConsistencyCheck and spUpdateChangesetInformation delete all of them at
      // once, so one re-enable undoes any number of disables.
      objDB.Name = "spTempDisableConsistencyCheck";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spTempDisableConsistencyCheck\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  INSERT INTO TemporaryCheckDisable VALUES(1)\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempDisableConsistencyCheck')\r\n";
      objDB.CommandDrop += "DROP PROCEDURE spTempDisableConsistencyCheck\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Removes every disable marker, runs the Position check and then the Beleg check, and
      // refreshes ChangesetInformation only when both report success.
      objDB.Name = "spTempReEnableConsistencyCheck";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spTempReEnableConsistencyCheck\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DECLARE @bAllOk BIT\r\n";
      objDB.CommandCreate += "  SET @bAllOk = 1\r\n";
      // The markers go before the checks run, so the checks see the data with no marker present.
      objDB.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  DECLARE @CheckResult INT\r\n";
      objDB.CommandCreate += "  \r\n";
      // The check procedure returns 1 when all its checks pass and 0 otherwise.
      objDB.CommandCreate += "  exec @CheckResult = spCheckConsistencyPosition\r\n";
      objDB.CommandCreate += "  \r\n";
      // A return value of 0 means at least one check failed. The ROLLBACK then undoes the caller's
      // open transaction, including the marker deletion above. Execution continues afterwards, so
      // the Beleg check still runs.
      objDB.CommandCreate += "  IF(@CheckResult = 0)\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SET @bAllOk = 0\r\n";
      objDB.CommandCreate += "    ROLLBACK\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  exec @CheckResult = spCheckConsistencyBeleg\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  IF(@CheckResult = 0)\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SET @bAllOk = 0\r\n";
      objDB.CommandCreate += "    ROLLBACK\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  \r\n";
      // spUpdateChangesetInformation is reached only when both checks returned 1.
      objDB.CommandCreate += "  IF(@bAllOk = 1)\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    exec spUpdateChangesetInformation\t\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempReEnableConsistencyCheck')\r\n";
      objDB.CommandDrop += "DROP PROCEDURE spTempReEnableConsistencyCheck\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Rebuilds ChangesetInformation as one row holding the highest Position.LastChanged, the
      // highest Beleg.LastChanged and the number of positions joined to a Beleg. It first removes
      // any disable markers and runs both consistency checks. Their return values are not examined
      // here, but their error messages still reach the caller.
      objDB.Name = "spUpdateChangesetInformation";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spUpdateChangesetInformation\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
      objDB.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
      objDB.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
      objDB.CommandCreate += "  \r\n";
      // Deleting and then inserting 0, 0, 0 leaves exactly one row for the UPDATE below to fill,
      // and spGetJournalCS reads that single row.
      objDB.CommandCreate += "  DELETE FROM ChangesetInformation\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  INSERT INTO ChangesetInformation(PosLastChanged, BelegLastChanged, PositionsCount)\r\n";
      objDB.CommandCreate += "  SELECT 0, 0, 0\r\n";
      objDB.CommandCreate += "  UPDATE ChangesetInformation\r\n";
      objDB.CommandCreate += "  SET ChangesetInformation.PosLastChanged = LastChangedPosition,\r\n";
      objDB.CommandCreate += "    ChangesetInformation.BelegLastChanged = LastChangedBeleg,\r\n";
      objDB.CommandCreate += "    ChangesetInformation.PositionsCount = PosCount\r\n";
      objDB.CommandCreate += "  FROM\r\n";
      objDB.CommandCreate += "  (\r\n";
      objDB.CommandCreate += "    SELECT --Beleg.Jahr, \r\n";
      // An aggregate without GROUP BY returns one row even over an empty join, so the UPDATE
      // always finds a source row, and COALESCE turns the NULL maxima of that case into 0, 0, 0.
      // The INNER JOIN skips positions whose BelegNr has no Beleg, and the count covers only rows
      // with a non-NULL Beleg.LastChanged. Example: two positions with LastChanged 5000 and 4200
      // on a Beleg with 7000 give 5000, 7000 and a count of 2.
      objDB.CommandCreate += "             cast(Coalesce(Max(Position.LastChanged),0) as bigint) as LastChangedPosition,\r\n";
      objDB.CommandCreate += "             cast(Coalesce(Max(Beleg.LastChanged),0) as bigint) as LastChangedBeleg,\r\n";
      objDB.CommandCreate += "             Coalesce(Count(Beleg.LastChanged),0) as PosCount  \r\n";
      objDB.CommandCreate += "    FROM Position \r\n";
      objDB.CommandCreate += "    INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr\r\n";
      objDB.CommandCreate += "    --GROUP BY Beleg.Jahr\r\n";
      objDB.CommandCreate += "  ) x\r\n";
      objDB.CommandCreate += "  --WHERE x.Jahr = ChangesetInformation.Jahr\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateChangesetInformation')\r\n";
      objDB.CommandDrop += "DROP PROCEDURE spUpdateChangesetInformation\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      objDB.Name = "spDoReorganisation";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spDoReorganisation(@Jahr int)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DECLARE @Dummy int\r\n";
      objDB.CommandCreate += "  --Zu löschende Informationen\r\n";
      objDB.CommandCreate += "  --Abschluss -> OK\r\n";
      objDB.CommandCreate += "  --Beleg -> OK\r\n";
      objDB.CommandCreate += "  --BelegConf -> OK\r\n";
      objDB.CommandCreate += "  --BelegConfPosition -> OK\r\n";
      objDB.CommandCreate += "  --BelegOrigPosition -> OK\r\n";
      objDB.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht\r\n";
      objDB.CommandCreate += "  --Dokument -> OK\r\n";
      objDB.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
      objDB.CommandCreate += "  --Position -> OK\r\n";
      objDB.CommandCreate += "  --Protokoll -> OK\r\n";
      objDB.CommandCreate += "  --IF EXISTS(SELECT * FROM Beleg WHERE Jahr = @Jahr + 1 AND IstEBBeleg = 1)\r\n";
      objDB.CommandCreate += "  --BEGIN\r\n";
      objDB.CommandCreate += "  --  DECLARE @Datum0501 datetime\r\n";
      objDB.CommandCreate += "  --  SET @Datum0501 = cast(('05.01.'+cast((@Jahr + 1) as varchar(4)) + ' 00:00') as datetime)\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "  --  DECLARE @tmpLagerstandVorher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "  --  INSERT INTO @tmpLagerstandVorher\r\n";
      objDB.CommandCreate += "  --  exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  --  --Alle zur Sicherheit zurücksetzen\r\n";
      objDB.CommandCreate += "  --  UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      objDB.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      objDB.CommandCreate += "  --  UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      objDB.CommandCreate += "  --  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      objDB.CommandCreate += "  --  --Reorganisation bis zum Jahr @Jahr durchführen ... z.B.: 31.12.2008 -> alles <= 31.12.2008 löschen\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  --  --Abschlüsse zum Löschen markieren\r\n";
      objDB.CommandCreate += "  --  UPDATE Abschluss SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "  --  --Positionen und Belege zum Löschen markieren\r\n";
      objDB.CommandCreate += "  --  UPDATE Position SET ReorgFlag = 1 WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND Jahr <= @Jahr)\r\n";
      objDB.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "  --  --Referenz in Beleg-Rückbestätigungsinformationen löschen\r\n";
      objDB.CommandCreate += "  --  UPDATE BelegConf SET BelegNr = NULL WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = BelegConf.BelegNr AND ReorgFlag = 1)\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "  --  --Dokumenteinträge zum Löschen markieren\r\n";
      objDB.CommandCreate += "  --  UPDATE Dokument SET ReorgFlag = 1 \r\n";
      objDB.CommandCreate += "  --  WHERE EXISTS(SELECT * FROM DokumentZuordnung WHERE Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr \r\n";
      objDB.CommandCreate += "  --                                                   AND EXISTS(SELECT * FROM Beleg \r\n";
      objDB.CommandCreate += "  --                                                                      WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
      objDB.CommandCreate += "  --                                                                        AND ReorgFlag = 1\r\n";
      objDB.CommandCreate += "  --                                                              )\r\n";
      objDB.CommandCreate += "  --                 )\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "  --  --Dokumenteinträge löschen\r\n";
      objDB.CommandCreate += "  --  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
      objDB.CommandCreate += "                   \r\n";
      objDB.CommandCreate += "  --  --Dokumentzuordnungen löschen\r\n";
      objDB.CommandCreate += "  --  DELETE FROM DokumentZuordnung WHERE EXISTS(SELECT * FROM Beleg \r\n";
      objDB.CommandCreate += "  --                              WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
      objDB.CommandCreate += "  --                              AND ReorgFlag = 1\r\n";
      objDB.CommandCreate += "  --                         )\r\n";
      objDB.CommandCreate += "  --  --Positionen, Belege, Abschlüsse löschen\r\n";
      objDB.CommandCreate += "  --  UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
      objDB.CommandCreate += "  --  UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
      objDB.CommandCreate += "  --  UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
      objDB.CommandCreate += "  --  UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "  --  --Setze KorrigiertVon auf NULL für alle Belege, für die noch ein Korrekturbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
      objDB.CommandCreate += "  --  -- Fall Altdaten: Reorg = 2012 OrignalBeleg: Ein = 2012 Beleg: KorrEin = 2013 ('Normal'-Fall)\r\n";
      objDB.CommandCreate += "  --  DECLARE @tmpTable TABLE(BelegNr int)\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "  --  INSERT INTO @tmpTable\r\n";
      objDB.CommandCreate += "  --  SELECT BelegNr FROM Beleg WHERE Korrigiert IS NOT NULL AND ReorgFlag = 0 AND EXISTS(SELECT * FROM Beleg AS OriginalBeleg WHERE Beleg.Korrigiert = OriginalBeleg.BelegNr AND OriginalBeleg.ReorgFlag = 1)\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "  --  --evtl vorhandene AnbruchZu-Referenzen aus Folgejahren zwischenspeichern\r\n";
      objDB.CommandCreate += "  --  DECLARE @tmpTablePosition TABLE(PositionNr int)\r\n";
      objDB.CommandCreate += "  --  INSERT INTO @tmpTablePosition\r\n";
      objDB.CommandCreate += "  --  SELECT PositionNr FROM Beleg INNER JOIN Position ON Beleg.BelegNr = Position.BelegNr WHERE Jahr <= @Jahr\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "  --  UPDATE Position SET AnbruchZu = NULL WHERE AnbruchZu IS NOT NULL AND AnbruchZu IN (SELECT PositionNr FROM @tmpTablePosition)\r\n";
      objDB.CommandCreate += "  --  -- illegale Jahresübergreifende Anbruchsreferenzen anzeigen:\r\n";
      objDB.CommandCreate += "  --  --SELECT * FROM \r\n";
      objDB.CommandCreate += "  --  --(SELECT Beleg.BelegNr, Jahr, PositionNr, Position.JournalNummer, Position.AnbruchZu FROM Beleg INNER JOIN Position ON Beleg.BelegNr = Position.BelegNr) xBeleg\r\n";
      objDB.CommandCreate += "  --  --INNER JOIN \r\n";
      objDB.CommandCreate += "  --  --(SELECT Beleg.BelegNr, Jahr, PositionNr, Position.JournalNummer, Position.AnbruchZu FROM Beleg INNER JOIN Position ON Beleg.BelegNr = Position.BelegNr) yBeleg\r\n";
      objDB.CommandCreate += "  --  --ON xBeleg.AnbruchZu = yBeleg.PositionNr\r\n";
      objDB.CommandCreate += "  --  --WHERE xBeleg.Jahr <> yBeleg.Jahr \r\n";
      objDB.CommandCreate += "  --  --  AND (yBeleg.Jahr <= 2006 OR xBeleg.Jahr <= 2006)\r\n";
      objDB.CommandCreate += "        \r\n";
      objDB.CommandCreate += "  --  --SELECT * FROM @tmpTable\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      objDB.CommandCreate += "  --  UPDATE Beleg SET Korrigiert = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      objDB.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "  --  DELETE FROM @tmpTable\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "  --  --Setze Korrigiert auf NULL für alle Belege, für die noch ein Originalbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
      objDB.CommandCreate += "  --  -- Fall Altdaten: Reorg = 2012 KorrekturBeleg: KorrEin = 2012 Beleg: Ein = 2013 ('Spezial'-Fall)\r\n";
      objDB.CommandCreate += "  --  INSERT INTO @tmpTable\r\n";
      objDB.CommandCreate += "  --  SELECT BelegNr FROM Beleg WHERE KorrigiertVon IS NOT NULL AND ReorgFlag = 1 AND EXISTS(SELECT * FROM Beleg AS KorrekturBeleg WHERE KorrekturBeleg.Korrigiert = Beleg.BelegNr AND KorrekturBeleg.ReorgFlag = 0)\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "  --  --SELECT * FROM @tmpTable\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      objDB.CommandCreate += "  --  UPDATE Beleg SET KorrigiertVon = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      objDB.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "   \r\n";
      objDB.CommandCreate += "  --  DELETE FROM @tmpTable\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "  --  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
      objDB.CommandCreate += "  --  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
      objDB.CommandCreate += "  --  DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "  --  --Rückbestätigungsinformationen an SAP löschen\r\n";
      objDB.CommandCreate += "  --  DELETE FROM BelegConfPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegConfPosition.BelegConfNr = BelegConf.BelegConfNr AND BuchungsDatum <= @Jahr)\r\n";
      objDB.CommandCreate += "  --  DELETE FROM BelegOrigPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegOrigPosition.BelegConfNr = BelegConf.BelegConfNr AND BuchungsDatum <= @Jahr)\r\n";
      objDB.CommandCreate += "  --  DELETE FROM BelegConf WHERE BuchungsDatum <= @Jahr\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "  --  --Protokolldaten löschen\r\n";
      objDB.CommandCreate += "  --  DELETE FROM Protokoll WHERE Zeitpunkt <= @Jahr\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "  --   DECLARE @tmpLagerstandNachher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
      objDB.CommandCreate += "  --   INSERT INTO @tmpLagerstandNachher\r\n";
      objDB.CommandCreate += "  --   exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
      objDB.CommandCreate += "  --   IF(EXISTS(SELECT * FROM @tmpLagerstandVorher Vorher, @tmpLagerstandNachher Nachher\r\n";
      objDB.CommandCreate += "  --   WHERE Vorher.StaerkeStueckNr = Nachher.StaerkeStueckNr \r\n";
      objDB.CommandCreate += "  --     AND Vorher.Anzahl <> Nachher.Anzahl))\r\n";
      objDB.CommandCreate += "  --   BEGIN\r\n";
      objDB.CommandCreate += "  --      DECLARE @Line nvarchar(255)\r\n";
      objDB.CommandCreate += "  --      SET @Line = 'Fehler bei der Konsistenzprüfung im Rahmen der Reorganisation. Bitte wenden Sie sich an den Kundendienst!'+ CHAR(13) + CHAR(10)\r\n";
      objDB.CommandCreate += "  --      raiserror(@Line, 16, 2)\r\n";
      objDB.CommandCreate += "  --   END\r\n";
      objDB.CommandCreate += "  --   ELSE\r\n";
      objDB.CommandCreate += "  --   BEGIN\r\n";
      objDB.CommandCreate += "  --      INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
      objDB.CommandCreate += "  --      SELECT getdate(),'Reorganisation abgeschlossen.' + cast(@Jahr as nvarchar(4)) , 'SQL', 10001\r\n";
      objDB.CommandCreate += "  --    END\r\n";
      objDB.CommandCreate += "  --END\r\n";
      objDB.CommandCreate += "  --ELSE\r\n";
      objDB.CommandCreate += "  --BEGIN\r\n";
      objDB.CommandCreate += "  --  INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
      objDB.CommandCreate += "  --    SELECT getdate(),'Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierenden Jahr. Schließen Sie die Jahre zuvor bitte ab!' , 'SQL', 10001\r\n";
      objDB.CommandCreate += "  --  raiserror('Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierendem Jahr. Schließen Sie die Jahre zuvor bitte ab!', 16, 2)\r\n";
      objDB.CommandCreate += "  --  ROLLBACK\r\n";
      objDB.CommandCreate += "  --END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDoReorganisation')\r\n";
      objDB.CommandDrop += "DROP PROCEDURE spDoReorganisation\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Adds one PZN and EAN pair to PZNBarcode. This procedure does not look for an existing
      // pair, so the same pair can be stored twice unless the table itself forbids it.
      // spClearPZNStrichcode empties the whole table, so the two together allow a complete reload.
      objDB.Name = "spInsertPZNStrichcode";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spInsertPZNStrichcode(@PZN nvarchar(7), @EAN nvarchar(13))\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  INSERT INTO PZNBarcode(PZN, EAN) VALUES(@PZN, @EAN)\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsertPZNStrichcode')\r\n";
      objDB.CommandDrop += "DROP PROCEDURE spInsertPZNStrichcode\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      objDB.Name = "spClearPZNStrichcode";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spClearPZNStrichcode\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DELETE FROM PZNBarcode\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearPZNStrichcode')\r\n";
      objDB.CommandDrop += "DROP PROCEDURE spClearPZNStrichcode\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      // Creates a rebooking transaction record dated now with the given description and returns
      // its new id.
      objDB.Name = "spGetUmbuchungTransaction";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spGetUmbuchungTransaction(@Beschreibung nvarchar(255))\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  INSERT INTO UmbuchungTransaction(Datum, Beschreibung) SELECT getdate(), @Beschreibung\r\n";
      // SCOPE_IDENTITY returns numeric. The cast to INT gives the caller an integer directly,
      // unlike spInsTemporaryScan, which returns the identity uncast.
      objDB.CommandCreate += "  SELECT CAST(SCOPE_IDENTITY() AS INT)\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetUmbuchungTransaction')\r\n";
      objDB.CommandDrop += "DROP PROCEDURE spGetUmbuchungTransaction\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      // Stores the original data of one rebooked record as XML, together with its type, old id and
      // format version. @TransId ties it to the record created by spGetUmbuchungTransaction.
      objDB.Name = "spInsUmbuchungOrigData";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spInsUmbuchungOrigData(@DataType int, @OldId int, @TransId int, @XMLInformationDDVersion int, @XMLInformation nvarchar(max))\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  INSERT INTO UmbuchungOrigData(DataType, OldId, TransId, XMLInformationDDVersion, XMLInformation)\r\n";
      objDB.CommandCreate += "  VALUES(@DataType, @OldId, @TransId, @XMLInformationDDVersion, @XMLInformation)\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsUmbuchungOrigData')\r\n";
      objDB.CommandDrop += "DROP PROCEDURE spInsUmbuchungOrigData\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Deletes all booking data: Belege, positions, single positions, documents and their
      // assignments, PositionDebug and BelegConf. The ReorgFlag updates have no WHERE, so every
      // row is flagged and the DELETEs that follow remove whole tables.
      objDB.Name = "spDeleteNewData";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spDeleteNewData(@ALTDATEN int)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  --Zu löschende Informationen\r\n";
      objDB.CommandCreate += "  --Beleg -> OK\r\n";
      objDB.CommandCreate += "  --BelegConf -> OK\r\n";
      objDB.CommandCreate += "  --BelegConfPosition -> OK\r\n";
      objDB.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht\r\n";
      objDB.CommandCreate += "  --Dokument -> OK\r\n";
      objDB.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
      objDB.CommandCreate += "  --Position -> OK\r\n";
      objDB.CommandCreate += "  --Protokoll -> OK\r\n";
      objDB.CommandCreate += "  --StaerkeStueck -> OK\r\n";
      objDB.CommandCreate += "  --Substanzumrechnung -> OK\r\n";
      objDB.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 1 -- WHERE ReorgFlag = 1\r\n";
      objDB.CommandCreate += "  UPDATE Position SET ReorgFlag = 1 -- WHERE ReorgFlag = 1\r\n";
      objDB.CommandCreate += "  UPDATE EinzelPosition SET ReorgFlag = 1 -- WHERE ReorgFlag = 1\r\n";
      objDB.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1 -- WHERE ReorgFlag = 1\r\n";
      objDB.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1 -- WHERE ReorgFlag = 1\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
      objDB.CommandCreate += "  DELETE FROM DokumentZuordnung WHERE ReorgFlag = 1\r\n";
      objDB.CommandCreate += "  DELETE FROM EinzelPosition WHERE ReorgFlag = 1\r\n";
      objDB.CommandCreate += "  DELETE FROM PositionDebug\r\n";
      objDB.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
      objDB.CommandCreate += "  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  --Alle Rückbestätigungs-Daten an SAP löschen\r\n";
      objDB.CommandCreate += "  --DELETE FROM BelegConfPosition\r\n";
      // BelegConf is emptied without a flag step, and this procedure does not touch
      // BelegConfPosition.
      objDB.CommandCreate += "  DELETE FROM BelegConf\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  --DELETE FROM Coupon\r\n";
      objDB.CommandCreate += "  --DELETE FROM CouponCode\r\n";
      objDB.CommandCreate += "  --DELETE FROM CouponInhalt\r\n";
      objDB.CommandCreate += "                 \r\n";
      objDB.CommandCreate += "  --DELETE FROM Protokoll WHERE Typ <> @ALTDATEN --XMU, 24.04.2013: nicht löschen\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteNewData')\r\n";
      objDB.CommandDrop += "DROP PROCEDURE spDeleteNewData\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      // Makes sure the document database named after the current database exists and is registered
      // in the local DokumentDBInfo. The two tests give three cases. If the registration is
      // missing but the database exists, it is linked again. If both are missing, a new database
      // is created and registered. If a registration is already present, nothing happens, whether
      // or not the database exists.
      objDB.Name = "spCreateDokDB";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spCreateDokDB\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
      // db_name() gives the current database, so for a database called Kasse the document database
      // is KasseDok. The name goes into dynamic SQL without brackets, so it must be a valid
      // unquoted identifier.
      objDB.CommandCreate += "  SELECT @DBName = db_name() + 'Dok'\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  IF NOT EXISTS(SELECT * FROM DokumentDBInfo)\r\n";
      objDB.CommandCreate += "     AND EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    -- Datenbank existiert, aber entsprechender Eintrag in Tabelle nicht (passiert bei Übungsdatenbank: Kopie von leerer Haupt-DB, Buchung mit Dokument, Kopie von leerer Haupt-DB)\r\n";
      objDB.CommandCreate += "    --> Wieder verknüpfen\r\n";
      objDB.CommandCreate += "    DECLARE @InsertInto1 nvarchar(300)\r\n";
      objDB.CommandCreate += "    SET @InsertInto1 = 'INSERT INTO DokumentDBInfo(Created, DBGuid, Name, DBVersion) '\r\n";
      objDB.CommandCreate += "    SET @InsertInto1 = @InsertInto1 + 'SELECT CreatedAt, DBGuid, Name, Versionsnummer FROM ' +\r\n";
      // The two tables of the document database are listed with a comma, which is a cross join.
      // One row is inserted for each DBVersion row, combined with the DokumentDBInfo row whose
      // Name equals the database name. DBVersion exists only after spUpdateDokDB has run step 101
      // there, so this relink path needs a document database that has reached that step.
      objDB.CommandCreate += "                       @DBName + '.dbo.DokumentDBInfo, ' + @DBName + '.dbo.DBVersion ' + ' WHERE Name = ''' + @DBName + ''''\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "    exec(@InsertInto1)\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  ELSE IF NOT EXISTS(SELECT * FROM DokumentDBInfo)\r\n";
      objDB.CommandCreate += "          AND NOT EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      // Creates the database, the DokumentDaten table for the stored files and a DokumentDBInfo
      // table. It then writes one info row there and the same guid, time and name into the local
      // DokumentDBInfo. DBVersion stays unset on this path; spUpdateDokDB fills it later.
      objDB.CommandCreate += "    BEGIN TRY\r\n";
      objDB.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
      objDB.CommandCreate += "      SET @DBId = newid()\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "      exec('CREATE DATABASE ' + @DBName)\r\n";
      objDB.CommandCreate += "      \r\n";
      objDB.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDaten ' + \r\n";
      objDB.CommandCreate += "      '( ' + \r\n";
      objDB.CommandCreate += "      '  DokumentDatenNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY, '  + \r\n";
      objDB.CommandCreate += "      '  Daten varbinary(max) ' + \r\n";
      objDB.CommandCreate += "      ') ')\r\n";
      objDB.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDBInfo'  + \r\n";
      objDB.CommandCreate += "      '('  + \r\n";
      objDB.CommandCreate += "      '  DokumentDBInfoNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY,'  + \r\n";
      objDB.CommandCreate += "      '  CreatedAt datetime NOT NULL,'  + \r\n";
      objDB.CommandCreate += "      '  DBGuid uniqueidentifier NOT NULL,'  + \r\n";
      objDB.CommandCreate += "      '  Name nvarchar(100) NOT NULL'  + \r\n";
      objDB.CommandCreate += "      ') ')\r\n";
      objDB.CommandCreate += "      \r\n";
      objDB.CommandCreate += "      DECLARE @InsertInto nvarchar(300)\r\n";
      objDB.CommandCreate += "      SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DokumentDBInfo(CreatedAt, DBGuid, Name) '\r\n";
      // The guid is converted to text and quoted because the INSERT is built as a string. Both
      // info rows end up with the same @DBId, which links the two databases.
      objDB.CommandCreate += "      SET @InsertInto = @InsertInto + 'SELECT getdate(), ''' + convert(nvarchar(max),@DBId) + ''', ''' + @DBName + ''''\r\n";
      objDB.CommandCreate += "      \r\n";
      objDB.CommandCreate += "      exec(@InsertInto)\r\n";
      objDB.CommandCreate += "      \r\n";
      objDB.CommandCreate += "      INSERT INTO DokumentDBInfo(Created, DBGuid, Name) SELECT getdate(), @DBId, @DBName\r\n";
      objDB.CommandCreate += "    END TRY\r\n";
      objDB.CommandCreate += "    BEGIN CATCH\r\n";
      objDB.CommandCreate += "      BEGIN TRY\r\n";
      // Any failure inside the TRY drops the database again. This branch runs only when the
      // database did not exist before, so only a database created in this call can be dropped. A
      // failing DROP is swallowed by the inner CATCH, and the original error is then re-raised
      // with the database name in front.
      objDB.CommandCreate += "        exec('DROP DATABASE ' + @DBName) -- irrtümliches DROP durch NOT EXISTS weiter oben ausgeschlossen\r\n";
      objDB.CommandCreate += "      END TRY\r\n";
      objDB.CommandCreate += "      BEGIN CATCH\r\n";
      objDB.CommandCreate += "      END CATCH\r\n";
      objDB.CommandCreate += "      \r\n";
      objDB.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
      objDB.CommandCreate += "      SET @ErrorVar = 'Fehler beim Anlegen der Dokumentendatenbank ' + @DBName + CHAR(10) + CHAR(13) + ERROR_MESSAGE()\r\n";
      objDB.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
      objDB.CommandCreate += "    END CATCH\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCreateDokDB')\r\n";
      objDB.CommandDrop += "DROP PROCEDURE spCreateDokDB\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      // Brings the document database to the version in @SollVersion by running exactly the step
      // for that number, 101 or 102. Any other value does nothing, and nothing runs at all while
      // DokumentDBInfo is empty. The steps are not cumulative: reaching 102 from a fresh database
      // takes a call with 101 and then one with 102, because step 102 updates the DBVersion row
      // that step 101 creates.
      objDB.Name = "spUpdateDokDB";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spUpdateDokDB(@SollVersion int)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
      objDB.CommandCreate += "  SELECT @DBName = db_name() + 'Dok'\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  IF EXISTS(SELECT * FROM DokumentDBInfo)\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    BEGIN TRY\r\n";
      objDB.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
      objDB.CommandCreate += "      SET @DBId = newid()\r\n";
      objDB.CommandCreate += "      \r\n";
      objDB.CommandCreate += "      IF(@SollVersion = 101)\r\n";
      objDB.CommandCreate += "      BEGIN\r\n";
      // Step 101 adds the UebungsModus column with default 0 to DokumentDaten, creates DBVersion
      // with the single row 101, and records the version locally. Running it twice fails at the
      // ALTER TABLE because the column already exists, and the CATCH below re-raises that error.
      objDB.CommandCreate += "        exec('ALTER TABLE '+ @DBName + '.dbo.DokumentDaten ADD UebungsModus BIT NOT NULL DEFAULT 0')\r\n";
      objDB.CommandCreate += "        exec('CREATE TABLE '+ @DBName + '.dbo.DBVersion'  + \r\n";
      objDB.CommandCreate += "        '('  + \r\n";
      objDB.CommandCreate += "        '  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY, ' + \r\n";
      objDB.CommandCreate += "        '  Versionsnummer INT NOT NULL'  + \r\n";
      objDB.CommandCreate += "        ') ')\r\n";
      objDB.CommandCreate += "        \r\n";
      objDB.CommandCreate += "        DECLARE @InsertInto nvarchar(200)\r\n";
      objDB.CommandCreate += "        SET @InsertInto = 'INSERT INTO ' + @DBName + '.dbo.DBVersion(Versionsnummer) '\r\n";
      objDB.CommandCreate += "        SET @InsertInto = @InsertInto + ' VALUES(101)'\r\n";
      objDB.CommandCreate += "        \r\n";
      objDB.CommandCreate += "        exec(@InsertInto)\r\n";
      objDB.CommandCreate += "        \r\n";
      objDB.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
      objDB.CommandCreate += "      END\r\n";
      objDB.CommandCreate += "      IF(@SollVersion = 102)\r\n";
      objDB.CommandCreate += "      BEGIN\r\n";
      // Each exec starts with use, which switches database only inside that dynamic batch. The
      // procedure itself stays in the main database, so every statement that must run in the
      // document database repeats the prefix.
      objDB.CommandCreate += "        exec('use ' + @DBName + '; ' + 'exec sp_changedbowner ''sa''')\r\n";
      objDB.CommandCreate += "      \r\n";
      // Each database user is created only when missing, so these statements can be repeated.
      // sp_addrolemember then grants read and write to the first login and db_owner to the other
      // two.
      objDB.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''ProgC'') ' + \r\n";
      objDB.CommandCreate += "             'CREATE USER [ProgC] FOR LOGIN [ProgC]')\r\n";
      objDB.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''ProgAdminC'') ' + \r\n";
      objDB.CommandCreate += "             'CREATE USER [ProgAdminC] FOR LOGIN [ProgAdminC]')\r\n";
      objDB.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Bridalin'') ' + \r\n";
      objDB.CommandCreate += "             'CREATE USER [Bridalin] FOR LOGIN [Bridalin]')\r\n";
      objDB.CommandCreate += "             \r\n";
      objDB.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datareader'', @membername=N''ProgC''')\r\n";
      objDB.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datawriter'', @membername=N''ProgC''')\r\n";
      objDB.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''ProgAdminC''')\r\n";
      objDB.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''Bridalin''')\r\n";
      objDB.CommandCreate += "        exec('UPDATE ' + @DBName + '.dbo.DBVersion SET Versionsnummer = 102')\r\n";
      objDB.CommandCreate += "        \r\n";
      objDB.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
      // Switches the document database to the simple recovery model after the version row and the
      // local record have been updated.
      objDB.CommandCreate += "        exec('ALTER DATABASE [' + @DBName + '] SET RECOVERY SIMPLE WITH NO_WAIT')\r\n";
      objDB.CommandCreate += "      END\r\n";
      objDB.CommandCreate += "      \r\n";
      objDB.CommandCreate += "    END TRY\r\n";
      // Errors from either step end here and are re-raised as one severity-16 message with the
      // database name in front.
      objDB.CommandCreate += "    BEGIN CATCH\r\n";
      objDB.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
      objDB.CommandCreate += "      SET @ErrorVar = 'Fehler beim Aktualisieren der Dokumentendatenbank ' + @DBName + '.' + CHAR(10) + CHAR(13) + ERROR_MESSAGE()\r\n";
      objDB.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
      objDB.CommandCreate += "    END CATCH\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateDokDB')\r\n";
      objDB.CommandDrop += "DROP PROCEDURE spUpdateDokDB\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Lets an upload thread try to become the single registered uploader. Under an exclusive
      // table lock, it removes stale threads, or all threads when @KillOther is 1, resets the
      // BelegConf rows they held, and inserts the caller only if the table is then empty. On
      // success the caller gets its new UploadSystem row as a result set; when another live thread
      // remains, no result set is returned.
      objDB.Name = "spUploadSystemTryGetId";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spUploadSystemTryGetId(@ThreadId nvarchar(50), @Node nvarchar(25), @KillOther bit)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      // Reading UploadSystem WITH (HOLDLOCK, TABLOCKX) takes an exclusive lock on the whole table
      // and holds it until the surrounding transaction ends; the table variable only receives the
      // ids so that the read happens. Under autocommit that transaction is this one statement, so
      // the later steps are serialized against the other UploadSystem procedures only when the
      // caller wraps the call in a transaction.
      objDB.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  -- alte Threads entfernen\r\n";
      // With @KillOther = 1, every registered thread, live or not, is marked, and the Belege they
      // were uploading get status 6 with their owner cleared.
      objDB.CommandCreate += "  IF(@KillOther = 1)\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 6 --UPLOAD_CANCELED\r\n";
      objDB.CommandCreate += "            ,UploadSystemId = NULL\r\n";
      objDB.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  ELSE\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
      // Otherwise only threads whose last heartbeat lies more than five minutes before or after
      // the current time are marked, and their Belege get status 2. Example: a heartbeat six
      // minutes old is marked, while one four minutes old is kept.
      objDB.CommandCreate += "      WHERE ThreadLastAlive < dateadd(mi, -5, getdate()) -- 15 Minuten Gültigkeit pro Thread\r\n";
      objDB.CommandCreate += "         OR ThreadLastAlive > dateadd(mi, 5, getdate())  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
      objDB.CommandCreate += "         \r\n";
      objDB.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
      objDB.CommandCreate += "            ,UploadSystemId = NULL\r\n";
      objDB.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "      \r\n";
      objDB.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
      objDB.CommandCreate += "            ,UploadSystemId = NULL\r\n";
      objDB.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
      objDB.CommandCreate += "  \r\n";
      // Marked rows are deleted first, and the caller registers only if no thread is left, so at
      // most one uploader is registered at a time. SCOPE_IDENTITY returns the id of the row this
      // procedure just inserted.
      objDB.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM UploadSystem))\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    INSERT INTO UploadSystem(ThreadStart, ThreadLastAlive, ThreadId, Node)\r\n";
      objDB.CommandCreate += "    SELECT getdate(), getdate(), @ThreadId, @Node\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "    SELECT * FROM UploadSystem WHERE UploadSystemId = SCOPE_IDENTITY()\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTryGetId')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spUploadSystemTryGetId\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Unregisters the thread with the given ThreadId. Its UploadSystem rows are removed, and
      // every BelegConf row they held goes back to status 2 with no owner, so
      // spUploadSystemTakeBeleg can hand it out again. The BelegConf reset and the DELETE test
      // only DeleteFlag, so rows still marked from an earlier call are cleared too.
      objDB.Name = "spUploadSystemDie";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spUploadSystemDie(@ThreadId nvarchar(50), @Node nvarchar(25))\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      objDB.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  -- alte Threads entfernen\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  UPDATE UploadSystem SET DeleteFlag = 1 WHERE ThreadId = @ThreadId\r\n";
      objDB.CommandCreate += "      \r\n";
      objDB.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
      objDB.CommandCreate += "            ,UploadSystemId = NULL\r\n";
      objDB.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemDie')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spUploadSystemDie\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Heartbeat of an upload thread: stamps ThreadLastAlive and returns the thread's row. An
      // empty result tells the caller its registration is gone, for example because another
      // thread's spUploadSystemTryGetId found it stale.
      objDB.Name = "spUploadSystemAlive";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spUploadSystemAlive(@ThreadId nvarchar(50))\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      objDB.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  UPDATE UploadSystem SET ThreadLastAlive = getdate() WHERE ThreadId = @ThreadId\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemAlive')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spUploadSystemAlive\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Sets the status of one BelegConf row without checking which thread holds it, unlike
      // spUploadSystemPutBeleg.
      objDB.Name = "spUploadSystemSetBelegStatus";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spUploadSystemSetBelegStatus(@BelegConfNr int, @ConfStatus int)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "    UPDATE BelegConf SET ConfStatus = @ConfStatus\r\n";
      objDB.CommandCreate += "      WHERE BelegConfNr = @BelegConfNr \r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemSetBelegStatus')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spUploadSystemSetBelegStatus\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Hands the calling thread one BelegConf row to upload. Nothing happens unless @ThreadId is
      // registered in UploadSystem. If it is, a candidate is chosen, set to status 5 with the
      // thread's UploadSystemId as owner, and its number returned. When no candidate exists, no
      // result set is returned.
      objDB.Name = "spUploadSystemTakeBeleg";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spUploadSystemTakeBeleg(@ThreadId nvarchar(50), @MinId int, @Specific bit)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  --LOCKING\r\n";
      objDB.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      objDB.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      objDB.CommandCreate += "  --LOCKING ENDE\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
      objDB.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "    DECLARE @BelegConfNr int\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "    IF(@Specific = 0)\r\n";
      objDB.CommandCreate += "    BEGIN\r\n";
      // In the general case the candidate is the lowest BelegConfNr above @MinId that is in status
      // 1, 2 or 6, whose last try is NULL or more than 60 minutes old, and that has fewer than 15
      // tries. Example with @MinId 100: 101, tried 30 minutes ago, is skipped, and 105, never
      // tried, is taken. Passing the last number received as @MinId walks through the table in
      // order.
      objDB.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
      objDB.CommandCreate += "        AND BelegConfNr > @MinId AND (LastTry IS NULL OR LastTry < dateadd(mi, -60, getdate()))\r\n";
      objDB.CommandCreate += "        AND (UploadTries < 15 OR UploadTries IS NULL)\r\n";
      objDB.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
      objDB.CommandCreate += "    END\r\n";
      objDB.CommandCreate += "    ELSE\r\n";
      objDB.CommandCreate += "    BEGIN\r\n";
      // With @Specific = 1, only the row numbered @MinId is considered, and the limits on time and
      // on try count do not apply; the status must still be 1, 2 or 6.
      objDB.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
      objDB.CommandCreate += "        AND BelegConfNr = @MinId\r\n";
      objDB.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
      objDB.CommandCreate += "    END\r\n";
      objDB.CommandCreate += "      \r\n";
      objDB.CommandCreate += "    IF(@BelegConfNr IS NOT NULL)  \r\n";
      objDB.CommandCreate += "    BEGIN\r\n";
      // Status 5 is outside the candidate statuses above, so once a row is marked with status 5
      // and its owner, no other call picks it.
      objDB.CommandCreate += "      UPDATE BelegConf SET ConfStatus = 5 --UPLOADING\r\n";
      objDB.CommandCreate += "                ,UploadSystemId = @UploadSystemId\r\n";
      objDB.CommandCreate += "       WHERE BelegConfNr = @BelegConfNr \r\n";
      objDB.CommandCreate += "      \r\n";
      objDB.CommandCreate += "      SELECT @BelegConfNr as BelegConfNr\r\n";
      objDB.CommandCreate += "    END\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTakeBeleg')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spUploadSystemTakeBeleg\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Ends an upload attempt for one BelegConf row: sets the reported status, clears the owner,
      // records FirstTry once and LastTry as now, and counts the try. These values feed the
      // 60-minute and 15-try limits of spUploadSystemTakeBeleg and the date test of
      // spBelegConfGetUeberfaellige.
      objDB.Name = "spUploadSystemPutBeleg";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spUploadSystemPutBeleg(@ThreadId nvarchar(50), @BelegConfNr int, @Status int)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  --LOCKING\r\n";
      objDB.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      objDB.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      objDB.CommandCreate += "  --LOCKING ENDE\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
      objDB.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "    UPDATE BelegConf SET ConfStatus = @Status, \r\n";
      objDB.CommandCreate += "                 UploadSystemId = NULL, \r\n";
      // COALESCE keeps the first timestamp once set and treats a NULL counter as 0, so the first
      // call gives UploadTries 1.
      objDB.CommandCreate += "                 FirstTry = Coalesce(FirstTry,getdate()),\r\n";
      objDB.CommandCreate += "                 LastTry = getdate(),\r\n";
      objDB.CommandCreate += "                 UploadTries = Coalesce(UploadTries,0) + 1\r\n";
      objDB.CommandCreate += "                 \r\n";
      // The owner test applies the update only while the row still belongs to this thread. If the
      // thread was removed and the row reset in the meantime, the call changes nothing and the try
      // is not counted.
      objDB.CommandCreate += "     WHERE BelegConfNr = @BelegConfNr AND UploadSystemId = @UploadSystemId\r\n";
      objDB.CommandCreate += "     AND ConfStatus <> 9 -- NACHTR_KORRIGIERT --nicht mehr umsetzen, wenn nachträglich korrigiert\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemPutBeleg')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spUploadSystemPutBeleg\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Returns every BelegConf row changed after the given stamp, with LastChanged cast to
      // bigint. Passing the highest value seen so far returns only newer changes. The cast in the
      // WHERE is applied to each row before the comparison.
      objDB.Name = "spBelegConfGetChanged";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spBelegConfGetChanged(@currentLastChanged bigint)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  SELECT BelegConfNr, CAST(LastChanged as bigint) as LastChanged \r\n";
      objDB.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetChanged')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spBelegConfGetChanged\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Same filter as spBelegConfGetChanged, with ConfStatus added to each row.
      objDB.Name = "spBelegConfGetStatusUpdates";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spBelegConfGetStatusUpdates(@currentLastChanged bigint)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  SELECT BelegConfNr, ConfStatus, CAST(LastChanged as bigint) as LastChanged \r\n";
      objDB.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetStatusUpdates')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spBelegConfGetStatusUpdates\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Lists BelegConf rows not in status 3, 4, 7 or 9 whose first upload try was yesterday and
      // whose last try is today, by calendar date.
      objDB.Name = "spBelegConfGetUeberfaellige";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spBelegConfGetUeberfaellige\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DECLARE @tempDate datetime, @tempDateMinus1 datetime\r\n";
      objDB.CommandCreate += "  DECLARE @Day int, @Month int, @Year int\r\n";
      objDB.CommandCreate += "  DECLARE @DayMinus1 int, @MonthMinus1 int, @YearMinus1 int\r\n";
      objDB.CommandCreate += "  SET @tempDate = getdate()\r\n";
      // Yesterday's day, month and year come from the date minus one day, not from subtracting one
      // from each part, so on the first of a month or year they refer to the last day of the
      // previous month. Comparing the three parts separately ignores the time of day.
      objDB.CommandCreate += "  SET @tempDateMinus1 = dateadd(d, -1, @tempDate)\r\n";
      objDB.CommandCreate += "  SET @Day = DAY(@tempdate)\r\n";
      objDB.CommandCreate += "  SET @Month = MONTH(@tempdate)\r\n";
      objDB.CommandCreate += "  SET @Year = YEAR(@tempdate)\r\n";
      objDB.CommandCreate += "  SET @DayMinus1 = DAY(@tempdateMinus1)\r\n";
      objDB.CommandCreate += "  SET @MonthMinus1 = MONTH(@tempdateMinus1)\r\n";
      objDB.CommandCreate += "  SET @YearMinus1 = YEAR(@tempdateMinus1)\r\n";
      objDB.CommandCreate += "  SELECT * FROM BelegConf WHERE ConfStatus NOT IN (3,4,7,9) -- UPLOAD_OK, UPLOAD_DIFFERENT, MANUAL, NACHTR_KORRIGIERT\r\n";
      objDB.CommandCreate += "                AND DAY(FirstTry) = @DayMinus1 AND MONTH(FirstTry) = @MonthMinus1 AND YEAR(FirstTry) = @YearMinus1\r\n";
      objDB.CommandCreate += "                AND DAY(LastTry) = @Day AND MONTH(LastTry) = @Month AND YEAR(LastTry) = @Year\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetUeberfaellige')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spBelegConfGetUeberfaellige\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Registers a client by name and node, or refreshes one already registered. An existing pair
      // only gets its ClientLastAlive updated and returns no result set. A new pair is inserted
      // with the @Scan flag and its row is returned, carrying the new ClientAliveSystemId. Scan is
      // fixed at insert time and decides which timeout spClientAliveSystem_CleanupThreads applies.
      objDB.Name = "spClientAliveSystem_GetId";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GetId(@ClientName nvarchar(50), @Node nvarchar(25), @KillOther bit, @Scan bit)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      // Same exclusive table-lock pattern as the UploadSystem procedures, here on
      // ClientAliveSystem; every procedure of this group starts with it.
      objDB.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 0\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientName = @ClientName AND Node = @Node\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  IF (NOT EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientName = @ClientName AND Node = @Node))\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    INSERT INTO ClientAliveSystem(ClientStart, ClientLastAlive, ClientName, Node, Scan)\r\n";
      objDB.CommandCreate += "    SELECT getdate(), getdate(), @ClientName, @Node, @Scan\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "    SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = SCOPE_IDENTITY()\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GetId')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GetId\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Heartbeat of a client: stamps ClientLastAlive, runs the stale-client cleanup and returns
      // the client's row, which is empty when the client has already been removed. The stamp comes
      // first, so the cleanup does not remove the calling client itself.
      objDB.Name = "spClientAliveSystem_Alive";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Alive(@ClientAliveSystemId bigint)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      objDB.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Alive')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Alive\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Removes the client row and then other stale clients. Scans held by the removed client keep
      // its id in TemporaryScan, so they stay out of queue handling until
      // spActivateDokumentsWithClientAliveSystemId releases them or
      // spClearDokumentsWithClientAliveSystemId removes them.
      objDB.Name = "spClientAliveSystem_Die";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Die(@ClientAliveSystemId bigint)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      objDB.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Die')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Die\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Lets a client take one scan. The claim succeeds only if the client is still registered and
      // the scan is not held by anyone, and the result row Success is 1 or 0.
      objDB.Name = "spClientAliveSystem_MarkTemporaryScanWithThread";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      objDB.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  IF (EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId) AND\r\n";
      objDB.CommandCreate += "    EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL))\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      // The UPDATE repeats the IS NULL test, so a scan already held by another client is never
      // taken over.
      objDB.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = @ClientAliveSystemId WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL\r\n";
      objDB.CommandCreate += "    SELECT 1 as Success\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  ELSE\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SELECT 0 as Success\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_MarkTemporaryScanWithThread')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Returns a held scan to its queue. Only the holding client can do so; the owner is cleared
      // and SortOrderId set to @SortOrderId, so the client chooses the position, for example 0 or
      // -50000 to use the grouping of spReOrderQueue.
      objDB.Name = "spClientAliveSystem_GiveBackTemporaryScanWithThread";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int, @SortOrderId int)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      objDB.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = @SortOrderId\r\n";
      objDB.CommandCreate += "      WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
      objDB.CommandCreate += "      \r\n";
      // @@ROWCOUNT has to be read directly after the UPDATE, because any statement in between
      // would reset it. A successful call yields the text '1_1' and a refused one the integer 0,
      // so callers have to accept both forms of Success.
      objDB.CommandCreate += "    SELECT cast(@@ROWCOUNT as nvarchar) + '_1' as Success\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  ELSE\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SELECT 0 as Success\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GiveBackTemporaryScanWithThread')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Deletes a scan only when the given client holds it, with Success 1 or 0. The heartbeat is
      // refreshed in either case.
      objDB.Name = "spClientAliveSystem_DeleteTemporaryScanWithThread";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      objDB.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    DELETE FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
      objDB.CommandCreate += "    SELECT 1 as Success\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  ELSE\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SELECT 0 as Success\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_DeleteTemporaryScanWithThread')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Marks and deletes client rows. With @KillAll = 1 it removes every client without the scan
      // flag. Otherwise it removes clients whose heartbeat is too far from now: one minute for
      // ordinary clients, fifteen for scan clients. Clients with the scan flag survive @KillAll.
      objDB.Name = "spClientAliveSystem_CleanupThreads";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_CleanupThreads(@KillAll bit)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  IF(@KillAll = 1)\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    -- alle neuen Threads entfernen\r\n";
      objDB.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Scan = 0\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  ELSE\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    -- alte Threads entfernen\r\n";
      objDB.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
      // Heartbeats lying in the future by more than the window count as stale too. Example: an
      // ordinary client last seen two minutes ago is removed, while a scan client last seen ten
      // minutes ago is kept.
      objDB.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -1, getdate()) -- 1 Minuten Gültigkeit pro Thread\r\n";
      objDB.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 1, getdate()))  -- und alle die > 1 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
      objDB.CommandCreate += "          AND Scan = 0\r\n";
      objDB.CommandCreate += "         \r\n";
      objDB.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
      objDB.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -15, getdate()) -- 15 Minuten Gültigkeit pro Thread für Scans\r\n";
      objDB.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 15, getdate()))  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
      objDB.CommandCreate += "          AND Scan = 1\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  --UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
      objDB.CommandCreate += "  --  WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
      objDB.CommandCreate += "      \r\n";
      objDB.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_CleanupThreads')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_CleanupThreads\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Removes client rows whose Node starts with @Node and contains UPD with at least one
      // character on each side.
      objDB.Name = "spClientAliveSystem_DeleteDBUpdLock";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteDBUpdLock(@Node nvarchar(25))\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      // In LIKE the underscore matches any single character, so '%_UPD_%' needs UPD with at least
      // one character before and after it, not literal underscores. For @Node 'PC1', both
      // 'PC1_UPD_1' and 'PC1-UPD-1' match, while 'PC1UPD' does not. Any % or _ inside @Node acts
      // as a wildcard as well.
      objDB.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Node LIKE @Node + '%_UPD_%'\r\n";
      objDB.CommandCreate += "  --UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
      objDB.CommandCreate += "  --  WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
      objDB.CommandCreate += "      \r\n";
      objDB.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spClientAliveSystem_DeleteDBUpdLock')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteDBUpdLock\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Returns the barcode fields of every scan the client currently holds.
      objDB.Name = "spGetTemporaryScanBarcodeInfo";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spGetTemporaryScanBarcodeInfo(@ClientAliveSystemId bigint)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  SELECT TemporaryScanId, QueueId, ClientAliveSystemId, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR \r\n";
      objDB.CommandCreate += "  FROM TemporaryScan \r\n";
      objDB.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetTemporaryScanBarcodeInfo')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spGetTemporaryScanBarcodeInfo\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Moves every scan held by the client to @QueueId. SortOrderId and the claim are kept, so
      // the rows join the target queue's order only after they are released.
      objDB.Name = "spMoveTemporaryScansToOtherQueue";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spMoveTemporaryScansToOtherQueue(@ClientAliveSystemId bigint, @QueueId int)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId\r\n";
      objDB.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveTemporaryScansToOtherQueue')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spMoveTemporaryScansToOtherQueue\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Moves one scan to another queue and puts it at the end of that queue.
      objDB.Name = "spMoveSingleTemporaryScanToOtherQueue";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spMoveSingleTemporaryScanToOtherQueue(@TemporaryScanId int, @QueueId int)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DECLARE @SortOrderId INT\r\n";
      // The new value is five above the highest SortOrderId in the target queue, held rows
      // included. With a maximum of 40 the scan gets 45, and an empty queue gives COALESCE(NULL,
      // 10) = 10. The scan's claim is not changed.
      objDB.CommandCreate += "  SELECT @SortOrderId = Coalesce(Max(SortOrderId) + 5, 10) FROM TemporaryScan WHERE QueueId = @QueueId\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId, SortOrderId = @SortOrderId\r\n";
      objDB.CommandCreate += "  WHERE TemporaryScanId = @TemporaryScanId\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveSingleTemporaryScanToOtherQueue')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spMoveSingleTemporaryScanToOtherQueue\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Result is 1 when any scan held by the client has NAR or HERNAR set, else 0.
      objDB.Name = "spCheckLBBarcodeFound";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spCheckLBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (NAR IS NOT NULL OR HERNAR IS NOT NULL))\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  ELSE\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckLBBarcodeFound')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spCheckLBBarcodeFound\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Result is 1 when any scan held by the client has SVNr, RezeptNr or SGVignetteNr set, else
      // 0; together with spCheckLBBarcodeFound it tells which of the two barcode groups the
      // client's scans carry.
      objDB.Name = "spCheckKBBarcodeFound";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spCheckKBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (SVNr IS NOT NULL OR RezeptNr IS NOT NULL OR SGVignetteNr IS NOT NULL))\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  ELSE\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckKBBarcodeFound')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spCheckKBBarcodeFound\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Deletes all coupon, action and company master data, but only when no Position exists and
      // @Yes is 1. If positions exist, it raises an error and deletes nothing. If @Yes is anything
      // other than 1, it does nothing and raises no error.
      objDB.Name = "spDeleteAllCouponandUnternehmen";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spDeleteAllCouponandUnternehmen(@Yes bit)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    raiserror('Der Coupon- / Unternehmenstamm konnte nicht gelöscht werden, da bereits Buchungen vorhanden sind!', 16, 2)\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  ELSE\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    IF (@Yes = 1)\r\n";
      objDB.CommandCreate += "    BEGIN\r\n";
      objDB.CommandCreate += "      DELETE FROM CouponCode\r\n";
      objDB.CommandCreate += "      DELETE FROM CouponInhalt\r\n";
      objDB.CommandCreate += "      DELETE FROM Coupon\r\n";
      objDB.CommandCreate += "      DELETE FROM Aktion\r\n";
      objDB.CommandCreate += "      DELETE FROM UnternehmenAP\r\n";
      objDB.CommandCreate += "      DELETE FROM Unternehmen\r\n";
      objDB.CommandCreate += "      \r\n";
      // The update and download records of type 'S' and the DatendienstInfo rows of types 3, 4 and
      // 5 go along with the data, so spUpdate_GetLastUpdate and spGetLastDownloadInfo find no
      // earlier record of type 'S' afterwards.
      objDB.CommandCreate += "      DELETE FROM UpdateInfo WHERE Typ = 'S'\r\n";
      objDB.CommandCreate += "      DELETE FROM DownloadInfo WHERE Typ = 'S'\r\n";
      objDB.CommandCreate += "      DELETE FROM DatendienstInfo WHERE (Typ = 3 OR Typ = 4 OR Typ = 5) -- TYP_XML_UNTERN, TYP_XML_COUP, TYP_XML_AKTION\r\n";
      objDB.CommandCreate += "      \r\n";
      objDB.CommandCreate += "      --SELECT * FROM DownloadInfo\r\n";
      objDB.CommandCreate += "      --SELECT * FROM UpdateInfo\r\n";
      objDB.CommandCreate += "      --SELECT * FROM Datendienstinfo\r\n";
      objDB.CommandCreate += "    END\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteAllCouponandUnternehmen')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spDeleteAllCouponandUnternehmen\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // When @Yes is 1, deletes all rows of Art together with the update and download records of
      // types 'P' and 'O' and the DatendienstInfo rows of types 6 and 7. Unlike
      // spDeleteAllCouponandUnternehmen, it has no guard on existing positions.
      objDB.Name = "spDeleteAllPV";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spDeleteAllPV(@Yes bit)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  IF (@Yes = 1)\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    DELETE FROM Art\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "    DELETE FROM UpdateInfo WHERE (Typ = 'P' OR Typ = 'O')\r\n";
      objDB.CommandCreate += "    DELETE FROM DownloadInfo WHERE (Typ = 'P' OR Typ = 'O')\r\n";
      objDB.CommandCreate += "    DELETE FROM DatendienstInfo WHERE (Typ = 6 OR Typ = 7) --TYP_PV_VOLL, TYP_PV_VOLL\r\n";
      objDB.CommandCreate += "    \r\n";
      objDB.CommandCreate += "    --SELECT * FROM DownloadInfo\r\n";
      objDB.CommandCreate += "    --SELECT * FROM UpdateInfo\r\n";
      objDB.CommandCreate += "    --SELECT * FROM Datendienstinfo\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteAllPV')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spDeleteAllPV\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Tells in advance whether spDeleteAllCouponandUnternehmen would pass its guard: 0 when any
      // Position exists, 1 otherwise.
      objDB.Name = "spCanDeleteAllCouponandUnternehmen";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spCanDeleteAllCouponandUnternehmen\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  ELSE\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteAllCouponandUnternehmen')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spCanDeleteAllCouponandUnternehmen\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Result is 0 when the company is Abwickler of a Beleg, Initiator of a Position, Abwickler
      // or Initiator of a Coupon, or has been exported at least once (ExportZaehler above zero,
      // raised by spMarkAllStammdatenAsExported). Otherwise it is 1, which is also the answer for
      // an unknown number.
      objDB.Name = "spCanDeleteUnternehmen";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spCanDeleteUnternehmen(@UnternehmenNr INT)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  IF (EXISTS(SELECT * FROM Beleg WHERE AbwicklerNr = @UnternehmenNr)\r\n";
      objDB.CommandCreate += "      OR EXISTS(SELECT * FROM Position WHERE InitiatorNr = @UnternehmenNr)\r\n";
      objDB.CommandCreate += "      OR EXISTS(SELECT * FROM Coupon WHERE Abwickler = @UnternehmenNr OR Initiator = @UnternehmenNr)\r\n";
      objDB.CommandCreate += "      OR EXISTS(SELECT * FROM Unternehmen WHERE UnternehmenNr = @UnternehmenNr AND ExportZaehler > 0))\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  ELSE\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteUnternehmen')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spCanDeleteUnternehmen\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Result is 0 when a position on a Beleg uses a coupon of the action or the action has been
      // exported, else 1. The inner joins require the Beleg to exist, so positions without one do
      // not block deletion.
      objDB.Name = "spCanDeleteAktion";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spCanDeleteAktion(@AktionNr INT)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  IF (EXISTS(SELECT * FROM  Beleg INNER JOIN Position ON Position.BelegNr = Beleg.BelegNr\r\n";
      objDB.CommandCreate += "                                  INNER JOIN Coupon ON Position.CouponNr = Coupon.CouponNr \r\n";
      objDB.CommandCreate += "                                  INNER JOIN Aktion ON Aktion.AktionNr = Coupon.Aktion\r\n";
      objDB.CommandCreate += "             WHERE Aktion.AktionNr = @AktionNr)\r\n";
      objDB.CommandCreate += "      OR \r\n";
      objDB.CommandCreate += "      EXISTS(SELECT * FROM Aktion WHERE AktionNr = @AktionNr AND ExportZaehler > 0))\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  ELSE\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteAktion')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spCanDeleteAktion\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Result is 0 when a position on an existing Beleg uses the coupon or the coupon has been
      // exported, else 1.
      objDB.Name = "spCanDeleteCoupon";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spCanDeleteCoupon(@CouponNr INT)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  IF (EXISTS(SELECT * FROM Beleg INNER JOIN Position ON Position.BelegNr = Beleg.BelegNr WHERE Position.CouponNr = @CouponNr)\r\n";
      objDB.CommandCreate += "      OR \r\n";
      objDB.CommandCreate += "      EXISTS(SELECT * FROM Coupon WHERE CouponNr = @CouponNr AND ExportZaehler > 0))\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  ELSE\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteCoupon')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spCanDeleteCoupon\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Result is 0 when the user is the Erfasser of a Beleg or appears in Protokoll, else 1. Name
      // carries schema and brackets, while the drop script compares against sys.procedures.name,
      // which holds the bare name.
      objDB.Name = "[dbo].[spCanDeleteBenutzer]";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE [dbo].[spCanDeleteBenutzer](@BenutzerNr INT)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  IF (EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser = @BenutzerNr)\r\n";
      objDB.CommandCreate += "      OR EXISTS(SELECT * FROM Protokoll WHERE BenutzerNr = @BenutzerNr))\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  ELSE\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteBenutzer')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spCanDeleteBenutzer\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Returns the newest UpdateInfo row of the type by UpdateInfoId, applied or not, or no row
      // when none exists.
      objDB.Name = "spUpdate_GetLastUpdate";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spUpdate_GetLastUpdate(@Typ char)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  SELECT TOP 1 * FROM UpdateInfo WHERE Typ = @Typ ORDER BY UpdateInfoId DESC\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_GetLastUpdate')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spUpdate_GetLastUpdate\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Returns the oldest update of the type not yet applied. Calling this, applying the row and
      // marking it with spUpdate_SetEingespielt in turn processes updates in insertion order.
      objDB.Name = "spUpdate_GetFirstNewUpdate";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spUpdate_GetFirstNewUpdate(@Typ char)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  -- SELECT * FROM UpdateInfo\r\n";
      objDB.CommandCreate += "  SELECT TOP 1 * FROM UpdateInfo WHERE Typ = @Typ AND Eingespielt = 0 ORDER BY UpdateInfoId ASC\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_GetFirstNewUpdate')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spUpdate_GetFirstNewUpdate\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      objDB.Name = "spUpdate_SetEingespielt";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spUpdate_SetEingespielt(@UpdateInfoId int)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  UPDATE UpdateInfo SET Eingespielt = 1 WHERE UpdateInfoId = @UpdateInfoId\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_SetEingespielt')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spUpdate_SetEingespielt\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Records a downloaded update file. Eingespielt is not set here, so it takes the table
      // default, and the row counts as new for spUpdate_GetFirstNewUpdate only if that default is
      // 0.
      objDB.Name = "spUpdate_InsLastUpdate";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spUpdate_InsLastUpdate(@FileSize bigint, @FileName nvarchar(100), @LastModifiedDate datetime, @Typ char, @FileId nvarchar(100), @FileInfoVersion nvarchar(50))\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  INSERT INTO UpdateInfo(FileSize, [FileName], LastModifiedDate, Typ, FileId, FileInfoVersion)\r\n";
      objDB.CommandCreate += "                  VALUES(@FileSize, @FileName, @LastModifiedDate, @Typ, @FileId, @FileInfoVersion)\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_InsLastUpdate')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spUpdate_InsLastUpdate\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      // Returns up to ten of the most recent successful DatendienstInfo rows of types 3 and 4,
      // newest first by Datum.
      objDB.Name = "spGetLastEingespieltenDatendienst";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spGetLastEingespieltenDatendienst\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  SELECT TOP 10 * FROM DatendienstInfo \r\n";
      objDB.CommandCreate += "    WHERE (Typ = 3 OR Typ = 4) -- TYP_XML_LIEF, TYP_XML_SM\r\n";
      objDB.CommandCreate += "      AND Success = 1\r\n";
      objDB.CommandCreate += "  ORDER BY Datum DESC\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastEingespieltenDatendienst')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spGetLastEingespieltenDatendienst\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      // Lists the UpdateInfo rows whose files may be removed. A row is kept off the list when it
      // is the newest of its type, an unapplied row of either given type, or the newest applied
      // row of either given type. Example for the incremental type with rows 1 and 2 applied and
      // row 3 unapplied: row 3 is kept as newest and as unapplied, row 2 as newest applied, and
      // only row 1 is listed.
      objDB.Name = "spUpdateInfo_GetOldFilesToDelete";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spUpdateInfo_GetOldFilesToDelete(@Typ_PV_Incr char(1), @Typ_Stamm char(1))\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  SELECT * FROM UpdateInfo \r\n";
      objDB.CommandCreate += "  WHERE UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo GROUP BY Typ)\r\n";
      objDB.CommandCreate += "    AND UpdateInfoId NOT IN(SELECT UpdateInfoId FROM UpdateInfo WHERE Typ = @Typ_PV_Incr AND Eingespielt = 0) -- keine noch nicht eingespielten inkrementellen Datendienste\r\n";
      // When a given type has no applied row, Max yields NULL, and NOT IN against a list
      // containing NULL is never true. The whole result is then empty until both types have an
      // applied row.
      objDB.CommandCreate += "    AND UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo WHERE Typ = @Typ_PV_Incr AND Eingespielt = 1) -- der letzte inkrementelle eingespielte bleibt auch\r\n";
      objDB.CommandCreate += "    AND UpdateInfoId NOT IN(SELECT UpdateInfoId FROM UpdateInfo WHERE Typ = @Typ_Stamm AND Eingespielt = 0) -- keine noch nicht eingespielten Datendienste\r\n";
      objDB.CommandCreate += "    AND UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo WHERE Typ = @Typ_Stamm AND Eingespielt = 1) -- der letzte eingespielte Datendienst bleibt auch\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdateInfo_GetOldFilesToDelete')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spUpdateInfo_GetOldFilesToDelete\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      // Deletes one UpdateInfo row by id, matching the list from spUpdateInfo_GetOldFilesToDelete.
      objDB.Name = "spUpdate_DeleteUpdateInfo";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spUpdate_DeleteUpdateInfo(@UpdateInfoId int)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DELETE FROM UpdateInfo WHERE UpdateInfoId = @UpdateInfoId\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_DeleteUpdateInfo')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spUpdate_DeleteUpdateInfo\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      // Builds one row per user database with its last full backup time, its creation date, and
      // the state of its copy to the Sicherungsstrecke target: the status of the last copy attempt
      // and the time of the last successful copy.
      objDB.Name = "spBackup_GetBackupHistory";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupHistory\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DECLARE @tmpBackup TABLE(DBName nvarchar(255), LastBackup datetime, DBCreateDate datetime)\r\n";
      objDB.CommandCreate += "  INSERT INTO @tmpBackup(DBName, LastBackup, DBCreateDate)\r\n";
      objDB.CommandCreate += "  SELECT  \r\n";
      objDB.CommandCreate += "     --CONVERT(CHAR(100), SERVERPROPERTY('Servername')) AS Server, \r\n";
      objDB.CommandCreate += "     msdb.dbo.backupset.database_name,  \r\n";
      // msdb's backupset keeps one row per backup. Type 'D' limits it to full database backups,
      // and MAX picks the latest finish per database.
      objDB.CommandCreate += "     MAX(msdb.dbo.backupset.backup_finish_date) AS last_db_backup_date,\r\n";
      objDB.CommandCreate += "     MAX(msdb.dbo.backupset.database_creation_date) AS DBCreateDate\r\n";
      objDB.CommandCreate += "  FROM   msdb.dbo.backupmediafamily  \r\n";
      objDB.CommandCreate += "     INNER JOIN msdb.dbo.backupset ON msdb.dbo.backupmediafamily.media_set_id = msdb.dbo.backupset.media_set_id  \r\n";
      objDB.CommandCreate += "     INNER JOIN sys.databases ON msdb.dbo.backupset.database_name = sys.databases.name -- Bereits gelöschte Datenbank hier ausfiltern, da diese sonst immer zum Sichern vorgeschlagen werden\r\n";
      objDB.CommandCreate += "  WHERE  msdb..backupset.type = 'D' \r\n";
      objDB.CommandCreate += "  GROUP BY \r\n";
      objDB.CommandCreate += "     msdb.dbo.backupset.database_name  \r\n";
      objDB.CommandCreate += "  ORDER BY  \r\n";
      objDB.CommandCreate += "     msdb.dbo.backupset.database_name \r\n";
      objDB.CommandCreate += "   \r\n";
      objDB.CommandCreate += "  INSERT INTO @tmpBackup\r\n";
      // Databases with no full backup in msdb are added with a NULL LastBackup, so every existing
      // database appears exactly once.
      objDB.CommandCreate += "  SELECT name, NULL, create_date FROM sys.databases WHERE name NOT IN (SELECT DBName FROM @tmpBackup)\r\n";
      // The underscore is a one-character wildcard, so this removes every name ending in Upd after
      // at least one other character, 'Kasse_Upd' as well as 'KasseUpd'. The next line drops the
      // four system databases.
      objDB.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName LIKE '%_Upd'\r\n";
      objDB.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName IN ('master', 'model', 'msdb', 'tempdb')\r\n";
      // The derived table x gives, per DBName, the status of its newest history row and the
      // CopyWhen of its newest row with CopyStatus 1. The RIGHT JOIN keeps every database in
      // @tmpBackup, with NULLs for those without history, and drops history rows of databases no
      // longer listed.
      objDB.CommandCreate += "  SELECT t.*, CopyWhen, CopyStatus FROM \r\n";
      objDB.CommandCreate += "  (\r\n";
      objDB.CommandCreate += "    SELECT Status.DBName, Letzter.CopyStatus, Erfolgreich.CopyWhen\r\n";
      objDB.CommandCreate += "    FROM\r\n";
      objDB.CommandCreate += "        (SELECT DBName, \r\n";
      objDB.CommandCreate += "                MAX(SicherungsstreckeHistoryNr) LetzterSicherungsstreckeHistoryNr, \r\n";
      objDB.CommandCreate += "                MAX(CASE WHEN CopyStatus = 1 THEN SicherungsstreckeHistoryNr ELSE NULL END) ErfolgreichSicherungsstreckeHistoryNr\r\n";
      objDB.CommandCreate += "        FROM SicherungsstreckeHistory\r\n";
      objDB.CommandCreate += "        GROUP BY DBName) Status\r\n";
      objDB.CommandCreate += "        INNER JOIN SicherungsstreckeHistory Letzter ON Status.LetzterSicherungsstreckeHistoryNr = Letzter.SicherungsstreckeHistoryNr\r\n";
      // Left join on the successful entry, so databases that were never copied successfully keep
      // the status of their last attempt and get NULL for CopyWhen.
      objDB.CommandCreate += "        LEFT JOIN SicherungsstreckeHistory Erfolgreich ON Status.ErfolgreichSicherungsstreckeHistoryNr = Erfolgreich.SicherungsstreckeHistoryNr\r\n";
      objDB.CommandCreate += "  ) x\r\n";
      objDB.CommandCreate += "  RIGHT JOIN @tmpBackup t\r\n";
      objDB.CommandCreate += "  ON t.DBName = x.DBName\r\n";
      objDB.CommandCreate += "  ORDER BY DBName\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupHistory')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupHistory\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      // Lists the files directly inside @Path whose names match '%_at_%.bak'. xp_dirtree with
      // depth 1 and file flag 1 fills the temporary table with name, depth and a file marker, and
      // IsFile = 1 filters out folders. The underscores are wildcards, so any name with 'at'
      // between at least one character on each side and ending in .bak matches, for example
      // 'Kasse_at_0800.bak'.
      objDB.Name = "spBackup_GetBackupFiles";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupFiles(@Path nvarchar(255))\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  CREATE TABLE #FileInfo(ID INT IDENTITY(1,1), Name VARCHAR(200), Depth INT, IsFile BIT)\r\n";
      objDB.CommandCreate += "  INSERT INTO #FileInfo(Name, depth, IsFile)\r\n";
      objDB.CommandCreate += "  exec master.dbo.xp_dirtree @Path, 1, 1\r\n";
      objDB.CommandCreate += "  SELECT * FROM #FileInfo WHERE IsFile = 1 AND Name LIKE '%_at_%.bak'\r\n";
      objDB.CommandCreate += "  DROP TABLE #FileInfo\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupFiles')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupFiles\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Passes @Path to xp_delete_file with the first argument 0; the path is resolved on the
      // database server, not on the calling machine.
      objDB.Name = "spBackup_DeleteBackupFile";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spBackup_DeleteBackupFile(@Path nvarchar(255))\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  exec master.dbo.xp_delete_file 0, @Path\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_DeleteBackupFile')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spBackup_DeleteBackupFile\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      // Lists drives with their free space from two xp_fixeddrives calls, which fill only drive
      // and MBFree. After the first call, every row still without Typ is labelled 'Festplatte'.
      // The second call, with argument 2, adds rows that are then labelled 'Wechseldatenträger'.
      // Labelling after each insert is what tells the two sets apart.
      objDB.Name = "spBackup_ListDrives";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spBackup_ListDrives\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DECLARE @tmpTable TABLE(drive nvarchar(255), Typ nvarchar(255), MBFree int)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
      objDB.CommandCreate += "  exec master.dbo.xp_fixeddrives \r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Festplatte' WHERE Typ IS NULL\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
      objDB.CommandCreate += "  exec master.dbo.xp_fixeddrives 2 -- Wechseldatenträger\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Wechseldatenträger' WHERE Typ IS NULL\r\n";
      objDB.CommandCreate += "  \r\n";
      // A drive returned by both calls appears once. MIN picks 'Festplatte' because it sorts
      // before 'Wechseldatenträger', and it also takes the smaller free-space value.
      objDB.CommandCreate += "  SELECT drive, Min(Typ) as Typ, Min(MBFree) as MBFree from @tmpTable GROUP BY drive\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_ListDrives')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spBackup_ListDrives\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      // Returns the backup and copy-target settings columns from Parameter, one row per Parameter
      // row.
      objDB.Name = "spBackup_GetSettings";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spBackup_GetSettings\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  SELECT BackupPath, BackupTime, BackupGenerations, \r\n";
      objDB.CommandCreate += "         SicherungsstreckeAktiv,\r\n";
      objDB.CommandCreate += "         SicherungsstreckePfad,\r\n";
      objDB.CommandCreate += "         SicherungsstreckeBenutzer,\r\n";
      objDB.CommandCreate += "         SicherungsstreckeKennwort\r\n";
      objDB.CommandCreate += "   FROM Parameter\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetSettings')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spBackup_GetSettings\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      // Returns the two download URL columns from Parameter.
      objDB.Name = "spSettings_GetURL";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spSettings_GetURL\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  SELECT StammURL, PVStammURL FROM Parameter\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSettings_GetURL')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spSettings_GetURL\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      // Appends a login record; nothing is overwritten, so LoginInfo grows with every call.
      objDB.Name = "spBackup_SetLastLogin";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spBackup_SetLastLogin(@UserId int)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  INSERT INTO LoginInfo(UserId, LastLoginTime) VALUES(@UserId, getdate())\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_SetLastLogin')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spBackup_SetLastLogin\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      // Returns the newest login time by LoginInfoId, or no row when nothing has been recorded.
      objDB.Name = "spBackup_GetLastLogin";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spBackup_GetLastLogin\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  SELECT TOP 1 LastLoginTime FROM LoginInfo ORDER BY LoginInfoId DESC\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetLastLogin')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spBackup_GetLastLogin\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      // Removes one DownloadInfo row by id.
      objDB.Name = "spDeleteDownloadInfo";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spDeleteDownloadInfo(@DownloadInfoId int)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  DELETE FROM DownloadInfo WHERE DownloadInfoId = @DownloadInfoId\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteDownloadInfo')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spDeleteDownloadInfo\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      // Appends the result of a download check; spGetLastDownloadInfo reads the newest row per
      // type.
      objDB.Name = "spSetLastDownloadInfo";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spSetLastDownloadInfo(@Typ char, @FileSize bigint, @FileName nvarchar(100), @LastModifiedDate datetime, @CheckedTime datetime, @ResultText nvarchar(255))\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  INSERT INTO DownloadInfo(Typ, FileSize, FileName, LastModifiedDate, CheckedTime, ResultText)\r\n";
      objDB.CommandCreate += "  VALUES(@Typ, @FileSize, @FileName, @LastModifiedDate, @CheckedTime, @ResultText)\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSetLastDownloadInfo')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spSetLastDownloadInfo\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      objDB.Name = "spGetLastDownloadInfo";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spGetLastDownloadInfo(@Typ char)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  -- nach 3 Tagen Download erneut versuchen\r\n";
      // Rows whose ResultText is exactly 'Downloaded' and whose CheckedTime lies more than three
      // days back are deleted for all types, not just @Typ. The newest remaining row of the type
      // is then returned, which may be an older record or none at all.
      objDB.CommandCreate += "  DELETE FROM DownloadInfo WHERE CheckedTime < (dateadd(d, -3, getdate())) AND ResultText = 'Downloaded'\r\n";
      objDB.CommandCreate += "  SELECT TOP 1 * FROM DownloadInfo WHERE Typ = @Typ ORDER BY DownloadInfoId DESC\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastDownloadInfo')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spGetLastDownloadInfo\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Records a copy of a database to the Sicherungsstrecke target. Earlier pending entries
      // (status 2) of the same database are set to 0 first, so adding a new pending entry leaves
      // at most one pending entry per database.
      objDB.Name = "spInsSicherungsstreckeHistory";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spInsSicherungsstreckeHistory(@DBName nvarchar(500), @FromPath nvarchar(500), @ToPath nvarchar(500), @CopyWhen datetime, @CopyStatus int)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  UPDATE SicherungsstreckeHistory SET CopyStatus = 0 WHERE CopyStatus = 2 AND DBName = @DBName --alle vorigen auf Fehler setzen\r\n";
      objDB.CommandCreate += "  INSERT INTO SicherungsstreckeHistory(DBName, FromPath, ToPath, CopyWhen, CopyStatus)\r\n";
      objDB.CommandCreate += "       VALUES(@DBName, @FromPath, @ToPath, @CopyWhen, @CopyStatus)\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spInsSicherungsstreckeHistory')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spInsSicherungsstreckeHistory\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Returns every pending copy entry, that is, every entry with status 2.
      objDB.Name = "spGetSicherungsstreckeToDo";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spGetSicherungsstreckeToDo\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  SELECT * FROM SicherungsstreckeHistory WHERE CopyStatus = 2\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetSicherungsstreckeToDo')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spGetSicherungsstreckeToDo\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Closes an entry with its final status and time. spBackup_GetBackupHistory treats status 1
      // as a successful copy.
      objDB.Name = "spFinishSicherungsstreckeToDo";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spFinishSicherungsstreckeToDo(@SicherungsstreckeHistoryNr int, @CopyStatus int, @CopyWhen datetime)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  UPDATE SicherungsstreckeHistory SET CopyStatus = @CopyStatus, CopyWhen = @CopyWhen\r\n";
      objDB.CommandCreate += "    WHERE SicherungsstreckeHistoryNr = @SicherungsstreckeHistoryNr\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spFinishSicherungsstreckeToDo')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spFinishSicherungsstreckeToDo\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      // Returns the problems that block export of one coupon as rows of a single text column; an
      // empty result means no problem was found. The checks cover deactivated companies referenced
      // by the coupon, missing billing details of its Abwickler for mail, webservice or paper
      // billing, PZN date ranges that overlap other coupons, and a missing Aktion. Status and
      // billing-type codes are passed in as parameters.
      objDB.Name = "spDoExportChecks";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spDoExportChecks(@CouponNr INT, @ExportStatus_ZuDeaktivieren INT, @ExportStatus_Deaktiviert INT, \r\n";
      objDB.CommandCreate += "                                  @VerrechnungTyp_Mail INT, @VerrechnungTyp_Webservice INT, @VerrechnungTyp_Papier INT, @VerrechnungTyp_Keine INT)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      // @tempSpannen holds one row per PZN with its validity range. Num numbers the rows, so the
      // self-join below can tell a row from itself even when two rows are otherwise equal.
      objDB.CommandCreate += "  DECLARE @tempSpannen TABLE(Num integer identity(1,1), PK int, Typ NVARCHAR(10), Bezeichnung NVARCHAR(250), Von datetime, BisKulanzOrBis datetime, PZN nvarchar(10))\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  INSERT INTO @tempSpannen\r\n";
      // Three sources feed it, each for coupons that are not deactivated: product PZNs from
      // CouponInhalt ('Produkt'), the coupon's own PZN ('Coupon') and its bonus PZN ('Bonus'). The
      // range runs from Von to BisKulanz, or to Bis when BisKulanz is NULL. UNION removes
      // duplicates, so the bonus source's join with CouponInhalt yields one row instead of one per
      // content row. A coupon without any CouponInhalt row contributes no bonus row.
      objDB.CommandCreate += "  SELECT Coupon.CouponNr, 'Produkt' as Typ, Coupon.Bezeichnung as Bezeichnung, Coupon.Von, Coalesce(Coupon.BisKulanz, Coupon.Bis) as BisKulanzOrBis, CouponInhalt.PZN FROM Coupon INNER JOIN CouponInhalt ON Coupon.CouponNr = CouponInhalt.CouponNr \r\n";
      objDB.CommandCreate += "  WHERE CouponInhalt.PZN IS NOT NULL AND CouponInhalt.PZN <> '' AND NOT (ExportStatus = @ExportStatus_Deaktiviert OR ExportStatus = @ExportStatus_ZuDeaktivieren)\r\n";
      objDB.CommandCreate += "  UNION \r\n";
      objDB.CommandCreate += "  SELECT Coupon.CouponNr, 'Coupon' as Typ, Coupon.Bezeichnung as Bezeichnung, Coupon.Von, Coalesce(Coupon.BisKulanz, Coupon.Bis) as BisKulanzOrBis, Coupon.PZN FROM Coupon\r\n";
      objDB.CommandCreate += "  WHERE Coupon.PZN IS NOT NULL AND Coupon.PZN <> '' AND NOT (ExportStatus = @ExportStatus_Deaktiviert OR ExportStatus = @ExportStatus_ZuDeaktivieren)\r\n";
      objDB.CommandCreate += "  UNION \r\n";
      objDB.CommandCreate += "  --SELECT Coupon.Von, Coalesce(Coupon.BisKulanz, Coupon.Bis) as BisKulanzOrBis, Coupon.BeigabePZN FROM Coupon INNER JOIN CouponInhalt ON Coupon.CouponNr = CouponInhalt.CouponNr \r\n";
      objDB.CommandCreate += "  --UNION \r\n";
      objDB.CommandCreate += "  SELECT Coupon.CouponNr, 'Bonus' as Typ, Coupon.Bezeichnung as Bezeichnung, Coupon.Von, Coalesce(Coupon.BisKulanz, Coupon.Bis) as BisKulanzOrBis, Coupon.BonusPZN FROM Coupon INNER JOIN CouponInhalt ON Coupon.CouponNr = CouponInhalt.CouponNr \r\n";
      objDB.CommandCreate += "  WHERE BonusPZN IS NOT NULL AND BonusPZN <> '' AND NOT (ExportStatus = @ExportStatus_Deaktiviert OR ExportStatus = @ExportStatus_ZuDeaktivieren)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  --ExportStatus von Abwickler und Initiator darf nicht Deaktiviert oder ZuDeaktivieren sein.\r\n";
      // The first SELECT of the UNION has no column alias, and a UNION takes its column names from
      // the first SELECT, so the result column is unnamed and must be read by position. Under the
      // default null handling, a NULL Bezeichnung or Bemerkung turns the message into NULL.
      objDB.CommandCreate += "  SELECT \r\n";
      objDB.CommandCreate += "  'Das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' wird in einem aktiven Coupon referenziert, ist aber deaktiviert.'\r\n";
      objDB.CommandCreate += "           FROM Unternehmen WHERE (   UnternehmenNr IN (SELECT Initiator FROM Coupon WHERE CouponNr = @CouponNr)\r\n";
      objDB.CommandCreate += "                                   OR UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
      objDB.CommandCreate += "                              AND (ExportStatus = @ExportStatus_Deaktiviert OR ExportStatus = @ExportStatus_ZuDeaktivieren)\r\n";
      objDB.CommandCreate += "  UNION                              \r\n";
      objDB.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt die Mail-Adresse zur Abrechnung per Mail.' as Fehler\r\n";
      objDB.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
      objDB.CommandCreate += "                            AND Coalesce(LTRIM(RTRIM(Mail)), '') = ''      \r\n";
      objDB.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Mail\r\n";
      objDB.CommandCreate += "  UNION                              \r\n";
      objDB.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt die GH-Kennung zur Abrechnung per Webservice.' as Fehler\r\n";
      objDB.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
      objDB.CommandCreate += "                            AND Coalesce(LTRIM(RTRIM(Grosshandelskennung)), '') = ''                          \r\n";
      objDB.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Webservice\r\n";
      objDB.CommandCreate += "  UNION                              \r\n";
      objDB.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt die Straße zur Abrechnung mittels Papierbeleg.' as Fehler\r\n";
      objDB.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
      objDB.CommandCreate += "                            AND (   Coalesce(LTRIM(RTRIM(Strasse)), '') = '')\r\n";
      objDB.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Papier\r\n";
      objDB.CommandCreate += "  UNION                              \r\n";
      objDB.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt die PLZ zur Abrechnung mittels Papierbeleg.' as Fehler\r\n";
      objDB.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
      objDB.CommandCreate += "                            AND (Coalesce(LTRIM(RTRIM(PLZ)), '') = '')\r\n";
      objDB.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Papier\r\n";
      objDB.CommandCreate += "  UNION                              \r\n";
      objDB.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt der Ort zur Abrechnung mittels Papierbeleg.' as Fehler\r\n";
      objDB.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
      objDB.CommandCreate += "                            AND (Coalesce(LTRIM(RTRIM(Ort)), '') = '')\r\n";
      objDB.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Papier\r\n";
      objDB.CommandCreate += "  UNION                              \r\n";
      objDB.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt das Land zur Abrechnung mittels Papierbeleg.' as Fehler\r\n";
      objDB.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
      objDB.CommandCreate += "                            AND (Coalesce(LTRIM(RTRIM(Land)), '') = '')\r\n";
      objDB.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Papier\r\n";
      objDB.CommandCreate += "                            \r\n";
      objDB.CommandCreate += "  UNION\r\n";
      objDB.CommandCreate += "  SELECT 'Coupon „' + t1.Bezeichnung + '“ (' + t1.Typ + '-PZN ' + t1.PZN +') überschneidet sich mit ' + \r\n";
      objDB.CommandCreate += "         'Coupon „' + t2.Bezeichnung + '“ (' + t2.Typ + '-PZN ' + t2.PZN +').' as Fehler\r\n";
      objDB.CommandCreate += "  FROM @tempSpannen t1, @tempSpannen t2 \r\n";
      // The left side holds only rows of the checked coupon; they are compared with every row of
      // any coupon that shares the PZN, other PZN rows of the same coupon included.
      objDB.CommandCreate += "  WHERE t1.PZN = t2.PZN AND t1.Num <> t2.Num AND t1.PK = @CouponNr\r\n";
      // BETWEEN includes both ends, so ranges that only touch still overlap. Example: days 1 to 10
      // against days 5 to 20 match on the end test, days 1 to 30 against days 5 to 20 on the
      // enclosing test, and days 1 to 5 against days 5 to 20 also on the end test. A NULL date
      // fails all three tests, so nothing is reported for it.
      objDB.CommandCreate += "    AND ((t1.Von BETWEEN t2.Von AND t2.BisKulanzOrBis) OR -- beginn enthalten\r\n";
      objDB.CommandCreate += "         (t1.BisKulanzOrBis BETWEEN t2.Von AND t2.BisKulanzOrBis) OR -- ende enthalten\r\n";
      objDB.CommandCreate += "         (t1.Von < t2.Von AND t1.BisKulanzOrBis > t2.BisKulanzOrBis) --OR -- umfassend\r\n";
      objDB.CommandCreate += "         --(t1.Von = t2.Von AND t1.BisKulanzOrBis = t2.BisKulanzOrBis)\r\n";
      objDB.CommandCreate += "         )\r\n";
      // Only pairs where both rows are products are skipped; a product PZN still conflicts with a
      // coupon or bonus PZN of another coupon.
      objDB.CommandCreate += "    AND NOT (t1.Typ = 'Produkt' AND t2.Typ = 'Produkt')\r\n";
      objDB.CommandCreate += "    -- Überschneidungen zwischen 2 Produkten müssen hier an dieser Stelle nicht geprüft werden, da verschiedene Aktionen sehr wohl die gleichen Produkte im selben Zeitraum verwenden können.\r\n";
      objDB.CommandCreate += "    -- Die Restmengenlogik stellt an geeigneter Stelle auch couponübergreifend fest, ob das Produkt bereits durch eine andere Abrechnung \"verbraucht\" wurde und verhindert so doppelte Zählungen/Abrechnungen.\r\n";
      objDB.CommandCreate += "    -- Dieses Verhalten ist auch im Marketing so erwünscht und die Apotheken wissen, dass sie pro Produkt nur einen Coupon einlösen dürfen; Die Kassensoftware lässt dies momentan zu, muss also evtl. noch geändert werden.\r\n";
      objDB.CommandCreate += "  UNION\r\n";
      objDB.CommandCreate += "  SELECT 'Für Coupon „' + Coupon.Bezeichnung + '“ wurde keine Aktion angegeben ' as Fehler\r\n";
      objDB.CommandCreate += "  FROM Coupon WHERE CouponNr = @CouponNr AND Aktion IS NULL AND NOT (ExportStatus = @ExportStatus_Deaktiviert OR ExportStatus = @ExportStatus_ZuDeaktivieren)\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDoExportChecks')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spDoExportChecks\r\n";
      lstProcs.Add(objDB);
      
      objDB = new DBDefinition();
      // Returns text rows describing problems of one action. One kind is a PZN used by more than
      // one coupon of the action; the other is the action being deactivated while an active coupon
      // still references it.
      objDB.Name = "spDoExportChecksAktion";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spDoExportChecksAktion(@AktionNr INT, @ExportStatus_ZuDeaktivieren INT, @ExportStatus_Deaktiviert INT)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  SELECT 'Die Coupon-PZN ' + COALESCE(x.PZN, '[leer]') + ' wird in der Aktion „' + COALESCE(Aktion.Bezeichnung, '[leer]') + '“ mehrmals verwendet.'\r\n";
      objDB.CommandCreate += "  FROM\r\n";
      // The grouping counts all coupons of the action, deactivated ones included. GROUP BY puts
      // NULL PZNs into one group, so two coupons without a PZN in the same action also produce a
      // message, shown with '[leer]'. The WHERE on the left-joined Aktion column keeps only the
      // groups of @AktionNr.
      objDB.CommandCreate += "  (SELECT Aktion, PZN, COUNT(*) as Cnt FROM Coupon GROUP BY Aktion, PZN HAVING COUNT(*) > 1) x \r\n";
      objDB.CommandCreate += "   LEFT JOIN Aktion ON x.Aktion = Aktion.AktionNr  \r\n";
      objDB.CommandCreate += "  WHERE Aktion.AktionNr = @AktionNr\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  UNION\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "  SELECT 'Die Aktion „' + COALESCE(Aktion.Bezeichnung, '[leer]') + '“ ist deaktiviert, wird aber in einem aktiven Coupon referenziert.'\r\n";
      objDB.CommandCreate += "  FROM\r\n";
      objDB.CommandCreate += "  Aktion\r\n";
      objDB.CommandCreate += "  WHERE Aktion.AktionNr = @AktionNr\r\n";
      objDB.CommandCreate += "    AND (ExportStatus = @ExportStatus_Deaktiviert OR ExportStatus = @ExportStatus_ZuDeaktivieren)\r\n";
      objDB.CommandCreate += "    AND EXISTS(SELECT * FROM Coupon WHERE NOT (ExportStatus = @ExportStatus_Deaktiviert OR ExportStatus = @ExportStatus_ZuDeaktivieren) AND Coupon.Aktion = Aktion.AktionNr)\r\n";
      objDB.CommandCreate += "  \r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDoExportChecksAktion')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spDoExportChecksAktion\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Returns the highest JournalNummer plus one, or 1 when Position is empty; the value is only
      // computed, not stored.
      objDB.Name = "spGetNext_Position_JournalNummer";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spGetNext_Position_JournalNummer\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  SELECT Coalesce(Max(JournalNummer), 0) + 1 as Nummer FROM Position\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetNext_Position_JournalNummer')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spGetNext_Position_JournalNummer\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Returns the larger of the next Beleg number and StartBelegNr from Parameter, so a
      // configured start number applies until the Belege pass it. Example: a highest BelegNummer
      // of 499 and StartBelegNr 1000 give 1000, while a highest number of 1200 gives 1201. An
      // empty Beleg table gives 1 from the first part, and a NULL StartBelegNr counts as 1.
      objDB.Name = "spGetNext_Beleg_BelegNummer";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spGetNext_Beleg_BelegNummer\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  SELECT MAX(Nummer) as Nummer FROM\r\n";
      objDB.CommandCreate += "  (\r\n";
      objDB.CommandCreate += "    SELECT Coalesce(Max(BelegNummer), 0) + 1 as Nummer FROM Beleg\r\n";
      objDB.CommandCreate += "    UNION\r\n";
      objDB.CommandCreate += "    SELECT Coalesce(StartBelegNr, 1) as Nummer FROM Parameter\r\n";
      objDB.CommandCreate += "  ) x\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetNext_Beleg_BelegNummer')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spGetNext_Beleg_BelegNummer\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Per coupon, returns the latest DatumBis reached and the BelegNummer of the highest BelegNr
      // among its positions, counting only non-cancelled positions on non-cancelled Belege. The
      // two maxima are taken independently, so the Beleg shown is the one with the highest
      // BelegNr.
      objDB.Name = "spGetLetzteAbrechnungProCoupon";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spGetLetzteAbrechnungProCoupon\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  SELECT x.CouponNr, x.Bezeichnung, \r\n";
      objDB.CommandCreate += "         Beleg.BelegNr, AbgerechnetBis, Beleg.BelegNummer\r\n";
      objDB.CommandCreate += "  FROM\r\n";
      objDB.CommandCreate += "  (\r\n";
      objDB.CommandCreate += "    SELECT Coupon.CouponNr,\r\n";
      objDB.CommandCreate += "           Coupon.Bezeichnung,\r\n";
      objDB.CommandCreate += "           MAX(DatumBis) as AbgerechnetBis,      \r\n";
      objDB.CommandCreate += "           MAX(Position.BelegNr) as MaxBelegNr\r\n";
      objDB.CommandCreate += "      FROM Coupon\r\n";
      objDB.CommandCreate += "      LEFT JOIN Position ON Position.CouponNr = Coupon.CouponNr\r\n";
      objDB.CommandCreate += "      LEFT JOIN Beleg ON Beleg.BelegNr = Position.BelegNr\r\n";
      // The conditions on the left-joined Position and Beleg columns are not true for the NULLs of
      // unmatched rows. Coupons without such a position are therefore left out of the result
      // entirely.
      objDB.CommandCreate += "      WHERE Position.Storniert = 0\r\n";
      objDB.CommandCreate += "        AND Beleg.Storniert = 0\r\n";
      objDB.CommandCreate += "    GROUP BY Coupon.CouponNr, Coupon.Bezeichnung\r\n";
      objDB.CommandCreate += "  ) x LEFT JOIN Beleg ON Beleg.BelegNr = x.MaxBelegNr\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLetzteAbrechnungProCoupon')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spGetLetzteAbrechnungProCoupon\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Returns one row per non-cancelled position on a non-cancelled Beleg, with its coupon and
      // Beleg number. As in spGetLetzteAbrechnungProCoupon, the WHERE leaves out coupons that have
      // no such position.
      objDB.Name = "spGetCouponAbrechnungen";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spGetCouponAbrechnungen\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  SELECT Coupon.CouponNr,\r\n";
      objDB.CommandCreate += "         --Coupon.Bezeichnung,\r\n";
      objDB.CommandCreate += "         Position.BelegNr\r\n";
      objDB.CommandCreate += "    FROM Coupon\r\n";
      objDB.CommandCreate += "    LEFT JOIN Position ON Position.CouponNr = Coupon.CouponNr\r\n";
      objDB.CommandCreate += "    LEFT JOIN Beleg ON Beleg.BelegNr = Position.BelegNr\r\n";
      objDB.CommandCreate += "    WHERE Position.Storniert = 0\r\n";
      objDB.CommandCreate += "      AND Beleg.Storniert = 0\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetCouponAbrechnungen')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spGetCouponAbrechnungen\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Logs the current coupon version, the MX column of vwCouponVersion, as synchronized;
      // spWawiNeedSync compares against the newest entry.
      objDB.Name = "spWawiSynced";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spWawiSynced\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  INSERT INTO CouponSyncLog(SyncedAtVersion)\r\n";
      objDB.CommandCreate += "  SELECT MX From vwCouponVersion\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spWawiSynced')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spWawiSynced\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      objDB.Name = "spWawiNeedSync";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spWawiNeedSync\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  IF EXISTS(SELECT * FROM CouponSyncLog) AND\r\n";
      objDB.CommandCreate += "     EXISTS(SELECT * FROM Parameter WHERE WawiTyp = 10 OR WawiTyp = 30) AND -- derzeit sind nur AIT und AIT2 möglich\r\n";
      // NeedToSync is 0 only when a log entry exists, a Parameter row has WawiTyp 10 or 30, and
      // the newest logged version equals the current MX. Any other WawiTyp, an empty log or a
      // changed version gives 1. A NULL on either side makes the equality unknown, which also
      // gives 1.
      objDB.CommandCreate += "     (SELECT TOP 1 SyncedAtVersion FROM CouponSyncLog ORDER BY CouponSyncLogId DESC) = (SELECT MX From vwCouponVersion)\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SELECT CAST(0 as INT) as NeedToSync\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  ELSE\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SELECT CAST(1 as INT) as NeedToSync\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spWawiNeedSync')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spWawiNeedSync\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Result is 1 when any Parameter row has ZentraleInstanz = 1, else 0.
      objDB.Name = "spArtikelStammNeeded";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spArtikelStammNeeded\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      objDB.CommandCreate += "  IF EXISTS(SELECT * FROM Parameter P WHERE P.ZentraleInstanz = 1)\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SELECT CAST(1 as INT) as ArtikelStammNeeded\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  ELSE\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    SELECT CAST(0 as INT) as ArtikelStammNeeded\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spArtikelStammNeeded')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spArtikelStammNeeded\r\n";
      lstProcs.Add(objDB);

      objDB = new DBDefinition();
      // Copies the dates and the Abwickler of an action into all of its coupons and flags the
      // coupons whose dates changed.
      objDB.Name = "spAfterAktionChange";
      objDB.CommandCreate = "";
      objDB.CommandCreate += "CREATE PROCEDURE spAfterAktionChange(@NewAktionNr int)\r\n";
      objDB.CommandCreate += "AS\r\n";
      objDB.CommandCreate += "BEGIN\r\n";
      // The uniqueness test covers all actions, not only @NewAktionNr. RAISERROR with severity 16
      // reports the duplicate but does not stop the procedure, so the updates below still run;
      // whether they persist depends on the caller's transaction handling.
      objDB.CommandCreate += "  IF (EXISTS(SELECT Bezeichnung, COUNT(*) as Cnt FROM Aktion GROUP BY Bezeichnung HAVING COUNT(*) > 1))\r\n";
      objDB.CommandCreate += "  BEGIN\r\n";
      objDB.CommandCreate += "    RAISERROR('Die Aktionsbezeichnungen müssen eindeutig sein. Bitte wählen Sie eine eindeutige Aktionsbezeichnung aus.', 16, 2)\r\n";
      objDB.CommandCreate += "  END\r\n";
      objDB.CommandCreate += "  \r\n";
      // Flag is cleared on every coupon first, so after the call Flag = 1 marks exactly the
      // coupons of this action whose dates changed in this call.
      objDB.CommandCreate += "  UPDATE Coupon SET Flag = 0\r\n";
      objDB.CommandCreate += "  --Coupondaten aktualisieren\r\n";
      objDB.CommandCreate += "  UPDATE Coupon\r\n";
      objDB.CommandCreate += "  SET Coupon.Von = x.Von,\r\n";
      objDB.CommandCreate += "      Coupon.Bis = x.Bis,\r\n";
      objDB.CommandCreate += "      Coupon.BisAbrechnung = x.BisAbrechnung,\r\n";
      objDB.CommandCreate += "      Coupon.BisKulanz = x.BisKulanz,\r\n";
      objDB.CommandCreate += "      Coupon.Abwickler = x.AbwicklerNr,\r\n";
      objDB.CommandCreate += "      Coupon.Flag = Changed\r\n";
      objDB.CommandCreate += "  FROM\r\n";
      objDB.CommandCreate += "  (\r\n";
      objDB.CommandCreate += "    SELECT Coupon.CouponNr,\r\n";
      objDB.CommandCreate += "           Aktion.Von, Aktion.Bis, Aktion.BisAbrechnung, Aktion.BisKulanz, Aktion.AbwicklerNr,\r\n";
      // COALESCE with '1.1.1900' lets NULLs be compared: NULL against NULL counts as equal, and
      // NULL against a date counts as a change. Example: a coupon with Bis NULL under an action
      // with a Bis date gets Flag 1. A changed Abwickler is copied but does not set the flag on
      // its own. The literal reads the same in day-month and month-day order.
      objDB.CommandCreate += "           cast(case when COALESCE(Coupon.Von, '1.1.1900') <> COALESCE(Aktion.Von, '1.1.1900') OR \r\n";
      objDB.CommandCreate += "                          COALESCE(Coupon.Bis, '1.1.1900') <> COALESCE(Aktion.Bis, '1.1.1900') OR \r\n";
      objDB.CommandCreate += "                          COALESCE(Coupon.BisAbrechnung, '1.1.1900') <> COALESCE(Aktion.BisAbrechnung, '1.1.1900') OR \r\n";
      objDB.CommandCreate += "                          COALESCE(Coupon.BisKulanz, '1.1.1900') <> COALESCE(Aktion.BisKulanz, '1.1.1900')\r\n";
      objDB.CommandCreate += "                          then 1 else 0 end as bit) as Changed\r\n";
      objDB.CommandCreate += "    FROM Coupon INNER JOIN Aktion ON Coupon.Aktion = Aktion.AktionNr \r\n";
      objDB.CommandCreate += "    WHERE Aktion = @NewAktionNr\r\n";
      objDB.CommandCreate += "  ) x\r\n";
      objDB.CommandCreate += "  WHERE Coupon.CouponNr = x.CouponNr\r\n";
      objDB.CommandCreate += "END\r\n";
      objDB.CommandDrop = "";
      objDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spAfterAktionChange')\r\n";
      objDB.CommandDrop += "  DROP PROCEDURE spAfterAktionChange\r\n";
      lstProcs.Add(objDB);

      
    }
    #endregion
  }
}
