/*
 * Pairs a PZN string with an EAN string; the constructor stores both values without any checks.
 */
using System;

namespace DAL
{
    public class DPZNEAN
    {
        public DPZNEAN(String pzn, String ean)
        {
            this.PZN = pzn;
            this.EAN = ean;
        }
        public DPZNEAN()
        {
        }
        public String PZN { get; set; }
        public String EAN { get; set; }
    }
}
