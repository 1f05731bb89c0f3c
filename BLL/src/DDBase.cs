/*
 * Base class holding the keys, sync state and attached entity shared by the DD data classes below.
 */
namespace BLL
{
    public class DDBase
    {

        public int EF_Id { get; set; }
        public string DatendienstGuid { get; set; }
        public int ImportId { get; set; }

        public SyncState SyncStatus { get; set; }
        public int Tag { get; set; }

        public object Entity { get; set; }
        public int TempId { get; set; }
    }
}
