/*
 * Implements the IDBVersionInit hook for DBVersion001; InitUpgrade takes no action.
 */
using System.Data.SqlClient;

namespace SelsaVio.DAL
{
    public partial class DBVersion001 : DBVersionBase, IDBVersionInit
    {
        public void InitUpgrade()
        {
        }
    }
}
