using System.Windows;
using System.Windows.Controls;

namespace Ribbon.Ribbon
{
    /// <summary>
    /// Rahmen des RibbonWindow-Templates; über ihn wird der Glasbereich (Titelzeile) ausgedehnt.
    /// </summary>
    public class WindowBorder : Border
    {
    }
}
