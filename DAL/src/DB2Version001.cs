
/*
 * Builds the DB2 schema definitions for version 1 of the coupon tables in the PROKAS schema, as
 * DBDefinition entries placed on lists inherited from DBVersionBase. InitUpgrade queues the
 * version table, a delete and an insert that leave it holding version 1, and a drop for that
 * table. Init queues five tables and one index. Nothing runs here: each entry only carries SQL
 * text in CommandCreate, CommandUpdate or CommandDrop, and the order of the Add calls sets the
 * order of the entries in each list.
 */
namespace DAL
{
	public class DB2Version001 : DBVersionBase, IDBVersionInit
	{
		public void InitUpgrade()
		{
			DBDefinition DBEinheit = null;

			// TABELLEN
			DBEinheit = new DBDefinition();
			// The Name is the plain "DBVersion", while Init names its entries with the
			// schema-qualified table name.
			DBEinheit.Name = "DBVersion";
			DBEinheit.CommandCreate = "";
			// The pieces concatenate to CREATE TABLE, CRLF, then "(    Versionsnummer INT NOT
			// NULL)" and CRLF, so the column definition must stay between the appended
			// parentheses.
			DBEinheit.CommandCreate += "CREATE TABLE PROKAS.Coup_DBVersion\r\n";
			DBEinheit.CommandCreate += "(";
			DBEinheit.CommandCreate += @"    Versionsnummer INT NOT NULL";
			DBEinheit.CommandCreate += ")\r\n";
			this.lstCreates.Add(DBEinheit);

			DBEinheit = new DBDefinition();
			// The DELETE is queued before the INSERT so that, run in list order, the table ends
			// with one row holding 1 rather than gaining a row per upgrade.
			DBEinheit.CommandUpdate = "";
			DBEinheit.CommandUpdate += "DELETE FROM PROKAS.Coup_DBVersion\r\n";
			this.lstCreates.Add(DBEinheit);

			DBEinheit = new DBDefinition();
			DBEinheit.CommandUpdate = "";
			DBEinheit.CommandUpdate += "INSERT INTO PROKAS.Coup_DBVersion(VersionsNummer) VALUES(1)\r\n";
			this.lstCreates.Add(DBEinheit);
		
			DBEinheit = new DBDefinition();
			// Only the version table gets a drop entry; Init queues none for its tables.
			DBEinheit.CommandDrop = "DROP TABLE PROKAS.Coup_DBVersion";
			this.lstDropTable.Add(DBEinheit);
		}

