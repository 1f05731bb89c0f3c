namespace DAL
{
    /// <summary>
    /// Ein Datenbankobjekt der Coup_-Tabellen mit seinen Skripten zum Anlegen, Ändern und Löschen.
    /// </summary>
    public class DBDefinition
    {
        public string Name;
        public string CommandCreate;
        public string CommandUpdate;
        public string CommandDrop;
    }
}
