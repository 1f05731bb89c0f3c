/*
 * Keeps every Buchungsstatus registered for the screen and tracks which one is selected, found by
 * ribbon tab and radio button or by tab item.
 */
using System.Linq;
using System.Collections.Generic;

using Ribbon;

namespace WelneVio
{
    public class BuchungsstatusInfo
    {
        public BuchungsstatusInfo()
        {
            lstBuchungsstatus = new List<Buchungsstatus>();
        }
        public void AddBuchungsstatus(Buchungsstatus bs)
        {
            lstBuchungsstatus.Add(bs);
        }
        public Buchungsstatus Selected { get; private set; }
        public void Unselect()
        {
            Selected = null;
        }
        public void Select(Ribbon.Ribbon.RibbonTab rt, RibbonRadioButton rrb)
        {
            // The first match wins. With no match, Selected becomes null, the same as after
            // Unselect.
            Selected = lstBuchungsstatus.FirstOrDefault(n => n.RibbonTab == rt && n.RibbonRadioButton == rrb);
            DumpSelected();
        }

        public void Select(TTabItem tabitem)
        {
            Selected = lstBuchungsstatus.FirstOrDefault(n => n.TTabItem == tabitem);
            DumpSelected();
        }

        private void DumpSelected()
        {
        }

        public List<Buchungsstatus> lstBuchungsstatus { get; set; }
    }
}
