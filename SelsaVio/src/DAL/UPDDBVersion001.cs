/*
 * Describes schema version 1 as SQL text. InitTables and InitProcs build DBDefinition objects and
 * append them to lstCreates and lstProcs, which come from DBVersionBase, and the other three
 * methods add nothing. FileStore keeps binary data under a FileId string, and the three procedures
 * insert, read and delete by that id. Nothing here executes the SQL.
 */
using System.Data.SqlClient;

namespace SelsaVio.DAL
{
  public class UPDDBVersion001 : DBVersionBase, IDBVersionInit
  {
    public void InitTables()
    {
      // The one local o gets a fresh DBDefinition before each entry, so every object added to a
      // list is separate.
      DBDefinition o = null;

      o = new DBDefinition();
      o.Name = "DBVersion";
      o.CommandCreate = "";
      o.CommandCreate += "CREATE TABLE DBVersion\r\n";   
      o.CommandCreate += "(\r\n";
      o.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
      o.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
      o.CommandCreate += ")\r\n";
      lstCreates.Add(o);

      // This entry and the next set only CommandUpdate and no Name. Run in list order, they empty
      // DBVersion and then insert one row, so the table ends with a single version value.
      o = new DBDefinition();
      o.CommandUpdate = "";
      o.CommandUpdate += "DELETE FROM DBVersion\r\n";   
      lstCreates.Add(o);

      o = new DBDefinition();
      o.CommandUpdate = "";
      // The integer 1 goes into the VARCHAR Versionsnummer column, which SQL Server converts and
      // stores as the text '1'.
      o.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES(1)\r\n";   
      lstCreates.Add(o);


      //
      // FileStore
      //
      o = new DBDefinition();
      o.Name = "FileStore";
      o.CommandCreate = "";
      o.CommandCreate += "CREATE TABLE FileStore\r\n";
      o.CommandCreate += "(\r\n";
      o.CommandCreate += "  FileStoreId int PRIMARY KEY IDENTITY(1,1), \r\n";
      o.CommandCreate += "  FileCreateDate datetime NOT NULL, \r\n";
      o.CommandCreate += "  Beschreibung nvarchar(50), \r\n";
      o.CommandCreate += "  Node nvarchar(25), \r\n";
      o.CommandCreate += "  FileId nvarchar(50), \r\n";
      o.CommandCreate += "  Data varbinary(max), \r\n";
      o.CommandCreate += "  CanPick bit \r\n";
      o.CommandCreate += ")\r\n";
      lstCreates.Add(o);
    }

    public void InitProcs()
    {
      DBDefinition o = null;

      //
      // spFileStore_AddFile
      //
      o = new DBDefinition();
      o.Name = "spFileStore_AddFile";
      o.CommandCreate = "";
      // FileCreateDate is NOT NULL and has no default, so the procedure fills it with getdate(),
      // the server's current time. It also sets CanPick to 1 on every new row, which leaves the
      // caller to pass only four values.
      o.CommandCreate += "CREATE PROCEDURE spFileStore_AddFile(@Beschreibung nvarchar(50), @Node nvarchar(25), @FileId nvarchar(50), @Data varbinary(max))\r\n";
      o.CommandCreate += "AS\r\n";
      o.CommandCreate += "BEGIN\r\n";
      o.CommandCreate += "  INSERT INTO FileStore(Beschreibung, Node, FileId, Data, CanPick, FileCreateDate)\r\n";
      o.CommandCreate += "    SELECT @Beschreibung, @Node, @FileId, @Data, 1, getdate()\r\n";
      o.CommandCreate += "END\r\n";
      o.CommandDrop = "";
      // The sys.procedures check lets this drop text run when the procedure is absent, where a
      // bare DROP PROCEDURE would raise an error.
      o.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spFileStore_AddFile')\r\n";
      o.CommandDrop += "  DROP PROCEDURE spFileStore_AddFile\r\n";
      lstProcs.Add(o);

      //
      // spFileStore_GetFile
      //
      o = new DBDefinition();
      o.Name = "spFileStore_GetFile";
      o.CommandCreate = "";
      o.CommandCreate += "CREATE PROCEDURE spFileStore_GetFile(@FileId nvarchar(50))\r\n";
      o.CommandCreate += "AS\r\n";
      o.CommandCreate += "BEGIN\r\n";
      // FileId has no unique constraint, so an id stored twice returns both rows here, and the
      // delete procedure below removes all matches.
      o.CommandCreate += "  SELECT * FROM FileStore WHERE FileId = @FileId\r\n";
      o.CommandCreate += "END\r\n";
      o.CommandDrop = "";
      o.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spFileStore_GetFile')\r\n";
      o.CommandDrop += "  DROP PROCEDURE spFileStore_GetFile\r\n";
      lstProcs.Add(o);

      //
      // spFileStore_DeleteFile
      //
      o = new DBDefinition();
      o.Name = "spFileStore_DeleteFile";
      o.CommandCreate = "";
      o.CommandCreate += "CREATE PROCEDURE spFileStore_DeleteFile(@FileId nvarchar(50))\r\n";
      o.CommandCreate += "AS\r\n";
      o.CommandCreate += "BEGIN\r\n";
      o.CommandCreate += "  DELETE FROM FileStore WHERE FileId = @FileId\r\n";
      o.CommandCreate += "END\r\n";
      o.CommandDrop = "";
      o.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spFileStore_DeleteFile')\r\n";
      o.CommandDrop += "  DROP PROCEDURE spFileStore_DeleteFile\r\n";
      lstProcs.Add(o);
    }

    public void InitTriggers()
    {
    }

    public void InitUpgrade()
    {
    }

    public void InitViews()
    {
    }
  }
}
