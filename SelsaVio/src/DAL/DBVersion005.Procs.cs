/*
 * Builds the list of stored procedures this database version registers, one DBDefinition per
 * procedure. Each definition holds a name, the full CREATE PROCEDURE text and a guarded DROP text.
 * InitProcs does no database work itself: it only appends definitions to the inherited lstProcs
 * list, in the order of the Add calls. Several procedures call others by name: the scan insert
 * refreshes a client heartbeat, the heartbeat runs the client cleanup, and re-enabling the
 * consistency checks runs both checks and then rebuilds the changeset summary. Groups of
 * procedures share tables and status codes, such as UploadSystem with BelegConf and
 * ClientAliveSystem with TemporaryScan.
 */
using System.Collections.Generic;
using System.Linq;

using System.IO;

namespace SelsaVio.DAL
{
  public partial class DBVersion005 : DBVersionBase, IDBVersionInit
  {
    #region IDBVersionInit Members
    /// <summary>
    /// Fills lstProcs with one DBDefinition per stored procedure, in the order of the Add calls.
    /// Nothing here clears or checks the list first, so calling the method twice appends every
    /// definition a second time. Some callers are added before the procedures they call; for
    /// example spTempReEnableConsistencyCheck comes before spUpdateChangesetInformation. SQL Server
    /// resolves the procedure named in an EXEC when it runs, so creating a caller before its callee
    /// still succeeds.
    /// </summary>
    public void InitProcs()
    {
      // One variable is reused for every procedure, but each block first assigns a new
      // DBDefinition. The list holds references, so filling the same instance again would change
      // the object already stored in lstProcs.
      DBDefinition current;
      current = new DBDefinition();
      // Name labels the definition. Each CommandDrop tests sys.procedures against its own string
      // literal, so renaming a procedure means changing Name, the CREATE text and the drop text
      // together.
      current.Name = "UpdateGesamtBezeichnung";
      current.CommandCreate = "";
      // Builds one display name from the parameters and writes it to a single StaerkeStueck row;
      // no other table is read.
      current.CommandCreate += "CREATE PROCEDURE UpdateGesamtBezeichnung(@StaerkeStueckNr INT, @Bezeichnung VARCHAR(100), @StaerkeAngabe VARCHAR(100), @HatStueckZahl BIT, @StueckZahl INT, @Einheit VARCHAR(50))\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "    -- Aktualisiert Gesamtbezeichnung bestehend aus Bezeichnung, Staerke, Stueckzahl, Einheit\r\n";
      current.CommandCreate += "    DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
      // Worked case: Bezeichnung 'Salbe', StaerkeAngabe ' 5%', HatStueckZahl 1, StueckZahl 20 and
      // Einheit 'g' give 'Salbe 5% - 20 g'; LTRIM removes the leading blank. With StaerkeAngabe
      // NULL or '0' the result is just 'Salbe'. The count part is skipped then too, because it
      // sits inside the strength branch.
      current.CommandCreate += "    SET @GesamtBezeichnung = @Bezeichnung\r\n";
      current.CommandCreate += "    IF @StaerkeAngabe IS NOT NULL AND @StaerkeAngabe <> '0'\r\n";
      current.CommandCreate += "    BEGIN \r\n";
      current.CommandCreate += "        SET @GesamtBezeichnung += ' ' + LTRIM(@StaerkeAngabe)\r\n";
      // The count is appended only when HatStueckZahl is 1 and StueckZahl is present.
      // HatStueckZahl 0 or NULL keeps 'Salbe 5%'.
      current.CommandCreate += "        IF @HatStueckZahl = 1 AND @StueckZahl IS NOT NULL\r\n";
      current.CommandCreate += "            SET @GesamtBezeichnung += ' - ' + CAST(@StueckZahl AS VARCHAR(10)) + ' ' + @Einheit\r\n";
      current.CommandCreate += "    END\r\n";
      // An unknown StaerkeStueckNr matches no row, so the call changes nothing and raises no
      // error.
      current.CommandCreate += "    UPDATE StaerkeStueck SET GesamtBezeichnung = @GesamtBezeichnung WHERE StaerkeStueckNr = @StaerkeStueckNr\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      // The IF EXISTS guard lets the drop text run whether or not the procedure exists on the
      // server. Every definition in this method uses the same pattern.
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'UpdateGesamtBezeichnung')\r\n";
      current.CommandDrop += "  DROP PROCEDURE UpdateGesamtBezeichnung\r\n";
      // The definition is stored by reference; from here on, current is only used for the next new
      // instance.
      this.lstProcs.Add(current);

