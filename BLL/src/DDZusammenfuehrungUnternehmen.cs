/*
 * Plain data holder with no logic, pairing a From and a To DDUnternehmen.
 */
namespace BLL
{
    public class DDZusammenfuehrungUnternehmen
    {
        public DDUnternehmen From { get; set; }
        public DDUnternehmen To { get; set; }
    }
}
