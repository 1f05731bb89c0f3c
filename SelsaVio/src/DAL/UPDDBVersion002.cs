/*
 * Describes schema version 2 as SQL text appended to lists from DBVersionBase. InitTables and
 * InitProcs fill lstCreates and lstProcs with definitions that use nvarchar(100) for FileId.
 * InitUpgrade fills lstUpgrade with steps that rebuild FileId on an existing FileStore table, and
 * it adds a version-number update to lstPostUpgrade. The upgrade steps depend on list order,
 * because each one uses a column that an earlier step created or filled. No SQL is executed here.
 */
using System.Data.SqlClient;

namespace SelsaVio.DAL
{
  public class UPDDBVersion002 : DBVersionBase, IDBVersionInit
  {
    public void InitTables()
    {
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

      // Run in list order, this DELETE and the INSERT below leave DBVersion holding only the value
      // 2.
      o = new DBDefinition();
      o.CommandUpdate = "";
      o.CommandUpdate += "DELETE FROM DBVersion\r\n";   
      lstCreates.Add(o);

      o = new DBDefinition();
      o.CommandUpdate = "";
      o.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES(2)\r\n";   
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
      o.CommandCreate += "  FileId nvarchar(100), \r\n";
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
      o.CommandCreate += "CREATE PROCEDURE spFileStore_AddFile(@Beschreibung nvarchar(50), @Node nvarchar(25), @FileId nvarchar(100), @Data varbinary(max))\r\n";
      o.CommandCreate += "AS\r\n";
      o.CommandCreate += "BEGIN\r\n";
      o.CommandCreate += "  INSERT INTO FileStore(Beschreibung, Node, FileId, Data, CanPick, FileCreateDate)\r\n";
      // getdate() supplies the NOT NULL FileCreateDate, and every new row starts with CanPick set
      // to 1.
      o.CommandCreate += "    SELECT @Beschreibung, @Node, @FileId, @Data, 1, getdate()\r\n";
      o.CommandCreate += "END\r\n";
      o.CommandDrop = "";
      o.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spFileStore_AddFile')\r\n";
      o.CommandDrop += "  DROP PROCEDURE spFileStore_AddFile\r\n";
      lstProcs.Add(o);

      //
      // spFileStore_GetFile
      //
      o = new DBDefinition();
      o.Name = "spFileStore_GetFile";
      o.CommandCreate = "";
      // The parameter is as wide as the nvarchar(100) column, so ids of up to 100 characters are
      // compared without being cut short.
      o.CommandCreate += "CREATE PROCEDURE spFileStore_GetFile(@FileId nvarchar(100))\r\n";
      o.CommandCreate += "AS\r\n";
      o.CommandCreate += "BEGIN\r\n";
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
      o.CommandCreate += "CREATE PROCEDURE spFileStore_DeleteFile(@FileId nvarchar(100))\r\n";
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
      DBDefinition o = null;

      // These six steps rebuild FileId as nvarchar(100) through a temporary FileId2 column. They
      // copy FileId into FileId2, drop FileId, add it back at the new width, copy FileId2 into it
      // and then drop FileId2. For example, a row whose id is 'a1' holds that value only in
      // FileId2 between the drop and the re-add, and it ends up as 'a1' again.
      o = new DBDefinition();
      o.Name = "FileId2";
      o.CommandCreate = "";
      o.CommandCreate += "ALTER TABLE FileStore ADD FileId2 nvarchar(50)"; 
      lstUpgrade.Add(o);

      o = new DBDefinition();
      o.Name = "FileId3";
      o.CommandCreate = "";
      o.CommandCreate += "UPDATE FileStore SET FileId2 = FileId"; 
      lstUpgrade.Add(o);

      o = new DBDefinition();
      o.Name = "FileId4";
      o.CommandCreate = "";
      // This drop loses no ids only because the step before it already copied them into FileId2.
      // Swapping the two steps would discard every stored id.
      o.CommandCreate += "ALTER TABLE FileStore DROP COLUMN FileId"; 
      lstUpgrade.Add(o);

      o = new DBDefinition();
      o.Name = "FileId5";
      o.CommandCreate = "";
      // ALTER TABLE ADD places the new FileId after all existing columns. On an upgraded table,
      // SELECT * in spFileStore_GetFile therefore returns FileId last, unlike a table built from
      // the CREATE TABLE text above.
      o.CommandCreate += "ALTER TABLE FileStore ADD FileId nvarchar(100)"; 
      lstUpgrade.Add(o);

      o = new DBDefinition();
      o.Name = "FileId6";
      o.CommandCreate = "";
      o.CommandCreate += "UPDATE FileStore SET FileId = FileId2"; 
      lstUpgrade.Add(o);

      o = new DBDefinition();
      o.Name = "FileId7";
      o.CommandCreate = "";
      o.CommandCreate += "ALTER TABLE FileStore DROP COLUMN FileId2"; 
      lstUpgrade.Add(o);


      o = new DBDefinition();
      o.Name = "DBVersion";
      o.CommandCreate = "";
      // The integer 2 is stored in the VARCHAR Versionsnummer column as the text '2', the same
      // value the create path inserts.
      o.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 2\r\n";   
      lstPostUpgrade.Add(o);
    }

    public void InitViews()
    {
    }
  }
}