      current = new DBDefinition();
      current.Name = "spGetJournalCS--";
      current.CommandCreate = "";
      // In T-SQL, -- starts a comment that lasts to the end of the line. This statement therefore
      // creates spGetJournalCS with no parameters, and the year parameter is never declared. The
      // drop text below looks for spGetJournalCS, the name the server actually gets.
      current.CommandCreate += "CREATE PROCEDURE spGetJournalCS--(@Jahr INT)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      // The year filter is also behind --, so the test is whether ChangesetInformation has any row
      // at all.
      current.CommandCreate += "  IF NOT EXISTS(SELECT * FROM ChangesetInformation)-- WHERE Jahr = @Jahr)\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      // 'Empty' is returned in a column without a name, so callers have to read it by position;
      // the other branch names its column Col1.
      current.CommandCreate += "    SELECT 'Empty'\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  ELSE\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      // The result joins the row count and the sum of both change markers with two underscores.
      // Worked case: PositionsCount 12, PosLastChanged 5000 and BelegLastChanged 4200 give
      // '12__9200'. A caller can compare this one string with an earlier one to notice a changed
      // count or marker.
      current.CommandCreate += "    SELECT cast(PositionsCount as varchar(20)) + '__' \r\n";
      current.CommandCreate += "    + cast((PosLastChanged + BelegLastChanged) as varchar(20)) as Col1 \r\n";
      current.CommandCreate += "    \r\n";
      // Every row of ChangesetInformation produces one result row. spUpdateChangesetInformation
      // keeps the table at a single row.
      current.CommandCreate += "    FROM ChangesetInformation --WHERE Jahr = @Jahr\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetJournalCS')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spGetJournalCS\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Returns a fingerprint of the Protokoll table as text. It is the row count and the highest
      // ProtokollNr joined by two underscores, or 'empty' in lowercase when the table has no rows.
      current.Name = "spGetProtokollCS";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spGetProtokollCS\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DECLARE @ProtokollNr INT\r\n";
      // TOP 1 with descending order picks the highest number. On an empty table the SELECT assigns
      // nothing, so @ProtokollNr keeps its initial NULL and the 'empty' branch is taken.
      current.CommandCreate += "  SELECT TOP 1 @ProtokollNr = ProtokollNr FROM Protokoll ORDER BY ProtokollNr DESC\r\n";
      current.CommandCreate += "  IF @ProtokollNr IS NULL\r\n";
      current.CommandCreate += "    SELECT 'empty' as Result\r\n";
      current.CommandCreate += "  ELSE\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      // Worked case: three rows numbered 5, 9 and 17 give '3__17'. Deleting row 9 gives '2__17',
      // so the count part changes even when the highest number stays the same.
      current.CommandCreate += "    SELECT cast(COUNT(*) as nvarchar(20)) + '__' + cast(@ProtokollNr as nvarchar(20)) as Result FROM Protokoll\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetProtokollCS')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spGetProtokollCS\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Renumbers the waiting scans of queues 0 to 7 so that each queue's SortOrderId values
      // become 10, 20, 30 and so on. Relative order is kept, apart from the special values ranked
      // last below.
      current.Name = "spReOrderQueue";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spReOrderQueue\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DECLARE @iQueue INT\r\n";
      current.CommandCreate += "  SET @iQueue = 0\r\n";
      current.CommandCreate += "    \r\n";
      // The bound is exclusive, so queue ids 0 through 7 are processed; scans in any other QueueId
      // keep their values.
      current.CommandCreate += "  WHILE(@iQueue < 8) -- 0-6 Belege, 7 = Benutzer\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      // Steps of 10 leave gaps, so a single scan can later be placed after the last one without
      // renumbering, as spMoveSingleTemporaryScanToOtherQueue does with its +5.
      current.CommandCreate += "    UPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
      current.CommandCreate += "    FROM\r\n";
      current.CommandCreate += "    (\r\n";
      current.CommandCreate += "      SELECT TemporaryScanId, \r\n";
      current.CommandCreate += "             SortOrderID, \r\n";
      // Rows are ranked in three bands: ordinary values first, then SortOrderId 0, then values at
      // or below -50000. Within each band they are ordered by SortOrderId, then TemporaryScanId.
      // Worked case with values 35, 0, -60000, 12 and -5: the order becomes -5, 12, 35, 0, -60000,
      // renumbered 10 to 50. Small negatives still come first, while -60000 moves to the end.
      current.CommandCreate += "             ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
      current.CommandCreate += "      FROM TemporaryScan \r\n";
      current.CommandCreate += "      WHERE QueueId = @iQueue \r\n";
      // Scans claimed by a client, meaning ClientAliveSystemId is set, are neither ranked nor
      // changed. Their SortOrderId stays as it was while they are held.
      current.CommandCreate += "        AND ClientAliveSystemId IS NULL\r\n";
      current.CommandCreate += "    )x\r\n";
      current.CommandCreate += "    WHERE\r\n";
      // The join back on TemporaryScanId gives each row its own rank. UPDATE with FROM and a
      // derived table is SQL Server syntax.
      current.CommandCreate += "    x.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "    SET @iQueue = @iQueue + 1\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spReOrderQueue')\r\n";
      current.CommandDrop += "DROP PROCEDURE spReOrderQueue\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Gives every row that still lacks a DatendienstGuid a fresh GUID, in six tables. NEWID is
      // evaluated per row, so the rows get distinct values. Rows that already have one are left
      // alone, so running the procedure again only fills rows added since.
      current.Name = "spFillDatendienstId";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spFillDatendienstId\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  UPDATE Aktion \r\n";
      current.CommandCreate += "    SET Aktion.DatendienstGuid = NEWID()\r\n";
      current.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
      current.CommandCreate += "  UPDATE Coupon\r\n";
      current.CommandCreate += "    SET Coupon.DatendienstGuid = newid()\r\n";
      current.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
      current.CommandCreate += "  UPDATE CouponInhalt\r\n";
      current.CommandCreate += "    SET CouponInhalt.DatendienstGuid = newid()\r\n";
      current.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
      current.CommandCreate += "  UPDATE CouponCode\r\n";
      current.CommandCreate += "    SET CouponCode.DatendienstGuid = newid()\r\n";
      current.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "  UPDATE Unternehmen\r\n";
      current.CommandCreate += "    SET Unternehmen.DatendienstGuid = newid()\r\n";
      current.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "  UPDATE UnternehmenAP\r\n";
      current.CommandCreate += "    SET UnternehmenAP.DatendienstGuid = newid()\r\n";
      current.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstId')\r\n";
      current.CommandDrop += "DROP PROCEDURE spFillDatendienstId\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Rebuilds StaerkeNr in StaerkeStueck so that, within each CouponNr, every distinct Staerke
      // text gets a consecutive number starting at 1.
      current.Name = "spKorrigiereStaerkeNr";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spKorrigiereStaerkeNr\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DECLARE @tmpTable TABLE(CouponNr int, Staerke nvarchar(50), NewStaerkeNr int)\r\n";
      current.CommandCreate += "  INSERT INTO @tmpTable \r\n";
      current.CommandCreate += "  SELECT CouponNr, Staerke, \r\n";
      // Ordering by length before text sorts strengths with different digit counts numerically.
      // Worked case for one coupon with '100 mg', '5 mg', '10 mg' and '5 mg' again: grouping
      // leaves three values, and their lengths 4, 5 and 6 order them '5 mg', '10 mg', '100 mg',
      // numbered 1, 2 and 3. A plain text sort would put '10 mg' and '100 mg' before '5 mg'.
      current.CommandCreate += "       ROW_NUMBER() OVER (PARTITION BY CouponNr ORDER BY CouponNr, LEN(Staerke), Staerke) as NewStaerkeNr\r\n";
      current.CommandCreate += "       FROM StaerkeStueck \r\n";
      // Grouping on the same expressions as the ORDER BY yields one row per coupon and strength,
      // so StaerkeStueck rows with equal Staerke share one number. A NULL Staerke forms its own
      // group, and because NULL sorts first in ascending order in SQL Server, it gets number 1.
      current.CommandCreate += "       GROUP BY CouponNr, LEN(Staerke), Staerke\r\n";
      current.CommandCreate += "  UPDATE StaerkeStueck \r\n";
      // The UPDATE has no WHERE, so every StaerkeStueck row is rewritten. The OR branch matches
      // NULL to NULL, which = alone would not, so rows without a Staerke also find their number.
      current.CommandCreate += "  SET StaerkeNr = (SELECT NewStaerkeNr FROM @tmpTable T \r\n";
      current.CommandCreate += "                          WHERE T.CouponNr = StaerkeStueck.CouponNr \r\n";
      current.CommandCreate += "                            AND (T.Staerke = StaerkeStueck.Staerke OR (T.Staerke IS NULL AND StaerkeStueck.Staerke IS NULL)))\r\n";
      current.CommandCreate += "                            \r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spKorrigiereStaerkeNr')\r\n";
      current.CommandDrop += "DROP PROCEDURE spKorrigiereStaerkeNr\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Same GUID fill as spFillDatendienstId, limited to the Unternehmen table.
      current.Name = "spFillDatendienstIdUnternehmen";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spFillDatendienstIdUnternehmen\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  UPDATE Unternehmen\r\n";
      current.CommandCreate += "  SET Unternehmen.DatendienstGuid = newid()\r\n";
      current.CommandCreate += "  WHERE DatendienstGuid IS NULL\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstIdUnternehmen')\r\n";
      current.CommandDrop += "DROP PROCEDURE spFillDatendienstIdUnternehmen\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Moves Coupon and Aktion rows from the Online status to the Abgelaufen status once
      // BisAbrechnung lies in the past. The numeric status values come from the caller; the
      // procedure holds no status constants of its own.
      current.Name = "spMarkStammdatenAsAbgelaufen";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spMarkStammdatenAsAbgelaufen(@ExportStatus_Online int, \r\n";
      current.CommandCreate += "                                              @ExportStatus_Abgelaufen int)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "\t-- Online -> Abgelaufen\r\n";
      current.CommandCreate += "  UPDATE Coupon SET /*ExportZaehler = ExportZaehler + 1,*/ ExportStatus = @ExportStatus_Abgelaufen \r\n";
      // IN with a single value acts as plain equality here. Rows with a NULL BisAbrechnung never
      // satisfy the date comparison and stay Online.
      current.CommandCreate += "      WHERE ExportStatus IN(@ExportStatus_Online) AND BisAbrechnung < GETDATE()\r\n";
      current.CommandCreate += "      \r\n";
      current.CommandCreate += "  UPDATE Aktion SET /*ExportZaehler = ExportZaehler + 1,*/ ExportStatus = @ExportStatus_Abgelaufen \r\n";
      current.CommandCreate += "      WHERE ExportStatus IN(@ExportStatus_Online) AND BisAbrechnung < GETDATE()\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spMarkStammdatenAsAbgelaufen')\r\n";
      current.CommandDrop += "DROP PROCEDURE spMarkStammdatenAsAbgelaufen\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      current.Name = "spMarkAllStammdatenAsExported";
      current.CommandCreate = "";
      // Applies the status transitions after an export for Aktion, Coupon and Unternehmen. All
      // seven status codes are passed in as parameters.
      current.CommandCreate += "CREATE PROCEDURE spMarkAllStammdatenAsExported(@ExportStatus_Neu int,\r\n";
      current.CommandCreate += "                                               @ExportStatus_Online int, \r\n";
      current.CommandCreate += "                                               @ExportStatus_Geaendert int,\r\n";
      current.CommandCreate += "                                               @ExportStatus_Abgelaufen int,\r\n";
      current.CommandCreate += "                                               @ExportStatus_AbgelaufenG int,\r\n";
      current.CommandCreate += "                                               @ExportStatus_Deaktiviert int,\r\n";
      current.CommandCreate += "                                               @ExportStatus_ZuDeaktivieren int)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  -- Online -> Abgelaufen\r\n";
      // The expiry steps run before the step from Neu and Geändert to Online. A new or changed row
      // whose BisAbrechnung has passed therefore goes to AbgelaufenG and never becomes Online.
      // Rows that were already Online and have expired become Abgelaufen instead, which keeps the
      // two cases apart.
      current.CommandCreate += "  UPDATE Aktion SET /*ExportZaehler = ExportZaehler + 1,*/ ExportStatus = @ExportStatus_Abgelaufen \r\n";
      current.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Online) AND BisAbrechnung < GETDATE()\r\n";
      current.CommandCreate += "   \r\n";
      current.CommandCreate += "  -- Neu, Geändert -> AbgelaufenG\r\n";
      current.CommandCreate += "  UPDATE Aktion SET /*ExportZaehler = ExportZaehler + 1,*/ ExportStatus = @ExportStatus_AbgelaufenG \r\n";
      current.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung < GETDATE()\r\n";
      current.CommandCreate += "   \r\n";
      current.CommandCreate += "  -- Neu, Geändert -> Online\r\n";
      // Only this step and the deactivation step increase ExportZaehler, so the counter counts
      // moves into Online and into Deaktiviert. Worked case: a Neu row with BisAbrechnung next
      // month and ExportZaehler 0 ends as Online with 1. A row with a NULL BisAbrechnung passes
      // neither date test and stays Neu or Geändert.
      current.CommandCreate += "  UPDATE Aktion SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Online \r\n";
      current.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung > GETDATE()\r\n";
      current.CommandCreate += "   \r\n";
      current.CommandCreate += "  -- Neu, Geändert -> AbgelaufenG\r\n";
      current.CommandCreate += "  UPDATE Aktion SET /*ExportZaehler = ExportZaehler + 1, */ ExportStatus = @ExportStatus_AbgelaufenG\r\n";
      current.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung < GETDATE()\r\n";
      current.CommandCreate += "   \r\n";
      current.CommandCreate += "  -- ZuDeaktivieren -> Deaktiviert\r\n";
      // Deactivation has no date condition: every ZuDeaktivieren row becomes Deaktiviert on this
      // call.
      current.CommandCreate += "  UPDATE Aktion SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Deaktiviert \r\n";
      current.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_ZuDeaktivieren)\r\n";
      current.CommandCreate += "   \r\n";
      current.CommandCreate += "  ---------------------------------------------------------------------------------------------------\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  -- Online -> Abgelaufen\r\n";
      // The Coupon block repeats the Aktion sequence step for step, so both tables go through the
      // same transitions in one call.
      current.CommandCreate += "  UPDATE Coupon SET /*ExportZaehler = ExportZaehler + 1,*/ ExportStatus = @ExportStatus_Abgelaufen \r\n";
      current.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Online) AND BisAbrechnung < GETDATE()\r\n";
      current.CommandCreate += "   \r\n";
      current.CommandCreate += "  -- Neu, Geändert -> AbgelaufenG\r\n";
      current.CommandCreate += "  UPDATE Coupon SET /*ExportZaehler = ExportZaehler + 1,*/ ExportStatus = @ExportStatus_AbgelaufenG \r\n";
      current.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung < GETDATE()\r\n";
      current.CommandCreate += "   \r\n";
      current.CommandCreate += "  -- Neu, Geändert -> Online\r\n";
      current.CommandCreate += "  UPDATE Coupon SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Online \r\n";
      current.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung > GETDATE()\r\n";
      current.CommandCreate += "   \r\n";
      current.CommandCreate += "  -- Neu, Geändert -> AbgelaufenG\r\n";
      current.CommandCreate += "  UPDATE Coupon SET /*ExportZaehler = ExportZaehler + 1, */ ExportStatus = @ExportStatus_AbgelaufenG\r\n";
      current.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung < GETDATE()\r\n";
      current.CommandCreate += "   \r\n";
      current.CommandCreate += "  -- ZuDeaktivieren -> Deaktiviert\r\n";
      current.CommandCreate += "  UPDATE Coupon SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Deaktiviert \r\n";
      current.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_ZuDeaktivieren)\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  ---------------------------------------------------------------------------------------------------\r\n";
      current.CommandCreate += "   \r\n";
      // Unternehmen rows have no date test and no expiry states. Neu and Geändert go straight to
      // Online, and ZuDeaktivieren goes to Deaktiviert.
      current.CommandCreate += "  UPDATE Unternehmen SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Online WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert)\r\n";
      current.CommandCreate += "  UPDATE Unternehmen SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Deaktiviert WHERE ExportStatus IN(@ExportStatus_ZuDeaktivieren)\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spMarkAllStammdatenAsExported')\r\n";
      current.CommandDrop += "DROP PROCEDURE spMarkAllStammdatenAsExported\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Stores one scanned page in TemporaryScan with its three image variants and the barcode
      // values read from it, and returns the new TemporaryScanId.
      current.Name = "spInsTemporaryScan";
      current.CommandCreate = "";
      // @ClientAliveSystemId may be NULL for a scan that no client holds. Only such rows are
      // reordered by spReOrderQueue and removed by spDeleteTemporaryDocumentQueue.
      current.CommandCreate += "CREATE PROCEDURE spInsTemporaryScan(@SortOrderId int, @QueueId int, @ClientAliveSystemId bigint, @Typ nvarchar(10), @ImageBytes varbinary(max), @ImageBytesLowRes varbinary(max), @ImageBytesHighRes varbinary(max), @SVNr nvarchar(50), @RezeptNr nvarchar(50), @SGVignetteNr nvarchar(50), @NAR nvarchar(50), @HERNAR nvarchar(50), @Rotation int)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      // NOCOUNT suppresses the row-count messages, so the first result the caller reads is the
      // identity from the SELECT below.
      current.CommandCreate += "  SET NOCOUNT ON\r\n";
      current.CommandCreate += "  INSERT INTO TemporaryScan(SortOrderId, QueueId, ClientAliveSystemId, Typ, ImageBytes, ImageBytesLowRes, ImageBytesHighRes, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR, Rotation) \r\n";
      current.CommandCreate += "             VALUES(@SortOrderId, @QueueId, @ClientAliveSystemId, @Typ, @ImageBytes, @ImageBytesLowRes, @ImageBytesHighRes, @SVNr, @RezeptNr, @SGVignetteNr, @NAR, @HERNAR, @Rotation)\r\n";
      current.CommandCreate += "  --SELECT IDENT_CURRENT('TemporaryScan')\r\n";
      current.CommandCreate += "  \r\n";
      // The identity is selected before the nested exec below, so it is the first result set the
      // caller reads. It is returned as numeric, not int.
      current.CommandCreate += "  SELECT SCOPE_IDENTITY() \r\n";
      current.CommandCreate += "  \r\n";
      // When a client id is given, the insert also counts as a sign of life.
      // spClientAliveSystem_Alive refreshes ClientLastAlive, runs the stale-client cleanup and
      // returns the client row as a further result set.
      current.CommandCreate += "  IF (@ClientAliveSystemId IS NOT NULL)\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    exec spClientAliveSystem_Alive @ClientAliveSystemId\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsTemporaryScan')\r\n";
      current.CommandDrop += "DROP PROCEDURE spInsTemporaryScan\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Empties one queue of its unclaimed scans; scans held by a client stay in place.
      current.Name = "spDeleteTemporaryDocumentQueue";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spDeleteTemporaryDocumentQueue(@QueueId int)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  SET NOCOUNT ON\r\n";
      current.CommandCreate += "  DELETE FROM TemporaryScan WHERE QueueId = @QueueId AND ClientAliveSystemId IS NULL\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteTemporaryDocumentQueue')\r\n";
      current.CommandDrop += "DROP PROCEDURE spDeleteTemporaryDocumentQueue\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Removes every scan held by one client, across all queues, and leaves unclaimed scans
      // alone.
      current.Name = "spClearDokumentsWithClientAliveSystemId";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spClearDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  SET NOCOUNT ON\r\n";
      current.CommandCreate += "  DELETE FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearDokumentsWithClientAliveSystemId')\r\n";
      current.CommandDrop += "DROP PROCEDURE spClearDokumentsWithClientAliveSystemId\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Releases every scan held by one client by clearing ClientAliveSystemId. The released rows
      // then take part in queue reordering and queue deletion again.
      current.Name = "spActivateDokumentsWithClientAliveSystemId";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spActivateDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  SET NOCOUNT ON\r\n";
      current.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spActivateDokumentsWithClientAliveSystemId')\r\n";
      current.CommandDrop += "DROP PROCEDURE spActivateDokumentsWithClientAliveSystemId\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Checks that every Beleg row has an entering user and an entry date. Each failed check
      // raises its own error at severity 16, which reaches the caller. Execution continues to the
      // next check, so both messages can appear.
      current.Name = "spCheckConsistencyBeleg";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spCheckConsistencyBeleg\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DECLARE @AllOk BIT\r\n";
      current.CommandCreate += "  SET @AllOk = 1\r\n";
      current.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser IS NULL))\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfasser!', 16, 2)\r\n";
      current.CommandCreate += "    SET @AllOk = 0\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser_Datum IS NULL))\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
      current.CommandCreate += "    SET @AllOk = 0\r\n";
      current.CommandCreate += "  END\r\n";
      // RETURN passes the BIT as the procedure's integer return code: 1 when both checks passed, 0
      // otherwise. spTempReEnableConsistencyCheck reads this value through exec @CheckResult.
      current.CommandCreate += "  RETURN @AllOk\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyBeleg')\r\n";
      current.CommandDrop += "DROP PROCEDURE spCheckConsistencyBeleg\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Checks Position rows: journal numbers must be unique, and every row needs an entering user
      // and an entry date. It returns 1 or 0 in the same way as spCheckConsistencyBeleg.
      current.Name = "spCheckConsistencyPosition";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spCheckConsistencyPosition\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DECLARE @AllOk BIT\r\n";
      current.CommandCreate += "  SET @AllOk = 1\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  DECLARE @PositionCountAll INT\r\n";
      current.CommandCreate += "  DECLARE @PositionCountDIST INT\r\n";
      // Rows with JournalNummer 0 are left out of both counts, and so are NULLs, because NULL <> 0
      // is not true. Worked case: journal numbers 1, 2, 2, 0 and 4 give 4 rows but 3 distinct
      // values, so the uniqueness error is raised. A 0 never counts as a duplicate, however often
      // it occurs.
      current.CommandCreate += "  SELECT @PositionCountAll = COUNT(*) FROM (SELECT JournalNummer FROM Position WHERE JournalNummer <> 0) xAll \r\n";
      current.CommandCreate += "  SELECT @PositionCountDIST = COUNT(*) FROM (SELECT DISTINCT JournalNummer FROM Position WHERE JournalNummer <> 0) xDist\r\n";
      current.CommandCreate += "  IF (@PositionCountAll != @PositionCountDIST AND @PositionCountAll IS NOT NULL AND @PositionCountDIST IS NOT NULL)\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Journalnummern sind nicht eindeutig!', 16, 2)\r\n";
      current.CommandCreate += "    SET @AllOk = 0\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser IS NULL))\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfasser!', 16, 2)\r\n";
      current.CommandCreate += "    SET @AllOk = 0\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser_Datum IS NULL))\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
      current.CommandCreate += "    SET @AllOk = 0\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  RETURN @AllOk\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyPosition')\r\n";
      current.CommandDrop += "DROP PROCEDURE spCheckConsistencyPosition\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Each call adds one row to TemporaryCheckDisable. The procedures defined here empty that
      // table only as a whole, so one re-enable undoes any number of disable calls.
      current.Name = "spTempDisableConsistencyCheck";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spTempDisableConsistencyCheck\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  INSERT INTO TemporaryCheckDisable VALUES(1)\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempDisableConsistencyCheck')\r\n";
      current.CommandDrop += "DROP PROCEDURE spTempDisableConsistencyCheck\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Removes the disable rows, runs both consistency checks, and refreshes ChangesetInformation
      // only when both checks passed.
      current.Name = "spTempReEnableConsistencyCheck";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spTempReEnableConsistencyCheck\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DECLARE @bAllOk BIT\r\n";
      current.CommandCreate += "  SET @bAllOk = 1\r\n";
      // The delete comes first, so the checks and the later summary run with no disable row
      // present.
      current.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  DECLARE @CheckResult INT\r\n";
      current.CommandCreate += "  \r\n";
      // The check procedure returns 1 when all its checks pass and 0 otherwise.
      current.CommandCreate += "  exec @CheckResult = spCheckConsistencyPosition\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  IF(@CheckResult = 0)\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    SET @bAllOk = 0\r\n";
      // ROLLBACK undoes the caller's whole open transaction, including the delete above. Execution
      // then continues, so the Beleg check still runs.
      current.CommandCreate += "    ROLLBACK\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  exec @CheckResult = spCheckConsistencyBeleg\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  IF(@CheckResult = 0)\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    SET @bAllOk = 0\r\n";
      current.CommandCreate += "    ROLLBACK\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  \r\n";
      // If either check failed, ChangesetInformation is left untouched, so spGetJournalCS keeps
      // reporting the previous state.
      current.CommandCreate += "  IF(@bAllOk = 1)\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    exec spUpdateChangesetInformation\t\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempReEnableConsistencyCheck')\r\n";
      current.CommandDrop += "DROP PROCEDURE spTempReEnableConsistencyCheck\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Rebuilds ChangesetInformation as a single summary row: the highest change marker in
      // Position, the highest in Beleg, and the number of joined positions.
      current.Name = "spUpdateChangesetInformation";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spUpdateChangesetInformation\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      // This also clears any disable rows and then runs both checks. Their errors reach the
      // caller, but unlike spTempReEnableConsistencyCheck, the rebuild below does not depend on
      // their results.
      current.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
      current.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
      current.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
      current.CommandCreate += "  \r\n";
      // Deleting everything and inserting a zero row leaves exactly one row before the UPDATE. The
      // UPDATE with FROM then writes the aggregate into that row, because the derived table has
      // one row and there is no join condition.
      current.CommandCreate += "  DELETE FROM ChangesetInformation\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  INSERT INTO ChangesetInformation(PosLastChanged, BelegLastChanged, PositionsCount)\r\n";
      current.CommandCreate += "  SELECT 0, 0, 0\r\n";
      current.CommandCreate += "  UPDATE ChangesetInformation\r\n";
      current.CommandCreate += "  SET ChangesetInformation.PosLastChanged = LastChangedPosition,\r\n";
      current.CommandCreate += "    ChangesetInformation.BelegLastChanged = LastChangedBeleg,\r\n";
      current.CommandCreate += "    ChangesetInformation.PositionsCount = PosCount\r\n";
      current.CommandCreate += "  FROM\r\n";
      current.CommandCreate += "  (\r\n";
      current.CommandCreate += "    SELECT --Beleg.Jahr, \r\n";
      // An aggregate without GROUP BY returns one row even over no data, and COALESCE turns the
      // empty maxima into 0, so an empty database stores 0, 0, 0. Worked case: two Beleg rows with
      // markers 700 and 900, and three positions with markers 650, 800 and 950 joined to them,
      // give PosLastChanged 950, BelegLastChanged 900 and PositionsCount 3. Positions without a
      // matching Beleg are not counted, because the join is inner.
      current.CommandCreate += "             cast(Coalesce(Max(Position.LastChanged),0) as bigint) as LastChangedPosition,\r\n";
      current.CommandCreate += "             cast(Coalesce(Max(Beleg.LastChanged),0) as bigint) as LastChangedBeleg,\r\n";
      current.CommandCreate += "             Coalesce(Count(Beleg.LastChanged),0) as PosCount  \r\n";
      current.CommandCreate += "    FROM Position \r\n";
      current.CommandCreate += "    INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr\r\n";
      current.CommandCreate += "    --GROUP BY Beleg.Jahr\r\n";
      current.CommandCreate += "  ) x\r\n";
      current.CommandCreate += "  --WHERE x.Jahr = ChangesetInformation.Jahr\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateChangesetInformation')\r\n";
      current.CommandDrop += "DROP PROCEDURE spUpdateChangesetInformation\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      current.Name = "spDoReorganisation";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spDoReorganisation(@Jahr int)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DECLARE @Dummy int\r\n";
      current.CommandCreate += "  --Zu löschende Informationen\r\n";
      current.CommandCreate += "  --Abschluss -> OK\r\n";
      current.CommandCreate += "  --Beleg -> OK\r\n";
      current.CommandCreate += "  --BelegConf -> OK\r\n";
      current.CommandCreate += "  --BelegConfPosition -> OK\r\n";
      current.CommandCreate += "  --BelegOrigPosition -> OK\r\n";
      current.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht\r\n";
      current.CommandCreate += "  --Dokument -> OK\r\n";
      current.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
      current.CommandCreate += "  --Position -> OK\r\n";
      current.CommandCreate += "  --Protokoll -> OK\r\n";
      current.CommandCreate += "  --IF EXISTS(SELECT * FROM Beleg WHERE Jahr = @Jahr + 1 AND IstEBBeleg = 1)\r\n";
      current.CommandCreate += "  --BEGIN\r\n";
      current.CommandCreate += "  --  DECLARE @Datum0501 datetime\r\n";
      current.CommandCreate += "  --  SET @Datum0501 = cast(('05.01.'+cast((@Jahr + 1) as varchar(4)) + ' 00:00') as datetime)\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "  --  DECLARE @tmpLagerstandVorher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "  --  INSERT INTO @tmpLagerstandVorher\r\n";
      current.CommandCreate += "  --  exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  --  --Alle zur Sicherheit zurücksetzen\r\n";
      current.CommandCreate += "  --  UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      current.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      current.CommandCreate += "  --  UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      current.CommandCreate += "  --  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      current.CommandCreate += "  --  --Reorganisation bis zum Jahr @Jahr durchführen ... z.B.: 31.12.2008 -> alles <= 31.12.2008 löschen\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  --  --Abschlüsse zum Löschen markieren\r\n";
      current.CommandCreate += "  --  UPDATE Abschluss SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "  --  --Positionen und Belege zum Löschen markieren\r\n";
      current.CommandCreate += "  --  UPDATE Position SET ReorgFlag = 1 WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND Jahr <= @Jahr)\r\n";
      current.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "  --  --Referenz in Beleg-Rückbestätigungsinformationen löschen\r\n";
      current.CommandCreate += "  --  UPDATE BelegConf SET BelegNr = NULL WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = BelegConf.BelegNr AND ReorgFlag = 1)\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "  --  --Dokumenteinträge zum Löschen markieren\r\n";
      current.CommandCreate += "  --  UPDATE Dokument SET ReorgFlag = 1 \r\n";
      current.CommandCreate += "  --  WHERE EXISTS(SELECT * FROM DokumentZuordnung WHERE Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr \r\n";
      current.CommandCreate += "  --                                                   AND EXISTS(SELECT * FROM Beleg \r\n";
      current.CommandCreate += "  --                                                                      WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
      current.CommandCreate += "  --                                                                        AND ReorgFlag = 1\r\n";
      current.CommandCreate += "  --                                                              )\r\n";
      current.CommandCreate += "  --                 )\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "  --  --Dokumenteinträge löschen\r\n";
      current.CommandCreate += "  --  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
      current.CommandCreate += "                   \r\n";
      current.CommandCreate += "  --  --Dokumentzuordnungen löschen\r\n";
      current.CommandCreate += "  --  DELETE FROM DokumentZuordnung WHERE EXISTS(SELECT * FROM Beleg \r\n";
      current.CommandCreate += "  --                              WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
      current.CommandCreate += "  --                              AND ReorgFlag = 1\r\n";
      current.CommandCreate += "  --                         )\r\n";
      current.CommandCreate += "  --  --Positionen, Belege, Abschlüsse löschen\r\n";
      current.CommandCreate += "  --  UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
      current.CommandCreate += "  --  UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
      current.CommandCreate += "  --  UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
      current.CommandCreate += "  --  UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "  --  --Setze KorrigiertVon auf NULL für alle Belege, für die noch ein Korrekturbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
      current.CommandCreate += "  --  -- Fall Altdaten: Reorg = 2012 OrignalBeleg: Ein = 2012 Beleg: KorrEin = 2013 ('Normal'-Fall)\r\n";
      current.CommandCreate += "  --  DECLARE @tmpTable TABLE(BelegNr int)\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "  --  INSERT INTO @tmpTable\r\n";
      current.CommandCreate += "  --  SELECT BelegNr FROM Beleg WHERE Korrigiert IS NOT NULL AND ReorgFlag = 0 AND EXISTS(SELECT * FROM Beleg AS OriginalBeleg WHERE Beleg.Korrigiert = OriginalBeleg.BelegNr AND OriginalBeleg.ReorgFlag = 1)\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "  --  --evtl vorhandene AnbruchZu-Referenzen aus Folgejahren zwischenspeichern\r\n";
      current.CommandCreate += "  --  DECLARE @tmpTablePosition TABLE(PositionNr int)\r\n";
      current.CommandCreate += "  --  INSERT INTO @tmpTablePosition\r\n";
      current.CommandCreate += "  --  SELECT PositionNr FROM Beleg INNER JOIN Position ON Beleg.BelegNr = Position.BelegNr WHERE Jahr <= @Jahr\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "  --  UPDATE Position SET AnbruchZu = NULL WHERE AnbruchZu IS NOT NULL AND AnbruchZu IN (SELECT PositionNr FROM @tmpTablePosition)\r\n";
      current.CommandCreate += "  --  -- illegale Jahresübergreifende Anbruchsreferenzen anzeigen:\r\n";
      current.CommandCreate += "  --  --SELECT * FROM \r\n";
      current.CommandCreate += "  --  --(SELECT Beleg.BelegNr, Jahr, PositionNr, Position.JournalNummer, Position.AnbruchZu FROM Beleg INNER JOIN Position ON Beleg.BelegNr = Position.BelegNr) xBeleg\r\n";
      current.CommandCreate += "  --  --INNER JOIN \r\n";
      current.CommandCreate += "  --  --(SELECT Beleg.BelegNr, Jahr, PositionNr, Position.JournalNummer, Position.AnbruchZu FROM Beleg INNER JOIN Position ON Beleg.BelegNr = Position.BelegNr) yBeleg\r\n";
      current.CommandCreate += "  --  --ON xBeleg.AnbruchZu = yBeleg.PositionNr\r\n";
      current.CommandCreate += "  --  --WHERE xBeleg.Jahr <> yBeleg.Jahr \r\n";
      current.CommandCreate += "  --  --  AND (yBeleg.Jahr <= 2006 OR xBeleg.Jahr <= 2006)\r\n";
      current.CommandCreate += "        \r\n";
      current.CommandCreate += "  --  --SELECT * FROM @tmpTable\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      current.CommandCreate += "  --  UPDATE Beleg SET Korrigiert = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      current.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "  --  DELETE FROM @tmpTable\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "  --  --Setze Korrigiert auf NULL für alle Belege, für die noch ein Originalbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
      current.CommandCreate += "  --  -- Fall Altdaten: Reorg = 2012 KorrekturBeleg: KorrEin = 2012 Beleg: Ein = 2013 ('Spezial'-Fall)\r\n";
      current.CommandCreate += "  --  INSERT INTO @tmpTable\r\n";
      current.CommandCreate += "  --  SELECT BelegNr FROM Beleg WHERE KorrigiertVon IS NOT NULL AND ReorgFlag = 1 AND EXISTS(SELECT * FROM Beleg AS KorrekturBeleg WHERE KorrekturBeleg.Korrigiert = Beleg.BelegNr AND KorrekturBeleg.ReorgFlag = 0)\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "  --  --SELECT * FROM @tmpTable\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      current.CommandCreate += "  --  UPDATE Beleg SET KorrigiertVon = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      current.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "   \r\n";
      current.CommandCreate += "  --  DELETE FROM @tmpTable\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "  --  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
      current.CommandCreate += "  --  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
      current.CommandCreate += "  --  DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "  --  --Rückbestätigungsinformationen an SAP löschen\r\n";
      current.CommandCreate += "  --  DELETE FROM BelegConfPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegConfPosition.BelegConfNr = BelegConf.BelegConfNr AND BuchungsDatum <= @Jahr)\r\n";
      current.CommandCreate += "  --  DELETE FROM BelegOrigPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegOrigPosition.BelegConfNr = BelegConf.BelegConfNr AND BuchungsDatum <= @Jahr)\r\n";
      current.CommandCreate += "  --  DELETE FROM BelegConf WHERE BuchungsDatum <= @Jahr\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "  --  --Protokolldaten löschen\r\n";
      current.CommandCreate += "  --  DELETE FROM Protokoll WHERE Zeitpunkt <= @Jahr\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "  --   DECLARE @tmpLagerstandNachher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
      current.CommandCreate += "  --   INSERT INTO @tmpLagerstandNachher\r\n";
      current.CommandCreate += "  --   exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
      current.CommandCreate += "  --   IF(EXISTS(SELECT * FROM @tmpLagerstandVorher Vorher, @tmpLagerstandNachher Nachher\r\n";
      current.CommandCreate += "  --   WHERE Vorher.StaerkeStueckNr = Nachher.StaerkeStueckNr \r\n";
      current.CommandCreate += "  --     AND Vorher.Anzahl <> Nachher.Anzahl))\r\n";
      current.CommandCreate += "  --   BEGIN\r\n";
      current.CommandCreate += "  --      DECLARE @Line nvarchar(255)\r\n";
      current.CommandCreate += "  --      SET @Line = 'Fehler bei der Konsistenzprüfung im Rahmen der Reorganisation. Bitte wenden Sie sich an den Kundendienst!'+ CHAR(13) + CHAR(10)\r\n";
      current.CommandCreate += "  --      raiserror(@Line, 16, 2)\r\n";
      current.CommandCreate += "  --   END\r\n";
      current.CommandCreate += "  --   ELSE\r\n";
      current.CommandCreate += "  --   BEGIN\r\n";
      current.CommandCreate += "  --      INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
      current.CommandCreate += "  --      SELECT getdate(),'Reorganisation abgeschlossen.' + cast(@Jahr as nvarchar(4)) , 'SQL', 10001\r\n";
      current.CommandCreate += "  --    END\r\n";
      current.CommandCreate += "  --END\r\n";
      current.CommandCreate += "  --ELSE\r\n";
      current.CommandCreate += "  --BEGIN\r\n";
      current.CommandCreate += "  --  INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
      current.CommandCreate += "  --    SELECT getdate(),'Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierenden Jahr. Schließen Sie die Jahre zuvor bitte ab!' , 'SQL', 10001\r\n";
      current.CommandCreate += "  --  raiserror('Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierendem Jahr. Schließen Sie die Jahre zuvor bitte ab!', 16, 2)\r\n";
      current.CommandCreate += "  --  ROLLBACK\r\n";
      current.CommandCreate += "  --END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDoReorganisation')\r\n";
      current.CommandDrop += "DROP PROCEDURE spDoReorganisation\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Adds one PZN-to-EAN pair. Nothing here checks for an existing pair, so two calls with the
      // same values store two rows unless a table constraint forbids it.
      current.Name = "spInsertPZNStrichcode";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spInsertPZNStrichcode(@PZN nvarchar(7), @EAN nvarchar(13))\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  INSERT INTO PZNBarcode(PZN, EAN) VALUES(@PZN, @EAN)\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsertPZNStrichcode')\r\n";
      current.CommandDrop += "DROP PROCEDURE spInsertPZNStrichcode\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Deletes every PZNBarcode row.
      current.Name = "spClearPZNStrichcode";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spClearPZNStrichcode\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DELETE FROM PZNBarcode\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearPZNStrichcode')\r\n";
      current.CommandDrop += "DROP PROCEDURE spClearPZNStrichcode\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Inserts an UmbuchungTransaction row stamped with the current time and returns its identity
      // as INT in a one-row result. spInsTemporaryScan, by contrast, returns its identity as
      // numeric.
      current.Name = "spGetUmbuchungTransaction";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spGetUmbuchungTransaction(@Beschreibung nvarchar(255))\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  INSERT INTO UmbuchungTransaction(Datum, Beschreibung) SELECT getdate(), @Beschreibung\r\n";
      // SCOPE_IDENTITY only sees identities created in this procedure's scope, so an insert made
      // by a trigger on the table cannot change the returned value.
      current.CommandCreate += "  SELECT CAST(SCOPE_IDENTITY() AS INT)\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetUmbuchungTransaction')\r\n";
      current.CommandDrop += "DROP PROCEDURE spGetUmbuchungTransaction\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Stores one original record as XML text, together with its type, its old id and the
      // transaction id given in @TransId. The procedure does not check that this transaction id
      // exists.
      current.Name = "spInsUmbuchungOrigData";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spInsUmbuchungOrigData(@DataType int, @OldId int, @TransId int, @XMLInformationDDVersion int, @XMLInformation nvarchar(max))\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  INSERT INTO UmbuchungOrigData(DataType, OldId, TransId, XMLInformationDDVersion, XMLInformation)\r\n";
      current.CommandCreate += "  VALUES(@DataType, @OldId, @TransId, @XMLInformationDDVersion, @XMLInformation)\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsUmbuchungOrigData')\r\n";
      current.CommandDrop += "DROP PROCEDURE spInsUmbuchungOrigData\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Removes booking data. Beleg, Position, EinzelPosition, Dokument and DokumentZuordnung are
      // flagged and then deleted; PositionDebug and BelegConf are emptied directly.
      current.Name = "spDeleteNewData";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spDeleteNewData(@ALTDATEN int)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  --Zu löschende Informationen\r\n";
      current.CommandCreate += "  --Beleg -> OK\r\n";
      current.CommandCreate += "  --BelegConf -> OK\r\n";
      current.CommandCreate += "  --BelegConfPosition -> OK\r\n";
      current.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht\r\n";
      current.CommandCreate += "  --Dokument -> OK\r\n";
      current.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
      current.CommandCreate += "  --Position -> OK\r\n";
      current.CommandCreate += "  --Protokoll -> OK\r\n";
      current.CommandCreate += "  --StaerkeStueck -> OK\r\n";
      current.CommandCreate += "  --Substanzumrechnung -> OK\r\n";
      // None of these UPDATEs has a WHERE, so every row gets ReorgFlag 1 and each DELETE below
      // removes the whole table. Protokoll and the coupon tables are not touched.
      current.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 1 -- WHERE ReorgFlag = 1\r\n";
      current.CommandCreate += "  UPDATE Position SET ReorgFlag = 1 -- WHERE ReorgFlag = 1\r\n";
      current.CommandCreate += "  UPDATE EinzelPosition SET ReorgFlag = 1 -- WHERE ReorgFlag = 1\r\n";
      current.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1 -- WHERE ReorgFlag = 1\r\n";
      current.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1 -- WHERE ReorgFlag = 1\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
      current.CommandCreate += "  DELETE FROM DokumentZuordnung WHERE ReorgFlag = 1\r\n";
      current.CommandCreate += "  DELETE FROM EinzelPosition WHERE ReorgFlag = 1\r\n";
      current.CommandCreate += "  DELETE FROM PositionDebug\r\n";
      current.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
      current.CommandCreate += "  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  --Alle Rückbestätigungs-Daten an SAP löschen\r\n";
      current.CommandCreate += "  --DELETE FROM BelegConfPosition\r\n";
      // BelegConf is emptied without a flag step; BelegConfPosition is not deleted here.
      current.CommandCreate += "  DELETE FROM BelegConf\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  --DELETE FROM Coupon\r\n";
      current.CommandCreate += "  --DELETE FROM CouponCode\r\n";
      current.CommandCreate += "  --DELETE FROM CouponInhalt\r\n";
      current.CommandCreate += "                 \r\n";
      current.CommandCreate += "  --DELETE FROM Protokoll WHERE Typ <> @ALTDATEN --XYZ, 24.04.2013: nicht löschen\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteNewData')\r\n";
      current.CommandDrop += "DROP PROCEDURE spDeleteNewData\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Makes sure the document database, named after the current database plus 'Dok', exists and
      // is recorded in DokumentDBInfo. It handles three states: already recorded, present but not
      // recorded, and absent.
      current.Name = "spCreateDokDB";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spCreateDokDB\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
      // Worked case: in a database named Main, the document database is MainDok. db_name() is
      // evaluated when the procedure runs, so a copy of the database under another name looks for
      // its own document database.
      current.CommandCreate += "  SELECT @DBName = db_name() + 'Dok'\r\n";
      current.CommandCreate += "  \r\n";
      // If the database is present on the server but not recorded, the row is copied back from the
      // document database's own info tables. The existing GUID and version are reused instead of
      // creating a new database.
      current.CommandCreate += "  IF NOT EXISTS(SELECT * FROM DokumentDBInfo)\r\n";
      current.CommandCreate += "     AND EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    -- Datenbank existiert, aber entsprechender Eintrag in Tabelle nicht (passiert bei Übungsdatenbank: Kopie von leerer Haupt-DB, Buchung mit Dokument, Kopie von leerer Haupt-DB)\r\n";
      current.CommandCreate += "    --> Wieder verknüpfen\r\n";
      current.CommandCreate += "    DECLARE @InsertInto1 nvarchar(300)\r\n";
      current.CommandCreate += "    SET @InsertInto1 = 'INSERT INTO DokumentDBInfo(Created, DBGuid, Name, DBVersion) '\r\n";
      // A database name cannot be a variable in a normal statement, so the name is spliced into
      // the text and exec runs the assembled INSERT. The comma join of DokumentDBInfo and
      // DBVersion pairs every row of the two, filtered to the row whose Name is the document
      // database name.
      current.CommandCreate += "    SET @InsertInto1 = @InsertInto1 + 'SELECT CreatedAt, DBGuid, Name, Versionsnummer FROM ' +\r\n";
      current.CommandCreate += "                       @DBName + '.dbo.DokumentDBInfo, ' + @DBName + '.dbo.DBVersion ' + ' WHERE Name = ''' + @DBName + ''''\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "    exec(@InsertInto1)\r\n";
      current.CommandCreate += "  END\r\n";
      // If the database is neither recorded nor present, it is created. If DokumentDBInfo already
      // has a row, neither branch runs and the procedure does nothing.
      current.CommandCreate += "  ELSE IF NOT EXISTS(SELECT * FROM DokumentDBInfo)\r\n";
      current.CommandCreate += "          AND NOT EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    BEGIN TRY\r\n";
      current.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
      // One GUID is generated up front and written both into the new database and into the local
      // DokumentDBInfo, which ties the two records together.
      current.CommandCreate += "      SET @DBId = newid()\r\n";
      current.CommandCreate += "    \r\n";
      // The new database gets the server's default settings. Its tables are then created through
      // three-part names, so the current database context never changes.
      current.CommandCreate += "      exec('CREATE DATABASE ' + @DBName)\r\n";
      current.CommandCreate += "      \r\n";
      current.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDaten ' + \r\n";
      current.CommandCreate += "      '( ' + \r\n";
      current.CommandCreate += "      '  DokumentDatenNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY, '  + \r\n";
      current.CommandCreate += "      '  Daten varbinary(max) ' + \r\n";
      current.CommandCreate += "      ') ')\r\n";
      current.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDBInfo'  + \r\n";
      current.CommandCreate += "      '('  + \r\n";
      current.CommandCreate += "      '  DokumentDBInfoNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY,'  + \r\n";
      current.CommandCreate += "      '  CreatedAt datetime NOT NULL,'  + \r\n";
      current.CommandCreate += "      '  DBGuid uniqueidentifier NOT NULL,'  + \r\n";
      current.CommandCreate += "      '  Name nvarchar(100) NOT NULL'  + \r\n";
      current.CommandCreate += "      ') ')\r\n";
      current.CommandCreate += "      \r\n";
      current.CommandCreate += "      DECLARE @InsertInto nvarchar(300)\r\n";
      current.CommandCreate += "      SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DokumentDBInfo(CreatedAt, DBGuid, Name) '\r\n";
      current.CommandCreate += "      SET @InsertInto = @InsertInto + 'SELECT getdate(), ''' + convert(nvarchar(max),@DBId) + ''', ''' + @DBName + ''''\r\n";
      current.CommandCreate += "      \r\n";
      current.CommandCreate += "      exec(@InsertInto)\r\n";
      current.CommandCreate += "      \r\n";
      // The local row is written last, after every step in the document database has succeeded. An
      // error anywhere before that leaves DokumentDBInfo empty, and the next call goes through the
      // creation branch again.
      current.CommandCreate += "      INSERT INTO DokumentDBInfo(Created, DBGuid, Name) SELECT getdate(), @DBId, @DBName\r\n";
      current.CommandCreate += "    END TRY\r\n";
      current.CommandCreate += "    BEGIN CATCH\r\n";
      current.CommandCreate += "      BEGIN TRY\r\n";
      // The cleanup drop has its own TRY, so an error while dropping does not take the place of
      // the original error reported below. That happens, for example, when CREATE DATABASE itself
      // failed and there is nothing to drop.
      current.CommandCreate += "        exec('DROP DATABASE ' + @DBName) -- irrtümliches DROP durch NOT EXISTS weiter oben ausgeschlossen\r\n";
      current.CommandCreate += "      END TRY\r\n";
      current.CommandCreate += "      BEGIN CATCH\r\n";
      current.CommandCreate += "      END CATCH\r\n";
      current.CommandCreate += "      \r\n";
      current.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
      // The message is raised again at severity 16, so the caller sees the database name together
      // with the underlying error text.
      current.CommandCreate += "      SET @ErrorVar = 'Fehler beim Anlegen der Dokumentendatenbank ' + @DBName + CHAR(10) + CHAR(13) + ERROR_MESSAGE()\r\n";
      current.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
      current.CommandCreate += "    END CATCH\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCreateDokDB')\r\n";
      current.CommandDrop += "DROP PROCEDURE spCreateDokDB\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Upgrades the document database one step at a time. @SollVersion names the single step to
      // apply, 101 or 102, so reaching 102 from the initial layout takes one call with 101 and a
      // second with 102. Any other value, or an empty DokumentDBInfo, does nothing.
      current.Name = "spUpdateDokDB";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spUpdateDokDB(@SollVersion int)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
      current.CommandCreate += "  SELECT @DBName = db_name() + 'Dok'\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  IF EXISTS(SELECT * FROM DokumentDBInfo)\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    BEGIN TRY\r\n";
      current.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
      current.CommandCreate += "      SET @DBId = newid()\r\n";
      current.CommandCreate += "      \r\n";
      // Step 101 adds the UebungsModus column with default 0 to DokumentDaten, creates a DBVersion
      // table in the document database holding 101, and records 101 locally. Running this step
      // twice fails on the existing column and ends in the CATCH.
      current.CommandCreate += "      IF(@SollVersion = 101)\r\n";
      current.CommandCreate += "      BEGIN\r\n";
      current.CommandCreate += "        exec('ALTER TABLE '+ @DBName + '.dbo.DokumentDaten ADD UebungsModus BIT NOT NULL DEFAULT 0')\r\n";
      current.CommandCreate += "        exec('CREATE TABLE '+ @DBName + '.dbo.DBVersion'  + \r\n";
      current.CommandCreate += "        '('  + \r\n";
      current.CommandCreate += "        '  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY, ' + \r\n";
      current.CommandCreate += "        '  Versionsnummer INT NOT NULL'  + \r\n";
      current.CommandCreate += "        ') ')\r\n";
      current.CommandCreate += "        \r\n";
      current.CommandCreate += "        DECLARE @InsertInto nvarchar(200)\r\n";
      current.CommandCreate += "        SET @InsertInto = 'INSERT INTO ' + @DBName + '.dbo.DBVersion(Versionsnummer) '\r\n";
      current.CommandCreate += "        SET @InsertInto = @InsertInto + ' VALUES(101)'\r\n";
      current.CommandCreate += "        \r\n";
      current.CommandCreate += "        exec(@InsertInto)\r\n";
      current.CommandCreate += "        \r\n";
      current.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
      current.CommandCreate += "      END\r\n";
      current.CommandCreate += "      IF(@SollVersion = 102)\r\n";
      current.CommandCreate += "      BEGIN\r\n";
      // Each exec runs as its own batch, so a use statement only switches the database for the
      // text inside that same exec. That is why every command repeats the use prefix.
      current.CommandCreate += "        exec('use ' + @DBName + '; ' + 'exec sp_changedbowner ''sa''')\r\n";
      current.CommandCreate += "      \r\n";
      // Database users for three server logins are created only if absent. Role membership is then
      // granted: read and write for the first login, db_owner for the other two.
      current.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''ProgC'') ' + \r\n";
      current.CommandCreate += "             'CREATE USER [ProgC] FOR LOGIN [ProgC]')\r\n";
      current.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''ProgAdminC'') ' + \r\n";
      current.CommandCreate += "             'CREATE USER [ProgAdminC] FOR LOGIN [ProgAdminC]')\r\n";
      current.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Bridalin'') ' + \r\n";
      current.CommandCreate += "             'CREATE USER [Bridalin] FOR LOGIN [Bridalin]')\r\n";
      current.CommandCreate += "             \r\n";
      current.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datareader'', @membername=N''ProgC''')\r\n";
      current.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datawriter'', @membername=N''ProgC''')\r\n";
      current.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''ProgAdminC''')\r\n";
      current.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''Bridalin''')\r\n";
      current.CommandCreate += "        exec('UPDATE ' + @DBName + '.dbo.DBVersion SET Versionsnummer = 102')\r\n";
      current.CommandCreate += "        \r\n";
      current.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
      // Recovery model SIMPLE is set last, after the version has been recorded in both places.
      current.CommandCreate += "        exec('ALTER DATABASE [' + @DBName + '] SET RECOVERY SIMPLE WITH NO_WAIT')\r\n";
      current.CommandCreate += "      END\r\n";
      current.CommandCreate += "      \r\n";
      current.CommandCreate += "    END TRY\r\n";
      // Any failure in either step is raised again with the database name in front. Changes made
      // by earlier exec calls of the same step are not undone here.
      current.CommandCreate += "    BEGIN CATCH\r\n";
      current.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
      current.CommandCreate += "      SET @ErrorVar = 'Fehler beim Aktualisieren der Dokumentendatenbank ' + @DBName + '.' + CHAR(10) + CHAR(13) + ERROR_MESSAGE()\r\n";
      current.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
      current.CommandCreate += "    END CATCH\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateDokDB')\r\n";
      current.CommandDrop += "DROP PROCEDURE spUpdateDokDB\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Lets one upload worker claim the single UploadSystem slot. Stale workers, or all workers
      // when @KillOther is set, are removed and their BelegConf rows handed back. A new row is
      // created and returned only when the table is empty afterwards; an empty result means
      // another worker still holds the slot.
      current.Name = "spUploadSystemTryGetId";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spUploadSystemTryGetId(@ThreadId nvarchar(50), @Node nvarchar(25), @KillOther bit)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      // Selecting with HOLDLOCK and TABLOCKX takes an exclusive lock on the whole UploadSystem
      // table and keeps it until the surrounding transaction ends. The table variable only serves
      // as the target of this locking SELECT. Every UploadSystem procedure here starts the same
      // way, so within transactions they run one at a time.
      current.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  -- alte Threads entfernen\r\n";
      // With @KillOther set, every worker row is marked. The BelegConf rows those workers were
      // uploading go to status 6, with their owner cleared.
      current.CommandCreate += "  IF(@KillOther = 1)\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 6 --UPLOAD_CANCELED\r\n";
      current.CommandCreate += "            ,UploadSystemId = NULL\r\n";
      current.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  ELSE\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      // Otherwise only workers whose ThreadLastAlive is more than five minutes old, or more than
      // five minutes ahead of the server clock, are marked. Worked case: a worker last alive seven
      // minutes ago is removed and its BelegConf rows go to status 2. A worker alive two minutes
      // ago stays and keeps the slot.
      current.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
      current.CommandCreate += "      WHERE ThreadLastAlive < dateadd(mi, -5, getdate()) -- 15 Minuten Gültigkeit pro Thread\r\n";
      current.CommandCreate += "         OR ThreadLastAlive > dateadd(mi, 5, getdate())  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
      current.CommandCreate += "         \r\n";
      current.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
      current.CommandCreate += "            ,UploadSystemId = NULL\r\n";
      current.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "      \r\n";
      // This repeat covers marked workers after either branch. In the @KillOther branch the owners
      // were already cleared, so those BelegConf rows keep status 6.
      current.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
      current.CommandCreate += "            ,UploadSystemId = NULL\r\n";
      current.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
      current.CommandCreate += "  \r\n";
      // The slot is free only when no worker row survived, and that includes a live row for this
      // same ThreadId; in that case the caller also gets no result.
      current.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM UploadSystem))\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    INSERT INTO UploadSystem(ThreadStart, ThreadLastAlive, ThreadId, Node)\r\n";
      current.CommandCreate += "    SELECT getdate(), getdate(), @ThreadId, @Node\r\n";
      current.CommandCreate += "    \r\n";
      // SCOPE_IDENTITY returns the id of the row just inserted, so exactly this worker's new row
      // is returned.
      current.CommandCreate += "    SELECT * FROM UploadSystem WHERE UploadSystemId = SCOPE_IDENTITY()\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTryGetId')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spUploadSystemTryGetId\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Ends one worker: its UploadSystem rows are removed, and any BelegConf rows it still owned
      // go to status 2, so another worker can take them.
      current.Name = "spUploadSystemDie";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spUploadSystemDie(@ThreadId nvarchar(50), @Node nvarchar(25))\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      current.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  -- alte Threads entfernen\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  UPDATE UploadSystem SET DeleteFlag = 1 WHERE ThreadId = @ThreadId\r\n";
      current.CommandCreate += "      \r\n";
      current.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
      current.CommandCreate += "            ,UploadSystemId = NULL\r\n";
      current.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemDie')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spUploadSystemDie\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Heartbeat for a worker: refreshes ThreadLastAlive and returns the worker's row. An empty
      // result tells the caller that its row is gone, for example removed by the stale cleanup in
      // spUploadSystemTryGetId, and that it no longer holds the slot.
      current.Name = "spUploadSystemAlive";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spUploadSystemAlive(@ThreadId nvarchar(50))\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      current.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  UPDATE UploadSystem SET ThreadLastAlive = getdate() WHERE ThreadId = @ThreadId\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemAlive')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spUploadSystemAlive\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Sets one BelegConf status directly, without the table lock and without checking which
      // worker owns the row.
      current.Name = "spUploadSystemSetBelegStatus";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spUploadSystemSetBelegStatus(@BelegConfNr int, @ConfStatus int)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "    UPDATE BelegConf SET ConfStatus = @ConfStatus\r\n";
      current.CommandCreate += "      WHERE BelegConfNr = @BelegConfNr \r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemSetBelegStatus')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spUploadSystemSetBelegStatus\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Hands the next BelegConf row to a registered worker and marks it as being uploaded by that
      // worker. An unknown worker gets no result and changes nothing.
      current.Name = "spUploadSystemTakeBeleg";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spUploadSystemTakeBeleg(@ThreadId nvarchar(50), @MinId int, @Specific bit)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  --LOCKING\r\n";
      current.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      current.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      current.CommandCreate += "  --LOCKING ENDE\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
      current.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "    DECLARE @BelegConfNr int\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "    IF(@Specific = 0)\r\n";
      current.CommandCreate += "    BEGIN\r\n";
      // In normal mode the lowest BelegConfNr above @MinId is taken among statuses 1, 2 and 6.
      // Rows tried within the last 60 minutes and rows with 15 or more tries are skipped. Worked
      // case: with @MinId 100, row 101 tried 30 minutes ago and row 105 never tried, 105 is
      // returned. Passing the last returned number as @MinId walks forward through the candidates.
      current.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
      current.CommandCreate += "        AND BelegConfNr > @MinId AND (LastTry IS NULL OR LastTry < dateadd(mi, -60, getdate()))\r\n";
      current.CommandCreate += "        AND (UploadTries < 15 OR UploadTries IS NULL)\r\n";
      current.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
      current.CommandCreate += "    END\r\n";
      current.CommandCreate += "    ELSE\r\n";
      current.CommandCreate += "    BEGIN\r\n";
      // With @Specific set, exactly row @MinId is taken if its status allows, ignoring the
      // 60-minute pause and the try limit.
      current.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
      current.CommandCreate += "        AND BelegConfNr = @MinId\r\n";
      current.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
      current.CommandCreate += "    END\r\n";
      current.CommandCreate += "      \r\n";
      // With no candidate, @BelegConfNr stays NULL: nothing is updated and no result set is
      // returned.
      current.CommandCreate += "    IF(@BelegConfNr IS NOT NULL)  \r\n";
      current.CommandCreate += "    BEGIN\r\n";
      // Status 5 together with the owner id claims the row. spUploadSystemPutBeleg later accepts a
      // result only while this owner id is still set.
      current.CommandCreate += "      UPDATE BelegConf SET ConfStatus = 5 --UPLOADING\r\n";
      current.CommandCreate += "                ,UploadSystemId = @UploadSystemId\r\n";
      current.CommandCreate += "       WHERE BelegConfNr = @BelegConfNr \r\n";
      current.CommandCreate += "      \r\n";
      current.CommandCreate += "      SELECT @BelegConfNr as BelegConfNr\r\n";
      current.CommandCreate += "    END\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTakeBeleg')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spUploadSystemTakeBeleg\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Records the upload result for one BelegConf row and releases the row from the worker.
      current.Name = "spUploadSystemPutBeleg";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spUploadSystemPutBeleg(@ThreadId nvarchar(50), @BelegConfNr int, @Status int)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  --LOCKING\r\n";
      current.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      current.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      current.CommandCreate += "  --LOCKING ENDE\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
      current.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
      current.CommandCreate += "  \r\n";
      // COALESCE keeps the first FirstTry, LastTry is set to now on every accepted result, and
      // UploadTries counts up from 0. Worked case: a row with UploadTries NULL ends with 1 and
      // both times set to now; the next result adds 1 and moves only LastTry. LastTry and
      // UploadTries feed the 60-minute pause and the 15-try limit in spUploadSystemTakeBeleg.
      current.CommandCreate += "    UPDATE BelegConf SET ConfStatus = @Status, \r\n";
      current.CommandCreate += "                 UploadSystemId = NULL, \r\n";
      current.CommandCreate += "                 FirstTry = Coalesce(FirstTry,getdate()),\r\n";
      current.CommandCreate += "                 LastTry = getdate(),\r\n";
      current.CommandCreate += "                 UploadTries = Coalesce(UploadTries,0) + 1\r\n";
      current.CommandCreate += "                 \r\n";
      // The owner test ignores results from a worker whose claim was released in the meantime, for
      // example by spUploadSystemTryGetId. Rows with status 9 also keep their status and counters.
      current.CommandCreate += "     WHERE BelegConfNr = @BelegConfNr AND UploadSystemId = @UploadSystemId\r\n";
      current.CommandCreate += "     AND ConfStatus <> 9 -- NACHTR_KORRIGIERT --nicht mehr umsetzen, wenn nachträglich korrigiert\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemPutBeleg')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spUploadSystemPutBeleg\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Returns the BelegConf rows changed after the marker the caller already knows. The test is
      // strict, so passing the largest LastChanged from the previous call returns only later
      // changes.
      current.Name = "spBelegConfGetChanged";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spBelegConfGetChanged(@currentLastChanged bigint)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  SELECT BelegConfNr, CAST(LastChanged as bigint) as LastChanged \r\n";
      current.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetChanged')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spBelegConfGetChanged\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Same filter as spBelegConfGetChanged, with ConfStatus added to each row.
      current.Name = "spBelegConfGetStatusUpdates";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spBelegConfGetStatusUpdates(@currentLastChanged bigint)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  SELECT BelegConfNr, ConfStatus, CAST(LastChanged as bigint) as LastChanged \r\n";
      current.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetStatusUpdates')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spBelegConfGetStatusUpdates\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Lists BelegConf rows that are not in status 3, 4, 7 or 9, whose first try fell on
      // yesterday's calendar day and whose last try falls on today.
      current.Name = "spBelegConfGetUeberfaellige";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spBelegConfGetUeberfaellige\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DECLARE @tempDate datetime, @tempDateMinus1 datetime\r\n";
      current.CommandCreate += "  DECLARE @Day int, @Month int, @Year int\r\n";
      current.CommandCreate += "  DECLARE @DayMinus1 int, @MonthMinus1 int, @YearMinus1 int\r\n";
      current.CommandCreate += "  SET @tempDate = getdate()\r\n";
      // Yesterday is found with dateadd on the full date before it is split into day, month and
      // year, so month and year boundaries are handled. Run on the first of a month, yesterday is
      // the last day of the previous month. Rows with a NULL FirstTry or LastTry never match,
      // because DAY of NULL is NULL.
      current.CommandCreate += "  SET @tempDateMinus1 = dateadd(d, -1, @tempDate)\r\n";
      current.CommandCreate += "  SET @Day = DAY(@tempdate)\r\n";
      current.CommandCreate += "  SET @Month = MONTH(@tempdate)\r\n";
      current.CommandCreate += "  SET @Year = YEAR(@tempdate)\r\n";
      current.CommandCreate += "  SET @DayMinus1 = DAY(@tempdateMinus1)\r\n";
      current.CommandCreate += "  SET @MonthMinus1 = MONTH(@tempdateMinus1)\r\n";
      current.CommandCreate += "  SET @YearMinus1 = YEAR(@tempdateMinus1)\r\n";
      current.CommandCreate += "  SELECT * FROM BelegConf WHERE ConfStatus NOT IN (3,4,7,9) -- UPLOAD_OK, UPLOAD_DIFFERENT, MANUAL, NACHTR_KORRIGIERT\r\n";
      current.CommandCreate += "                AND DAY(FirstTry) = @DayMinus1 AND MONTH(FirstTry) = @MonthMinus1 AND YEAR(FirstTry) = @YearMinus1\r\n";
      current.CommandCreate += "                AND DAY(LastTry) = @Day AND MONTH(LastTry) = @Month AND YEAR(LastTry) = @Year\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetUeberfaellige')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spBelegConfGetUeberfaellige\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Registers a client under ClientName and Node, or refreshes it if that pair is already
      // registered. A new registration returns its row; an existing one only gets its
      // ClientLastAlive updated and returns no result.
      current.Name = "spClientAliveSystem_GetId";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GetId(@ClientName nvarchar(50), @Node nvarchar(25), @KillOther bit, @Scan bit)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      // Same exclusive table lock as in the upload procedures, here on ClientAliveSystem. The
      // heartbeat and TemporaryScan procedures below begin the same way.
      current.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 0\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientName = @ClientName AND Node = @Node\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
      current.CommandCreate += "  \r\n";
      // A client is identified by ClientName and Node together, so the same name on two nodes
      // makes two clients. @Scan is stored only for a new row, and it selects the 1-minute or
      // 15-minute timeout in the cleanup.
      current.CommandCreate += "  IF (NOT EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientName = @ClientName AND Node = @Node))\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    INSERT INTO ClientAliveSystem(ClientStart, ClientLastAlive, ClientName, Node, Scan)\r\n";
      current.CommandCreate += "    SELECT getdate(), getdate(), @ClientName, @Node, @Scan\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "    SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = SCOPE_IDENTITY()\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GetId')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GetId\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Heartbeat for one client: refreshes ClientLastAlive, removes stale clients and returns
      // this client's row.
      current.Name = "spClientAliveSystem_Alive";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Alive(@ClientAliveSystemId bigint)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      current.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      current.CommandCreate += "  \r\n";
      // The refresh runs before the cleanup, so the calling client cannot be removed as stale by
      // its own heartbeat. An empty result therefore means the id was unknown or had already been
      // removed.
      current.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Alive')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Alive\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Removes one client and then runs the stale cleanup. Scans in TemporaryScan that carry its
      // id keep that id; spActivateDokumentsWithClientAliveSystemId or
      // spClearDokumentsWithClientAliveSystemId can release or remove them.
      current.Name = "spClientAliveSystem_Die";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Die(@ClientAliveSystemId bigint)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      current.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Die')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Die\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Claims one scan for a client. It returns Success 1 when the client exists and the scan was
      // unclaimed, and Success 0 with no change otherwise.
      current.Name = "spClientAliveSystem_MarkTemporaryScanWithThread";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      current.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      current.CommandCreate += "  \r\n";
      // The client must still exist, which excludes clients already removed as stale, and the scan
      // must not be held by anyone.
      current.CommandCreate += "  IF (EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId) AND\r\n";
      current.CommandCreate += "    EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL))\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      // The UPDATE repeats the free-scan condition, so it changes nothing if the scan was claimed
      // after the check.
      current.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = @ClientAliveSystemId WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL\r\n";
      current.CommandCreate += "    SELECT 1 as Success\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  ELSE\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    SELECT 0 as Success\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_MarkTemporaryScanWithThread')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Returns a claimed scan to its queue at a SortOrderId chosen by the caller; only the client
      // that holds the scan can do this.
      current.Name = "spClientAliveSystem_GiveBackTemporaryScanWithThread";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int, @SortOrderId int)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      current.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = @SortOrderId\r\n";
      current.CommandCreate += "      WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
      current.CommandCreate += "      \r\n";
      // @@ROWCOUNT here is the UPDATE's count, so success comes back as the text '1_1'. The
      // failure branch returns the integer 0, so the type of the result column differs between the
      // two branches.
      current.CommandCreate += "    SELECT cast(@@ROWCOUNT as nvarchar) + '_1' as Success\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  ELSE\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    SELECT 0 as Success\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GiveBackTemporaryScanWithThread')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Deletes a claimed scan for good, again only for the client that holds it. Success is 1 or
      // 0, as in the claim procedure.
      current.Name = "spClientAliveSystem_DeleteTemporaryScanWithThread";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      current.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    DELETE FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
      current.CommandCreate += "    SELECT 1 as Success\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  ELSE\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    SELECT 0 as Success\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_DeleteTemporaryScanWithThread')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Marks and deletes stale client rows. With @KillAll 1, every client with Scan 0 is marked
      // regardless of age, and Scan 1 clients are left alone.
      current.Name = "spClientAliveSystem_CleanupThreads";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_CleanupThreads(@KillAll bit)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  IF(@KillAll = 1)\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    -- alle neuen Threads entfernen\r\n";
      current.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Scan = 0\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  ELSE\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    -- alte Threads entfernen\r\n";
      // Clients with Scan 0 time out after one minute, clients with Scan 1 after fifteen, and a
      // ClientLastAlive too far in the future counts as stale too. Worked case: a Scan 0 client
      // last alive 90 seconds ago is removed. A Scan 1 client last alive 90 seconds ago stays
      // until 15 minutes have passed.
      current.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
      current.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -1, getdate()) -- 1 Minuten Gültigkeit pro Thread\r\n";
      current.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 1, getdate()))  -- und alle die > 1 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
      current.CommandCreate += "          AND Scan = 0\r\n";
      current.CommandCreate += "         \r\n";
      current.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
      current.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -15, getdate()) -- 15 Minuten Gültigkeit pro Thread für Scans\r\n";
      current.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 15, getdate()))  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
      current.CommandCreate += "          AND Scan = 1\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  --UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
      current.CommandCreate += "  --  WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
      current.CommandCreate += "      \r\n";
      // Flags set earlier, including by other procedures, are removed here as well.
      current.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_CleanupThreads')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_CleanupThreads\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Removes the client rows whose Node begins with @Node followed somewhere by UPD. In LIKE
      // each _ stands for one arbitrary character, so with @Node 'PC1' both 'PC1_UPD_A' and
      // 'PC1xUPDy' match.
      current.Name = "spClientAliveSystem_DeleteDBUpdLock";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteDBUpdLock(@Node nvarchar(25))\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Node LIKE @Node + '%_UPD_%'\r\n";
      current.CommandCreate += "  --UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
      current.CommandCreate += "  --  WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
      current.CommandCreate += "      \r\n";
      current.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spClientAliveSystem_DeleteDBUpdLock')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteDBUpdLock\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Returns the barcode fields and queue id of every scan a client holds; the image columns
      // are not selected.
      current.Name = "spGetTemporaryScanBarcodeInfo";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spGetTemporaryScanBarcodeInfo(@ClientAliveSystemId bigint)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  SELECT TemporaryScanId, QueueId, ClientAliveSystemId, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR \r\n";
      current.CommandCreate += "  FROM TemporaryScan \r\n";
      current.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetTemporaryScanBarcodeInfo')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spGetTemporaryScanBarcodeInfo\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Moves every scan held by a client to @QueueId. SortOrderId keeps its old value and the
      // scans stay claimed.
      current.Name = "spMoveTemporaryScansToOtherQueue";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spMoveTemporaryScansToOtherQueue(@ClientAliveSystemId bigint, @QueueId int)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId\r\n";
      current.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveTemporaryScansToOtherQueue')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spMoveTemporaryScansToOtherQueue\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Appends one scan at the end of another queue. Worked case: if the highest SortOrderId in
      // the target queue is 40, the scan gets 45; an empty target queue gives 10. Claimed scans
      // also count toward the maximum, and the moved scan keeps its claim state.
      current.Name = "spMoveSingleTemporaryScanToOtherQueue";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spMoveSingleTemporaryScanToOtherQueue(@TemporaryScanId int, @QueueId int)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DECLARE @SortOrderId INT\r\n";
      current.CommandCreate += "  SELECT @SortOrderId = Coalesce(Max(SortOrderId) + 5, 10) FROM TemporaryScan WHERE QueueId = @QueueId\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId, SortOrderId = @SortOrderId\r\n";
      current.CommandCreate += "  WHERE TemporaryScanId = @TemporaryScanId\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveSingleTemporaryScanToOtherQueue')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spMoveSingleTemporaryScanToOtherQueue\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Returns 1 as a bit when any scan held by the client has a NAR or HERNAR value, else 0.
      current.Name = "spCheckLBBarcodeFound";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spCheckLBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (NAR IS NOT NULL OR HERNAR IS NOT NULL))\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  ELSE\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckLBBarcodeFound')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spCheckLBBarcodeFound\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Returns 1 as a bit when any scan held by the client has an SVNr, RezeptNr or SGVignetteNr
      // value, else 0.
      current.Name = "spCheckKBBarcodeFound";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spCheckKBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (SVNr IS NOT NULL OR RezeptNr IS NOT NULL OR SGVignetteNr IS NOT NULL))\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  ELSE\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckKBBarcodeFound')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spCheckKBBarcodeFound\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Deletes all coupon and company master data, but only while no Position exists and @Yes is
      // 1.
      current.Name = "spDeleteAllCouponandUnternehmen";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spDeleteAllCouponandUnternehmen(@Yes bit)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      // With positions present, the error is raised and the ELSE branch is skipped, so nothing is
      // deleted. A @Yes other than 1 also deletes nothing, without any message.
      current.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    raiserror('Der Coupon- / Unternehmenstamm konnte nicht gelöscht werden, da bereits Buchungen vorhanden sind!', 16, 2)\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  ELSE\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    IF (@Yes = 1)\r\n";
      current.CommandCreate += "    BEGIN\r\n";
      // Coupon rows refer to Aktion, and CouponInhalt rows refer to Coupon, as the joins in other
      // procedures here show. The deletes run from the referring table to the referred one.
      current.CommandCreate += "      DELETE FROM CouponCode\r\n";
      current.CommandCreate += "      DELETE FROM CouponInhalt\r\n";
      current.CommandCreate += "      DELETE FROM Coupon\r\n";
      current.CommandCreate += "      DELETE FROM Aktion\r\n";
      current.CommandCreate += "      DELETE FROM UnternehmenAP\r\n";
      current.CommandCreate += "      DELETE FROM Unternehmen\r\n";
      current.CommandCreate += "      \r\n";
      // The records of downloaded and applied master data of these kinds are cleared too, so the
      // next download check finds no previous state for them.
      current.CommandCreate += "      DELETE FROM UpdateInfo WHERE Typ = 'S'\r\n";
      current.CommandCreate += "      DELETE FROM DownloadInfo WHERE Typ = 'S'\r\n";
      current.CommandCreate += "      DELETE FROM DatendienstInfo WHERE (Typ = 3 OR Typ = 4 OR Typ = 5) -- TYP_XML_UNTERN, TYP_XML_COUP, TYP_XML_AKTION\r\n";
      current.CommandCreate += "      \r\n";
      current.CommandCreate += "      --SELECT * FROM DownloadInfo\r\n";
      current.CommandCreate += "      --SELECT * FROM UpdateInfo\r\n";
      current.CommandCreate += "      --SELECT * FROM Datendienstinfo\r\n";
      current.CommandCreate += "    END\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteAllCouponandUnternehmen')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spDeleteAllCouponandUnternehmen\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Empties Art and the matching download, update and Datendienst records when @Yes is 1.
      // Unlike the coupon variant, there is no check for existing positions.
      current.Name = "spDeleteAllPV";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spDeleteAllPV(@Yes bit)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  IF (@Yes = 1)\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    DELETE FROM Art\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "    DELETE FROM UpdateInfo WHERE (Typ = 'P' OR Typ = 'O')\r\n";
      current.CommandCreate += "    DELETE FROM DownloadInfo WHERE (Typ = 'P' OR Typ = 'O')\r\n";
      current.CommandCreate += "    DELETE FROM DatendienstInfo WHERE (Typ = 6 OR Typ = 7) --TYP_PV_VOLL, TYP_PV_VOLL\r\n";
      current.CommandCreate += "    \r\n";
      current.CommandCreate += "    --SELECT * FROM DownloadInfo\r\n";
      current.CommandCreate += "    --SELECT * FROM UpdateInfo\r\n";
      current.CommandCreate += "    --SELECT * FROM Datendienstinfo\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteAllPV')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spDeleteAllPV\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Reports, as a bit, the same condition under which spDeleteAllCouponandUnternehmen refuses:
      // 0 when any Position exists, 1 otherwise.
      current.Name = "spCanDeleteAllCouponandUnternehmen";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spCanDeleteAllCouponandUnternehmen\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  ELSE\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteAllCouponandUnternehmen')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spCanDeleteAllCouponandUnternehmen\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Returns 0 when the company is still referenced (by a Beleg as Abwickler, by a Position as
      // initiator, or by a Coupon in either role) or has been exported at least once. Otherwise it
      // returns 1, also for a number that does not exist.
      current.Name = "spCanDeleteUnternehmen";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spCanDeleteUnternehmen(@UnternehmenNr INT)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  IF (EXISTS(SELECT * FROM Beleg WHERE AbwicklerNr = @UnternehmenNr)\r\n";
      current.CommandCreate += "      OR EXISTS(SELECT * FROM Position WHERE InitiatorNr = @UnternehmenNr)\r\n";
      current.CommandCreate += "      OR EXISTS(SELECT * FROM Coupon WHERE Abwickler = @UnternehmenNr OR Initiator = @UnternehmenNr)\r\n";
      current.CommandCreate += "      OR EXISTS(SELECT * FROM Unternehmen WHERE UnternehmenNr = @UnternehmenNr AND ExportZaehler > 0))\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  ELSE\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteUnternehmen')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spCanDeleteUnternehmen\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // An Aktion is blocked only by booked use, meaning a coupon under it appears in a Position
      // with a Beleg, or by an export count above 0. Coupons under it without bookings do not
      // block.
      current.Name = "spCanDeleteAktion";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spCanDeleteAktion(@AktionNr INT)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  IF (EXISTS(SELECT * FROM  Beleg INNER JOIN Position ON Position.BelegNr = Beleg.BelegNr\r\n";
      current.CommandCreate += "                                  INNER JOIN Coupon ON Position.CouponNr = Coupon.CouponNr \r\n";
      current.CommandCreate += "                                  INNER JOIN Aktion ON Aktion.AktionNr = Coupon.Aktion\r\n";
      current.CommandCreate += "             WHERE Aktion.AktionNr = @AktionNr)\r\n";
      current.CommandCreate += "      OR \r\n";
      current.CommandCreate += "      EXISTS(SELECT * FROM Aktion WHERE AktionNr = @AktionNr AND ExportZaehler > 0))\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  ELSE\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteAktion')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spCanDeleteAktion\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // A coupon is blocked by any Position with a Beleg for it, or by a previous export.
      current.Name = "spCanDeleteCoupon";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spCanDeleteCoupon(@CouponNr INT)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  IF (EXISTS(SELECT * FROM Beleg INNER JOIN Position ON Position.BelegNr = Beleg.BelegNr WHERE Position.CouponNr = @CouponNr)\r\n";
      current.CommandCreate += "      OR \r\n";
      current.CommandCreate += "      EXISTS(SELECT * FROM Coupon WHERE CouponNr = @CouponNr AND ExportZaehler > 0))\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  ELSE\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteCoupon')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spCanDeleteCoupon\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Unlike the other definitions, Name carries the schema and brackets. The drop text looks up
      // spCanDeleteBenutzer without them, which is how sys.procedures stores the name.
      current.Name = "[dbo].[spCanDeleteBenutzer]";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE [dbo].[spCanDeleteBenutzer](@BenutzerNr INT)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      // A user who entered any Beleg, or who appears in Protokoll, cannot be deleted.
      current.CommandCreate += "  IF (EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser = @BenutzerNr)\r\n";
      current.CommandCreate += "      OR EXISTS(SELECT * FROM Protokoll WHERE BenutzerNr = @BenutzerNr))\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  ELSE\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteBenutzer')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spCanDeleteBenutzer\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Returns the newest UpdateInfo row of one type, by highest UpdateInfoId, whether applied or
      // not.
      current.Name = "spUpdate_GetLastUpdate";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spUpdate_GetLastUpdate(@Typ char)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  SELECT TOP 1 * FROM UpdateInfo WHERE Typ = @Typ ORDER BY UpdateInfoId DESC\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_GetLastUpdate')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spUpdate_GetLastUpdate\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Returns the oldest not-yet-applied row of one type. Once spUpdate_SetEingespielt marks it,
      // the next call returns the following one, so updates are applied in the order they were
      // recorded.
      current.Name = "spUpdate_GetFirstNewUpdate";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spUpdate_GetFirstNewUpdate(@Typ char)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  -- SELECT * FROM UpdateInfo\r\n";
      current.CommandCreate += "  SELECT TOP 1 * FROM UpdateInfo WHERE Typ = @Typ AND Eingespielt = 0 ORDER BY UpdateInfoId ASC\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_GetFirstNewUpdate')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spUpdate_GetFirstNewUpdate\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Marks one UpdateInfo row as applied; an unknown id changes nothing.
      current.Name = "spUpdate_SetEingespielt";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spUpdate_SetEingespielt(@UpdateInfoId int)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  UPDATE UpdateInfo SET Eingespielt = 1 WHERE UpdateInfoId = @UpdateInfoId\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_SetEingespielt')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spUpdate_SetEingespielt\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Records one downloaded update file. The insert leaves Eingespielt to the column default,
      // which decides whether spUpdate_GetFirstNewUpdate sees the new row.
      current.Name = "spUpdate_InsLastUpdate";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spUpdate_InsLastUpdate(@FileSize bigint, @FileName nvarchar(100), @LastModifiedDate datetime, @Typ char, @FileId nvarchar(100), @FileInfoVersion nvarchar(50))\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  INSERT INTO UpdateInfo(FileSize, [FileName], LastModifiedDate, Typ, FileId, FileInfoVersion)\r\n";
      current.CommandCreate += "                  VALUES(@FileSize, @FileName, @LastModifiedDate, @Typ, @FileId, @FileInfoVersion)\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_InsLastUpdate')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spUpdate_InsLastUpdate\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Returns up to ten successful Datendienst runs of types 3 and 4, newest Datum first.
      current.Name = "spGetLastEingespieltenDatendienst";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spGetLastEingespieltenDatendienst\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  SELECT TOP 10 * FROM DatendienstInfo \r\n";
      current.CommandCreate += "    WHERE (Typ = 3 OR Typ = 4) -- TYP_XML_LIEF, TYP_XML_SM\r\n";
      current.CommandCreate += "      AND Success = 1\r\n";
      current.CommandCreate += "  ORDER BY Datum DESC\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastEingespieltenDatendienst')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spGetLastEingespieltenDatendienst\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Lists the UpdateInfo rows whose files may be deleted. Kept back are the newest row of each
      // type, the pending rows of the two given types, and the newest applied row of each of those
      // two types. Worked case for a type passed as @Typ_PV_Incr, with rows 1 and 2 applied and 3
      // pending: 3 is kept as newest and pending, 2 as newest applied, and only 1 is returned.
      current.Name = "spUpdateInfo_GetOldFilesToDelete";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spUpdateInfo_GetOldFilesToDelete(@Typ_PV_Incr char(1), @Typ_Stamm char(1))\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  SELECT * FROM UpdateInfo \r\n";
      current.CommandCreate += "  WHERE UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo GROUP BY Typ)\r\n";
      current.CommandCreate += "    AND UpdateInfoId NOT IN(SELECT UpdateInfoId FROM UpdateInfo WHERE Typ = @Typ_PV_Incr AND Eingespielt = 0) -- keine noch nicht eingespielten inkrementellen Datendienste\r\n";
      current.CommandCreate += "    AND UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo WHERE Typ = @Typ_PV_Incr AND Eingespielt = 1) -- der letzte inkrementelle eingespielte bleibt auch\r\n";
      current.CommandCreate += "    AND UpdateInfoId NOT IN(SELECT UpdateInfoId FROM UpdateInfo WHERE Typ = @Typ_Stamm AND Eingespielt = 0) -- keine noch nicht eingespielten Datendienste\r\n";
      current.CommandCreate += "    AND UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo WHERE Typ = @Typ_Stamm AND Eingespielt = 1) -- der letzte eingespielte Datendienst bleibt auch\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdateInfo_GetOldFilesToDelete')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spUpdateInfo_GetOldFilesToDelete\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Deletes one UpdateInfo row by id.
      current.Name = "spUpdate_DeleteUpdateInfo";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spUpdate_DeleteUpdateInfo(@UpdateInfoId int)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DELETE FROM UpdateInfo WHERE UpdateInfoId = @UpdateInfoId\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_DeleteUpdateInfo')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spUpdate_DeleteUpdateInfo\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Lists every user database with its last full backup, its creation date and the state of
      // its copy to the backup target.
      current.Name = "spBackup_GetBackupHistory";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupHistory\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DECLARE @tmpBackup TABLE(DBName nvarchar(255), LastBackup datetime, DBCreateDate datetime)\r\n";
      current.CommandCreate += "  INSERT INTO @tmpBackup(DBName, LastBackup, DBCreateDate)\r\n";
      current.CommandCreate += "  SELECT  \r\n";
      current.CommandCreate += "     --CONVERT(CHAR(100), SERVERPROPERTY('Servername')) AS Server, \r\n";
      current.CommandCreate += "     msdb.dbo.backupset.database_name,  \r\n";
      current.CommandCreate += "     MAX(msdb.dbo.backupset.backup_finish_date) AS last_db_backup_date,\r\n";
      current.CommandCreate += "     MAX(msdb.dbo.backupset.database_creation_date) AS DBCreateDate\r\n";
      current.CommandCreate += "  FROM   msdb.dbo.backupmediafamily  \r\n";
      current.CommandCreate += "     INNER JOIN msdb.dbo.backupset ON msdb.dbo.backupmediafamily.media_set_id = msdb.dbo.backupset.media_set_id  \r\n";
      current.CommandCreate += "     INNER JOIN sys.databases ON msdb.dbo.backupset.database_name = sys.databases.name -- Bereits gelöschte Datenbank hier ausfiltern, da diese sonst immer zum Sichern vorgeschlagen werden\r\n";
      // Type 'D' limits backupset to full database backups, so differential and log backups do not
      // count as the last backup.
      current.CommandCreate += "  WHERE  msdb..backupset.type = 'D' \r\n";
      current.CommandCreate += "  GROUP BY \r\n";
      current.CommandCreate += "     msdb.dbo.backupset.database_name  \r\n";
      current.CommandCreate += "  ORDER BY  \r\n";
      current.CommandCreate += "     msdb.dbo.backupset.database_name \r\n";
      current.CommandCreate += "   \r\n";
      // Databases that were never backed up are added with a NULL LastBackup, so they appear in
      // the list too.
      current.CommandCreate += "  INSERT INTO @tmpBackup\r\n";
      current.CommandCreate += "  SELECT name, NULL, create_date FROM sys.databases WHERE name NOT IN (SELECT DBName FROM @tmpBackup)\r\n";
      // In LIKE, _ matches any single character, so every name ending in Upd with at least one
      // character before it is removed, not only names with an underscore. The system databases
      // are removed next.
      current.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName LIKE '%_Upd'\r\n";
      current.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName IN ('master', 'model', 'msdb', 'tempdb')\r\n";
      current.CommandCreate += "  SELECT t.*, CopyWhen, CopyStatus FROM \r\n";
      current.CommandCreate += "  (\r\n";
      // Letzter is the newest copy attempt per database, and Erfolgreich is the newest with
      // CopyStatus 1. Erfolgreich is a left join, so a database with no successful copy keeps the
      // status of its last attempt and shows NULL for CopyWhen.
      current.CommandCreate += "    SELECT Status.DBName, Letzter.CopyStatus, Erfolgreich.CopyWhen\r\n";
      current.CommandCreate += "    FROM\r\n";
      current.CommandCreate += "        (SELECT DBName, \r\n";
      current.CommandCreate += "                MAX(SicherungsstreckeHistoryNr) LetzterSicherungsstreckeHistoryNr, \r\n";
      current.CommandCreate += "                MAX(CASE WHEN CopyStatus = 1 THEN SicherungsstreckeHistoryNr ELSE NULL END) ErfolgreichSicherungsstreckeHistoryNr\r\n";
      current.CommandCreate += "        FROM SicherungsstreckeHistory\r\n";
      current.CommandCreate += "        GROUP BY DBName) Status\r\n";
      current.CommandCreate += "        INNER JOIN SicherungsstreckeHistory Letzter ON Status.LetzterSicherungsstreckeHistoryNr = Letzter.SicherungsstreckeHistoryNr\r\n";
      current.CommandCreate += "        LEFT JOIN SicherungsstreckeHistory Erfolgreich ON Status.ErfolgreichSicherungsstreckeHistoryNr = Erfolgreich.SicherungsstreckeHistoryNr\r\n";
      current.CommandCreate += "  ) x\r\n";
      // The right join keeps every database from the temporary list, even those without any copy
      // history; such rows show NULL for CopyStatus and CopyWhen.
      current.CommandCreate += "  RIGHT JOIN @tmpBackup t\r\n";
      current.CommandCreate += "  ON t.DBName = x.DBName\r\n";
      current.CommandCreate += "  ORDER BY DBName\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupHistory')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupHistory\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Lists backup files found under @Path on the server. xp_dirtree fills the temporary table
      // with name, depth and a file flag, and only entries flagged as files are kept.
      current.Name = "spBackup_GetBackupFiles";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupFiles(@Path nvarchar(255))\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  CREATE TABLE #FileInfo(ID INT IDENTITY(1,1), Name VARCHAR(200), Depth INT, IsFile BIT)\r\n";
      current.CommandCreate += "  INSERT INTO #FileInfo(Name, depth, IsFile)\r\n";
      current.CommandCreate += "  exec master.dbo.xp_dirtree @Path, 1, 1\r\n";
      // The _ wildcards make the pattern match any name that contains at with at least one
      // character on each side and ends in .bak.
      current.CommandCreate += "  SELECT * FROM #FileInfo WHERE IsFile = 1 AND Name LIKE '%_at_%.bak'\r\n";
      current.CommandCreate += "  DROP TABLE #FileInfo\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupFiles')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupFiles\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Deletes the file at @Path through xp_delete_file. The path is resolved on the server
      // machine, not on the client.
      current.Name = "spBackup_DeleteBackupFile";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spBackup_DeleteBackupFile(@Path nvarchar(255))\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  exec master.dbo.xp_delete_file 0, @Path\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_DeleteBackupFile')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spBackup_DeleteBackupFile\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Lists the drives the server sees, with free space in MB and a type label.
      current.Name = "spBackup_ListDrives";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spBackup_ListDrives\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DECLARE @tmpTable TABLE(drive nvarchar(255), Typ nvarchar(255), MBFree int)\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
      current.CommandCreate += "  exec master.dbo.xp_fixeddrives \r\n";
      current.CommandCreate += "  \r\n";
      // Rows from the first call get 'Festplatte'. The label is set only where Typ is still NULL,
      // so rows from the second call get the other label afterwards.
      current.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Festplatte' WHERE Typ IS NULL\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
      current.CommandCreate += "  exec master.dbo.xp_fixeddrives 2 -- Wechseldatenträger\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Wechseldatenträger' WHERE Typ IS NULL\r\n";
      current.CommandCreate += "  \r\n";
      // A drive returned by both calls yields two rows. MIN picks 'Festplatte', because it sorts
      // before 'Wechseldatenträger', and the smaller free-space figure.
      current.CommandCreate += "  SELECT drive, Min(Typ) as Typ, Min(MBFree) as MBFree from @tmpTable GROUP BY drive\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_ListDrives')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spBackup_ListDrives\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Returns the backup settings from Parameter, one row per Parameter row, including the
      // target path and its credentials.
      current.Name = "spBackup_GetSettings";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spBackup_GetSettings\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  SELECT BackupPath, BackupTime, BackupGenerations, \r\n";
      current.CommandCreate += "         SicherungsstreckeAktiv,\r\n";
      current.CommandCreate += "         SicherungsstreckePfad,\r\n";
      current.CommandCreate += "         SicherungsstreckeBenutzer,\r\n";
      current.CommandCreate += "         SicherungsstreckeKennwort\r\n";
      current.CommandCreate += "   FROM Parameter\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetSettings')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spBackup_GetSettings\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Returns both download URLs from Parameter.
      current.Name = "spSettings_GetURL";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spSettings_GetURL\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  SELECT StammURL, PVStammURL FROM Parameter\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSettings_GetURL')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spSettings_GetURL\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Each login appends a row stamped with the server time.
      current.Name = "spBackup_SetLastLogin";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spBackup_SetLastLogin(@UserId int)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  INSERT INTO LoginInfo(UserId, LastLoginTime) VALUES(@UserId, getdate())\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_SetLastLogin')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spBackup_SetLastLogin\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      current.Name = "spBackup_GetLastLogin";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spBackup_GetLastLogin\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      // The newest login is the one with the highest LoginInfoId; an empty table returns no row.
      current.CommandCreate += "  SELECT TOP 1 LastLoginTime FROM LoginInfo ORDER BY LoginInfoId DESC\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetLastLogin')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spBackup_GetLastLogin\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Deletes one DownloadInfo row by id.
      current.Name = "spDeleteDownloadInfo";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spDeleteDownloadInfo(@DownloadInfoId int)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DELETE FROM DownloadInfo WHERE DownloadInfoId = @DownloadInfoId\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteDownloadInfo')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spDeleteDownloadInfo\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Appends one download check with its result text.
      current.Name = "spSetLastDownloadInfo";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spSetLastDownloadInfo(@Typ char, @FileSize bigint, @FileName nvarchar(100), @LastModifiedDate datetime, @CheckedTime datetime, @ResultText nvarchar(255))\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  INSERT INTO DownloadInfo(Typ, FileSize, FileName, LastModifiedDate, CheckedTime, ResultText)\r\n";
      current.CommandCreate += "  VALUES(@Typ, @FileSize, @FileName, @LastModifiedDate, @CheckedTime, @ResultText)\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSetLastDownloadInfo')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spSetLastDownloadInfo\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      current.Name = "spGetLastDownloadInfo";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spGetLastDownloadInfo(@Typ char)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  -- nach 3 Tagen Download erneut versuchen\r\n";
      // Before reading, rows older than three days with result 'Downloaded' are removed for every
      // type, not just @Typ. Once the last successful download ages out, the next check no longer
      // sees that success.
      current.CommandCreate += "  DELETE FROM DownloadInfo WHERE CheckedTime < (dateadd(d, -3, getdate())) AND ResultText = 'Downloaded'\r\n";
      current.CommandCreate += "  SELECT TOP 1 * FROM DownloadInfo WHERE Typ = @Typ ORDER BY DownloadInfoId DESC\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastDownloadInfo')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spGetLastDownloadInfo\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Records one copy of a backup to the backup target. Earlier entries for the same database
      // still in status 2 are first set to 0, so after this call only the new entry can be in
      // status 2 for that database.
      current.Name = "spInsSicherungsstreckeHistory";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spInsSicherungsstreckeHistory(@DBName nvarchar(500), @FromPath nvarchar(500), @ToPath nvarchar(500), @CopyWhen datetime, @CopyStatus int)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  UPDATE SicherungsstreckeHistory SET CopyStatus = 0 WHERE CopyStatus = 2 AND DBName = @DBName --alle vorigen auf Fehler setzen\r\n";
      current.CommandCreate += "  INSERT INTO SicherungsstreckeHistory(DBName, FromPath, ToPath, CopyWhen, CopyStatus)\r\n";
      current.CommandCreate += "       VALUES(@DBName, @FromPath, @ToPath, @CopyWhen, @CopyStatus)\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spInsSicherungsstreckeHistory')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spInsSicherungsstreckeHistory\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Returns every history row in status 2, the status that spFinishSicherungsstreckeToDo later
      // replaces.
      current.Name = "spGetSicherungsstreckeToDo";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spGetSicherungsstreckeToDo\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  SELECT * FROM SicherungsstreckeHistory WHERE CopyStatus = 2\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetSicherungsstreckeToDo')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spGetSicherungsstreckeToDo\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Sets the final status and time of one history row.
      current.Name = "spFinishSicherungsstreckeToDo";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spFinishSicherungsstreckeToDo(@SicherungsstreckeHistoryNr int, @CopyStatus int, @CopyWhen datetime)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  UPDATE SicherungsstreckeHistory SET CopyStatus = @CopyStatus, CopyWhen = @CopyWhen\r\n";
      current.CommandCreate += "    WHERE SicherungsstreckeHistoryNr = @SicherungsstreckeHistoryNr\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spFinishSicherungsstreckeToDo')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spFinishSicherungsstreckeToDo\r\n";
      this.lstProcs.Add(current);

      // Returns a list of error messages for one coupon before export; an empty result means no
      // check failed. Company and Aktion problems are checked for this coupon only, PZN overlaps
      // against all active coupons.
      current = new DBDefinition();
      current.Name = "spDoExportChecks";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spDoExportChecks(@CouponNr INT, @ExportStatus_ZuDeaktivieren INT, @ExportStatus_Deaktiviert INT, \r\n";
      current.CommandCreate += "                                  @VerrechnungTyp_Mail INT, @VerrechnungTyp_Webservice INT, @VerrechnungTyp_Papier INT, @VerrechnungTyp_Keine INT)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  DECLARE @tempSpannen TABLE(Num integer identity(1,1), PK int, Typ NVARCHAR(10), Bezeichnung NVARCHAR(250), Von datetime, BisKulanzOrBis datetime, PZN nvarchar(10))\r\n";
      current.CommandCreate += "  \r\n";
      // The temporary table collects a validity span for every PZN of every coupon that is not
      // deactivated or about to be: product PZNs from CouponInhalt, the coupon's own PZN and its
      // bonus PZN. A span ends at BisKulanz when set, else at Bis. UNION removes identical rows
      // before the identity column numbers them.
      current.CommandCreate += "  INSERT INTO @tempSpannen\r\n";
      current.CommandCreate += "  SELECT Coupon.CouponNr, 'Produkt' as Typ, Coupon.Bezeichnung as Bezeichnung, Coupon.Von, Coalesce(Coupon.BisKulanz, Coupon.Bis) as BisKulanzOrBis, CouponInhalt.PZN FROM Coupon INNER JOIN CouponInhalt ON Coupon.CouponNr = CouponInhalt.CouponNr \r\n";
      current.CommandCreate += "  WHERE CouponInhalt.PZN IS NOT NULL AND CouponInhalt.PZN <> '' AND NOT (ExportStatus = @ExportStatus_Deaktiviert OR ExportStatus = @ExportStatus_ZuDeaktivieren)\r\n";
      current.CommandCreate += "  UNION \r\n";
      current.CommandCreate += "  SELECT Coupon.CouponNr, 'Coupon' as Typ, Coupon.Bezeichnung as Bezeichnung, Coupon.Von, Coalesce(Coupon.BisKulanz, Coupon.Bis) as BisKulanzOrBis, Coupon.PZN FROM Coupon\r\n";
      current.CommandCreate += "  WHERE Coupon.PZN IS NOT NULL AND Coupon.PZN <> '' AND NOT (ExportStatus = @ExportStatus_Deaktiviert OR ExportStatus = @ExportStatus_ZuDeaktivieren)\r\n";
      current.CommandCreate += "  UNION \r\n";
      current.CommandCreate += "  --SELECT Coupon.Von, Coalesce(Coupon.BisKulanz, Coupon.Bis) as BisKulanzOrBis, Coupon.BeigabePZN FROM Coupon INNER JOIN CouponInhalt ON Coupon.CouponNr = CouponInhalt.CouponNr \r\n";
      current.CommandCreate += "  --UNION \r\n";
      current.CommandCreate += "  SELECT Coupon.CouponNr, 'Bonus' as Typ, Coupon.Bezeichnung as Bezeichnung, Coupon.Von, Coalesce(Coupon.BisKulanz, Coupon.Bis) as BisKulanzOrBis, Coupon.BonusPZN FROM Coupon INNER JOIN CouponInhalt ON Coupon.CouponNr = CouponInhalt.CouponNr \r\n";
      current.CommandCreate += "  WHERE BonusPZN IS NOT NULL AND BonusPZN <> '' AND NOT (ExportStatus = @ExportStatus_Deaktiviert OR ExportStatus = @ExportStatus_ZuDeaktivieren)\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  --ExportStatus von Abwickler und Initiator darf nicht Deaktiviert oder ZuDeaktivieren sein.\r\n";
      // Each UNION part adds one kind of message, and UNION drops repeated identical texts.
      current.CommandCreate += "  SELECT \r\n";
      current.CommandCreate += "  'Das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' wird in einem aktiven Coupon referenziert, ist aber deaktiviert.'\r\n";
      current.CommandCreate += "           FROM Unternehmen WHERE (   UnternehmenNr IN (SELECT Initiator FROM Coupon WHERE CouponNr = @CouponNr)\r\n";
      current.CommandCreate += "                                   OR UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
      current.CommandCreate += "                              AND (ExportStatus = @ExportStatus_Deaktiviert OR ExportStatus = @ExportStatus_ZuDeaktivieren)\r\n";
      current.CommandCreate += "  UNION                              \r\n";
      // The address checks apply only to the Abwickler and depend on its VerrechnungTyp. Mail
      // billing needs Mail, webservice billing needs Grosshandelskennung, and paper billing needs
      // street, postcode, town and country. LTRIM, RTRIM and COALESCE make blank values and NULL
      // both count as missing.
      current.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt die Mail-Adresse zur Abrechnung per Mail.' as Fehler\r\n";
      current.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
      current.CommandCreate += "                            AND Coalesce(LTRIM(RTRIM(Mail)), '') = ''      \r\n";
      current.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Mail\r\n";
      current.CommandCreate += "  UNION                              \r\n";
      current.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt die GH-Kennung zur Abrechnung per Webservice.' as Fehler\r\n";
      current.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
      current.CommandCreate += "                            AND Coalesce(LTRIM(RTRIM(Grosshandelskennung)), '') = ''                          \r\n";
      current.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Webservice\r\n";
      current.CommandCreate += "  UNION                              \r\n";
      current.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt die Straße zur Abrechnung mittels Papierbeleg.' as Fehler\r\n";
      current.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
      current.CommandCreate += "                            AND (   Coalesce(LTRIM(RTRIM(Strasse)), '') = '')\r\n";
      current.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Papier\r\n";
      current.CommandCreate += "  UNION                              \r\n";
      current.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt die PLZ zur Abrechnung mittels Papierbeleg.' as Fehler\r\n";
      current.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
      current.CommandCreate += "                            AND (Coalesce(LTRIM(RTRIM(PLZ)), '') = '')\r\n";
      current.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Papier\r\n";
      current.CommandCreate += "  UNION                              \r\n";
      current.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt der Ort zur Abrechnung mittels Papierbeleg.' as Fehler\r\n";
      current.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
      current.CommandCreate += "                            AND (Coalesce(LTRIM(RTRIM(Ort)), '') = '')\r\n";
      current.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Papier\r\n";
      current.CommandCreate += "  UNION                              \r\n";
      current.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt das Land zur Abrechnung mittels Papierbeleg.' as Fehler\r\n";
      current.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))\r\n";
      current.CommandCreate += "                            AND (Coalesce(LTRIM(RTRIM(Land)), '') = '')\r\n";
      current.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Papier\r\n";
      current.CommandCreate += "                            \r\n";
      current.CommandCreate += "  UNION\r\n";
      // t1 runs over the spans of the checked coupon and t2 over every span with the same PZN. The
      // Num test keeps a span from being compared with itself.
      current.CommandCreate += "  SELECT 'Coupon „' + t1.Bezeichnung + '“ (' + t1.Typ + '-PZN ' + t1.PZN +') überschneidet sich mit ' + \r\n";
      current.CommandCreate += "         'Coupon „' + t2.Bezeichnung + '“ (' + t2.Typ + '-PZN ' + t2.PZN +').' as Fehler\r\n";
      current.CommandCreate += "  FROM @tempSpannen t1, @tempSpannen t2 \r\n";
      current.CommandCreate += "  WHERE t1.PZN = t2.PZN AND t1.Num <> t2.Num AND t1.PK = @CouponNr\r\n";
      // Two spans overlap when t1 starts inside t2, ends inside t2, or encloses it. Worked case:
      // t1 from day 1 to day 10 and t2 from day 5 to day 20 match through the end test. t1 from
      // day 1 to day 30 against the same t2 matches through the enclosing test. Spans that only
      // share a boundary day also match, because BETWEEN includes both ends.
      current.CommandCreate += "    AND ((t1.Von BETWEEN t2.Von AND t2.BisKulanzOrBis) OR -- beginn enthalten\r\n";
      current.CommandCreate += "         (t1.BisKulanzOrBis BETWEEN t2.Von AND t2.BisKulanzOrBis) OR -- ende enthalten\r\n";
      current.CommandCreate += "         (t1.Von < t2.Von AND t1.BisKulanzOrBis > t2.BisKulanzOrBis) --OR -- umfassend\r\n";
      current.CommandCreate += "         --(t1.Von = t2.Von AND t1.BisKulanzOrBis = t2.BisKulanzOrBis)\r\n";
      current.CommandCreate += "         )\r\n";
      current.CommandCreate += "    AND NOT (t1.Typ = 'Produkt' AND t2.Typ = 'Produkt')\r\n";
      current.CommandCreate += "    -- Überschneidungen zwischen 2 Produkten müssen hier an dieser Stelle nicht geprüft werden, da verschiedene Aktionen sehr wohl die gleichen Produkte im selben Zeitraum verwenden können.\r\n";
      current.CommandCreate += "    -- Die Restmengenlogik stellt an geeigneter Stelle auch couponübergreifend fest, ob das Produkt bereits durch eine andere Abrechnung \"verbraucht\" wurde und verhindert so doppelte Zählungen/Abrechnungen.\r\n";
      current.CommandCreate += "    -- Dieses Verhalten ist auch im Marketing so erwünscht und die Apotheken wissen, dass sie pro Produkt nur einen Coupon einlösen dürfen; Die Kassensoftware lässt dies momentan zu, muss also evtl. noch geändert werden.\r\n";
      current.CommandCreate += "  UNION\r\n";
      // A coupon without an Aktion is reported only while it is active.
      current.CommandCreate += "  SELECT 'Für Coupon „' + Coupon.Bezeichnung + '“ wurde keine Aktion angegeben ' as Fehler\r\n";
      current.CommandCreate += "  FROM Coupon WHERE CouponNr = @CouponNr AND Aktion IS NULL AND NOT (ExportStatus = @ExportStatus_Deaktiviert OR ExportStatus = @ExportStatus_ZuDeaktivieren)\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDoExportChecks')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spDoExportChecks\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Returns error messages for one Aktion: coupon PZNs used more than once within it, and the
      // Aktion being deactivated while an active coupon still points to it.
      current.Name = "spDoExportChecksAktion";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spDoExportChecksAktion(@AktionNr INT, @ExportStatus_ZuDeaktivieren INT, @ExportStatus_Deaktiviert INT)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  SELECT 'Die Coupon-PZN ' + COALESCE(x.PZN, '[leer]') + ' wird in der Aktion „' + COALESCE(Aktion.Bezeichnung, '[leer]') + '“ mehrmals verwendet.'\r\n";
      current.CommandCreate += "  FROM\r\n";
      // Grouping runs over all coupons and is filtered to the Aktion afterwards. NULL PZNs form
      // one group, so two coupons without a PZN in the same Aktion are reported with '[leer]'.
      current.CommandCreate += "  (SELECT Aktion, PZN, COUNT(*) as Cnt FROM Coupon GROUP BY Aktion, PZN HAVING COUNT(*) > 1) x \r\n";
      current.CommandCreate += "   LEFT JOIN Aktion ON x.Aktion = Aktion.AktionNr  \r\n";
      current.CommandCreate += "  WHERE Aktion.AktionNr = @AktionNr\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "  UNION\r\n";
      current.CommandCreate += "  \r\n";
      // Only the status of the Aktion and the statuses of its coupons are compared; whether a
      // coupon has bookings does not matter here.
      current.CommandCreate += "  SELECT 'Die Aktion „' + COALESCE(Aktion.Bezeichnung, '[leer]') + '“ ist deaktiviert, wird aber in einem aktiven Coupon referenziert.'\r\n";
      current.CommandCreate += "  FROM\r\n";
      current.CommandCreate += "  Aktion\r\n";
      current.CommandCreate += "  WHERE Aktion.AktionNr = @AktionNr\r\n";
      current.CommandCreate += "    AND (ExportStatus = @ExportStatus_Deaktiviert OR ExportStatus = @ExportStatus_ZuDeaktivieren)\r\n";
      current.CommandCreate += "    AND EXISTS(SELECT * FROM Coupon WHERE NOT (ExportStatus = @ExportStatus_Deaktiviert OR ExportStatus = @ExportStatus_ZuDeaktivieren) AND Coupon.Aktion = Aktion.AktionNr)\r\n";
      current.CommandCreate += "  \r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDoExportChecksAktion')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spDoExportChecksAktion\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Returns the next journal number as the highest existing one plus one, or 1 for an empty
      // table. The value is only computed; no row is written.
      current.Name = "spGetNext_Position_JournalNummer";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spGetNext_Position_JournalNummer\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  SELECT Coalesce(Max(JournalNummer), 0) + 1 as Nummer FROM Position\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetNext_Position_JournalNummer')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spGetNext_Position_JournalNummer\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      current.Name = "spGetNext_Beleg_BelegNummer";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spGetNext_Beleg_BelegNummer\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      // The next Beleg number is the larger of the highest existing one plus one and the
      // configured start number. Worked case: highest 41 and StartBelegNr 100 give 100, and
      // highest 150 gives 151. An empty Beleg table with a NULL StartBelegNr gives 1.
      current.CommandCreate += "  SELECT MAX(Nummer) as Nummer FROM\r\n";
      current.CommandCreate += "  (\r\n";
      current.CommandCreate += "    SELECT Coalesce(Max(BelegNummer), 0) + 1 as Nummer FROM Beleg\r\n";
      current.CommandCreate += "    UNION\r\n";
      current.CommandCreate += "    SELECT Coalesce(StartBelegNr, 1) as Nummer FROM Parameter\r\n";
      current.CommandCreate += "  ) x\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetNext_Beleg_BelegNummer')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spGetNext_Beleg_BelegNummer\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // For each coupon, returns the latest DatumBis and the Beleg with the highest BelegNr among
      // its non-cancelled positions, plus that Beleg's number.
      current.Name = "spGetLetzteAbrechnungProCoupon";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spGetLetzteAbrechnungProCoupon\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  SELECT x.CouponNr, x.Bezeichnung, \r\n";
      current.CommandCreate += "         Beleg.BelegNr, AbgerechnetBis, Beleg.BelegNummer\r\n";
      current.CommandCreate += "  FROM\r\n";
      current.CommandCreate += "  (\r\n";
      current.CommandCreate += "    SELECT Coupon.CouponNr,\r\n";
      current.CommandCreate += "           Coupon.Bezeichnung,\r\n";
      current.CommandCreate += "           MAX(DatumBis) as AbgerechnetBis,      \r\n";
      current.CommandCreate += "           MAX(Position.BelegNr) as MaxBelegNr\r\n";
      current.CommandCreate += "      FROM Coupon\r\n";
      current.CommandCreate += "      LEFT JOIN Position ON Position.CouponNr = Coupon.CouponNr\r\n";
      current.CommandCreate += "      LEFT JOIN Beleg ON Beleg.BelegNr = Position.BelegNr\r\n";
      // The WHERE tests columns of the left-joined tables. Only coupons with at least one position
      // where neither the Position nor its Beleg is cancelled appear; the others have NULLs there
      // and drop out.
      current.CommandCreate += "      WHERE Position.Storniert = 0\r\n";
      current.CommandCreate += "        AND Beleg.Storniert = 0\r\n";
      current.CommandCreate += "    GROUP BY Coupon.CouponNr, Coupon.Bezeichnung\r\n";
      current.CommandCreate += "  ) x LEFT JOIN Beleg ON Beleg.BelegNr = x.MaxBelegNr\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLetzteAbrechnungProCoupon')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spGetLetzteAbrechnungProCoupon\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Returns one row per non-cancelled position of a non-cancelled Beleg, together with its
      // coupon. A Beleg with several positions for the same coupon therefore appears several
      // times.
      current.Name = "spGetCouponAbrechnungen";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spGetCouponAbrechnungen\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  SELECT Coupon.CouponNr,\r\n";
      current.CommandCreate += "         --Coupon.Bezeichnung,\r\n";
      current.CommandCreate += "         Position.BelegNr\r\n";
      current.CommandCreate += "    FROM Coupon\r\n";
      current.CommandCreate += "    LEFT JOIN Position ON Position.CouponNr = Coupon.CouponNr\r\n";
      current.CommandCreate += "    LEFT JOIN Beleg ON Beleg.BelegNr = Position.BelegNr\r\n";
      current.CommandCreate += "    WHERE Position.Storniert = 0\r\n";
      current.CommandCreate += "      AND Beleg.Storniert = 0\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetCouponAbrechnungen')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spGetCouponAbrechnungen\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Logs the coupon version, taken as MX from vwCouponVersion, at which the Wawi sync ran.
      current.Name = "spWawiSynced";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spWawiSynced\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  INSERT INTO CouponSyncLog(SyncedAtVersion)\r\n";
      current.CommandCreate += "  SELECT MX From vwCouponVersion\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spWawiSynced')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spWawiSynced\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      current.Name = "spWawiNeedSync";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spWawiNeedSync\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      // Answers 0 only when a sync was logged, Parameter has WawiTyp 10 or 30, and the newest
      // logged version equals the current MX. Every other case answers 1, including an empty log.
      // Worked case: last logged 57 and current 57 give 0; a current value of 58 gives 1.
      current.CommandCreate += "  IF EXISTS(SELECT * FROM CouponSyncLog) AND\r\n";
      current.CommandCreate += "     EXISTS(SELECT * FROM Parameter WHERE WawiTyp = 10 OR WawiTyp = 30) AND -- derzeit sind nur AIT und AIT2 möglich\r\n";
      current.CommandCreate += "     (SELECT TOP 1 SyncedAtVersion FROM CouponSyncLog ORDER BY CouponSyncLogId DESC) = (SELECT MX From vwCouponVersion)\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    SELECT CAST(0 as INT) as NeedToSync\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  ELSE\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    SELECT CAST(1 as INT) as NeedToSync\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spWawiNeedSync')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spWawiNeedSync\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // Returns 1 when any Parameter row has ZentraleInstanz 1, else 0.
      current.Name = "spArtikelStammNeeded";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spArtikelStammNeeded\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  IF EXISTS(SELECT * FROM Parameter P WHERE P.ZentraleInstanz = 1)\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    SELECT CAST(1 as INT) as ArtikelStammNeeded\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  ELSE\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      current.CommandCreate += "    SELECT CAST(0 as INT) as ArtikelStammNeeded\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spArtikelStammNeeded')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spArtikelStammNeeded\r\n";
      this.lstProcs.Add(current);

      current = new DBDefinition();
      // After an Aktion was saved, checks that Aktion names are unique and copies the Aktion's
      // dates and Abwickler onto all its coupons, flagging the coupons whose dates changed.
      current.Name = "spAfterAktionChange";
      current.CommandCreate = "";
      current.CommandCreate += "CREATE PROCEDURE spAfterAktionChange(@NewAktionNr int)\r\n";
      current.CommandCreate += "AS\r\n";
      current.CommandCreate += "BEGIN\r\n";
      current.CommandCreate += "  IF (EXISTS(SELECT Bezeichnung, COUNT(*) as Cnt FROM Aktion GROUP BY Bezeichnung HAVING COUNT(*) > 1))\r\n";
      current.CommandCreate += "  BEGIN\r\n";
      // RAISERROR at severity 16 reports the duplicate name to the caller, and the statements
      // below still run in this procedure.
      current.CommandCreate += "    RAISERROR('Die Aktionsbezeichnungen müssen eindeutig sein. Bitte wählen Sie eine eindeutige Aktionsbezeichnung aus.', 16, 2)\r\n";
      current.CommandCreate += "  END\r\n";
      current.CommandCreate += "  \r\n";
      // Flag is reset on every coupon, not only this Aktion's, so afterwards Flag 1 marks exactly
      // the coupons of @NewAktionNr whose dates differed.
      current.CommandCreate += "  UPDATE Coupon SET Flag = 0\r\n";
      current.CommandCreate += "  --Coupondaten aktualisieren\r\n";
      current.CommandCreate += "  UPDATE Coupon\r\n";
      current.CommandCreate += "  SET Coupon.Von = x.Von,\r\n";
      current.CommandCreate += "      Coupon.Bis = x.Bis,\r\n";
      current.CommandCreate += "      Coupon.BisAbrechnung = x.BisAbrechnung,\r\n";
      current.CommandCreate += "      Coupon.BisKulanz = x.BisKulanz,\r\n";
      current.CommandCreate += "      Coupon.Abwickler = x.AbwicklerNr,\r\n";
      current.CommandCreate += "      Coupon.Flag = Changed\r\n";
      current.CommandCreate += "  FROM\r\n";
      current.CommandCreate += "  (\r\n";
      current.CommandCreate += "    SELECT Coupon.CouponNr,\r\n";
      current.CommandCreate += "           Aktion.Von, Aktion.Bis, Aktion.BisAbrechnung, Aktion.BisKulanz, Aktion.AbwicklerNr,\r\n";
      // COALESCE maps NULL to a fixed placeholder date, so NULL equals NULL and NULL differs from
      // a real date. Worked case: a coupon Bis of NULL against a set Aktion Bis gives Changed 1.
      // All four dates equal gives 0 even if the Abwickler changed, because AbwicklerNr is copied
      // but not compared.
      current.CommandCreate += "           cast(case when COALESCE(Coupon.Von, '1.1.1900') <> COALESCE(Aktion.Von, '1.1.1900') OR \r\n";
      current.CommandCreate += "                          COALESCE(Coupon.Bis, '1.1.1900') <> COALESCE(Aktion.Bis, '1.1.1900') OR \r\n";
      current.CommandCreate += "                          COALESCE(Coupon.BisAbrechnung, '1.1.1900') <> COALESCE(Aktion.BisAbrechnung, '1.1.1900') OR \r\n";
      current.CommandCreate += "                          COALESCE(Coupon.BisKulanz, '1.1.1900') <> COALESCE(Aktion.BisKulanz, '1.1.1900')\r\n";
      current.CommandCreate += "                          then 1 else 0 end as bit) as Changed\r\n";
      current.CommandCreate += "    FROM Coupon INNER JOIN Aktion ON Coupon.Aktion = Aktion.AktionNr \r\n";
      current.CommandCreate += "    WHERE Aktion = @NewAktionNr\r\n";
      current.CommandCreate += "  ) x\r\n";
      current.CommandCreate += "  WHERE Coupon.CouponNr = x.CouponNr\r\n";
      current.CommandCreate += "END\r\n";
      current.CommandDrop = "";
      current.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spAfterAktionChange')\r\n";
      current.CommandDrop += "  DROP PROCEDURE spAfterAktionChange\r\n";
      this.lstProcs.Add(current);
    }
    #endregion
  }
}
