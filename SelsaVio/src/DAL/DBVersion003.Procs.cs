/*
 * Builds, for DBVersion003, the full set of stored-procedure definitions as text and runs none of
 * them: InitProcs creates one DBDefinition per procedure, gives it a Name, a CREATE PROCEDURE
 * script and a DROP script guarded by a sys.procedures lookup, and appends it to lstProcs. Every
 * script line ends in CRLF, so the stored procedure text keeps its layout and each T-SQL --
 * comment stops at its own line. The procedures call one another and share tables: TemporaryScan
 * is a scan queue claimed through ClientAliveSystem, UploadSystem serves as a one-worker lease
 * over BelegConf jobs, and ChangesetInformation holds totals read by a signature procedure.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelsaVio.DAL
{
  public partial class DBVersion003 : DBVersionBase, IDBVersionInit
  {
    /// <summary>
    /// Appends every definition of this version to lstProcs, in the order written below. That order
    /// need not follow call dependencies inside T-SQL. CREATE PROCEDURE accepts an exec of a
    /// procedure that does not exist yet and resolves the name when the call runs, so
    /// spInsTemporaryScan can be added before spClientAliveSystem_Alive, which it calls. Each DROP
    /// script first looks the name up in sys.procedures, so it runs without error on a database
    /// where the procedure is missing.
    /// </summary>
    public void InitProcs()
    {
      DBDefinition def = null;
      
      #region UpdateGesamtBezeichnung

      // Every block assigns a fresh DBDefinition before filling it. lstProcs keeps a reference to
      // the object, so refilling the previous object instead would overwrite the entry already
      // added.
      def = new DBDefinition();
      def.Name = "UpdateGesamtBezeichnung";
      def.CommandCreate = "";
      // Builds the combined label of one StaerkeStueck row from its parts and writes it back.
      // Example: Bezeichnung 'Tabletten', StaerkeAngabe ' 10 mg', HatStueckZahl 1, StueckZahl 20
      // and Einheit 'Stk' give 'Tabletten 10 mg - 20 Stk'. LTRIM drops the leading blank of the
      // strength, so exactly one space separates it from the name.
      def.CommandCreate += "CREATE PROCEDURE UpdateGesamtBezeichnung(@StaerkeStueckNr INT, @Bezeichnung VARCHAR(100), @StaerkeAngabe VARCHAR(100), @HatStueckZahl BIT, @StueckZahl INT, @Einheit VARCHAR(50))\r\n" ;
      def.CommandCreate += "AS\r\n" ;
      def.CommandCreate += ("BEGIN" + "\r\n");
      // This T-SQL comment travels inside the stored procedure text. The CRLF appended with it
      // ends the comment, so the DECLARE added next is still executed.
      def.CommandCreate += ("    -- Aktualisiert Gesamtbezeichnung bestehend aus Bezeichnung, Staerke, Stueckzahl, Einheit\r\n");

      // The variable holds 250 characters, while the inputs and separators can add up to more. SET
      // cuts longer text without raising an error, so an oversized label is stored truncated.
      def.CommandCreate += ("    DECLARE @GesamtBezeichnung VARCHAR(250)\r\n");
      def.CommandCreate += ("    SET @GesamtBezeichnung = @Bezeichnung\r\n");

      // A NULL strength or the string '0' skips both the strength and the count, even when
      // HatStueckZahl is 1, so the label is then the bare Bezeichnung. Under the default NULL
      // concatenation setting, a NULL Einheit turns the whole label NULL when the count branch
      // runs, and a NULL Bezeichnung always does.
      def.CommandCreate += ("    IF @StaerkeAngabe IS NOT NULL AND @StaerkeAngabe <> '0'\r\n");
      def.CommandCreate += ("    BEGIN \r\n");

      def.CommandCreate += ("        SET @GesamtBezeichnung += ' ' + LTRIM(@StaerkeAngabe)\r\n");

      def.CommandCreate += ("        IF @HatStueckZahl = 1 AND @StueckZahl IS NOT NULL\r\n");

      def.CommandCreate += ("            SET @GesamtBezeichnung += ' - ' + CAST(@StueckZahl AS VARCHAR(10)) + ' ' + @Einheit\r\n");
      def.CommandCreate += ("    END\r\n");

      // Only the row named by @StaerkeStueckNr changes. An unknown number updates no row and
      // raises no error.
      def.CommandCreate += ("    UPDATE StaerkeStueck SET GesamtBezeichnung = @GesamtBezeichnung WHERE StaerkeStueckNr = @StaerkeStueckNr\r\n");
      def.CommandCreate += ("END" + "\r\n");


      // The drop script tests sys.procedures by name before dropping, so it can run whether or not
      // the procedure exists. sys.procedures.name holds the bare name without schema.
      def.CommandDrop = "";
      def.CommandDrop += ("IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'UpdateGesamtBezeichnung')" + "\r\n");
      def.CommandDrop += ("  DROP PROCEDURE UpdateGesamtBezeichnung" + "\r\n");
      lstProcs.Add(def);
      #endregion
      #region spGetJournalCS
      def = new DBDefinition();
      // The two dashes reach the server as part of the script, and there -- opens a line comment.
      // CREATE PROCEDURE spGetJournalCS--(@Jahr INT) therefore creates spGetJournalCS with no
      // parameter, which is the name the DROP script below looks for. The same mechanism switches
      // off the Jahr filters further down.
      def.Name = "spGetJournalCS--";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE PROCEDURE spGetJournalCS--(@Jahr INT)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";

      // Returns one text value as a change signature: 'Empty' while ChangesetInformation has no
      // row, otherwise PositionsCount, two underscores, and the sum of both LastChanged totals.
      // Example: PositionsCount 340, PosLastChanged 1000 and BelegLastChanged 900 give
      // '340__1900'. spUpdateChangesetInformation rewrites that table, so the signature moves
      // whenever a refresh finds different data.
      def.CommandCreate += "  IF NOT EXISTS(SELECT * FROM ChangesetInformation)-- WHERE Jahr = @Jahr)" + "\r\n";

      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT 'Empty'" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";

      def.CommandCreate += "  ELSE" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT cast(PositionsCount as varchar(20)) + '__' " + "\r\n";
      def.CommandCreate += "    + cast((PosLastChanged + BelegLastChanged) as varchar(20)) as Col1 " + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "    FROM ChangesetInformation --WHERE Jahr = @Jahr" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";

      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetJournalCS')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spGetJournalCS" + "\r\n";
      lstProcs.Add(def);
      #endregion

      #region spGetProtokollCS
      def = new DBDefinition();
      def.Name = "spGetProtokollCS";
      def.CommandCreate = "";
      // Same signature idea for Protokoll: row count and highest ProtokollNr joined by two
      // underscores, so 12 rows with top number 57 give '12__57'. On an empty table SELECT TOP 1
      // assigns nothing and @ProtokollNr stays NULL. The answer is then 'empty' in lower case,
      // where the journal variant says 'Empty'.
      def.CommandCreate += "CREATE PROCEDURE spGetProtokollCS" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";

      def.CommandCreate += "  DECLARE @ProtokollNr INT" + "\r\n";
      def.CommandCreate += "  SELECT TOP 1 @ProtokollNr = ProtokollNr FROM Protokoll ORDER BY ProtokollNr DESC" + "\r\n";
      
      def.CommandCreate += "  IF @ProtokollNr IS NULL" + "\r\n";
      def.CommandCreate += "    SELECT 'empty' as Result" + "\r\n";
      def.CommandCreate += "  ELSE" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT cast(COUNT(*) as nvarchar(20)) + '__' + cast(@ProtokollNr as nvarchar(20)) as Result FROM Protokoll" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";

      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetProtokollCS')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spGetProtokollCS" + "\r\n";
      lstProcs.Add(def);
      #endregion

      #region spReOrderQueue
      def = new DBDefinition();
      def.Name = "spReOrderQueue";
      def.CommandCreate = "";
      // Renumbers the unclaimed scans of queues 0 to 7 to 10, 20, 30 and onwards. The gaps leave
      // room for later placements such as the +5 step of spMoveSingleTemporaryScanToOtherQueue.
      // Each loop pass handles one QueueId. Rows carrying a ClientAliveSystemId keep their current
      // value, because the WHERE clause excludes them from the numbering.
      def.CommandCreate += "CREATE PROCEDURE spReOrderQueue" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";

      def.CommandCreate += "  DECLARE @iQueue INT" + "\r\n";
      def.CommandCreate += "  SET @iQueue = 0" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "  WHILE(@iQueue < 8) -- 0-6 Belege, 7 = Benutzer" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";

      def.CommandCreate += "    UPDATE TemporaryScan SET SortOrderId = 10 * x.Num" + "\r\n";
      def.CommandCreate += "    FROM" + "\r\n";
      def.CommandCreate += "    (" + "\r\n";
      def.CommandCreate += "      SELECT TemporaryScanId, " + "\r\n";
      def.CommandCreate += "             SortOrderID, " + "\r\n";
      // The CASE sorts ordinary values first, then 0, then values at or below -50000. Inside each
      // group SortOrderId and then TemporaryScanId break ties. Example: SortOrderIds 35, 0, 12 and
      // -60000 come out as 12, 35, 0, -60000 and are stored as 10, 20, 30 and 40. After the call
      // the zero and the very low value no longer stand out by their numbers.
      def.CommandCreate += "             ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num " + "\r\n";
      def.CommandCreate += "      FROM TemporaryScan " + "\r\n";
      def.CommandCreate += "      WHERE QueueId = @iQueue " + "\r\n";
      def.CommandCreate += "        AND ClientAliveSystemId IS NULL" + "\r\n";
      def.CommandCreate += "    )x" + "\r\n";
      def.CommandCreate += "    WHERE" + "\r\n";
      // The numbered derived table is joined back on TemporaryScanId, so each row receives its own
      // row number. Without this condition the UPDATE would match every row against every numbered
      // row.
      def.CommandCreate += "    x.TemporaryScanId = TemporaryScan.TemporaryScanId" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "    SET @iQueue = @iQueue + 1" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";

      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spReOrderQueue')" + "\r\n";
      def.CommandDrop += "DROP PROCEDURE spReOrderQueue" + "\r\n";
      
      lstProcs.Add(def);
      #endregion

      #region spFillDatendienstId
      def = new DBDefinition();
      def.Name = "spFillDatendienstId";
      def.CommandCreate = "";
      // Gives every row of six master-data tables a GUID in DatendienstGuid when it has none.
      // NEWID is evaluated per row, so rows updated together still get distinct values. Rows that
      // already carry a GUID keep it, so a second run changes nothing.
      def.CommandCreate += "CREATE PROCEDURE spFillDatendienstId" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";

      def.CommandCreate += "  UPDATE Aktion " + "\r\n";
      def.CommandCreate += "    SET Aktion.DatendienstGuid = NEWID()" + "\r\n";
      def.CommandCreate += "    WHERE DatendienstGuid IS NULL" + "\r\n";
      def.CommandCreate += "  UPDATE Coupon" + "\r\n";
      def.CommandCreate += "    SET Coupon.DatendienstGuid = newid()" + "\r\n";
      def.CommandCreate += "    WHERE DatendienstGuid IS NULL" + "\r\n";
      def.CommandCreate += "  UPDATE CouponInhalt" + "\r\n";
      def.CommandCreate += "    SET CouponInhalt.DatendienstGuid = newid()" + "\r\n";
      def.CommandCreate += "    WHERE DatendienstGuid IS NULL" + "\r\n";
      def.CommandCreate += "  UPDATE CouponCode" + "\r\n";
      def.CommandCreate += "    SET CouponCode.DatendienstGuid = newid()" + "\r\n";
      def.CommandCreate += "    WHERE DatendienstGuid IS NULL" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "  UPDATE Unternehmen" + "\r\n";
      def.CommandCreate += "    SET Unternehmen.DatendienstGuid = newid()" + "\r\n";
      def.CommandCreate += "    WHERE DatendienstGuid IS NULL" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "  UPDATE UnternehmenAP" + "\r\n";
      def.CommandCreate += "    SET UnternehmenAP.DatendienstGuid = newid()" + "\r\n";
      def.CommandCreate += "    WHERE DatendienstGuid IS NULL" + "\r\n";

      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstId')" + "\r\n";
      def.CommandDrop += "DROP PROCEDURE spFillDatendienstId" + "\r\n";
      
      lstProcs.Add(def);
      #endregion

      #region spKorrigiereStaerkeNr
      def = new DBDefinition();
      def.Name = "spKorrigiereStaerkeNr";
      def.CommandCreate = "";
      // Renumbers StaerkeNr within each coupon so that distinct strength texts count up from 1. It
      // sorts by text length first and text second, which puts '5 mg' before '10 mg', an order a
      // plain text sort would reverse.
      def.CommandCreate += "CREATE PROCEDURE spKorrigiereStaerkeNr" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";

      def.CommandCreate += "  DECLARE @tmpTable TABLE(CouponNr int, Staerke nvarchar(50), NewStaerkeNr int)" + "\r\n";

      def.CommandCreate += "  INSERT INTO @tmpTable " + "\r\n";
      def.CommandCreate += "  SELECT CouponNr, Staerke, " + "\r\n";
      // Grouping on CouponNr and Staerke makes each distinct strength one row, so every
      // StaerkeStueck row with that strength gets the same number. Example: strengths '10 mg', '5
      // mg', '10 mg' and '100 mg' in one coupon have lengths 5, 4, 5 and 6 and become 2, 1, 2 and
      // 3. A NULL strength has a NULL length, which sorts first, so it receives 1.
      def.CommandCreate += "       ROW_NUMBER() OVER (PARTITION BY CouponNr ORDER BY CouponNr, LEN(Staerke), Staerke) as NewStaerkeNr" + "\r\n";
      def.CommandCreate += "       FROM StaerkeStueck " + "\r\n";
      def.CommandCreate += "       GROUP BY CouponNr, LEN(Staerke), Staerke" + "\r\n";

      def.CommandCreate += "  UPDATE StaerkeStueck " + "\r\n";
      def.CommandCreate += "  SET StaerkeNr = (SELECT NewStaerkeNr FROM @tmpTable T " + "\r\n";
      def.CommandCreate += "                          WHERE T.CouponNr = StaerkeStueck.CouponNr " + "\r\n";
      // The second condition lets a NULL strength find its own temp row, since NULL = NULL is not
      // true in T-SQL. A row whose CouponNr is NULL matches no temp row, and the subquery then
      // sets its StaerkeNr to NULL.
      def.CommandCreate += "                            AND (T.Staerke = StaerkeStueck.Staerke OR (T.Staerke IS NULL AND StaerkeStueck.Staerke IS NULL)))" + "\r\n";
      def.CommandCreate += "                            " + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spKorrigiereStaerkeNr')" + "\r\n";
      def.CommandDrop += "DROP PROCEDURE spKorrigiereStaerkeNr" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spFillDatendienstIdUnternehmen
      def = new DBDefinition();
      def.Name = "spFillDatendienstIdUnternehmen";
      def.CommandCreate = "";
      // Runs only the Unternehmen step of spFillDatendienstId, with the same rule that existing
      // GUIDs are kept.
      def.CommandCreate += "CREATE PROCEDURE spFillDatendienstIdUnternehmen" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";

      def.CommandCreate += "  UPDATE Unternehmen" + "\r\n";
      def.CommandCreate += "  SET Unternehmen.DatendienstGuid = newid()" + "\r\n";
      def.CommandCreate += "  WHERE DatendienstGuid IS NULL" + "\r\n";

      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstIdUnternehmen')" + "\r\n";
      def.CommandDrop += "DROP PROCEDURE spFillDatendienstIdUnternehmen" + "\r\n";

      lstProcs.Add(def);
      #endregion




      #region spMarkStammdatenAsAbgelaufen
      def = new DBDefinition();
      def.Name = "spMarkStammdatenAsAbgelaufen";
      def.CommandCreate = "";
      // The status codes arrive as parameters, so the procedure holds no status numbers of its
      // own. Coupons and actions in the Online status move to the Abgelaufen status once
      // BisAbrechnung lies before the current server time. A NULL BisAbrechnung never compares as
      // earlier, so such rows stay Online. ExportZaehler is left untouched here.
      def.CommandCreate += "CREATE PROCEDURE spMarkStammdatenAsAbgelaufen(@ExportStatus_Online int, " + "\r\n";
      def.CommandCreate += "                                              @ExportStatus_Abgelaufen int)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";

      def.CommandCreate += "\t-- Online -> Abgelaufen" + "\r\n";
      def.CommandCreate += "  UPDATE Coupon SET /*ExportZaehler = ExportZaehler + 1,*/ ExportStatus = @ExportStatus_Abgelaufen " + "\r\n";
      def.CommandCreate += "      WHERE ExportStatus IN(@ExportStatus_Online) AND BisAbrechnung < GETDATE()" + "\r\n";
      def.CommandCreate += "      " + "\r\n";
      def.CommandCreate += "  UPDATE Aktion SET /*ExportZaehler = ExportZaehler + 1,*/ ExportStatus = @ExportStatus_Abgelaufen " + "\r\n";
      def.CommandCreate += "      WHERE ExportStatus IN(@ExportStatus_Online) AND BisAbrechnung < GETDATE()" + "\r\n";

      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spMarkStammdatenAsAbgelaufen')" + "\r\n";
      def.CommandDrop += "DROP PROCEDURE spMarkStammdatenAsAbgelaufen" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spMarkAllStammdatenAsExported
      def = new DBDefinition();
      def.Name = "spMarkAllStammdatenAsExported";
      def.CommandCreate = "";
      // Advances the export status of Aktion, Coupon and Unternehmen rows, using the seven status
      // codes passed in. Only moves to Online and to Deaktiviert add one to ExportZaehler.
      // spCanDeleteUnternehmen, spCanDeleteAktion and spCanDeleteCoupon read that counter and
      // refuse deletion once it is above 0.
      def.CommandCreate += "CREATE PROCEDURE spMarkAllStammdatenAsExported(@ExportStatus_Neu int,\r\n";
      def.CommandCreate += "                                               @ExportStatus_Online int, \r\n";
      def.CommandCreate += "                                               @ExportStatus_Geaendert int,\r\n";
      def.CommandCreate += "                                               @ExportStatus_Abgelaufen int,\r\n";
      def.CommandCreate += "                                               @ExportStatus_AbgelaufenG int,\r\n";
      def.CommandCreate += "                                               @ExportStatus_Deaktiviert int,\r\n";
      def.CommandCreate += "                                               @ExportStatus_ZuDeaktivieren int)\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";

      def.CommandCreate += "  -- Online -> Abgelaufen" + "\r\n";
      def.CommandCreate += "  UPDATE Aktion SET /*ExportZaehler = ExportZaehler + 1,*/ ExportStatus = @ExportStatus_Abgelaufen " + "\r\n";
      def.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Online) AND BisAbrechnung < GETDATE()" + "\r\n";
      def.CommandCreate += "   " + "\r\n";

      // The two date tests split Neu and Geaendert rows: a billing end in the past leads to
      // AbgelaufenG, one in the future leads to Online. A row whose BisAbrechnung is NULL, or
      // equals the current instant, passes neither test and keeps Neu or Geaendert.
      def.CommandCreate += "  -- Neu, Geändert -> AbgelaufenG" + "\r\n";
      def.CommandCreate += "  UPDATE Aktion SET /*ExportZaehler = ExportZaehler + 1,*/ ExportStatus = @ExportStatus_AbgelaufenG " + "\r\n";
      def.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung < GETDATE()" + "\r\n";
      def.CommandCreate += "   " + "\r\n";

      def.CommandCreate += "  -- Neu, Geändert -> Online" + "\r\n";
      def.CommandCreate += "  UPDATE Aktion SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Online " + "\r\n";
      def.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung > GETDATE()" + "\r\n";
      def.CommandCreate += "   " + "\r\n";

      def.CommandCreate += "  -- Neu, Geändert -> AbgelaufenG" + "\r\n";
      def.CommandCreate += "  UPDATE Aktion SET /*ExportZaehler = ExportZaehler + 1, */ ExportStatus = @ExportStatus_AbgelaufenG" + "\r\n";
      def.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung < GETDATE()" + "\r\n";
      def.CommandCreate += "   " + "\r\n";

      // ZuDeaktivieren rows become Deaktiviert whatever their dates, and the move counts as one
      // more export.
      def.CommandCreate += "  -- ZuDeaktivieren -> Deaktiviert" + "\r\n";
      def.CommandCreate += "  UPDATE Aktion SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Deaktiviert " + "\r\n";
      def.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_ZuDeaktivieren)" + "\r\n";
      def.CommandCreate += "   " + "\r\n";

      def.CommandCreate += "  ---------------------------------------------------------------------------------------------------" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  -- Online -> Abgelaufen" + "\r\n";
      // Coupon rows go through the same transitions as the Aktion rows above, in the same order
      // and with the same counter rule.
      def.CommandCreate += "  UPDATE Coupon SET /*ExportZaehler = ExportZaehler + 1,*/ ExportStatus = @ExportStatus_Abgelaufen " + "\r\n";
      def.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Online) AND BisAbrechnung < GETDATE()" + "\r\n";
      def.CommandCreate += "   " + "\r\n";

      def.CommandCreate += "  -- Neu, Geändert -> AbgelaufenG" + "\r\n";
      def.CommandCreate += "  UPDATE Coupon SET /*ExportZaehler = ExportZaehler + 1,*/ ExportStatus = @ExportStatus_AbgelaufenG " + "\r\n";
      def.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung < GETDATE()" + "\r\n";
      def.CommandCreate += "   " + "\r\n";

      def.CommandCreate += "  -- Neu, Geändert -> Online" + "\r\n";
      def.CommandCreate += "  UPDATE Coupon SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Online " + "\r\n";
      def.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung > GETDATE()" + "\r\n";
      def.CommandCreate += "   " + "\r\n";

      def.CommandCreate += "  -- Neu, Geändert -> AbgelaufenG" + "\r\n";
      def.CommandCreate += "  UPDATE Coupon SET /*ExportZaehler = ExportZaehler + 1, */ ExportStatus = @ExportStatus_AbgelaufenG" + "\r\n";
      def.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert) AND BisAbrechnung < GETDATE()" + "\r\n";
      def.CommandCreate += "   " + "\r\n";

      def.CommandCreate += "  -- ZuDeaktivieren -> Deaktiviert" + "\r\n";
      def.CommandCreate += "  UPDATE Coupon SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Deaktiviert " + "\r\n";
      def.CommandCreate += "   WHERE ExportStatus IN(@ExportStatus_ZuDeaktivieren)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";

      def.CommandCreate += "  ---------------------------------------------------------------------------------------------------" + "\r\n";
      def.CommandCreate += "   " + "\r\n";

      // Companies carry no billing date here. Every Neu or Geaendert company therefore goes Online
      // and counts one more export, and ZuDeaktivieren companies become Deaktiviert.
      def.CommandCreate += "  UPDATE Unternehmen SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Online WHERE ExportStatus IN(@ExportStatus_Neu, @ExportStatus_Geaendert)" + "\r\n";
      def.CommandCreate += "  UPDATE Unternehmen SET ExportZaehler = ExportZaehler + 1, ExportStatus = @ExportStatus_Deaktiviert WHERE ExportStatus IN(@ExportStatus_ZuDeaktivieren)" + "\r\n";

      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spMarkAllStammdatenAsExported')" + "\r\n";
      def.CommandDrop += "DROP PROCEDURE spMarkAllStammdatenAsExported" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spInsTemporaryScan
      def = new DBDefinition();
      def.Name = "spInsTemporaryScan";
      def.CommandCreate = "";
      // Stores one scanned page with its three image sizes and any barcode values already read. A
      // non-NULL @ClientAliveSystemId stores the row as already claimed by that client.
      // spReOrderQueue and spDeleteTemporaryDocumentQueue then skip it until
      // spActivateDokumentsWithClientAliveSystemId clears the claim.
      def.CommandCreate += "CREATE PROCEDURE spInsTemporaryScan(@SortOrderId int, @QueueId int, @ClientAliveSystemId bigint, @Typ nvarchar(10), @ImageBytes varbinary(max), @ImageBytesLowRes varbinary(max), @ImageBytesHighRes varbinary(max), @SVNr nvarchar(50), @RezeptNr nvarchar(50), @SGVignetteNr nvarchar(50), @NAR nvarchar(50), @HERNAR nvarchar(50), @Rotation int)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      // NOCOUNT ON keeps the insert's row-count message from reaching the client, so the identity
      // result set is the first thing the caller reads.
      def.CommandCreate += "  SET NOCOUNT ON" + "\r\n";
      def.CommandCreate += "  INSERT INTO TemporaryScan(SortOrderId, QueueId, ClientAliveSystemId, Typ, ImageBytes, ImageBytesLowRes, ImageBytesHighRes, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR, Rotation) " + "\r\n";
      def.CommandCreate += "             VALUES(@SortOrderId, @QueueId, @ClientAliveSystemId, @Typ, @ImageBytes, @ImageBytesLowRes, @ImageBytesHighRes, @SVNr, @RezeptNr, @SGVignetteNr, @NAR, @HERNAR, @Rotation)" + "\r\n";
      def.CommandCreate += "  --SELECT IDENT_CURRENT('TemporaryScan')" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      // SCOPE_IDENTITY returns the id from the INSERT in this procedure's own scope. It is
      // selected before the nested exec, so it is the first result set the caller reads. The value
      // is numeric, not int.
      def.CommandCreate += "  SELECT SCOPE_IDENTITY() " + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  IF (@ClientAliveSystemId IS NOT NULL)" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      // The heartbeat call refreshes the client, runs the stale-client cleanup and returns the
      // client's row as a further result set. A caller that reads only the first result set still
      // gets the new scan id.
      def.CommandCreate += "    exec spClientAliveSystem_Alive @ClientAliveSystemId" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsTemporaryScan')" + "\r\n";
      def.CommandDrop += "DROP PROCEDURE spInsTemporaryScan" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spDeleteTemporaryDocumentQueue
      def = new DBDefinition();
      def.Name = "spDeleteTemporaryDocumentQueue";
      def.CommandCreate = "";
      // Empties one queue of unclaimed scans. Rows held by a client stay, so a scan a client is
      // working on is not removed underneath it.
      def.CommandCreate += "CREATE PROCEDURE spDeleteTemporaryDocumentQueue(@QueueId int)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  SET NOCOUNT ON" + "\r\n";
      def.CommandCreate += "  DELETE FROM TemporaryScan WHERE QueueId = @QueueId AND ClientAliveSystemId IS NULL" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteTemporaryDocumentQueue')" + "\r\n";
      def.CommandDrop += "DROP PROCEDURE spDeleteTemporaryDocumentQueue" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spClearDokumentsWithClientAliveSystemId
      def = new DBDefinition();
      def.Name = "spClearDokumentsWithClientAliveSystemId";
      def.CommandCreate = "";
      // Deletes every scan claimed by one client, in whatever queue it sits, and leaves unclaimed
      // scans alone.
      def.CommandCreate += "CREATE PROCEDURE spClearDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  SET NOCOUNT ON" + "\r\n";
      def.CommandCreate += "  DELETE FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearDokumentsWithClientAliveSystemId')" + "\r\n";
      def.CommandDrop += "DROP PROCEDURE spClearDokumentsWithClientAliveSystemId" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spActivateDokumentsWithClientAliveSystemId
      def = new DBDefinition();
      def.Name = "spActivateDokumentsWithClientAliveSystemId";
      def.CommandCreate = "";
      // Releases every scan claimed by one client back to the shared queues, with QueueId and
      // SortOrderId unchanged. The rows reappear at their old positions until spReOrderQueue
      // renumbers them.
      def.CommandCreate += "CREATE PROCEDURE spActivateDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  SET NOCOUNT ON" + "\r\n";
      def.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL WHERE ClientAliveSystemId = @ClientAliveSystemId" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spActivateDokumentsWithClientAliveSystemId')" + "\r\n";
      def.CommandDrop += "DROP PROCEDURE spActivateDokumentsWithClientAliveSystemId" + "\r\n";

      lstProcs.Add(def);
      #endregion




      #region spCheckConsistencyBeleg
      def = new DBDefinition();
      def.Name = "spCheckConsistencyBeleg";
      def.CommandCreate = "";
      // Reports problems by raising errors, one per failed rule, and returns no result set.
      // RAISERROR at severity 16 does not end the batch. When some rows lack both the signer and
      // the signing date, both messages are therefore raised in turn.
      def.CommandCreate += "CREATE PROCEDURE spCheckConsistencyBeleg" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  DECLARE @AllOk BIT" + "\r\n";
      def.CommandCreate += "  SET @AllOk = 1" + "\r\n";

      def.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser IS NULL))" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfasser!', 16, 2)" + "\r\n";
      def.CommandCreate += "    SET @AllOk = 0" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";

      def.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser_Datum IS NULL))" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfassungsdatum!', 16, 2)" + "\r\n";
      def.CommandCreate += "    SET @AllOk = 0" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";

      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyBeleg')" + "\r\n";
      def.CommandDrop += "DROP PROCEDURE spCheckConsistencyBeleg" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spCheckConsistencyPosition
      def = new DBDefinition();
      def.Name = "spCheckConsistencyPosition";
      def.CommandCreate = "";
      // Checks that each non-zero JournalNummer in Position is unique, and that every position has
      // a signer and a signing date. Journal number 0 is ignored. NULL is ignored too, because
      // NULL <> 0 is not true.
      def.CommandCreate += "CREATE PROCEDURE spCheckConsistencyPosition" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  DECLARE @AllOk BIT" + "\r\n";
      def.CommandCreate += "  SET @AllOk = 1" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  DECLARE @PositionCountAll INT" + "\r\n";
      def.CommandCreate += "  DECLARE @PositionCountDIST INT" + "\r\n";

      // The count of all non-zero numbers equals the count of distinct ones only when no number
      // repeats. Example: numbers 1, 2, 2, 3 and 0 give 4 and 3, so the uniqueness error is
      // raised. Numbers 1, 2, 3 and 0 give 3 and 3 and pass.
      def.CommandCreate += "  SELECT @PositionCountAll = COUNT(*) FROM (SELECT JournalNummer FROM Position WHERE JournalNummer <> 0) xAll " + "\r\n";
      def.CommandCreate += "  SELECT @PositionCountDIST = COUNT(*) FROM (SELECT DISTINCT JournalNummer FROM Position WHERE JournalNummer <> 0) xDist" + "\r\n";

      def.CommandCreate += "  IF (@PositionCountAll != @PositionCountDIST AND @PositionCountAll IS NOT NULL AND @PositionCountDIST IS NOT NULL)" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Journalnummern sind nicht eindeutig!', 16, 2)" + "\r\n";
      def.CommandCreate += "    SET @AllOk = 0" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";

      def.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser IS NULL))" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfasser!', 16, 2)" + "\r\n";
      def.CommandCreate += "    SET @AllOk = 0" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";

      def.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser_Datum IS NULL))" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfassungsdatum!', 16, 2)" + "\r\n";
      def.CommandCreate += "    SET @AllOk = 0" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";

      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyPosition')" + "\r\n";
      def.CommandDrop += "DROP PROCEDURE spCheckConsistencyPosition" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spTempDisableConsistencyCheck
      def = new DBDefinition();
      def.Name = "spTempDisableConsistencyCheck";
      def.CommandCreate = "";
      // Adds one row to TemporaryCheckDisable. spTempReEnableConsistencyCheck and
      // spUpdateChangesetInformation both start by deleting every row of that table, so one
      // re-enable clears any number of earlier disable calls.
      def.CommandCreate += "CREATE PROCEDURE spTempDisableConsistencyCheck" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      
      def.CommandCreate += "  INSERT INTO TemporaryCheckDisable VALUES(1)" + "\r\n";
      
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempDisableConsistencyCheck')" + "\r\n";
      def.CommandDrop += "DROP PROCEDURE spTempDisableConsistencyCheck" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spTempReEnableConsistencyCheck
      def = new DBDefinition();
      def.Name = "spTempReEnableConsistencyCheck";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE PROCEDURE spTempReEnableConsistencyCheck" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      // The disable rows are deleted before the checks run. @bAllOk starts at 1 and only the CATCH
      // branch sets it to 0, so the variable carries the outcome of the checks past END CATCH to
      // the IF that decides on the refresh.
      def.CommandCreate += "  DECLARE @bAllOk BIT" + "\r\n";
      def.CommandCreate += "  SET @bAllOk = 1" + "\r\n";
      def.CommandCreate += "  DELETE FROM TemporaryCheckDisable" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  DECLARE @ConsistencyCheckTable TABLE(Col1 int)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  BEGIN TRY" + "\r\n";
      // The check procedures report a failure by raising an error, which TRY ... CATCH intercepts.
      def.CommandCreate += "  exec spCheckConsistencyPosition" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  exec spCheckConsistencyBeleg" + "\r\n";
      def.CommandCreate += "  END TRY" + "\r\n";
      // When a check raises an error, the surrounding transaction is rolled back, the changeset
      // refresh is skipped and the error is passed on to the caller.
      def.CommandCreate += "  BEGIN CATCH" + "\r\n";
      def.CommandCreate += "    DECLARE @ErrorVar nvarchar(2048)" + "\r\n";
      def.CommandCreate += "    SET @ErrorVar = ERROR_MESSAGE()" + "\r\n";
      def.CommandCreate += "    SET @bAllOk = 0" + "\r\n";
      def.CommandCreate += "    ROLLBACK" + "\r\n";
      def.CommandCreate += "    raiserror(@ErrorVar, 16, 2)" + "\r\n";
      def.CommandCreate += "  END CATCH" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  IF(@bAllOk = 1)" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      // spUpdateChangesetInformation deletes the disable rows and runs both checks itself before
      // rewriting the totals, so on this path each check runs twice.
      def.CommandCreate += "    exec spUpdateChangesetInformation\t" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempReEnableConsistencyCheck')" + "\r\n";
      def.CommandDrop += "DROP PROCEDURE spTempReEnableConsistencyCheck" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spUpdateChangesetInformation
      def = new DBDefinition();
      def.Name = "spUpdateChangesetInformation";
      def.CommandCreate = "";
      // Rebuilds ChangesetInformation as a single row of totals, which spGetJournalCS turns into
      // its signature. The checks run first and report by RAISERROR at severity 16, which does not
      // stop this procedure. The totals are therefore rewritten after a failed check too, unless
      // the caller's own error handling ends the batch.
      def.CommandCreate += "CREATE PROCEDURE spUpdateChangesetInformation" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";

      def.CommandCreate += "  DELETE FROM TemporaryCheckDisable" + "\r\n";
      
      def.CommandCreate += "  exec spCheckConsistencyPosition" + "\r\n";
      def.CommandCreate += "  exec spCheckConsistencyBeleg" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      
      // Deleting every row and inserting one row of zeros guarantees exactly one row for the
      // UPDATE ... FROM below. With no row the update would change nothing, and with several it
      // would set them all alike.
      def.CommandCreate += "  DELETE FROM ChangesetInformation" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      
      def.CommandCreate += "  INSERT INTO ChangesetInformation(PosLastChanged, BelegLastChanged, PositionsCount)" + "\r\n";
      def.CommandCreate += "  SELECT 0, 0, 0" + "\r\n";
      
      def.CommandCreate += "  UPDATE ChangesetInformation" + "\r\n";
      def.CommandCreate += "  SET ChangesetInformation.PosLastChanged = LastChangedPosition,\r\n";
      def.CommandCreate += "    ChangesetInformation.BelegLastChanged = LastChangedBeleg,\r\n";
      def.CommandCreate += "    ChangesetInformation.PositionsCount = PosCount" + "\r\n";
      def.CommandCreate += "  FROM" + "\r\n";
      def.CommandCreate += "  (" + "\r\n";
      def.CommandCreate += "    SELECT --Beleg.Jahr, " + "\r\n";
      // Both maxima are cast to bigint, so spGetJournalCS can add them as plain numbers. The inner
      // join counts only positions with a matching Beleg. COUNT(Beleg.LastChanged) skips rows
      // whose value is NULL, and COALESCE turns the maxima of an empty join into 0. Example: three
      // joined rows with position values 5, 9 and 7 and Beleg values 4, 4 and 8 give 9, 8 and 3.
      def.CommandCreate += "             cast(Coalesce(Max(Position.LastChanged),0) as bigint) as LastChangedPosition,\r\n";
      def.CommandCreate += "             cast(Coalesce(Max(Beleg.LastChanged),0) as bigint) as LastChangedBeleg,\r\n";
      def.CommandCreate += "             Coalesce(Count(Beleg.LastChanged),0) as PosCount  " + "\r\n";
      def.CommandCreate += "    FROM Position " + "\r\n";
      def.CommandCreate += "    INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr" + "\r\n";
      def.CommandCreate += "    --GROUP BY Beleg.Jahr" + "\r\n";
      def.CommandCreate += "  ) x" + "\r\n";
      def.CommandCreate += "  --WHERE x.Jahr = ChangesetInformation.Jahr" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateChangesetInformation')" + "\r\n";
      def.CommandDrop += "DROP PROCEDURE spUpdateChangesetInformation" + "\r\n";

      lstProcs.Add(def);
      #endregion


      #region spDoReorganisation
      def = new DBDefinition();
      def.Name = "spDoReorganisation";
      def.CommandCreate = "";
      // Lines starting with -- inside this script are T-SQL comments. They are stored with the
      // procedure text but do not execute, so of this body only the DECLARE runs, whatever @Jahr
      // is passed.
      def.CommandCreate += "CREATE PROCEDURE spDoReorganisation(@Jahr int)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";

      def.CommandCreate += "  DECLARE @Dummy int" + "\r\n";

      def.CommandCreate += "  --Zu löschende Informationen" + "\r\n";
      def.CommandCreate += "  --Abschluss -> OK" + "\r\n";
      def.CommandCreate += "  --Beleg -> OK" + "\r\n";
      def.CommandCreate += "  --BelegConf -> OK" + "\r\n";
      def.CommandCreate += "  --BelegConfPosition -> OK" + "\r\n";
      def.CommandCreate += "  --BelegOrigPosition -> OK" + "\r\n";
      def.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht" + "\r\n";
      def.CommandCreate += "  --Dokument -> OK" + "\r\n";
      def.CommandCreate += "  --DokumentZuordnung -> OK" + "\r\n";
      def.CommandCreate += "  --Position -> OK" + "\r\n";
      def.CommandCreate += "  --Protokoll -> OK" + "\r\n";

      def.CommandCreate += "  --IF EXISTS(SELECT * FROM Beleg WHERE Jahr = @Jahr + 1 AND IstEBBeleg = 1)" + "\r\n";
      def.CommandCreate += "  --BEGIN" + "\r\n";
      def.CommandCreate += "  --  DECLARE @Datum0501 datetime" + "\r\n";
      def.CommandCreate += "  --  SET @Datum0501 = cast(('05.01.'+cast((@Jahr + 1) as varchar(4)) + ' 00:00') as datetime)" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "  --  DECLARE @tmpLagerstandVorher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "  --  INSERT INTO @tmpLagerstandVorher" + "\r\n";
      def.CommandCreate += "  --  exec spGetLagerstand @Datum0501, -1, -2, 0 " + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  --  --Alle zur Sicherheit zurücksetzen" + "\r\n";
      def.CommandCreate += "  --  UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1" + "\r\n";
      def.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1" + "\r\n";
      def.CommandCreate += "  --  UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1" + "\r\n";
      def.CommandCreate += "  --  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1" + "\r\n";
      
      def.CommandCreate += "  --  --Reorganisation bis zum Jahr @Jahr durchführen ... z.B.: 31.12.2008 -> alles <= 31.12.2008 löschen" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  --  --Abschlüsse zum Löschen markieren" + "\r\n";
      def.CommandCreate += "  --  UPDATE Abschluss SET ReorgFlag = 1 WHERE Jahr <= @Jahr" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "  --  --Positionen und Belege zum Löschen markieren" + "\r\n";
      def.CommandCreate += "  --  UPDATE Position SET ReorgFlag = 1 WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND Jahr <= @Jahr)" + "\r\n";
      def.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 1 WHERE Jahr <= @Jahr" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "  --  --Referenz in Beleg-Rückbestätigungsinformationen löschen" + "\r\n";
      def.CommandCreate += "  --  UPDATE BelegConf SET BelegNr = NULL WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = BelegConf.BelegNr AND ReorgFlag = 1)" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "  --  --Dokumenteinträge zum Löschen markieren" + "\r\n";
      def.CommandCreate += "  --  UPDATE Dokument SET ReorgFlag = 1 " + "\r\n";
      def.CommandCreate += "  --  WHERE EXISTS(SELECT * FROM DokumentZuordnung WHERE Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr " + "\r\n";
      def.CommandCreate += "  --                                                   AND EXISTS(SELECT * FROM Beleg " + "\r\n";
      def.CommandCreate += "  --                                                                      WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr " + "\r\n";
      def.CommandCreate += "  --                                                                        AND ReorgFlag = 1" + "\r\n";
      def.CommandCreate += "  --                                                              )" + "\r\n";
      def.CommandCreate += "  --                 )" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "  --  --Dokumenteinträge löschen" + "\r\n";
      def.CommandCreate += "  --  DELETE FROM Dokument WHERE ReorgFlag = 1" + "\r\n";
      def.CommandCreate += "                   " + "\r\n";
      def.CommandCreate += "  --  --Dokumentzuordnungen löschen" + "\r\n";
      def.CommandCreate += "  --  DELETE FROM DokumentZuordnung WHERE EXISTS(SELECT * FROM Beleg " + "\r\n";
      def.CommandCreate += "  --                              WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr " + "\r\n";
      def.CommandCreate += "  --                              AND ReorgFlag = 1" + "\r\n";
      def.CommandCreate += "  --                         )" + "\r\n";
      def.CommandCreate += "  --  --Positionen, Belege, Abschlüsse löschen" + "\r\n";
      def.CommandCreate += "  --  UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1" + "\r\n";
      def.CommandCreate += "  --  UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1" + "\r\n";
      def.CommandCreate += "  --  UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1" + "\r\n";
      def.CommandCreate += "  --  UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "  --  --Setze KorrigiertVon auf NULL für alle Belege, für die noch ein Korrekturbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)" + "\r\n";
      def.CommandCreate += "  --  -- Fall Altdaten: Reorg = 2012 OrignalBeleg: Ein = 2012 Beleg: KorrEin = 2013 ('Normal'-Fall)" + "\r\n";
      def.CommandCreate += "  --  DECLARE @tmpTable TABLE(BelegNr int)" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "  --  INSERT INTO @tmpTable" + "\r\n";
      def.CommandCreate += "  --  SELECT BelegNr FROM Beleg WHERE Korrigiert IS NOT NULL AND ReorgFlag = 0 AND EXISTS(SELECT * FROM Beleg AS OriginalBeleg WHERE Beleg.Korrigiert = OriginalBeleg.BelegNr AND OriginalBeleg.ReorgFlag = 1)" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "  --  --evtl vorhandene AnbruchZu-Referenzen aus Folgejahren zwischenspeichern" + "\r\n";
      def.CommandCreate += "  --  DECLARE @tmpTablePosition TABLE(PositionNr int)" + "\r\n";
      def.CommandCreate += "  --  INSERT INTO @tmpTablePosition" + "\r\n";
      def.CommandCreate += "  --  SELECT PositionNr FROM Beleg INNER JOIN Position ON Beleg.BelegNr = Position.BelegNr WHERE Jahr <= @Jahr" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "  --  UPDATE Position SET AnbruchZu = NULL WHERE AnbruchZu IS NOT NULL AND AnbruchZu IN (SELECT PositionNr FROM @tmpTablePosition)" + "\r\n";
      def.CommandCreate += "  --  -- illegale Jahresübergreifende Anbruchsreferenzen anzeigen:" + "\r\n";
      def.CommandCreate += "  --  --SELECT * FROM " + "\r\n";
      def.CommandCreate += "  --  --(SELECT Beleg.BelegNr, Jahr, PositionNr, Position.JournalNummer, Position.AnbruchZu FROM Beleg INNER JOIN Position ON Beleg.BelegNr = Position.BelegNr) xBeleg" + "\r\n";
      def.CommandCreate += "  --  --INNER JOIN " + "\r\n";
      def.CommandCreate += "  --  --(SELECT Beleg.BelegNr, Jahr, PositionNr, Position.JournalNummer, Position.AnbruchZu FROM Beleg INNER JOIN Position ON Beleg.BelegNr = Position.BelegNr) yBeleg" + "\r\n";
      def.CommandCreate += "  --  --ON xBeleg.AnbruchZu = yBeleg.PositionNr" + "\r\n";
      def.CommandCreate += "  --  --WHERE xBeleg.Jahr <> yBeleg.Jahr " + "\r\n";
      def.CommandCreate += "  --  --  AND (yBeleg.Jahr <= 2006 OR xBeleg.Jahr <= 2006)" + "\r\n";
      def.CommandCreate += "        " + "\r\n";
      def.CommandCreate += "  --  --SELECT * FROM @tmpTable" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)" + "\r\n";
      def.CommandCreate += "  --  UPDATE Beleg SET Korrigiert = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)" + "\r\n";
      def.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "  --  DELETE FROM @tmpTable" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "  --  --Setze Korrigiert auf NULL für alle Belege, für die noch ein Originalbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)" + "\r\n";
      def.CommandCreate += "  --  -- Fall Altdaten: Reorg = 2012 KorrekturBeleg: KorrEin = 2012 Beleg: Ein = 2013 ('Spezial'-Fall)" + "\r\n";
      def.CommandCreate += "  --  INSERT INTO @tmpTable" + "\r\n";
      def.CommandCreate += "  --  SELECT BelegNr FROM Beleg WHERE KorrigiertVon IS NOT NULL AND ReorgFlag = 1 AND EXISTS(SELECT * FROM Beleg AS KorrekturBeleg WHERE KorrekturBeleg.Korrigiert = Beleg.BelegNr AND KorrekturBeleg.ReorgFlag = 0)" + "\r\n";
      def.CommandCreate += "    " + "\r\n";

      def.CommandCreate += "  --  --SELECT * FROM @tmpTable" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)" + "\r\n";
      def.CommandCreate += "  --  UPDATE Beleg SET KorrigiertVon = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)" + "\r\n";
      def.CommandCreate += "  --  UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "   " + "\r\n";
      def.CommandCreate += "  --  DELETE FROM @tmpTable" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "  --  DELETE FROM Position WHERE ReorgFlag = 1" + "\r\n";
      def.CommandCreate += "  --  DELETE FROM Beleg WHERE ReorgFlag = 1" + "\r\n";
      def.CommandCreate += "  --  DELETE FROM Abschluss WHERE ReorgFlag = 1" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "  --  --Rückbestätigungsinformationen an SAP löschen" + "\r\n";
      def.CommandCreate += "  --  DELETE FROM BelegConfPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegConfPosition.BelegConfNr = BelegConf.BelegConfNr AND BuchungsDatum <= @Jahr)" + "\r\n";
      def.CommandCreate += "  --  DELETE FROM BelegOrigPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegOrigPosition.BelegConfNr = BelegConf.BelegConfNr AND BuchungsDatum <= @Jahr)" + "\r\n";
      def.CommandCreate += "  --  DELETE FROM BelegConf WHERE BuchungsDatum <= @Jahr" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "  --  --Protokolldaten löschen" + "\r\n";
      def.CommandCreate += "  --  DELETE FROM Protokoll WHERE Zeitpunkt <= @Jahr" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "  --   DECLARE @tmpLagerstandNachher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))" + "\r\n";
      def.CommandCreate += "  --   INSERT INTO @tmpLagerstandNachher" + "\r\n";
      def.CommandCreate += "  --   exec spGetLagerstand @Datum0501, -1, -2, 0 " + "\r\n";
      def.CommandCreate += "  --   IF(EXISTS(SELECT * FROM @tmpLagerstandVorher Vorher, @tmpLagerstandNachher Nachher" + "\r\n";
      def.CommandCreate += "  --   WHERE Vorher.StaerkeStueckNr = Nachher.StaerkeStueckNr " + "\r\n";
      def.CommandCreate += "  --     AND Vorher.Anzahl <> Nachher.Anzahl))" + "\r\n";
      def.CommandCreate += "  --   BEGIN" + "\r\n";
      def.CommandCreate += "  --      DECLARE @Line nvarchar(255)" + "\r\n";
      def.CommandCreate += "  --      SET @Line = 'Fehler bei der Konsistenzprüfung im Rahmen der Reorganisation. Bitte wenden Sie sich an den Kundendienst!'+ CHAR(13) + CHAR(10)" + "\r\n";
      def.CommandCreate += "  --      raiserror(@Line, 16, 2)" + "\r\n";
      def.CommandCreate += "  --   END" + "\r\n";
      def.CommandCreate += "  --   ELSE" + "\r\n";
      def.CommandCreate += "  --   BEGIN" + "\r\n";
      def.CommandCreate += "  --      INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG" + "\r\n";
      def.CommandCreate += "  --      SELECT getdate(),'Reorganisation abgeschlossen.' + cast(@Jahr as nvarchar(4)) , 'SQL', 10001" + "\r\n";
      def.CommandCreate += "  --    END" + "\r\n";
      def.CommandCreate += "  --END" + "\r\n";
      def.CommandCreate += "  --ELSE" + "\r\n";
      def.CommandCreate += "  --BEGIN" + "\r\n";
      def.CommandCreate += "  --  INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG" + "\r\n";
      def.CommandCreate += "  --    SELECT getdate(),'Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierenden Jahr. Schließen Sie die Jahre zuvor bitte ab!' , 'SQL', 10001" + "\r\n";
      def.CommandCreate += "  --  raiserror('Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierendem Jahr. Schließen Sie die Jahre zuvor bitte ab!', 16, 2)" + "\r\n";
      def.CommandCreate += "  --  ROLLBACK" + "\r\n";
      def.CommandCreate += "  --END" + "\r\n";

      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDoReorganisation')" + "\r\n";
      def.CommandDrop += "DROP PROCEDURE spDoReorganisation" + "\r\n";

      lstProcs.Add(def);
      #endregion




      #region spInsertPZNStrichcode
      def = new DBDefinition();
      def.Name = "spInsertPZNStrichcode";
      def.CommandCreate = "";
      // Adds one PZN and EAN pair. With spClearPZNStrichcode, the caller can empty PZNBarcode and
      // reload it pair by pair. Longer strings passed in are cut to the parameter widths, seven
      // characters for the PZN and thirteen for the EAN.
      def.CommandCreate += "CREATE PROCEDURE spInsertPZNStrichcode(@PZN nvarchar(7), @EAN nvarchar(13))" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";

      def.CommandCreate += "  INSERT INTO PZNBarcode(PZN, EAN) VALUES(@PZN, @EAN)" + "\r\n";
      
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsertPZNStrichcode')" + "\r\n";
      def.CommandDrop += "DROP PROCEDURE spInsertPZNStrichcode" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spClearPZNStrichcode
      def = new DBDefinition();
      def.Name = "spClearPZNStrichcode";
      def.CommandCreate = "";
      // Deletes every row of PZNBarcode; no filter is applied.
      def.CommandCreate += "CREATE PROCEDURE spClearPZNStrichcode" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";

      def.CommandCreate += "  DELETE FROM PZNBarcode" + "\r\n";
      
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearPZNStrichcode')" + "\r\n";
      def.CommandDrop += "DROP PROCEDURE spClearPZNStrichcode" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spGetUmbuchungTransaction
      def = new DBDefinition();
      def.Name = "spGetUmbuchungTransaction";
      def.CommandCreate = "";
      // Creates a booking-transfer record stamped with the server time and returns its identity
      // cast to int. The caller therefore reads an int rather than the numeric value that
      // SCOPE_IDENTITY yields on its own, as it does in spInsTemporaryScan.
      def.CommandCreate += "CREATE PROCEDURE spGetUmbuchungTransaction(@Beschreibung nvarchar(255))" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  INSERT INTO UmbuchungTransaction(Datum, Beschreibung) SELECT getdate(), @Beschreibung" + "\r\n";
      def.CommandCreate += "  SELECT CAST(SCOPE_IDENTITY() AS INT)" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetUmbuchungTransaction')" + "\r\n";
      def.CommandDrop += "DROP PROCEDURE spGetUmbuchungTransaction" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spInsUmbuchungOrigData
      def = new DBDefinition();
      def.Name = "spInsUmbuchungOrigData";
      def.CommandCreate = "";
      // Stores one original record as XML text together with its data type, old id, transfer id
      // and version number. The values are inserted exactly as given; none of the ids is checked
      // against another table here.
      def.CommandCreate += "CREATE PROCEDURE spInsUmbuchungOrigData(@DataType int, @OldId int, @TransId int, @XMLInformationDDVersion int, @XMLInformation nvarchar(max))" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  INSERT INTO UmbuchungOrigData(DataType, OldId, TransId, XMLInformationDDVersion, XMLInformation)" + "\r\n";
      def.CommandCreate += "  VALUES(@DataType, @OldId, @TransId, @XMLInformationDDVersion, @XMLInformation)" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsUmbuchungOrigData')" + "\r\n";
      def.CommandDrop += "DROP PROCEDURE spInsUmbuchungOrigData" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spDeleteNewData
      def = new DBDefinition();
      def.Name = "spDeleteNewData";
      def.CommandCreate = "";
      // Removes all booking data. Every row of Beleg, Position, EinzelPosition, Dokument and
      // DokumentZuordnung is flagged and then deleted, and PositionDebug and BelegConf are emptied
      // outright. Coupon data and Protokoll are not touched by the executed statements.
      def.CommandCreate += "CREATE PROCEDURE spDeleteNewData(@ALTDATEN int)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";

      def.CommandCreate += "  --Zu löschende Informationen" + "\r\n";
      def.CommandCreate += "  --Beleg -> OK" + "\r\n";
      def.CommandCreate += "  --BelegConf -> OK" + "\r\n";
      def.CommandCreate += "  --BelegConfPosition -> OK" + "\r\n";
      def.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht" + "\r\n";
      def.CommandCreate += "  --Dokument -> OK" + "\r\n";
      def.CommandCreate += "  --DokumentZuordnung -> OK" + "\r\n";
      def.CommandCreate += "  --Position -> OK" + "\r\n";
      def.CommandCreate += "  --Protokoll -> OK" + "\r\n";
      def.CommandCreate += "  --StaerkeStueck -> OK" + "\r\n";
      def.CommandCreate += "  --Substanzumrechnung -> OK" + "\r\n";
      
      // These UPDATEs have no WHERE clause, since the text after -- is a comment, so every row is
      // flagged. The DELETEs below then remove all flagged rows, which means all rows.
      def.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 1 -- WHERE ReorgFlag = 1" + "\r\n";
      def.CommandCreate += "  UPDATE Position SET ReorgFlag = 1 -- WHERE ReorgFlag = 1" + "\r\n";
      def.CommandCreate += "  UPDATE EinzelPosition SET ReorgFlag = 1 -- WHERE ReorgFlag = 1" + "\r\n";
      def.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1 -- WHERE ReorgFlag = 1" + "\r\n";
      def.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1 -- WHERE ReorgFlag = 1" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      // The dependent tables are emptied first and Beleg last: Dokument and DokumentZuordnung,
      // then EinzelPosition and PositionDebug, then Position. Keep this order when editing, in
      // case foreign keys link these tables.
      def.CommandCreate += "  DELETE FROM Dokument WHERE ReorgFlag = 1" + "\r\n";
      def.CommandCreate += "  DELETE FROM DokumentZuordnung WHERE ReorgFlag = 1" + "\r\n";
      def.CommandCreate += "  DELETE FROM EinzelPosition WHERE ReorgFlag = 1" + "\r\n";
      def.CommandCreate += "  DELETE FROM PositionDebug" + "\r\n";
      def.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1" + "\r\n";
      def.CommandCreate += "  DELETE FROM Beleg WHERE ReorgFlag = 1" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  --Alle Rückbestätigungs-Daten an SAP löschen" + "\r\n";
      def.CommandCreate += "  --DELETE FROM BelegConfPosition" + "\r\n";
      def.CommandCreate += "  DELETE FROM BelegConf" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  --DELETE FROM Coupon" + "\r\n";
      def.CommandCreate += "  --DELETE FROM CouponCode" + "\r\n";
      def.CommandCreate += "  --DELETE FROM CouponInhalt" + "\r\n";
      
      def.CommandCreate += "                 " + "\r\n";
      def.CommandCreate += "  --DELETE FROM Protokoll WHERE Typ <> @ALTDATEN --XY, 24.04.2013: nicht löschen" + "\r\n";
      
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteNewData')" + "\r\n";
      def.CommandDrop += "DROP PROCEDURE spDeleteNewData" + "\r\n";

      lstProcs.Add(def);
      #endregion






      #region spCreateDokDB
      def = new DBDefinition();
      def.Name = "spCreateDokDB";
      def.CommandCreate = "";
      // Makes sure a companion document database exists and is registered in the local
      // DokumentDBInfo. If a registration row already exists, nothing happens. If the database
      // exists without a registration, the registration is copied back from it. If neither exists,
      // the database, its two tables and both registration rows are created.
      def.CommandCreate += "CREATE PROCEDURE spCreateDokDB" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  DECLARE @DBName nvarchar(100)" + "\r\n";
      // db_name() is the database the procedure runs in, so a database named Main gets MainDok and
      // a copy named Test gets TestDok.
      def.CommandCreate += "  SELECT @DBName = db_name() + 'Dok'" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  IF NOT EXISTS(SELECT * FROM DokumentDBInfo)" + "\r\n";
      def.CommandCreate += "     AND EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    -- Datenbank existiert, aber entsprechender Eintrag in Tabelle nicht (passiert bei Übungsdatenbank: Kopie von leerer Haupt-DB, Buchung mit Dokument, Kopie von leerer Haupt-DB)" + "\r\n";
      def.CommandCreate += "    --> Wieder verknüpfen" + "\r\n";
      def.CommandCreate += "    DECLARE @InsertInto1 nvarchar(300)" + "\r\n";
      def.CommandCreate += "    SET @InsertInto1 = 'INSERT INTO DokumentDBInfo(Created, DBGuid, Name, DBVersion) '" + "\r\n";
      // The two tables of the document database are listed without a join condition, so each
      // matching info row is paired with every version row; with one row in each, one registration
      // results. DBVersion exists there only after spUpdateDokDB has run step 101, so this relink
      // needs a document database at that level.
      def.CommandCreate += "    SET @InsertInto1 = @InsertInto1 + 'SELECT CreatedAt, DBGuid, Name, Versionsnummer FROM ' +" + "\r\n";
      def.CommandCreate += "                       @DBName + '.dbo.DokumentDBInfo, ' + @DBName + '.dbo.DBVersion ' + ' WHERE Name = ''' + @DBName + ''''" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "    exec(@InsertInto1)" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "  ELSE IF NOT EXISTS(SELECT * FROM DokumentDBInfo)" + "\r\n";
      def.CommandCreate += "          AND NOT EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    BEGIN TRY" + "\r\n";
      def.CommandCreate += "      DECLARE @DBId uniqueidentifier" + "\r\n";
      def.CommandCreate += "      SET @DBId = newid()" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      // The remaining statements go through exec with the name spliced in. CREATE DATABASE,
      // three-part table names and INSERT targets cannot take a database name from a variable.
      def.CommandCreate += "      exec('CREATE DATABASE ' + @DBName)" + "\r\n";
      def.CommandCreate += "      " + "\r\n";
      def.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDaten ' + " + "\r\n";
      def.CommandCreate += "      '( ' + " + "\r\n";
      def.CommandCreate += "      '  DokumentDatenNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY, '  + " + "\r\n";
      def.CommandCreate += "      '  Daten varbinary(max) ' + " + "\r\n";
      def.CommandCreate += "      ') ')" + "\r\n";
      def.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDBInfo'  + " + "\r\n";
      def.CommandCreate += "      '('  + " + "\r\n";
      def.CommandCreate += "      '  DokumentDBInfoNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY,'  + " + "\r\n";
      def.CommandCreate += "      '  CreatedAt datetime NOT NULL,'  + " + "\r\n";
      def.CommandCreate += "      '  DBGuid uniqueidentifier NOT NULL,'  + " + "\r\n";
      def.CommandCreate += "      '  Name nvarchar(100) NOT NULL'  + " + "\r\n";
      def.CommandCreate += "      ') ')" + "\r\n";

      def.CommandCreate += "      " + "\r\n";
      def.CommandCreate += "      DECLARE @InsertInto nvarchar(300)" + "\r\n";
      def.CommandCreate += "      SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DokumentDBInfo(CreatedAt, DBGuid, Name) '" + "\r\n";
      // The same new GUID is written into the document database and into the local DokumentDBInfo,
      // so both registrations carry the same DBGuid. CreatedAt there and Created here both take
      // the server time.
      def.CommandCreate += "      SET @InsertInto = @InsertInto + 'SELECT getdate(), ''' + convert(nvarchar(max),@DBId) + ''', ''' + @DBName + ''''" + "\r\n";

      def.CommandCreate += "      " + "\r\n";
      def.CommandCreate += "      exec(@InsertInto)" + "\r\n";

      def.CommandCreate += "      " + "\r\n";
      def.CommandCreate += "      INSERT INTO DokumentDBInfo(Created, DBGuid, Name) SELECT getdate(), @DBId, @DBName" + "\r\n";
      def.CommandCreate += "    END TRY" + "\r\n";
      def.CommandCreate += "    BEGIN CATCH" + "\r\n";
      def.CommandCreate += "      BEGIN TRY" + "\r\n";
      // On any failure the half-built database is dropped, and the empty inner CATCH swallows a
      // failure of that drop. The original error is then raised again with the database name
      // placed in front of it.
      def.CommandCreate += "        exec('DROP DATABASE ' + @DBName) -- irrtümliches DROP durch NOT EXISTS weiter oben ausgeschlossen" + "\r\n";
      def.CommandCreate += "      END TRY" + "\r\n";
      def.CommandCreate += "      BEGIN CATCH" + "\r\n";
      def.CommandCreate += "      END CATCH" + "\r\n";
      def.CommandCreate += "      " + "\r\n";
      def.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)" + "\r\n";
      // ERROR_MESSAGE() here returns the outer error again, because the inner CATCH has already
      // ended. The text is held in nvarchar(250) and is cut at that length. CHAR(10) followed by
      // CHAR(13) puts the server message on its own line.
      def.CommandCreate += "      SET @ErrorVar = 'Fehler beim Anlegen der Dokumentendatenbank ' + @DBName + CHAR(10) + CHAR(13) + ERROR_MESSAGE()" + "\r\n";
      def.CommandCreate += "      raiserror(@ErrorVar, 16, 2)" + "\r\n";

      def.CommandCreate += "    END CATCH" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCreateDokDB')" + "\r\n";
      def.CommandDrop += "DROP PROCEDURE spCreateDokDB" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spUpdateDokDB
      def = new DBDefinition();
      def.Name = "spUpdateDokDB";
      def.CommandCreate = "";
      // Brings the document database to @SollVersion. Only the value 101 or 102 runs a step, and
      // only the step of that number; any other value runs nothing. Without a row in
      // DokumentDBInfo the procedure does nothing, so spCreateDokDB must have registered the
      // database first.
      def.CommandCreate += "CREATE PROCEDURE spUpdateDokDB(@SollVersion int)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  DECLARE @DBName nvarchar(100)" + "\r\n";
      def.CommandCreate += "  SELECT @DBName = db_name() + 'Dok'" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  IF EXISTS(SELECT * FROM DokumentDBInfo)" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    BEGIN TRY" + "\r\n";
      def.CommandCreate += "      DECLARE @DBId uniqueidentifier" + "\r\n";
      def.CommandCreate += "      SET @DBId = newid()" + "\r\n";
      def.CommandCreate += "      " + "\r\n";
      def.CommandCreate += "      IF(@SollVersion = 101)" + "\r\n";
      def.CommandCreate += "      BEGIN" + "\r\n";
      // Step 101 adds a UebungsModus flag with default 0 to DokumentDaten and creates DBVersion in
      // the document database. It then records 101 there and mirrors the number into
      // DokumentDBInfo.DBVersion. Running this step twice fails at the ALTER TABLE, because the
      // column then exists, and the CATCH reports that error.
      def.CommandCreate += "        exec('ALTER TABLE '+ @DBName + '.dbo.DokumentDaten ADD UebungsModus BIT NOT NULL DEFAULT 0')" + "\r\n";
      def.CommandCreate += "        exec('CREATE TABLE '+ @DBName + '.dbo.DBVersion'  + " + "\r\n";
      def.CommandCreate += "        '('  + " + "\r\n";
      def.CommandCreate += "        '  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY, ' + " + "\r\n";
      def.CommandCreate += "        '  Versionsnummer INT NOT NULL'  + " + "\r\n";
      def.CommandCreate += "        ') ')" + "\r\n";

      def.CommandCreate += "        " + "\r\n";
      def.CommandCreate += "        DECLARE @InsertInto nvarchar(200)" + "\r\n";
      def.CommandCreate += "        SET @InsertInto = 'INSERT INTO ' + @DBName + '.dbo.DBVersion(Versionsnummer) '" + "\r\n";
      def.CommandCreate += "        SET @InsertInto = @InsertInto + ' VALUES(101)'" + "\r\n";
      def.CommandCreate += "        " + "\r\n";
      def.CommandCreate += "        exec(@InsertInto)" + "\r\n";
      def.CommandCreate += "        " + "\r\n";
      def.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName" + "\r\n";
      def.CommandCreate += "      END" + "\r\n";

      def.CommandCreate += "      IF(@SollVersion = 102)" + "\r\n";
      def.CommandCreate += "      BEGIN" + "\r\n";
      // A use inside exec applies only to that dynamic batch, so every statement of step 102
      // repeats it. The step makes sa the owner, creates users for three server logins where
      // missing, and adds them to the reader, writer or owner roles.
      def.CommandCreate += "        exec('use ' + @DBName + '; ' + 'exec sp_changedbowner ''sa''')" + "\r\n";
      def.CommandCreate += "      " + "\r\n";
      def.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''ProgC'') ' + " + "\r\n";
      def.CommandCreate += "             'CREATE USER [ProgC] FOR LOGIN [ProgC]')" + "\r\n";
      def.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''ProgAdminC'') ' + " + "\r\n";
      def.CommandCreate += "             'CREATE USER [ProgAdminC] FOR LOGIN [ProgAdminC]')" + "\r\n";
      def.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Bridalin'') ' + " + "\r\n";
      def.CommandCreate += "             'CREATE USER [Bridalin] FOR LOGIN [Bridalin]')" + "\r\n";
      def.CommandCreate += "             " + "\r\n";
      def.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datareader'', @membername=N''ProgC''')" + "\r\n";
      def.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datawriter'', @membername=N''ProgC''')" + "\r\n";
      def.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''ProgAdminC''')" + "\r\n";
      def.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''Bridalin''')" + "\r\n";

      // Both version numbers change only after every user and role statement has succeeded. An
      // error in any of those statements jumps to CATCH and leaves both numbers at their old
      // values.
      def.CommandCreate += "        exec('UPDATE ' + @DBName + '.dbo.DBVersion SET Versionsnummer = 102')" + "\r\n";
      def.CommandCreate += "        " + "\r\n";
      def.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName" + "\r\n";

      // SIMPLE recovery lets the log be truncated at checkpoints, so the document database does
      // not depend on log backups.
      def.CommandCreate += "        exec('ALTER DATABASE [' + @DBName + '] SET RECOVERY SIMPLE WITH NO_WAIT')" + "\r\n";
      def.CommandCreate += "      END" + "\r\n";
      def.CommandCreate += "      " + "\r\n";

      def.CommandCreate += "    END TRY" + "\r\n";
      def.CommandCreate += "    BEGIN CATCH" + "\r\n";

      def.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)" + "\r\n";
      def.CommandCreate += "      SET @ErrorVar = 'Fehler beim Aktualisieren der Dokumentendatenbank ' + @DBName + '.' + CHAR(10) + CHAR(13) + ERROR_MESSAGE()" + "\r\n";
      def.CommandCreate += "      raiserror(@ErrorVar, 16, 2)" + "\r\n";

      def.CommandCreate += "    END CATCH" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateDokDB')" + "\r\n";
      def.CommandDrop += "DROP PROCEDURE spUpdateDokDB" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spUploadSystemTryGetId
      def = new DBDefinition();
      def.Name = "spUploadSystemTryGetId";
      def.CommandCreate = "";
      // Lets one upload worker claim the single slot in UploadSystem. The new row is returned only
      // when the table is empty once stale rows are removed. Otherwise the procedure ends without
      // a result set, which tells the caller that another live worker holds the slot. Example: a
      // row whose ThreadLastAlive is two minutes old stays, so a second worker gets nothing.
      def.CommandCreate += "CREATE PROCEDURE spUploadSystemTryGetId(@ThreadId nvarchar(50), @Node nvarchar(25), @KillOther bit)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  INSERT INTO @tmpTable" + "\r\n";
      // Reading with TABLOCKX and HOLDLOCK takes an exclusive table lock held until the current
      // transaction ends. The selected ids are discarded; the statement exists for the lock.
      // Without an explicit transaction around the call, that transaction is this statement alone,
      // and the later statements run unlocked.
      def.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  -- alte Threads entfernen" + "\r\n";
      def.CommandCreate += "  IF(@KillOther = 1)" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      // With @KillOther every worker row is flagged regardless of age. BelegConf rows those
      // workers were uploading get status 6 and lose their owner link, which makes them eligible
      // for spUploadSystemTakeBeleg again.
      def.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      // The CRLF after the -- label ends the T-SQL comment. Without it, the ,UploadSystemId = NULL
      // line and the WHERE clause that follow would become part of the comment.
      def.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 6 --UPLOAD_CANCELED\r\n";
      def.CommandCreate += "            ,UploadSystemId = NULL\r\n";
      def.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) " + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "  ELSE" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      
      def.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1" + "\r\n";
      // Without @KillOther, only rows whose heartbeat is more than five minutes older than the
      // server time, or more than five minutes ahead of it, are flagged. Their uploads are set
      // back to status 2 with no owner.
      def.CommandCreate += "      WHERE ThreadLastAlive < dateadd(mi, -5, getdate()) -- 15 Minuten Gültigkeit pro Thread" + "\r\n";
      def.CommandCreate += "         OR ThreadLastAlive > dateadd(mi, 5, getdate())  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t" + "\r\n";
      def.CommandCreate += "         " + "\r\n";
      def.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
      def.CommandCreate += "            ,UploadSystemId = NULL\r\n";
      def.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) " + "\r\n";

      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "      " + "\r\n";
      def.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
      def.CommandCreate += "            ,UploadSystemId = NULL\r\n";
      def.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) " + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      // Flagged rows are deleted only after their BelegConf links were cleared, so no BelegConf
      // row keeps an UploadSystemId that no longer exists.
      def.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM UploadSystem))" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    INSERT INTO UploadSystem(ThreadStart, ThreadLastAlive, ThreadId, Node)" + "\r\n";
      def.CommandCreate += "    SELECT getdate(), getdate(), @ThreadId, @Node" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      // SCOPE_IDENTITY gives the id created by the INSERT just above in this scope, so the
      // returned row is the caller's own even when other sessions insert at the same moment.
      def.CommandCreate += "    SELECT * FROM UploadSystem WHERE UploadSystemId = SCOPE_IDENTITY()" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTryGetId')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spUploadSystemTryGetId" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spUploadSystemDie
      def = new DBDefinition();
      def.Name = "spUploadSystemDie";
      def.CommandCreate = "";
      // Removes the caller's worker row and sets the BelegConf rows it still held to status 2 with
      // no owner. A second call for the same thread finds no row and changes nothing.
      def.CommandCreate += "CREATE PROCEDURE spUploadSystemDie(@ThreadId nvarchar(50), @Node nvarchar(25))" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  INSERT INTO @tmpTable" + "\r\n";
      def.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  -- alte Threads entfernen" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  UPDATE UploadSystem SET DeleteFlag = 1 WHERE ThreadId = @ThreadId" + "\r\n";
      def.CommandCreate += "      " + "\r\n";
      def.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
      def.CommandCreate += "            ,UploadSystemId = NULL\r\n";
      def.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) " + "\r\n";

      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemDie')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spUploadSystemDie" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spUploadSystemAlive
      def = new DBDefinition();
      def.Name = "spUploadSystemAlive";
      def.CommandCreate = "";
      // Refreshes the heartbeat of the caller's row and returns it. An empty result means the row
      // is gone, for instance removed by another worker's spUploadSystemTryGetId once the
      // five-minute limit passed, and the caller no longer owns the slot.
      def.CommandCreate += "CREATE PROCEDURE spUploadSystemAlive(@ThreadId nvarchar(50))" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  INSERT INTO @tmpTable" + "\r\n";
      def.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  UPDATE UploadSystem SET ThreadLastAlive = getdate() WHERE ThreadId = @ThreadId" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemAlive')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spUploadSystemAlive" + "\r\n";
      lstProcs.Add(def);
      #endregion

      #region spUploadSystemSetBelegStatus
      def = new DBDefinition();
      def.Name = "spUploadSystemSetBelegStatus";
      def.CommandCreate = "";
      // Sets one job's status directly. There is no ownership test as in spUploadSystemPutBeleg,
      // and the try counters and owner link stay untouched.
      def.CommandCreate += "CREATE PROCEDURE spUploadSystemSetBelegStatus(@BelegConfNr int, @ConfStatus int)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "    UPDATE BelegConf SET ConfStatus = @ConfStatus" + "\r\n";
      def.CommandCreate += "      WHERE BelegConfNr = @BelegConfNr " + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemSetBelegStatus')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spUploadSystemSetBelegStatus" + "\r\n";
      lstProcs.Add(def);
      #endregion

      #region spUploadSystemTakeBeleg
      def = new DBDefinition();
      def.Name = "spUploadSystemTakeBeleg";
      def.CommandCreate = "";
      // Hands the next upload job to a worker that still has a row in UploadSystem; a caller
      // without a row gets no result set. With @Specific 0 it picks the lowest BelegConfNr above
      // @MinId with status 1, 2 or 6, a last try that is missing or over 60 minutes old, and a try
      // count under 15 or unset. With @Specific 1 it takes exactly @MinId if that row has one of
      // those statuses, ignoring the time and count limits.
      def.CommandCreate += "CREATE PROCEDURE spUploadSystemTakeBeleg(@ThreadId nvarchar(50), @MinId int, @Specific bit)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  --LOCKING" + "\r\n";
      def.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  INSERT INTO @tmpTable" + "\r\n";
      def.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)" + "\r\n";
      def.CommandCreate += "  --LOCKING ENDE" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    DECLARE @UploadSystemId bigint" + "\r\n";
      def.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId" + "\r\n";
      def.CommandCreate += "  " + "\r\n";

      def.CommandCreate += "    DECLARE @BelegConfNr int" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "    IF(@Specific = 0)" + "\r\n";
      def.CommandCreate += "    BEGIN" + "\r\n";

      // Example with @MinId 0: row 3 has status 2 and a last try ten minutes ago, and row 7 has
      // status 1 and was never tried. Row 3 must wait out its hour, so row 7 is taken. A later
      // call with @MinId 7 looks only above 7.
      def.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
      def.CommandCreate += "        AND BelegConfNr > @MinId AND (LastTry IS NULL OR LastTry < dateadd(mi, -60, getdate()))" + "\r\n";
      def.CommandCreate += "        AND (UploadTries < 15 OR UploadTries IS NULL)" + "\r\n";
      def.CommandCreate += "        ORDER BY BelegConfNr ASC" + "\r\n";
      def.CommandCreate += "    END" + "\r\n";
      def.CommandCreate += "    ELSE" + "\r\n";
      def.CommandCreate += "    BEGIN" + "\r\n";
      def.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
      def.CommandCreate += "        AND BelegConfNr = @MinId" + "\r\n";
      def.CommandCreate += "        ORDER BY BelegConfNr ASC" + "\r\n";
      def.CommandCreate += "    END" + "\r\n";
      def.CommandCreate += "      " + "\r\n";
      def.CommandCreate += "    IF(@BelegConfNr IS NOT NULL)  " + "\r\n";
      def.CommandCreate += "    BEGIN" + "\r\n";
      // Status 5 and the owner link mark the job as taken. That keeps it out of the status set
      // searched by the next call, and spUploadSystemPutBeleg later accepts a result only from
      // this owner. The chosen number is returned as BelegConfNr; no row means no job was
      // available.
      def.CommandCreate += "      UPDATE BelegConf SET ConfStatus = 5 --UPLOADING\r\n";
      def.CommandCreate += "                ,UploadSystemId = @UploadSystemId" + "\r\n";
      def.CommandCreate += "       WHERE BelegConfNr = @BelegConfNr " + "\r\n";
      def.CommandCreate += "      " + "\r\n";
      def.CommandCreate += "      SELECT @BelegConfNr as BelegConfNr" + "\r\n";
      def.CommandCreate += "    END" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTakeBeleg')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spUploadSystemTakeBeleg" + "\r\n";
      lstProcs.Add(def);
      #endregion

      #region spUploadSystemPutBeleg
      def = new DBDefinition();
      def.Name = "spUploadSystemPutBeleg";
      def.CommandCreate = "";
      // Records the outcome of one upload attempt. The update applies only while the job is still
      // linked to the caller's worker row. A result from a worker whose slot was taken over, or
      // whose job was reset to status 2 or 6, therefore changes nothing. Rows in status 9 are
      // never overwritten.
      def.CommandCreate += "CREATE PROCEDURE spUploadSystemPutBeleg(@ThreadId nvarchar(50), @BelegConfNr int, @Status int)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  --LOCKING" + "\r\n";
      def.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  INSERT INTO @tmpTable" + "\r\n";
      def.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)" + "\r\n";
      def.CommandCreate += "  --LOCKING ENDE" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    DECLARE @UploadSystemId bigint" + "\r\n";
      def.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "    UPDATE BelegConf SET ConfStatus = @Status, " + "\r\n";
      def.CommandCreate += "                 UploadSystemId = NULL, " + "\r\n";
      // FirstTry is kept once set, LastTry becomes the server time, and the counter grows by one,
      // starting from 0 when unset. Example: the first result sets FirstTry and LastTry to the
      // same time and UploadTries to 1. After 15 results the row drops out of the automatic pick
      // in spUploadSystemTakeBeleg.
      def.CommandCreate += "                 FirstTry = Coalesce(FirstTry,getdate()),\r\n";
      def.CommandCreate += "                 LastTry = getdate(),\r\n";
      def.CommandCreate += "                 UploadTries = Coalesce(UploadTries,0) + 1\r\n";
      def.CommandCreate += "                 \r\n";
      def.CommandCreate += "     WHERE BelegConfNr = @BelegConfNr AND UploadSystemId = @UploadSystemId\r\n";
      def.CommandCreate += "     AND ConfStatus <> 9 -- NACHTR_KORRIGIERT --nicht mehr umsetzen, wenn nachträglich korrigiert" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemPutBeleg')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spUploadSystemPutBeleg" + "\r\n";
      lstProcs.Add(def);
      #endregion

      #region spBelegConfGetChanged
      def = new DBDefinition();
      def.Name = "spBelegConfGetChanged";
      def.CommandCreate = "";
      // Returns every BelegConf row whose LastChanged, read as a bigint, is above the value passed
      // in. Passing the largest LastChanged from the previous answer yields only newer changes,
      // and passing 0 yields every row with a positive value. The cast in the WHERE clause is
      // applied to each row.
      def.CommandCreate += "CREATE PROCEDURE spBelegConfGetChanged(@currentLastChanged bigint)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  SELECT BelegConfNr, CAST(LastChanged as bigint) as LastChanged " + "\r\n";
      def.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetChanged')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spBelegConfGetChanged" + "\r\n";
      lstProcs.Add(def);
      #endregion

      #region spBelegConfGetStatusUpdates
      def = new DBDefinition();
      def.Name = "spBelegConfGetStatusUpdates";
      def.CommandCreate = "";
      // Same filter as spBelegConfGetChanged, with ConfStatus added to each returned row.
      def.CommandCreate += "CREATE PROCEDURE spBelegConfGetStatusUpdates(@currentLastChanged bigint)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  SELECT BelegConfNr, ConfStatus, CAST(LastChanged as bigint) as LastChanged " + "\r\n";
      def.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetStatusUpdates')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spBelegConfGetStatusUpdates" + "\r\n";
      lstProcs.Add(def);
      #endregion

      #region spBelegConfGetUeberfaellige
      def = new DBDefinition();
      def.Name = "spBelegConfGetUeberfaellige";
      def.CommandCreate = "";
      // Lists jobs that are not finished by status, whose first try fell on yesterday's calendar
      // date and whose last try falls on today's. Time of day does not count: a first try late
      // yesterday evening and a retry early this morning qualify. A NULL FirstTry or LastTry never
      // qualifies, because DAY of NULL compares as unknown.
      def.CommandCreate += "CREATE PROCEDURE spBelegConfGetUeberfaellige" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      
      def.CommandCreate += "  DECLARE @tempDate datetime, @tempDateMinus1 datetime" + "\r\n";
      def.CommandCreate += "  DECLARE @Day int, @Month int, @Year int" + "\r\n";
      def.CommandCreate += "  DECLARE @DayMinus1 int, @MonthMinus1 int, @YearMinus1 int" + "\r\n";
      
      def.CommandCreate += "  SET @tempDate = getdate()" + "\r\n";
      // dateadd on the full datetime handles month and year boundaries. On the first day of a
      // month the yesterday values carry the previous month, and on the first of January also the
      // previous year.
      def.CommandCreate += "  SET @tempDateMinus1 = dateadd(d, -1, @tempDate)" + "\r\n";
      
      def.CommandCreate += "  SET @Day = DAY(@tempdate)" + "\r\n";
      def.CommandCreate += "  SET @Month = MONTH(@tempdate)" + "\r\n";
      def.CommandCreate += "  SET @Year = YEAR(@tempdate)" + "\r\n";
      
      def.CommandCreate += "  SET @DayMinus1 = DAY(@tempdateMinus1)" + "\r\n";
      def.CommandCreate += "  SET @MonthMinus1 = MONTH(@tempdateMinus1)" + "\r\n";
      def.CommandCreate += "  SET @YearMinus1 = YEAR(@tempdateMinus1)" + "\r\n";
      
      // Status 5, which spUploadSystemTakeBeleg sets when it hands out a job, is not in the
      // exclusion list, so a job that is currently taken can appear here.
      def.CommandCreate += "  SELECT * FROM BelegConf WHERE ConfStatus NOT IN (3,4,7,9) -- UPLOAD_OK, UPLOAD_DIFFERENT, MANUAL, NACHTR_KORRIGIERT\r\n";
      def.CommandCreate += "                AND DAY(FirstTry) = @DayMinus1 AND MONTH(FirstTry) = @MonthMinus1 AND YEAR(FirstTry) = @YearMinus1" + "\r\n";
      def.CommandCreate += "                AND DAY(LastTry) = @Day AND MONTH(LastTry) = @Month AND YEAR(LastTry) = @Year" + "\r\n";

      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetUeberfaellige')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spBelegConfGetUeberfaellige" + "\r\n";
      lstProcs.Add(def);
      #endregion



      #region spClientAliveSystem_GetId
      def = new DBDefinition();
      def.Name = "spClientAliveSystem_GetId";
      def.CommandCreate = "";
      // Registers a client under its name and node. When a row for that pair exists, only its
      // heartbeat is refreshed and no result set is returned. Only a newly inserted row is
      // returned. @Scan decides which limit spClientAliveSystem_CleanupThreads later applies to
      // the row: one minute for 0, fifteen for 1.
      def.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GetId(@ClientName nvarchar(50), @Node nvarchar(25), @KillOther bit, @Scan bit)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  INSERT INTO @tmpTable" + "\r\n";
      def.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 0" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientName = @ClientName AND Node = @Node" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  IF (NOT EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientName = @ClientName AND Node = @Node))" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    INSERT INTO ClientAliveSystem(ClientStart, ClientLastAlive, ClientName, Node, Scan)" + "\r\n";
      def.CommandCreate += "    SELECT getdate(), getdate(), @ClientName, @Node, @Scan" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "    SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = SCOPE_IDENTITY()" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GetId')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GetId" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spClientAliveSystem_Alive
      def = new DBDefinition();
      def.Name = "spClientAliveSystem_Alive";
      def.CommandCreate = "";
      // Refreshes one client's heartbeat, runs the stale-client cleanup and returns the row. The
      // heartbeat is written first, so the client's own row survives the cleanup. An empty result
      // means the row was gone before the call, and the client can register again through
      // spClientAliveSystem_GetId.
      def.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Alive(@ClientAliveSystemId bigint)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  INSERT INTO @tmpTable" + "\r\n";
      def.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      // Every heartbeat runs the cleanup, so a client past its limit is removed at the next
      // heartbeat of any client. That includes scan inserts that pass a client id, since
      // spInsTemporaryScan calls this procedure.
      def.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Alive')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Alive" + "\r\n";
      lstProcs.Add(def);
      #endregion

      #region spClientAliveSystem_Die
      def = new DBDefinition();
      def.Name = "spClientAliveSystem_Die";
      def.CommandCreate = "";
      // Removes one client row and runs the same cleanup. Scans the client had claimed keep its
      // id. spActivateDokumentsWithClientAliveSystemId can release them, or
      // spClearDokumentsWithClientAliveSystemId can delete them.
      def.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Die(@ClientAliveSystemId bigint)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  INSERT INTO @tmpTable" + "\r\n";
      def.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Die')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Die" + "\r\n";
      lstProcs.Add(def);
      #endregion

      #region spClientAliveSystem_MarkTemporaryScanWithThread
      def = new DBDefinition();
      def.Name = "spClientAliveSystem_MarkTemporaryScanWithThread";
      def.CommandCreate = "";
      // Claims one unclaimed scan for a client and answers Success 1. It answers 0 when the client
      // is not registered, or when the scan is missing or already claimed. The heartbeat is
      // refreshed first, so trying to claim also counts as a sign of life.
      def.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  INSERT INTO @tmpTable" + "\r\n";
      def.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  IF (EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId) AND" + "\r\n";
      def.CommandCreate += "    EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL))" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      // The UPDATE repeats the ClientAliveSystemId IS NULL test, so this statement never
      // overwrites a claim that is already in place.
      def.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = @ClientAliveSystemId WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL" + "\r\n";
      def.CommandCreate += "    SELECT 1 as Success" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "  ELSE" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT 0 as Success" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_MarkTemporaryScanWithThread')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread" + "\r\n";
      lstProcs.Add(def);
      #endregion

      #region spClientAliveSystem_GiveBackTemporaryScanWithThread
      def = new DBDefinition();
      def.Name = "spClientAliveSystem_GiveBackTemporaryScanWithThread";
      def.CommandCreate = "";
      // Hands a claimed scan back to its queue at the sort position the caller chooses. On
      // success, Success is text made of the changed row count and '_1', for example '1_1'. When
      // the client did not hold the scan it is the int 0, so a reader has to accept both types.
      def.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int, @SortOrderId int)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  INSERT INTO @tmpTable" + "\r\n";
      def.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = @SortOrderId" + "\r\n";
      def.CommandCreate += "      WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId" + "\r\n";
      def.CommandCreate += "      " + "\r\n";
      // @@ROWCOUNT is read right after the UPDATE, before any other statement resets it, so it
      // reports the rows that UPDATE changed.
      def.CommandCreate += "    SELECT cast(@@ROWCOUNT as nvarchar) + '_1' as Success" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "  ELSE" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT 0 as Success" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GiveBackTemporaryScanWithThread')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread" + "\r\n";
      lstProcs.Add(def);
      #endregion

      #region spClientAliveSystem_DeleteTemporaryScanWithThread
      def = new DBDefinition();
      def.Name = "spClientAliveSystem_DeleteTemporaryScanWithThread";
      def.CommandCreate = "";
      // Deletes a scan only when the calling client holds it, and answers 1 or 0. Unclaimed scans
      // cannot be removed through this procedure.
      def.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  INSERT INTO @tmpTable" + "\r\n";
      def.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    DELETE FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId" + "\r\n";
      def.CommandCreate += "    SELECT 1 as Success" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "  ELSE" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT 0 as Success" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_DeleteTemporaryScanWithThread')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread" + "\r\n";
      lstProcs.Add(def);
      #endregion

      #region spClientAliveSystem_CleanupThreads
      def = new DBDefinition();
      def.Name = "spClientAliveSystem_CleanupThreads";
      def.CommandCreate = "";
      // Flags and deletes stale client rows. With @KillAll 1, every row with Scan 0 goes whatever
      // its heartbeat, and Scan 1 rows stay. Otherwise a Scan 0 row goes when its heartbeat is
      // more than one minute from the server time in either direction, and a Scan 1 row when it is
      // more than fifteen minutes away. Example: a Scan 1 client last seen ten minutes ago
      // survives; a Scan 0 client seen two minutes ago does not.
      def.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_CleanupThreads(@KillAll bit)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  IF(@KillAll = 1)" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    -- alle neuen Threads entfernen" + "\r\n";
      def.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Scan = 0" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "  ELSE" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    -- alte Threads entfernen" + "\r\n";
      def.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1" + "\r\n";
      def.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -1, getdate()) -- 1 Minuten Gültigkeit pro Thread" + "\r\n";
      def.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 1, getdate()))  -- und alle die > 1 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t" + "\r\n";
      def.CommandCreate += "          AND Scan = 0" + "\r\n";
      def.CommandCreate += "         " + "\r\n";
      def.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1" + "\r\n";
      def.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -15, getdate()) -- 15 Minuten Gültigkeit pro Thread für Scans" + "\r\n";
      def.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 15, getdate()))  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t" + "\r\n";
      def.CommandCreate += "          AND Scan = 1" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  --UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue" + "\r\n";
      def.CommandCreate += "  --  WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)" + "\r\n";
      def.CommandCreate += "      " + "\r\n";
      // Deleting client rows leaves TemporaryScan untouched. Scans a removed client held keep its
      // id, so the procedures that work only on unclaimed rows do not pick them up.
      def.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_CleanupThreads')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_CleanupThreads" + "\r\n";
      lstProcs.Add(def);
      #endregion

      #region spClientAliveSystem_DeleteDBUpdLock
      def = new DBDefinition();
      def.Name = "spClientAliveSystem_DeleteDBUpdLock";
      def.CommandCreate = "";
      // Removes client rows whose Node starts with @Node and contains UPD between two further
      // characters. In LIKE the underscore matches any single character, so for node PC1 the
      // pattern matches PC1_UPD_1 and also PC1xUPDy. A NULL @Node makes the pattern NULL and flags
      // nothing.
      def.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteDBUpdLock(@Node nvarchar(25))" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Node LIKE @Node + '%_UPD_%'" + "\r\n";
      def.CommandCreate += "  --UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue" + "\r\n";
      def.CommandCreate += "  --  WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)" + "\r\n";
      def.CommandCreate += "      " + "\r\n";
      def.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spClientAliveSystem_DeleteDBUpdLock')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteDBUpdLock" + "\r\n";
      lstProcs.Add(def);
      #endregion

      #region spGetTemporaryScanBarcodeInfo
      def = new DBDefinition();
      def.Name = "spGetTemporaryScanBarcodeInfo";
      def.CommandCreate = "";
      // Lists the barcode fields of every scan a client holds. The image columns are left out,
      // which keeps the answer small.
      def.CommandCreate += "CREATE PROCEDURE spGetTemporaryScanBarcodeInfo(@ClientAliveSystemId bigint)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  SELECT TemporaryScanId, QueueId, ClientAliveSystemId, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR " + "\r\n";
      def.CommandCreate += "  FROM TemporaryScan " + "\r\n";
      def.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetTemporaryScanBarcodeInfo')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spGetTemporaryScanBarcodeInfo" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spMoveTemporaryScansToOtherQueue
      def = new DBDefinition();
      def.Name = "spMoveTemporaryScansToOtherQueue";
      def.CommandCreate = "";
      // Moves every scan held by one client to another queue. Their sort values and the claim stay
      // as they are.
      def.CommandCreate += "CREATE PROCEDURE spMoveTemporaryScansToOtherQueue(@ClientAliveSystemId bigint, @QueueId int)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId" + "\r\n";
      def.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveTemporaryScansToOtherQueue')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spMoveTemporaryScansToOtherQueue" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spMoveSingleTemporaryScanToOtherQueue
      def = new DBDefinition();
      def.Name = "spMoveSingleTemporaryScanToOtherQueue";
      def.CommandCreate = "";
      // Moves one scan to the end of a queue: its sort value becomes the queue's current maximum
      // plus 5, or 10 for an empty queue. Example: a queue holding 10, 20 and 40 gives 45. The
      // maximum includes claimed rows, and the scan's own row if it already sits in that queue.
      // spReOrderQueue later puts 45 back on the ten-step grid.
      def.CommandCreate += "CREATE PROCEDURE spMoveSingleTemporaryScanToOtherQueue(@TemporaryScanId int, @QueueId int)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  DECLARE @SortOrderId INT" + "\r\n";
      def.CommandCreate += "  SELECT @SortOrderId = Coalesce(Max(SortOrderId) + 5, 10) FROM TemporaryScan WHERE QueueId = @QueueId" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId, SortOrderId = @SortOrderId" + "\r\n";
      def.CommandCreate += "  WHERE TemporaryScanId = @TemporaryScanId" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveSingleTemporaryScanToOtherQueue')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spMoveSingleTemporaryScanToOtherQueue" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spCheckLBBarcodeFound
      def = new DBDefinition();
      def.Name = "spCheckLBBarcodeFound";
      def.CommandCreate = "";
      // Answers a bit: 1 when at least one scan held by the client carries a NAR or HERNAR value,
      // otherwise 0. A client holding no scans gets 0.
      def.CommandCreate += "CREATE PROCEDURE spCheckLBBarcodeFound(@ClientAliveSystemId bigint)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (NAR IS NOT NULL OR HERNAR IS NOT NULL))" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT cast(1 as bit) as Result" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "  ELSE" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT cast(0 as bit) as Result" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckLBBarcodeFound')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spCheckLBBarcodeFound" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spCheckKBBarcodeFound
      def = new DBDefinition();
      def.Name = "spCheckKBBarcodeFound";
      def.CommandCreate = "";
      // Same answer as spCheckLBBarcodeFound, but for SVNr, RezeptNr or SGVignetteNr.
      def.CommandCreate += "CREATE PROCEDURE spCheckKBBarcodeFound(@ClientAliveSystemId bigint)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (SVNr IS NOT NULL OR RezeptNr IS NOT NULL OR SGVignetteNr IS NOT NULL))" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT cast(1 as bit) as Result" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "  ELSE" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT cast(0 as bit) as Result" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckKBBarcodeFound')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spCheckKBBarcodeFound" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spDeleteAllCouponandUnternehmen
      def = new DBDefinition();
      def.Name = "spDeleteAllCouponandUnternehmen";
      def.CommandCreate = "";
      // Deletes all coupon, action and company master data, but only while Position is empty and
      // only when @Yes is 1. Otherwise it raises an error or does nothing.
      // spCanDeleteAllCouponandUnternehmen asks the same Position question without deleting
      // anything.
      def.CommandCreate += "CREATE PROCEDURE spDeleteAllCouponandUnternehmen(@Yes bit)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  IF EXISTS(SELECT * FROM Position)" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    raiserror('Der Coupon- / Unternehmenstamm konnte nicht gelöscht werden, da bereits Buchungen vorhanden sind!', 16, 2)" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "  ELSE" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    IF (@Yes = 1)" + "\r\n";
      def.CommandCreate += "    BEGIN" + "\r\n";
      // CouponCode and CouponInhalt are emptied before Coupon, and Coupon before Aktion. This
      // follows the CouponNr and Aktion columns that point from one table to the next.
      // UnternehmenAP is emptied before Unternehmen.
      def.CommandCreate += "      DELETE FROM CouponCode" + "\r\n";
      def.CommandCreate += "      DELETE FROM CouponInhalt" + "\r\n";
      def.CommandCreate += "      DELETE FROM Coupon" + "\r\n";
      def.CommandCreate += "      DELETE FROM Aktion" + "\r\n";
      def.CommandCreate += "      DELETE FROM UnternehmenAP" + "\r\n";
      def.CommandCreate += "      DELETE FROM Unternehmen" + "\r\n";
      def.CommandCreate += "      " + "\r\n";
      // The bookkeeping for these tables goes as well: UpdateInfo and DownloadInfo rows of type
      // 'S', and DatendienstInfo rows of types 3 to 5. Afterwards spGetLastDownloadInfo and
      // spUpdate_GetLastUpdate find no earlier entry of type 'S'.
      def.CommandCreate += "      DELETE FROM UpdateInfo WHERE Typ = 'S'" + "\r\n";
      def.CommandCreate += "      DELETE FROM DownloadInfo WHERE Typ = 'S'" + "\r\n";
      def.CommandCreate += "      DELETE FROM DatendienstInfo WHERE (Typ = 3 OR Typ = 4 OR Typ = 5) -- TYP_XML_UNTERN, TYP_XML_COUP, TYP_XML_AKTION" + "\r\n";
      def.CommandCreate += "      " + "\r\n";
      def.CommandCreate += "      --SELECT * FROM DownloadInfo" + "\r\n";
      def.CommandCreate += "      --SELECT * FROM UpdateInfo" + "\r\n";
      def.CommandCreate += "      --SELECT * FROM Datendienstinfo" + "\r\n";
      def.CommandCreate += "    END" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteAllCouponandUnternehmen')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spDeleteAllCouponandUnternehmen" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spDeleteAllPV
      def = new DBDefinition();
      def.Name = "spDeleteAllPV";
      def.CommandCreate = "";
      // When @Yes is 1, empties Art together with its UpdateInfo and DownloadInfo rows of types
      // 'P' and 'O' and its DatendienstInfo rows of types 6 and 7. Unlike the coupon variant, it
      // does not check Position first.
      def.CommandCreate += "CREATE PROCEDURE spDeleteAllPV(@Yes bit)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  IF (@Yes = 1)" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    DELETE FROM Art" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "    DELETE FROM UpdateInfo WHERE (Typ = 'P' OR Typ = 'O')" + "\r\n";
      def.CommandCreate += "    DELETE FROM DownloadInfo WHERE (Typ = 'P' OR Typ = 'O')" + "\r\n";
      def.CommandCreate += "    DELETE FROM DatendienstInfo WHERE (Typ = 6 OR Typ = 7) --TYP_PV_VOLL, TYP_PV_VOLL" + "\r\n";
      def.CommandCreate += "    " + "\r\n";
      def.CommandCreate += "    --SELECT * FROM DownloadInfo" + "\r\n";
      def.CommandCreate += "    --SELECT * FROM UpdateInfo" + "\r\n";
      def.CommandCreate += "    --SELECT * FROM Datendienstinfo" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteAllPV')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spDeleteAllPV" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spCanDeleteAllCouponandUnternehmen
      def = new DBDefinition();
      def.Name = "spCanDeleteAllCouponandUnternehmen";
      def.CommandCreate = "";
      // Returns 1 when Position is empty, the same condition spDeleteAllCouponandUnternehmen tests
      // before it deletes.
      def.CommandCreate += "CREATE PROCEDURE spCanDeleteAllCouponandUnternehmen" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  IF EXISTS(SELECT * FROM Position)" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT cast(0 as Bit) as Result" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "  ELSE" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT cast(1 as Bit) as Result" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteAllCouponandUnternehmen')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spCanDeleteAllCouponandUnternehmen" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spCanDeleteUnternehmen
      def = new DBDefinition();
      def.Name = "spCanDeleteUnternehmen";
      def.CommandCreate = "";
      // Returns 0 when the company is named as Abwickler on a Beleg, as initiator on a Position,
      // or as either role on a Coupon. It also returns 0 once the company has been exported, which
      // spMarkAllStammdatenAsExported records by raising ExportZaehler. Otherwise it returns 1,
      // and an unknown number also returns 1.
      def.CommandCreate += "CREATE PROCEDURE spCanDeleteUnternehmen(@UnternehmenNr INT)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  IF (EXISTS(SELECT * FROM Beleg WHERE AbwicklerNr = @UnternehmenNr)" + "\r\n";
      def.CommandCreate += "      OR EXISTS(SELECT * FROM Position WHERE InitiatorNr = @UnternehmenNr)" + "\r\n";
      def.CommandCreate += "      OR EXISTS(SELECT * FROM Coupon WHERE Abwickler = @UnternehmenNr OR Initiator = @UnternehmenNr)" + "\r\n";
      def.CommandCreate += "      OR EXISTS(SELECT * FROM Unternehmen WHERE UnternehmenNr = @UnternehmenNr AND ExportZaehler > 0))" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT cast(0 as Bit) as Result" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "  ELSE" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT cast(1 as Bit) as Result" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteUnternehmen')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spCanDeleteUnternehmen" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spCanDeleteAktion
      def = new DBDefinition();
      def.Name = "spCanDeleteAktion";
      def.CommandCreate = "";
      // The join chain from Position through Coupon to Aktion finds bookings on any coupon of the
      // action. Because of the inner join with Beleg, a position counts only when its Beleg row
      // exists. An action with ExportZaehler above 0 is blocked as well.
      def.CommandCreate += "CREATE PROCEDURE spCanDeleteAktion(@AktionNr INT)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  IF (EXISTS(SELECT * FROM  Beleg INNER JOIN Position ON Position.BelegNr = Beleg.BelegNr" + "\r\n";
      def.CommandCreate += "                                  INNER JOIN Coupon ON Position.CouponNr = Coupon.CouponNr " + "\r\n";
      def.CommandCreate += "                                  INNER JOIN Aktion ON Aktion.AktionNr = Coupon.Aktion" + "\r\n";
      def.CommandCreate += "             WHERE Aktion.AktionNr = @AktionNr)" + "\r\n";
      def.CommandCreate += "      OR " + "\r\n";
      def.CommandCreate += "      EXISTS(SELECT * FROM Aktion WHERE AktionNr = @AktionNr AND ExportZaehler > 0))" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT cast(0 as Bit) as Result" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "  ELSE" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT cast(1 as Bit) as Result" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteAktion')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spCanDeleteAktion" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spCanDeleteCoupon
      def = new DBDefinition();
      def.Name = "spCanDeleteCoupon";
      def.CommandCreate = "";
      // Same test for one coupon: any booked position with an existing Beleg, or an ExportZaehler
      // above 0, returns 0.
      def.CommandCreate += "CREATE PROCEDURE spCanDeleteCoupon(@CouponNr INT)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  IF (EXISTS(SELECT * FROM Beleg INNER JOIN Position ON Position.BelegNr = Beleg.BelegNr WHERE Position.CouponNr = @CouponNr)" + "\r\n";
      def.CommandCreate += "      OR " + "\r\n";
      def.CommandCreate += "      EXISTS(SELECT * FROM Coupon WHERE CouponNr = @CouponNr AND ExportZaehler > 0))" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT cast(0 as Bit) as Result" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "  ELSE" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT cast(1 as Bit) as Result" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteCoupon')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spCanDeleteCoupon" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spCanDeleteBenutzer
      def = new DBDefinition();
      // The name carries schema and brackets, while the DROP check compares sys.procedures.name,
      // which holds the bare name. A user is blocked when any Beleg names it as signer or any
      // Protokoll row carries its number.
      def.Name = "[dbo].[spCanDeleteBenutzer]";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE PROCEDURE [dbo].[spCanDeleteBenutzer](@BenutzerNr INT)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  IF (EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser = @BenutzerNr)" + "\r\n";
      def.CommandCreate += "      OR EXISTS(SELECT * FROM Protokoll WHERE BenutzerNr = @BenutzerNr))" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT cast(0 as Bit) as Result" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "  ELSE" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT cast(1 as Bit) as Result" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteBenutzer')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spCanDeleteBenutzer" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spUpdate_GetLastUpdate
      def = new DBDefinition();
      def.Name = "spUpdate_GetLastUpdate";
      def.CommandCreate = "";
      // Returns the newest UpdateInfo row of one type by id, or no row for a type never recorded.
      def.CommandCreate += "CREATE PROCEDURE spUpdate_GetLastUpdate(@Typ char)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  SELECT TOP 1 * FROM UpdateInfo WHERE Typ = @Typ ORDER BY UpdateInfoId DESC" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_GetLastUpdate')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spUpdate_GetLastUpdate" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spUpdate_GetFirstNewUpdate
      def = new DBDefinition();
      def.Name = "spUpdate_GetFirstNewUpdate";
      def.CommandCreate = "";
      // Returns the oldest row of the type not yet marked Eingespielt. Calling this and then
      // spUpdate_SetEingespielt after each file processes files in the order they were recorded.
      def.CommandCreate += "CREATE PROCEDURE spUpdate_GetFirstNewUpdate(@Typ char)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  -- SELECT * FROM UpdateInfo" + "\r\n";
      def.CommandCreate += "  SELECT TOP 1 * FROM UpdateInfo WHERE Typ = @Typ AND Eingespielt = 0 ORDER BY UpdateInfoId ASC" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_GetFirstNewUpdate')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spUpdate_GetFirstNewUpdate" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spUpdate_SetEingespielt
      def = new DBDefinition();
      def.Name = "spUpdate_SetEingespielt";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE PROCEDURE spUpdate_SetEingespielt(@UpdateInfoId int)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  UPDATE UpdateInfo SET Eingespielt = 1 WHERE UpdateInfoId = @UpdateInfoId" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_SetEingespielt')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spUpdate_SetEingespielt" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spUpdate_InsLastUpdate
      def = new DBDefinition();
      def.Name = "spUpdate_InsLastUpdate";
      def.CommandCreate = "";
      // Records one file. Eingespielt is not set here, so the applied state of the new row comes
      // from the table definition.
      def.CommandCreate += "CREATE PROCEDURE spUpdate_InsLastUpdate(@FileSize bigint, @FileName nvarchar(100), @LastModifiedDate datetime, @Typ char, @FileId nvarchar(100), @FileInfoVersion nvarchar(50))" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  INSERT INTO UpdateInfo(FileSize, [FileName], LastModifiedDate, Typ, FileId, FileInfoVersion)" + "\r\n";
      def.CommandCreate += "                  VALUES(@FileSize, @FileName, @LastModifiedDate, @Typ, @FileId, @FileInfoVersion)" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_InsLastUpdate')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spUpdate_InsLastUpdate" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spGetLastEingespieltenDatendienst
      def = new DBDefinition();
      def.Name = "spGetLastEingespieltenDatendienst";
      def.CommandCreate = "";
      // Returns up to ten successful DatendienstInfo entries of types 3 and 4, newest date first.
      def.CommandCreate += "CREATE PROCEDURE spGetLastEingespieltenDatendienst" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  SELECT TOP 10 * FROM DatendienstInfo " + "\r\n";
      def.CommandCreate += "    WHERE (Typ = 3 OR Typ = 4) -- TYP_XML_LIEF, TYP_XML_SM" + "\r\n";
      def.CommandCreate += "      AND Success = 1" + "\r\n";
      def.CommandCreate += "  ORDER BY Datum DESC" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastEingespieltenDatendienst')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spGetLastEingespieltenDatendienst" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spUpdateInfo_GetOldFilesToDelete
      def = new DBDefinition();
      def.Name = "spUpdateInfo_GetOldFilesToDelete";
      def.CommandCreate = "";
      // Lists UpdateInfo rows that may be deleted. Kept back are the newest row of each type,
      // every unapplied row of the two given types, and the newest applied row of each of those
      // two. Example for one given type with rows 1 applied, 2 applied and 3 unapplied: only 1 is
      // returned, since 3 is newest and unapplied and 2 is the last applied.
      def.CommandCreate += "CREATE PROCEDURE spUpdateInfo_GetOldFilesToDelete(@Typ_PV_Incr char(1), @Typ_Stamm char(1))" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  SELECT * FROM UpdateInfo " + "\r\n";
      def.CommandCreate += "  WHERE UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo GROUP BY Typ)" + "\r\n";
      def.CommandCreate += "    AND UpdateInfoId NOT IN(SELECT UpdateInfoId FROM UpdateInfo WHERE Typ = @Typ_PV_Incr AND Eingespielt = 0) -- keine noch nicht eingespielten inkrementellen Datendienste" + "\r\n";
      // If either given type has no applied row, MAX returns a single NULL. NOT IN against a list
      // holding NULL is never true, so the whole answer is then empty.
      def.CommandCreate += "    AND UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo WHERE Typ = @Typ_PV_Incr AND Eingespielt = 1) -- der letzte inkrementelle eingespielte bleibt auch" + "\r\n";
      def.CommandCreate += "    AND UpdateInfoId NOT IN(SELECT UpdateInfoId FROM UpdateInfo WHERE Typ = @Typ_Stamm AND Eingespielt = 0) -- keine noch nicht eingespielten Datendienste" + "\r\n";
      def.CommandCreate += "    AND UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo WHERE Typ = @Typ_Stamm AND Eingespielt = 1) -- der letzte eingespielte Datendienst bleibt auch" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdateInfo_GetOldFilesToDelete')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spUpdateInfo_GetOldFilesToDelete" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spUpdate_DeleteUpdateInfo
      def = new DBDefinition();
      def.Name = "spUpdate_DeleteUpdateInfo";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE PROCEDURE spUpdate_DeleteUpdateInfo(@UpdateInfoId int)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      // Deletes the bookkeeping row only; this procedure touches no file.
      def.CommandCreate += "  DELETE FROM UpdateInfo WHERE UpdateInfoId = @UpdateInfoId" + "\r\n";

      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_DeleteUpdateInfo')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spUpdate_DeleteUpdateInfo" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spBackup_GetBackupHistory
      def = new DBDefinition();
      def.Name = "spBackup_GetBackupHistory";
      def.CommandCreate = "";
      // For every user database on the server, returns the finish time of its latest full backup
      // recorded in msdb, or NULL when there is none. It adds the state of the latest copy to the
      // Sicherungsstrecke and the time of the latest successful copy.
      def.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupHistory" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  DECLARE @tmpBackup TABLE(DBName nvarchar(255), LastBackup datetime, DBCreateDate datetime)" + "\r\n";

      def.CommandCreate += "  INSERT INTO @tmpBackup(DBName, LastBackup, DBCreateDate)" + "\r\n";

      def.CommandCreate += "  SELECT  " + "\r\n";
      def.CommandCreate += "     --CONVERT(CHAR(100), SERVERPROPERTY('Servername')) AS Server, " + "\r\n";
      def.CommandCreate += "     msdb.dbo.backupset.database_name,  " + "\r\n";
      def.CommandCreate += "     MAX(msdb.dbo.backupset.backup_finish_date) AS last_db_backup_date,\r\n";
      def.CommandCreate += "     MAX(msdb.dbo.backupset.database_creation_date) AS DBCreateDate\r\n";
      def.CommandCreate += "  FROM   msdb.dbo.backupmediafamily  " + "\r\n";
      def.CommandCreate += "     INNER JOIN msdb.dbo.backupset ON msdb.dbo.backupmediafamily.media_set_id = msdb.dbo.backupset.media_set_id  " + "\r\n";
      // backupset type 'D' marks a full database backup. The inner join with sys.databases drops
      // names that still have backups in msdb but no longer exist.
      def.CommandCreate += "     INNER JOIN sys.databases ON msdb.dbo.backupset.database_name = sys.databases.name -- Bereits gelöschte Datenbank hier ausfiltern, da diese sonst immer zum Sichern vorgeschlagen werden" + "\r\n";
      def.CommandCreate += "  WHERE  msdb..backupset.type = 'D' " + "\r\n";
      def.CommandCreate += "  GROUP BY " + "\r\n";
      def.CommandCreate += "     msdb.dbo.backupset.database_name  " + "\r\n";
      def.CommandCreate += "  ORDER BY  " + "\r\n";
      def.CommandCreate += "     msdb.dbo.backupset.database_name " + "\r\n";
      def.CommandCreate += "   " + "\r\n";

      def.CommandCreate += "  INSERT INTO @tmpBackup" + "\r\n";
      def.CommandCreate += "  SELECT name, NULL, create_date FROM sys.databases WHERE name NOT IN (SELECT DBName FROM @tmpBackup)" + "\r\n";
      
      // In LIKE the underscore is a single-character wildcard, so '%_Upd' drops any name ending in
      // Upd with at least one character before it, not only names ending in _Upd. The four system
      // databases are removed by name.
      def.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName LIKE '%_Upd'" + "\r\n";
      def.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName IN ('master', 'model', 'msdb', 'tempdb')" + "\r\n";

      // The inner query finds, per database, the latest history row and the latest row with
      // CopyStatus 1. The RIGHT JOIN keeps every database from the temp table, so a database never
      // copied shows NULL for both CopyStatus and CopyWhen.
      def.CommandCreate += "  SELECT t.*, CopyWhen, CopyStatus FROM " + "\r\n";
      def.CommandCreate += "  (" + "\r\n";
      def.CommandCreate += "    SELECT Status.DBName, Letzter.CopyStatus, Erfolgreich.CopyWhen" + "\r\n";
      def.CommandCreate += "    FROM" + "\r\n";
      def.CommandCreate += "        (SELECT DBName, " + "\r\n";
      def.CommandCreate += "                MAX(SicherungsstreckeHistoryNr) LetzterSicherungsstreckeHistoryNr, " + "\r\n";
      def.CommandCreate += "                MAX(CASE WHEN CopyStatus = 1 THEN SicherungsstreckeHistoryNr ELSE NULL END) ErfolgreichSicherungsstreckeHistoryNr" + "\r\n";
      def.CommandCreate += "        FROM SicherungsstreckeHistory" + "\r\n";
      def.CommandCreate += "        GROUP BY DBName) Status" + "\r\n";
      def.CommandCreate += "        INNER JOIN SicherungsstreckeHistory Letzter ON Status.LetzterSicherungsstreckeHistoryNr = Letzter.SicherungsstreckeHistoryNr" + "\r\n";
      // The left join to the last successful copy means that a database without any successful
      // copy keeps the status of its last attempt and gets NULL for CopyWhen.
      def.CommandCreate += "        LEFT JOIN SicherungsstreckeHistory Erfolgreich ON Status.ErfolgreichSicherungsstreckeHistoryNr = Erfolgreich.SicherungsstreckeHistoryNr" + "\r\n";
      def.CommandCreate += "  ) x" + "\r\n";
      def.CommandCreate += "  RIGHT JOIN @tmpBackup t" + "\r\n";
      def.CommandCreate += "  ON t.DBName = x.DBName" + "\r\n";
      def.CommandCreate += "  ORDER BY DBName" + "\r\n";

      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupHistory')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupHistory" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spBackup_GetBackupFiles
      def = new DBDefinition();
      def.Name = "spBackup_GetBackupFiles";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupFiles(@Path nvarchar(255))" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      // Lists backup files directly inside @Path. xp_dirtree with depth 1 and the file flag
      // returns one row per entry, with its depth and whether it is a file. In the filter each
      // underscore matches one character, so '%_at_%.bak' keeps .bak names containing 'at' with at
      // least one character on each side.
      def.CommandCreate += "  CREATE TABLE #FileInfo(ID INT IDENTITY(1,1), Name VARCHAR(200), Depth INT, IsFile BIT)" + "\r\n";
      def.CommandCreate += "  INSERT INTO #FileInfo(Name, depth, IsFile)" + "\r\n";
      def.CommandCreate += "  exec master.dbo.xp_dirtree @Path, 1, 1" + "\r\n";
      
      def.CommandCreate += "  SELECT * FROM #FileInfo WHERE IsFile = 1 AND Name LIKE '%_at_%.bak'" + "\r\n";
      // The temp table is dropped here; it would also disappear when the procedure ends.
      def.CommandCreate += "  DROP TABLE #FileInfo" + "\r\n";

      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupFiles')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupFiles" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spBackup_DeleteBackupFile
      def = new DBDefinition();
      def.Name = "spBackup_DeleteBackupFile";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE PROCEDURE spBackup_DeleteBackupFile(@Path nvarchar(255))" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      // xp_delete_file with file type 0 deletes the backup file at @Path. The path is passed on
      // unchanged.
      def.CommandCreate += "  exec master.dbo.xp_delete_file 0, @Path" + "\r\n";

      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_DeleteBackupFile')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spBackup_DeleteBackupFile" + "\r\n";
      lstProcs.Add(def);
      #endregion

      #region spBackup_ListDrives
      def = new DBDefinition();
      def.Name = "spBackup_ListDrives";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE PROCEDURE spBackup_ListDrives" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      // Collects the drives from the first call and labels them Festplatte, then those from the
      // second call and labels them Wechseldatenträger. Setting Typ only where it is still NULL
      // keeps the first labels intact. A drive listed by both calls appears once because of GROUP
      // BY. MIN then picks Festplatte, which sorts first, and the smaller free-space value.
      def.CommandCreate += "  DECLARE @tmpTable TABLE(drive nvarchar(255), Typ nvarchar(255), MBFree int)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)" + "\r\n";
      def.CommandCreate += "  exec master.dbo.xp_fixeddrives " + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Festplatte' WHERE Typ IS NULL" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)" + "\r\n";
      def.CommandCreate += "  exec master.dbo.xp_fixeddrives 2 -- Wechseldatenträger" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Wechseldatenträger' WHERE Typ IS NULL" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  SELECT drive, Min(Typ) as Typ, Min(MBFree) as MBFree from @tmpTable GROUP BY drive" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_ListDrives')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spBackup_ListDrives" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spBackup_GetSettings
      def = new DBDefinition();
      def.Name = "spBackup_GetSettings";
      def.CommandCreate = "";
      // Returns the backup and Sicherungsstrecke settings from Parameter, one row per Parameter
      // row, since no filter is applied.
      def.CommandCreate += "CREATE PROCEDURE spBackup_GetSettings" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  SELECT BackupPath, BackupTime, BackupGenerations, " + "\r\n";
      def.CommandCreate += "         SicherungsstreckeAktiv,\r\n";
      def.CommandCreate += "         SicherungsstreckePfad,\r\n";
      def.CommandCreate += "         SicherungsstreckeBenutzer,\r\n";
      def.CommandCreate += "         SicherungsstreckeKennwort\r\n";
      def.CommandCreate += "   FROM Parameter" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetSettings')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spBackup_GetSettings" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spSettings_GetURL
      def = new DBDefinition();
      def.Name = "spSettings_GetURL";
      def.CommandCreate = "";
      // Reads both download base addresses from Parameter, one row per Parameter row.
      def.CommandCreate += "CREATE PROCEDURE spSettings_GetURL" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  SELECT StammURL, PVStammURL FROM Parameter" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSettings_GetURL')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spSettings_GetURL" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spBackup_SetLastLogin
      def = new DBDefinition();
      def.Name = "spBackup_SetLastLogin";
      def.CommandCreate = "";
      // Appends a login record with the server time. spBackup_GetLastLogin reads the newest record
      // by id, so "last" means last inserted, not latest time.
      def.CommandCreate += "CREATE PROCEDURE spBackup_SetLastLogin(@UserId int)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  INSERT INTO LoginInfo(UserId, LastLoginTime) VALUES(@UserId, getdate())" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_SetLastLogin')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spBackup_SetLastLogin" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spBackup_GetLastLogin
      def = new DBDefinition();
      def.Name = "spBackup_GetLastLogin";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE PROCEDURE spBackup_GetLastLogin" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  SELECT TOP 1 LastLoginTime FROM LoginInfo ORDER BY LoginInfoId DESC" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetLastLogin')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spBackup_GetLastLogin" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spDeleteDownloadInfo
      def = new DBDefinition();
      def.Name = "spDeleteDownloadInfo";
      def.CommandCreate = "";
      // Deletes one DownloadInfo row by id; an unknown id deletes nothing.
      def.CommandCreate += "CREATE PROCEDURE spDeleteDownloadInfo(@DownloadInfoId int)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  DELETE FROM DownloadInfo WHERE DownloadInfoId = @DownloadInfoId" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteDownloadInfo')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spDeleteDownloadInfo" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spSetLastDownloadInfo
      def = new DBDefinition();
      def.Name = "spSetLastDownloadInfo";
      def.CommandCreate = "";
      // Appends one download check result. spGetLastDownloadInfo returns the newest row of a type.
      def.CommandCreate += "CREATE PROCEDURE spSetLastDownloadInfo(@Typ char, @FileSize bigint, @FileName nvarchar(100), @LastModifiedDate datetime, @CheckedTime datetime, @ResultText nvarchar(255))" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  INSERT INTO DownloadInfo(Typ, FileSize, FileName, LastModifiedDate, CheckedTime, ResultText)" + "\r\n";
      def.CommandCreate += "  VALUES(@Typ, @FileSize, @FileName, @LastModifiedDate, @CheckedTime, @ResultText)" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSetLastDownloadInfo')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spSetLastDownloadInfo" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spGetLastDownloadInfo
      def = new DBDefinition();
      def.Name = "spGetLastDownloadInfo";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE PROCEDURE spGetLastDownloadInfo(@Typ char)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      
      def.CommandCreate += "  -- nach 3 Tagen Download erneut versuchen" + "\r\n";
      // The purge covers every type, not only @Typ, and runs before the read. If the newest row of
      // the type was such an old 'Downloaded' entry, the read returns an older row of that type or
      // none. Example: a file downloaded four days ago is forgotten, and the caller sees no recent
      // download.
      def.CommandCreate += "  DELETE FROM DownloadInfo WHERE CheckedTime < (dateadd(d, -3, getdate())) AND ResultText = 'Downloaded'" + "\r\n";

      def.CommandCreate += "  SELECT TOP 1 * FROM DownloadInfo WHERE Typ = @Typ ORDER BY DownloadInfoId DESC" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastDownloadInfo')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spGetLastDownloadInfo" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spInsSicherungsstreckeHistory
      def = new DBDefinition();
      def.Name = "spInsSicherungsstreckeHistory";
      def.CommandCreate = "";
      // Before the new entry is added, every status 2 row of the same database is set to 0. The
      // new entry is then the only status 2 row for that database left by this procedure. Status 2
      // rows are the ones spGetSicherungsstreckeToDo lists.
      def.CommandCreate += "CREATE PROCEDURE spInsSicherungsstreckeHistory(@DBName nvarchar(500), @FromPath nvarchar(500), @ToPath nvarchar(500), @CopyWhen datetime, @CopyStatus int)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  UPDATE SicherungsstreckeHistory SET CopyStatus = 0 WHERE CopyStatus = 2 AND DBName = @DBName --alle vorigen auf Fehler setzen\r\n";
      def.CommandCreate += "  INSERT INTO SicherungsstreckeHistory(DBName, FromPath, ToPath, CopyWhen, CopyStatus)" + "\r\n";
      def.CommandCreate += "       VALUES(@DBName, @FromPath, @ToPath, @CopyWhen, @CopyStatus)" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spInsSicherungsstreckeHistory')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spInsSicherungsstreckeHistory" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spGetSicherungsstreckeToDo
      def = new DBDefinition();
      def.Name = "spGetSicherungsstreckeToDo";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE PROCEDURE spGetSicherungsstreckeToDo" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      // Lists every history row in status 2, across all databases.
      def.CommandCreate += "  SELECT * FROM SicherungsstreckeHistory WHERE CopyStatus = 2" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetSicherungsstreckeToDo')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spGetSicherungsstreckeToDo" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spFinishSicherungsstreckeToDo
      def = new DBDefinition();
      def.Name = "spFinishSicherungsstreckeToDo";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE PROCEDURE spFinishSicherungsstreckeToDo(@SicherungsstreckeHistoryNr int, @CopyStatus int, @CopyWhen datetime)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      // Sets the final status and time of one history row. spBackup_GetBackupHistory treats
      // CopyStatus 1 as a successful copy.
      def.CommandCreate += "  UPDATE SicherungsstreckeHistory SET CopyStatus = @CopyStatus, CopyWhen = @CopyWhen" + "\r\n";
      def.CommandCreate += "    WHERE SicherungsstreckeHistoryNr = @SicherungsstreckeHistoryNr" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spFinishSicherungsstreckeToDo')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spFinishSicherungsstreckeToDo" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spDoExportChecks
      def = new DBDefinition();
      def.Name = "spDoExportChecks";
      def.CommandCreate = "";
      // Returns one text column of error messages for a coupon, one row per problem, and no rows
      // when the coupon passes. A UNION takes its column names from its first query, and that
      // query has no alias, so the column is unnamed. UNION also removes identical messages.
      def.CommandCreate += "CREATE PROCEDURE spDoExportChecks(@CouponNr INT, @ExportStatus_ZuDeaktivieren INT, @ExportStatus_Deaktiviert INT, " + "\r\n";
      def.CommandCreate += "                                  @VerrechnungTyp_Mail INT, @VerrechnungTyp_Webservice INT, @VerrechnungTyp_Papier INT, @VerrechnungTyp_Keine INT)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";

      def.CommandCreate += "  DECLARE @tempSpannen TABLE(Num integer identity(1,1), PK int, Typ NVARCHAR(10), Bezeichnung NVARCHAR(250), Von datetime, BisKulanzOrBis datetime, PZN nvarchar(10))" + "\r\n";
      def.CommandCreate += "  " + "\r\n";

      def.CommandCreate += "  INSERT INTO @tempSpannen" + "\r\n";
      // @tempSpannen collects every PZN used by non-deactivated coupons, from content lines, the
      // coupon's own PZN and its bonus PZN. Each span ends at BisKulanz when set, otherwise at
      // Bis. The UNION removes identical rows before the identity column numbers them, so a bonus
      // PZN repeated once per content line is stored once.
      def.CommandCreate += "  SELECT Coupon.CouponNr, 'Produkt' as Typ, Coupon.Bezeichnung as Bezeichnung, Coupon.Von, Coalesce(Coupon.BisKulanz, Coupon.Bis) as BisKulanzOrBis, CouponInhalt.PZN FROM Coupon INNER JOIN CouponInhalt ON Coupon.CouponNr = CouponInhalt.CouponNr " + "\r\n";
      def.CommandCreate += "  WHERE CouponInhalt.PZN IS NOT NULL AND CouponInhalt.PZN <> '' AND NOT (ExportStatus = @ExportStatus_Deaktiviert OR ExportStatus = @ExportStatus_ZuDeaktivieren)" + "\r\n";
      def.CommandCreate += "  UNION " + "\r\n";
      def.CommandCreate += "  SELECT Coupon.CouponNr, 'Coupon' as Typ, Coupon.Bezeichnung as Bezeichnung, Coupon.Von, Coalesce(Coupon.BisKulanz, Coupon.Bis) as BisKulanzOrBis, Coupon.PZN FROM Coupon" + "\r\n";
      def.CommandCreate += "  WHERE Coupon.PZN IS NOT NULL AND Coupon.PZN <> '' AND NOT (ExportStatus = @ExportStatus_Deaktiviert OR ExportStatus = @ExportStatus_ZuDeaktivieren)" + "\r\n";
      def.CommandCreate += "  UNION " + "\r\n";
      def.CommandCreate += "  --SELECT Coupon.Von, Coalesce(Coupon.BisKulanz, Coupon.Bis) as BisKulanzOrBis, Coupon.BeigabePZN FROM Coupon INNER JOIN CouponInhalt ON Coupon.CouponNr = CouponInhalt.CouponNr " + "\r\n";
      def.CommandCreate += "  --UNION " + "\r\n";
      def.CommandCreate += "  SELECT Coupon.CouponNr, 'Bonus' as Typ, Coupon.Bezeichnung as Bezeichnung, Coupon.Von, Coalesce(Coupon.BisKulanz, Coupon.Bis) as BisKulanzOrBis, Coupon.BonusPZN FROM Coupon INNER JOIN CouponInhalt ON Coupon.CouponNr = CouponInhalt.CouponNr " + "\r\n";
      def.CommandCreate += "  WHERE BonusPZN IS NOT NULL AND BonusPZN <> '' AND NOT (ExportStatus = @ExportStatus_Deaktiviert OR ExportStatus = @ExportStatus_ZuDeaktivieren)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";

      def.CommandCreate += "  --ExportStatus von Abwickler und Initiator darf nicht Deaktiviert oder ZuDeaktivieren sein." + "\r\n";
      def.CommandCreate += "  SELECT " + "\r\n";
      // Each message joins Bezeichnung and Bemerkung with +. Under the default NULL handling, a
      // NULL in either makes that message NULL, and the row comes back as NULL.
      def.CommandCreate += "  'Das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' wird in einem aktiven Coupon referenziert, ist aber deaktiviert.'" + "\r\n";
      def.CommandCreate += "           FROM Unternehmen WHERE (   UnternehmenNr IN (SELECT Initiator FROM Coupon WHERE CouponNr = @CouponNr)" + "\r\n";
      def.CommandCreate += "                                   OR UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))" + "\r\n";
      def.CommandCreate += "                              AND (ExportStatus = @ExportStatus_Deaktiviert OR ExportStatus = @ExportStatus_ZuDeaktivieren)" + "\r\n";
      def.CommandCreate += "  UNION                              " + "\r\n";
      def.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt die Mail-Adresse zur Abrechnung per Mail.' as Fehler" + "\r\n";
      def.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))" + "\r\n";
      // Trimming both sides and mapping NULL to '' treats NULL, empty and blank values alike as
      // missing.
      def.CommandCreate += "                            AND Coalesce(LTRIM(RTRIM(Mail)), '') = ''      " + "\r\n";
      def.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Mail" + "\r\n";
      def.CommandCreate += "  UNION                              " + "\r\n";
      def.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt die GH-Kennung zur Abrechnung per Webservice.' as Fehler" + "\r\n";
      def.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))" + "\r\n";
      def.CommandCreate += "                            AND Coalesce(LTRIM(RTRIM(Grosshandelskennung)), '') = ''                          " + "\r\n";
      def.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Webservice" + "\r\n";
      def.CommandCreate += "  UNION                              " + "\r\n";
      def.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt die Straße zur Abrechnung mittels Papierbeleg.' as Fehler" + "\r\n";
      def.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))" + "\r\n";
      def.CommandCreate += "                            AND (   Coalesce(LTRIM(RTRIM(Strasse)), '') = '')" + "\r\n";
      def.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Papier" + "\r\n";
      def.CommandCreate += "  UNION                              " + "\r\n";
      def.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt die PLZ zur Abrechnung mittels Papierbeleg.' as Fehler" + "\r\n";
      def.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))" + "\r\n";
      def.CommandCreate += "                            AND (Coalesce(LTRIM(RTRIM(PLZ)), '') = '')" + "\r\n";
      def.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Papier" + "\r\n";
      def.CommandCreate += "  UNION                              " + "\r\n";
      def.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt der Ort zur Abrechnung mittels Papierbeleg.' as Fehler" + "\r\n";
      def.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))" + "\r\n";
      def.CommandCreate += "                            AND (Coalesce(LTRIM(RTRIM(Ort)), '') = '')" + "\r\n";
      def.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Papier" + "\r\n";
      def.CommandCreate += "  UNION                              " + "\r\n";
      def.CommandCreate += "  SELECT 'Für das Unternehmen ''' + Bezeichnung + ' ' + Bemerkung + '''' + ' (Abwickler) fehlt das Land zur Abrechnung mittels Papierbeleg.' as Fehler" + "\r\n";
      def.CommandCreate += "         FROM Unternehmen WHERE (UnternehmenNr IN (SELECT Abwickler FROM Coupon WHERE CouponNr = @CouponNr))" + "\r\n";
      def.CommandCreate += "                            AND (Coalesce(LTRIM(RTRIM(Land)), '') = '')" + "\r\n";
      def.CommandCreate += "                            AND VerrechnungTyp = @VerrechnungTyp_Papier" + "\r\n";
      def.CommandCreate += "                            " + "\r\n";
      def.CommandCreate += "  UNION" + "\r\n";
      def.CommandCreate += "  SELECT 'Coupon „' + t1.Bezeichnung + '“ (' + t1.Typ + '-PZN ' + t1.PZN +') überschneidet sich mit ' + " + "\r\n";
      def.CommandCreate += "         'Coupon „' + t2.Bezeichnung + '“ (' + t2.Typ + '-PZN ' + t2.PZN +').' as Fehler" + "\r\n";
      // Pairs this coupon's spans with every other span that has the same PZN. Example: this
      // coupon runs from day 1 to day 10, another from day 5 to day 20; the end 10 lies between 5
      // and 20, so a conflict is reported. BETWEEN includes its ends, so spans sharing a single
      // day also conflict. The third test catches a span that encloses the other.
      def.CommandCreate += "  FROM @tempSpannen t1, @tempSpannen t2 " + "\r\n";
      def.CommandCreate += "  WHERE t1.PZN = t2.PZN AND t1.Num <> t2.Num AND t1.PK = @CouponNr" + "\r\n";
      def.CommandCreate += "    AND ((t1.Von BETWEEN t2.Von AND t2.BisKulanzOrBis) OR -- beginn enthalten" + "\r\n";
      def.CommandCreate += "         (t1.BisKulanzOrBis BETWEEN t2.Von AND t2.BisKulanzOrBis) OR -- ende enthalten" + "\r\n";
      def.CommandCreate += "         (t1.Von < t2.Von AND t1.BisKulanzOrBis > t2.BisKulanzOrBis) --OR -- umfassend" + "\r\n";
      def.CommandCreate += "         --(t1.Von = t2.Von AND t1.BisKulanzOrBis = t2.BisKulanzOrBis)" + "\r\n";
      def.CommandCreate += "         )" + "\r\n";
      
      def.CommandCreate += "  UNION" + "\r\n";
      // A coupon without an Aktion is reported unless its status is Deaktiviert or ZuDeaktivieren.
      def.CommandCreate += "  SELECT 'Für Coupon „' + Coupon.Bezeichnung + '“ wurde keine Aktion angegeben ' as Fehler" + "\r\n";
      def.CommandCreate += "  FROM Coupon WHERE CouponNr = @CouponNr AND Aktion IS NULL AND NOT (ExportStatus = @ExportStatus_Deaktiviert OR ExportStatus = @ExportStatus_ZuDeaktivieren)" + "\r\n";

      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDoExportChecks')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spDoExportChecks" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spDoExportChecksAktion
      def = new DBDefinition();
      def.Name = "spDoExportChecksAktion";
      def.CommandCreate = "";
      // Reports coupon PZNs used more than once within the action, and a deactivated action still
      // referenced by an active coupon. GROUP BY treats NULLs as one group, so two coupons of the
      // action without a PZN count as a repeat and appear as '[leer]'.
      def.CommandCreate += "CREATE PROCEDURE spDoExportChecksAktion(@AktionNr INT, @ExportStatus_ZuDeaktivieren INT, @ExportStatus_Deaktiviert INT)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  SELECT 'Die Coupon-PZN ' + COALESCE(x.PZN, '[leer]') + ' wird in der Aktion „' + COALESCE(Aktion.Bezeichnung, '[leer]') + '“ mehrmals verwendet.'" + "\r\n";
      def.CommandCreate += "  FROM" + "\r\n";
      def.CommandCreate += "  (SELECT Aktion, PZN, COUNT(*) as Cnt FROM Coupon GROUP BY Aktion, PZN HAVING COUNT(*) > 1) x " + "\r\n";
      def.CommandCreate += "   LEFT JOIN Aktion ON x.Aktion = Aktion.AktionNr  " + "\r\n";
      def.CommandCreate += "  WHERE Aktion.AktionNr = @AktionNr" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      
      def.CommandCreate += "  UNION" + "\r\n";
      def.CommandCreate += "  " + "\r\n";
      def.CommandCreate += "  SELECT 'Die Aktion „' + COALESCE(Aktion.Bezeichnung, '[leer]') + '“ ist deaktiviert, wird aber in einem aktiven Coupon referenziert.'" + "\r\n";
      def.CommandCreate += "  FROM" + "\r\n";
      def.CommandCreate += "  Aktion" + "\r\n";
      def.CommandCreate += "  WHERE Aktion.AktionNr = @AktionNr" + "\r\n";
      def.CommandCreate += "    AND (ExportStatus = @ExportStatus_Deaktiviert OR ExportStatus = @ExportStatus_ZuDeaktivieren)" + "\r\n";
      // A coupon counts as active here when its status is neither Deaktiviert nor ZuDeaktivieren.
      def.CommandCreate += "    AND EXISTS(SELECT * FROM Coupon WHERE NOT (ExportStatus = @ExportStatus_Deaktiviert OR ExportStatus = @ExportStatus_ZuDeaktivieren) AND Coupon.Aktion = Aktion.AktionNr)" + "\r\n";
      def.CommandCreate += "  " + "\r\n";

      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDoExportChecksAktion')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spDoExportChecksAktion" + "\r\n";

      lstProcs.Add(def);
      #endregion





      #region spGetNext_Position_JournalNummer
      def = new DBDefinition();
      def.Name = "spGetNext_Position_JournalNummer";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE PROCEDURE spGetNext_Position_JournalNummer" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      // Proposes the next journal number as the highest one plus 1, or 1 for an empty table.
      // Nothing is reserved; the number counts as used only once a Position row holds it.
      def.CommandCreate += "  SELECT Coalesce(Max(JournalNummer), 0) + 1 as Nummer FROM Position" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetNext_Position_JournalNummer')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spGetNext_Position_JournalNummer" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spGetNext_Beleg_BelegNummer
      def = new DBDefinition();
      def.Name = "spGetNext_Beleg_BelegNummer";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE PROCEDURE spGetNext_Beleg_BelegNummer" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      // Same rule for BelegNummer: highest value plus 1, or 1 when Beleg is empty, with nothing
      // reserved.
      def.CommandCreate += "  SELECT Coalesce(Max(BelegNummer), 0) + 1 as Nummer FROM Beleg" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetNext_Beleg_BelegNummer')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spGetNext_Beleg_BelegNummer" + "\r\n";

      lstProcs.Add(def);
      #endregion






      #region Abrechnung

      #region spGetLetzteAbrechnungProCoupon
      def = new DBDefinition();
      def.Name = "spGetLetzteAbrechnungProCoupon";
      def.CommandCreate = "";
      // Lists, per coupon, its latest billing date and the Beleg with the highest BelegNr among
      // its non-cancelled bookings. The WHERE on Position and Beleg columns rejects the NULL rows
      // of the left joins, so coupons without such a booking do not appear. MAX(DatumBis) and
      // MAX(BelegNr) are computed independently and can come from different bookings.
      def.CommandCreate += "CREATE PROCEDURE spGetLetzteAbrechnungProCoupon" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      def.CommandCreate += "  SELECT x.CouponNr, x.Bezeichnung, " + "\r\n";
      def.CommandCreate += "         Beleg.BelegNr, AbgerechnetBis, Beleg.BelegNummer" + "\r\n";
      def.CommandCreate += "  FROM" + "\r\n";
      def.CommandCreate += "  (" + "\r\n";
      def.CommandCreate += "    SELECT Coupon.CouponNr," + "\r\n";
      def.CommandCreate += "           Coupon.Bezeichnung," + "\r\n";
      def.CommandCreate += "           MAX(DatumBis) as AbgerechnetBis,      " + "\r\n";
      def.CommandCreate += "           MAX(Position.BelegNr) as MaxBelegNr" + "\r\n";
      def.CommandCreate += "      FROM Coupon" + "\r\n";
      def.CommandCreate += "      LEFT JOIN Position ON Position.CouponNr = Coupon.CouponNr" + "\r\n";
      def.CommandCreate += "      LEFT JOIN Beleg ON Beleg.BelegNr = Position.BelegNr" + "\r\n";
      def.CommandCreate += "      WHERE Position.Storniert = 0" + "\r\n";
      def.CommandCreate += "        AND Beleg.Storniert = 0" + "\r\n";
      def.CommandCreate += "    GROUP BY Coupon.CouponNr, Coupon.Bezeichnung" + "\r\n";
      // The outer join fetches the BelegNummer of the Beleg chosen by the highest BelegNr.
      def.CommandCreate += "  ) x LEFT JOIN Beleg ON Beleg.BelegNr = x.MaxBelegNr" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLetzteAbrechnungProCoupon')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spGetLetzteAbrechnungProCoupon" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spGetCouponAbrechnungen
      def = new DBDefinition();
      def.Name = "spGetCouponAbrechnungen";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE PROCEDURE spGetCouponAbrechnungen" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      // Returns one row per non-cancelled booking: coupon number and Beleg number only. As above,
      // coupons without such bookings are absent, and a coupon booked twice on one Beleg appears
      // twice.
      def.CommandCreate += "  SELECT Coupon.CouponNr,\r\n";
      def.CommandCreate += "         --Coupon.Bezeichnung,\r\n";
      def.CommandCreate += "         Position.BelegNr\r\n";
      def.CommandCreate += "    FROM Coupon\r\n";
      def.CommandCreate += "    LEFT JOIN Position ON Position.CouponNr = Coupon.CouponNr\r\n";
      def.CommandCreate += "    LEFT JOIN Beleg ON Beleg.BelegNr = Position.BelegNr\r\n";
      def.CommandCreate += "    WHERE Position.Storniert = 0\r\n";
      def.CommandCreate += "      AND Beleg.Storniert = 0\r\n";

      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetCouponAbrechnungen')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spGetCouponAbrechnungen" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #endregion





      #region spWawiSynced
      def = new DBDefinition();
      def.Name = "spWawiSynced";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE PROCEDURE spWawiSynced" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      // Appends the current MX value of vwCouponVersion to CouponSyncLog. spWawiNeedSync compares
      // the newest logged value with the view to tell whether anything changed since.
      def.CommandCreate += "  INSERT INTO CouponSyncLog(SyncedAtVersion)" + "\r\n";
      def.CommandCreate += "  SELECT MX From vwCouponVersion" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spWawiSynced')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spWawiSynced" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spWawiNeedSync
      def = new DBDefinition();
      def.Name = "spWawiNeedSync";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE PROCEDURE spWawiNeedSync" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      // Answers 0 only when a sync has been logged, Parameter has WawiTyp 10 or 30, and the last
      // logged version equals the view's current value. Every other case answers 1, including a
      // NULL on either side. Example: with no log the answer is 1; after spWawiSynced it is 0
      // until MX changes.
      def.CommandCreate += "  IF EXISTS(SELECT * FROM CouponSyncLog) AND\r\n";
      def.CommandCreate += "     EXISTS(SELECT * FROM Parameter WHERE WawiTyp = 10 OR WawiTyp = 30) AND -- derzeit sind nur DALTATRO und DALTATRO2 möglich\r\n";
      def.CommandCreate += "     (SELECT TOP 1 SyncedAtVersion FROM CouponSyncLog ORDER BY CouponSyncLogId DESC) = (SELECT MX From vwCouponVersion)\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT CAST(0 as INT) as NeedToSync" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "  ELSE" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT CAST(1 as INT) as NeedToSync" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spWawiNeedSync')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spWawiNeedSync" + "\r\n";

      lstProcs.Add(def);
      #endregion





      #region DALTATRO-WAWI

      #region spArtikelStammNeeded
      def = new DBDefinition();
      def.Name = "spArtikelStammNeeded";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE PROCEDURE spArtikelStammNeeded" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";
      // Returns 1 when any Parameter row has ZentraleInstanz 1, otherwise 0. The value is cast to
      // int, so the caller reads a number rather than a bit.
      def.CommandCreate += "  IF EXISTS(SELECT * FROM Parameter P WHERE P.ZentraleInstanz = 1)" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT CAST(1 as INT) as ArtikelStammNeeded" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "  ELSE" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    SELECT CAST(0 as INT) as ArtikelStammNeeded" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spArtikelStammNeeded')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spArtikelStammNeeded" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #region spAfterAktionChange
      def = new DBDefinition();
      def.Name = "spAfterAktionChange";
      def.CommandCreate = "";
      // Copies the dates and the Abwickler of one action into all its coupons, and sets Flag 1 on
      // the coupons whose dates changed. Duplicate action names raise an error first. RAISERROR at
      // severity 16 does not stop the procedure, so the copy still runs unless the caller reacts
      // to the error.
      def.CommandCreate += "CREATE PROCEDURE spAfterAktionChange(@NewAktionNr int)" + "\r\n";
      def.CommandCreate += "AS" + "\r\n";
      def.CommandCreate += "BEGIN" + "\r\n";

      def.CommandCreate += "  IF (EXISTS(SELECT Bezeichnung, COUNT(*) as Cnt FROM Aktion GROUP BY Bezeichnung HAVING COUNT(*) > 1))" + "\r\n";
      def.CommandCreate += "  BEGIN" + "\r\n";
      def.CommandCreate += "    RAISERROR('Die Aktionsbezeichnungen müssen eindeutig sein. Bitte wählen Sie eine eindeutige Aktionsbezeichnung aus.', 16, 2)" + "\r\n";
      def.CommandCreate += "  END" + "\r\n";
      def.CommandCreate += "  " + "\r\n";

      // Flag is cleared on every coupon, not only those of this action. Afterwards Flag 1 marks
      // just the coupons whose dates this call changed.
      def.CommandCreate += "  UPDATE Coupon SET Flag = 0" + "\r\n";

      def.CommandCreate += "  --Coupondaten aktualisieren" + "\r\n";
      def.CommandCreate += "  UPDATE Coupon" + "\r\n";
      def.CommandCreate += "  SET Coupon.Von = x.Von,\r\n";
      def.CommandCreate += "      Coupon.Bis = x.Bis,\r\n";
      def.CommandCreate += "      Coupon.BisAbrechnung = x.BisAbrechnung,\r\n";
      def.CommandCreate += "      Coupon.BisKulanz = x.BisKulanz,\r\n";
      def.CommandCreate += "      Coupon.Abwickler = x.AbwicklerNr,\r\n";
      def.CommandCreate += "      Coupon.Flag = Changed" + "\r\n";

      def.CommandCreate += "  FROM" + "\r\n";
      def.CommandCreate += "  (" + "\r\n";
      def.CommandCreate += "    SELECT Coupon.CouponNr,\r\n";
      def.CommandCreate += "           Aktion.Von, Aktion.Bis, Aktion.BisAbrechnung, Aktion.BisKulanz, Aktion.AbwicklerNr,\r\n";
      // NULLs are replaced by one fixed placeholder date before the comparison, so NULL against
      // NULL counts as equal and NULL against a real date as a change. A changed Abwickler alone
      // leaves Flag at 0. Example: a coupon with Bis NULL, whose action has Bis set, gets the new
      // date and Flag 1.
      def.CommandCreate += "           cast(case when COALESCE(Coupon.Von, '1.1.1900') <> COALESCE(Aktion.Von, '1.1.1900') OR \r\n";
      def.CommandCreate += "                          COALESCE(Coupon.Bis, '1.1.1900') <> COALESCE(Aktion.Bis, '1.1.1900') OR \r\n";
      def.CommandCreate += "                          COALESCE(Coupon.BisAbrechnung, '1.1.1900') <> COALESCE(Aktion.BisAbrechnung, '1.1.1900') OR \r\n";
      def.CommandCreate += "                          COALESCE(Coupon.BisKulanz, '1.1.1900') <> COALESCE(Aktion.BisKulanz, '1.1.1900')\r\n";
      def.CommandCreate += "                          then 1 else 0 end as bit) as Changed\r\n";
      def.CommandCreate += "    FROM Coupon INNER JOIN Aktion ON Coupon.Aktion = Aktion.AktionNr " + "\r\n";
      def.CommandCreate += "    WHERE Aktion = @NewAktionNr\r\n";
      def.CommandCreate += "  ) x" + "\r\n";
      def.CommandCreate += "  WHERE Coupon.CouponNr = x.CouponNr" + "\r\n";

      def.CommandCreate += "END" + "\r\n";

      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spAfterAktionChange')" + "\r\n";
      def.CommandDrop += "  DROP PROCEDURE spAfterAktionChange" + "\r\n";

      lstProcs.Add(def);
      #endregion

      #endregion
    }
  }
}
