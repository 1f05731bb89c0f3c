/*
 * Declares a two-step contract, Init and InitUpgrade, taking no arguments.
 */
using System.Data.SqlClient;
using System.Windows.Controls;
using System.Windows;

namespace DAL
{
    public interface IDBVersionInit
    {
        void Init();
        void InitUpgrade();
    }
}
