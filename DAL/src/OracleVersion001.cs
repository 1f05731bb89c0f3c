
/*
 * Queues Oracle DDL for coupon schema version 1 as DBDefinition entries on lists inherited from
 * DBVersionBase, running nothing itself. InitUpgrade puts the version table in lstCreates and its
 * drop in lstDropTable, and puts the delete and insert that reset the stored version to 1 in
 * lstPostUpgrade. Init puts five tables and an index in lstCreates, one sequence per table with a
 * numeric key in lstCreateSequence, and one BEFORE INSERT trigger per such table in
 * lstCreateTrigger. Each trigger names both its table and its sequence, so it can only be created
 * once both exist.
 */
namespace DAL
{
	/// <summary>
	/// Schema version 1 for the daltatro schema, with the same tables as the DB2 variant; keys are
	/// filled by sequences and BEFORE INSERT triggers, not identity columns.
	/// </summary>
	public class OracleVersion001 : DBVersionBase, IDBVersionInit
	{
		public void InitUpgrade()
		{
			DBDefinition DBEinheit = null;

			// TABELLEN
			DBEinheit = new DBDefinition();
			DBEinheit.Name = "DBVersion";
			DBEinheit.CommandCreate = "";
			DBEinheit.CommandCreate += "CREATE TABLE daltatro.Coup_DBVersion\r\n";
			DBEinheit.CommandCreate += "(";
			DBEinheit.CommandCreate += @"    Versionsnummer INT NOT NULL";
			DBEinheit.CommandCreate += ")\r\n";
			this.lstCreates.Add(DBEinheit);

			DBEinheit = new DBDefinition();
			// The DELETE is queued before the INSERT so that, run in list order, the version table
			// ends with one row holding 1.
			DBEinheit.CommandUpdate = "";
			DBEinheit.CommandUpdate += "DELETE FROM daltatro.Coup_DBVersion\r\n";
			this.lstPostUpgrade.Add(DBEinheit);

			DBEinheit = new DBDefinition();
			DBEinheit.CommandUpdate = "";
			DBEinheit.CommandUpdate += "INSERT INTO daltatro.Coup_DBVersion(VersionsNummer) VALUES(1)\r\n";
			this.lstPostUpgrade.Add(DBEinheit);

			DBEinheit = new DBDefinition();
			// Only the version table gets a drop entry; Init queues none for its tables.
			DBEinheit.CommandDrop = "DROP TABLE daltatro.Coup_DBVersion";
			this.lstDropTable.Add(DBEinheit);
		}