		public void Init()
		{
			DBDefinition DBEinheit = null;

			// TABELLEN
			DBEinheit = new DBDefinition();
			DBEinheit.Name = "PROKAS.Coup_CouponingAktiv";
			DBEinheit.CommandCreate = "";
			DBEinheit.CommandCreate += "CREATE TABLE PROKAS.Coup_CouponingAktiv\r\n" +
				"(\r\n" +
				"  CouponingAktiv char(1) NOT NULL\r\n" +
				") \r\n";
			this.lstCreates.Add(DBEinheit);

			DBEinheit = new DBDefinition();
			DBEinheit.Name = "PROKAS.Coup_Coupon";
			DBEinheit.CommandCreate = "";
			// DB2 generates CouponNr itself through GENERATED ALWAYS AS IDENTITY, so inserts must
			// leave that column out. DatendienstGuid is unique, and varchar(36) fits a GUID in
			// hyphenated text form, 32 hex digits plus 4 hyphens. decimal(10,2) holds up to 8
			// integer digits, e.g. 99999999.99, and the decimal(5,2) tax rates reach 999.99.
			DBEinheit.CommandCreate += "CREATE TABLE PROKAS.Coup_Coupon\r\n" +
				"(\r\n" +
				"  CouponNr INTEGER PRIMARY KEY GENERATED ALWAYS AS IDENTITY NOT NULL,\r\n" +
				"  DatendienstGuid varchar(36) NOT NULL UNIQUE,\r\n" +
				"  PZN varchar(8),\r\n" +
				"  Bezeichnung varchar(250),\r\n" +
				"  Bemerkung varchar(250),\r\n" +
				"  Beschreibung varchar(1000),\r\n" +
				"  Mindestabgabe int,\r\n" +
				"  Preisreduktion decimal(10,2),\r\n" +
				"  CouponRefund decimal(10,2),\r\n" +
				"  ArtikelBezeichnung varchar(250),\r\n" +
				"  ArtikelAVP decimal(10,2),\r\n" +
				"  BeigabePZN varchar(8),\r\n" +
				"  BeigabeBezeichnung varchar(250),\r\n" +
				"  BeigabeWert decimal(10,2),\r\n" +
				"  BeigabeRefund decimal(10,2),\r\n" +
				"  BeigabeAVP decimal(10,2),\r\n" +
				"  BeigabeMwSt decimal(5,2),\r\n" +
				"  BonusPZN varchar(8),\r\n" +
				"  BonusBezeichnung varchar(250),\r\n" +
				"  BonusPreis decimal(10,2),\r\n" +
				"  BonusWert decimal(10,2),\r\n" +
				"  BonusRefund decimal(10,2),\r\n" +
				"  BonusAVP DECIMAL(10,2),\r\n" +
				"  Initiator varchar(250),\r\n" +
				"  Abwickler varchar(250),\r\n" +
				"  Von date NOT NULL,\r\n" +
				"  Bis date NOT NULL,\r\n" +
				"  BisKulanz date,\r\n" +
				"  BisAbrechnung date NOT NULL,\r\n" +
				"  MWSt decimal(5,2) NOT NULL,\r\n" +
				"  ProduktausloesungApo CHAR(1) NOT NULL,\r\n" +
				"  IstAktivApo CHAR(1) NOT NULL,\r\n" +
				"  IstDeaktiviertDD CHAR(1) NOT NULL,\r\n" +
				"  ExportStatus INT NOT NULL,\r\n" +
				"  ExportZaehler INT NOT NULL\r\n" +
				")\r\n";
			this.lstCreates.Add(DBEinheit);

			DBEinheit = new DBDefinition();
			DBEinheit.Name = "PROKAS.Coup_CouponInhalt";
			DBEinheit.CommandCreate = "";
			// Rows tie to their coupon through CouponDatendienstGuid, holding the coupon's
			// DatendienstGuid. The REFERENCES clause sits behind the SQL line comment, so the
			// database enforces no foreign key.
			DBEinheit.CommandCreate += "CREATE TABLE PROKAS.Coup_CouponInhalt\r\n" +
				"(\r\n" +
				"  CouponInhaltNr INTEGER PRIMARY KEY GENERATED ALWAYS AS IDENTITY NOT NULL,\r\n" +
				"  DatendienstGuid varchar(36) NOT NULL UNIQUE,\r\n" +
				"  CouponDatendienstGuid varchar(36) NOT NULL, -- REFERENCES daltatro.Coup_Coupon(DatendienstGuid),\r\n" +
				"  PZN varchar(8),\r\n" +
				"  Bezeichnung varchar(250),\r\n" +
				"  AVP decimal(10,2)\r\n" +
				")\r\n";
			this.lstCreates.Add(DBEinheit);

			DBEinheit = new DBDefinition();
			DBEinheit.Name = "PROKAS.Coup_CouponCode";
			DBEinheit.CommandCreate = "";
			// Linked to the coupon by GUID in the same way as CouponInhalt, with no enforced
			// foreign key.
			DBEinheit.CommandCreate += "CREATE TABLE PROKAS.Coup_CouponCode\r\n" +
				"(\r\n" +
				"  CouponCodeNr INTEGER PRIMARY KEY GENERATED ALWAYS AS IDENTITY NOT NULL,\r\n" +
				"  DatendienstGuid varchar(36) NOT NULL UNIQUE,\r\n" +
				"  CouponDatendienstGuid varchar(36) NOT NULL, -- REFERENCES daltatro.Coup_Coupon(DatendienstGuid),\r\n" +
				"  Code varchar(50),\r\n" +
				"  Bemerkung varchar(50)\r\n" +
				")\r\n";
			this.lstCreates.Add(DBEinheit);

			DBEinheit = new DBDefinition();
			DBEinheit.Name = "PROKAS.Coup_CouponPZN";
			DBEinheit.CommandCreate = "";
			// Unlike the two tables above, CouponPZN links to its coupon by the integer CouponNr,
			// not by the GUID.
			DBEinheit.CommandCreate += "CREATE TABLE PROKAS.Coup_CouponPZN\r\n" +
				"(\r\n" +
				"  CouponPZNNr INTEGER PRIMARY KEY GENERATED ALWAYS AS IDENTITY NOT NULL,\r\n" +
				"  CouponNr int NOT NULL,\r\n" +
				"  PZN varchar(8) NOT NULL,\r\n" +
				"  Art varchar(3) NOT NULL\r\n" +
				")\r\n";
			this.lstCreates.Add(DBEinheit);

			DBEinheit = new DBDefinition();
			DBEinheit.CommandCreate = "";
			// Queued after its table, since CREATE INDEX needs the table to exist. The leading PZN
			// column serves lookups by PZN, and Art and CouponNr follow so such a lookup can be
			// answered from the index alone.
			DBEinheit.CommandCreate += "CREATE INDEX indCoup_CouponPZN_PZN ON PROKAS.Coup_CouponPZN\r\n" +
				"(\r\n" +
				"    PZN,\r\n" +
				"    Art,\r\n" +
				"    CouponNr\r\n" +
				")\r\n";
			this.lstCreates.Add(DBEinheit);
		}
	}
}
