namespace SelsaVio.DAL
{
	/// <summary>
	/// Eine Datenbank-Definition: die Befehle eines Objekts, die UpgradeDB in der Reihenfolge
	/// Drop, Create, Alter, Index, Update ausführt; leere Befehle werden übersprungen.
	/// </summary>
	public class DBDefinition
	{
		public string Name { get; set; }
		public string CommandCreate { get; set; }
		public string CommandDrop { get; set; }
		public string CommandAlter { get; set; }
		public string CommandIndex { get; set; }
		public string CommandUpdate { get; set; }
	}
}