		public void Init()
		{
			DBDefinition DBEinheit = null;

            // Tabellen Ablage
			DBEinheit = new DBDefinition();
			DBEinheit.Name = "daltatro.Coup_CouponingAktiv";
			DBEinheit.CommandCreate = "";
			// CouponingAktiv has no key column, so it gets no sequence or trigger below.
			DBEinheit.CommandCreate += "CREATE TABLE daltatro.Coup_CouponingAktiv\r\n" +
				"(\r\n" +
				"  CouponingAktiv char(1) NOT NULL\r\n" +
				");\r\n";
			this.lstCreates.Add(DBEinheit);

			DBEinheit = new DBDefinition();
			DBEinheit.Name = "daltatro.Coup_Coupon";
			DBEinheit.CommandCreate = "";
			// CouponNr is a plain INTEGER PRIMARY KEY, because the identity clause sits behind the
			// SQL line comment. Its value comes from the Coup_Coupon_bef_INSERT trigger and
			// Coup_Coupon_ID_seq created below. The column list otherwise matches the DB2 table,
			// and the unique DatendienstGuid varchar(36) fits a hyphenated GUID string.
			DBEinheit.CommandCreate += "CREATE TABLE daltatro.Coup_Coupon\r\n" +
				"(\r\n" +
				"  CouponNr INTEGER PRIMARY KEY, -- GENERATED ALWAYS AS IDENTITY NOT NULL,\r\n" +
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
				");\r\n";

			this.lstCreates.Add(DBEinheit);
			
			DBEinheit = new DBDefinition();
			DBEinheit.Name = "daltatro.Coup_CouponInhalt";
			DBEinheit.CommandCreate = "";
			// CouponInhaltNr is filled by the Coup_CouponInhalt_bef_INS trigger from
			// Coup_CouponInhalt_ID_seq. The link to the coupon is by GUID only, since the
			// REFERENCES clause is commented out.
			DBEinheit.CommandCreate += "CREATE TABLE daltatro.Coup_CouponInhalt\r\n" +
				"(\r\n" +
				"  CouponInhaltNr INTEGER PRIMARY KEY, --GENERATED ALWAYS AS IDENTITY NOT NULL,\r\n" +
				"  DatendienstGuid varchar(36) NOT NULL UNIQUE,\r\n" +
				"  CouponDatendienstGuid varchar(36) NOT NULL, -- REFERENCES daltatro.Coup_Coupon(DatendienstGuid),\r\n" +
				"  PZN varchar(8),\r\n" +
				"  Bezeichnung varchar(250),\r\n" +
				"  AVP decimal(10,2)\r\n" +
				");\r\n";
			this.lstCreates.Add(DBEinheit);

			DBEinheit = new DBDefinition();
			DBEinheit.Name = "daltatro.Coup_CouponCode";
			DBEinheit.CommandCreate = "";
			// CouponCodeNr is filled by Coup_CouponCode_bef_INSERT from Coup_CouponCode_ID_seq,
			// and the coupon link is by GUID without a foreign key.
			DBEinheit.CommandCreate += "CREATE TABLE daltatro.Coup_CouponCode\r\n" +
				"(\r\n" +
				"  CouponCodeNr INTEGER PRIMARY KEY, -- GENERATED ALWAYS AS IDENTITY NOT NULL,\r\n" +
				"  DatendienstGuid varchar(36) NOT NULL UNIQUE,\r\n" +
				"  CouponDatendienstGuid varchar(36) NOT NULL, -- REFERENCES daltatro.Coup_Coupon(DatendienstGuid),\r\n" +
				"  Code varchar(50),\r\n" +
				"  Bemerkung varchar(50)\r\n" +
				");\r\n";
			this.lstCreates.Add(DBEinheit);

			DBEinheit = new DBDefinition();
			DBEinheit.Name = "daltatro.Coup_CouponPZN";
			DBEinheit.CommandCreate = "";
			// CouponPZN links by CouponNr, the trigger-generated key of Coup_Coupon, while its own
			// CouponPZNNr comes from Coup_CouponPZN_ID_seq.
			DBEinheit.CommandCreate += "CREATE TABLE daltatro.Coup_CouponPZN\r\n" +
				"(\r\n" +
				"  CouponPZNNr INTEGER PRIMARY KEY, --GENERATED ALWAYS AS IDENTITY NOT NULL,\r\n" +
				"  CouponNr int NOT NULL,\r\n" +
				"  PZN varchar(8) NOT NULL,\r\n" +
				"  Art varchar(3) NOT NULL\r\n" +
				");\r\n";
			this.lstCreates.Add(DBEinheit);

			DBEinheit = new DBDefinition();
			DBEinheit.CommandCreate = "";
			// Queued after its table so the table exists first. PZN leads so lookups by PZN can
			// use the index, with Art and CouponNr included alongside.
			DBEinheit.CommandCreate += "CREATE INDEX indCoup_CouponPZN_PZN ON daltatro.Coup_CouponPZN\r\n" +
				"(\r\n" +
				"    PZN,\r\n" +
				"    Art,\r\n" +
				"    CouponNr\r\n" +
				");\r\n";
			this.lstCreates.Add(DBEinheit);

            // SEQUENCEN

			DBEinheit = new DBDefinition();
			DBEinheit.CommandCreate = "";
			// No START WITH or INCREMENT BY clause is given, so the Oracle defaults apply: the
			// first NEXTVAL returns 1 and each later call adds 1.
			DBEinheit.CommandCreate += "CREATE SEQUENCE DALTATRO.Coup_Coupon_ID_seq;\r\n";
			this.lstCreateSequence.Add(DBEinheit);

			DBEinheit = new DBDefinition();
			DBEinheit.CommandCreate = "";
			DBEinheit.CommandCreate += "CREATE SEQUENCE DALTATRO.Coup_CouponPZN_ID_seq;\r\n";
			this.lstCreateSequence.Add(DBEinheit);

			DBEinheit = new DBDefinition();
			DBEinheit.CommandCreate = "";
			DBEinheit.CommandCreate += "CREATE SEQUENCE DALTATRO.Coup_CouponInhalt_ID_seq;\r\n";
			this.lstCreateSequence.Add(DBEinheit);

			DBEinheit = new DBDefinition();
			DBEinheit.CommandCreate = "";
			DBEinheit.CommandCreate += "CREATE SEQUENCE DALTATRO.Coup_CouponCode_ID_seq;\r\n";
			this.lstCreateSequence.Add(DBEinheit);

            // TRIGGER

			DBEinheit = new DBDefinition();
			DBEinheit.CommandCreate = "";
			// For every inserted row the trigger reads the next sequence value from dual into
			// :new.CouponNr and overwrites any value the INSERT supplied. An INSERT that omits
			// CouponNr therefore still meets the primary key's NOT NULL rule; the first insert
			// gets 1, the second 2.
			DBEinheit.CommandCreate += "CREATE TRIGGER DALTATRO.Coup_Coupon_bef_INSERT\r\n" +
				"BEFORE INSERT ON DALTATRO.Coup_Coupon\r\n" +
				"FOR EACH ROW\r\n" +
				"BEGIN\r\n" +
				"\tSELECT DALTATRO.Coup_Coupon_ID_seq.NEXTVAL\r\n" +
				"\tINTO   :new.CouponNr\r\n" +
				"\tFROM   dual;\r\n" +
				"END;\r\n";
			this.lstCreateTrigger.Add(DBEinheit);

			DBEinheit = new DBDefinition();
			DBEinheit.CommandCreate = "";
			// Same pattern for CouponInhalt, though this trigger's name ends in _bef_INS where the
			// other three end in _bef_INSERT.
			DBEinheit.CommandCreate += "CREATE TRIGGER DALTATRO.Coup_CouponInhalt_bef_INS\r\n" +
				"BEFORE INSERT ON DALTATRO.Coup_CouponInhalt\r\n" +
				"FOR EACH ROW\r\n" +
				"BEGIN\r\n" +
				"\tSELECT DALTATRO.Coup_CouponInhalt_ID_seq.NEXTVAL\r\n" +
				"\tINTO   :new.CouponInhaltNr\r\n" +
				"\tFROM   dual;\r\n" +
				"END;\r\n";
			this.lstCreateTrigger.Add(DBEinheit);

			DBEinheit = new DBDefinition();
			DBEinheit.CommandCreate = "";
			// Fills CouponCodeNr from its own sequence, so CouponCode keys count independently of
			// Coupon keys.
			DBEinheit.CommandCreate += "CREATE TRIGGER DALTATRO.Coup_CouponCode_bef_INSERT\r\n" +
				"BEFORE INSERT ON DALTATRO.Coup_CouponCode\r\n" +
				"FOR EACH ROW\r\n" +
				"BEGIN\r\n" +
				"\tSELECT DALTATRO.Coup_CouponCode_ID_seq.NEXTVAL\r\n" +
				"\tINTO   :new.CouponCodeNr\r\n" +
				"\tFROM   dual;\r\n" +
				"END;\r\n";
			this.lstCreateTrigger.Add(DBEinheit);

			DBEinheit = new DBDefinition();
			DBEinheit.CommandCreate = "";
			// Fills CouponPZNNr the same way. CouponNr in these rows is not generated here and
			// must be supplied by the insert.
			DBEinheit.CommandCreate += "CREATE TRIGGER DALTATRO.Coup_CouponPZN_bef_INSERT\r\n" +
				"BEFORE INSERT ON DALTATRO.Coup_CouponPZN\r\n" +
				"FOR EACH ROW\r\n" +
				"BEGIN\r\n" +
				"\tSELECT DALTATRO.Coup_CouponPZN_ID_seq.NEXTVAL\r\n" +
				"\tINTO   :new.CouponPZNNr\r\n" +
				"\tFROM   dual;\r\n" +
				"END;\r\n";
			this.lstCreateTrigger.Add(DBEinheit);

		}

	}
}
