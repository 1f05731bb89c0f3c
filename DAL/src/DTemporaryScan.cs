/*
 * Carries one temporary scan as a settable property bag of three byte arrays, identifying strings
 * and integers, with no validation or logic.
 */
using System;

namespace DAL
{
    public class DTemporaryScan
    {
        public byte[] Data { get; set; }
        public byte[] DataHighRes { get; set; }
        public byte[] DataLowRes { get; set; }
        public String Typ { get; set; }
        public String SVNummer { get; set; }
        public String RezeptNummer { get; set; }
        public String VignetteNummer { get; set; }
        public Int64 Changeset { get; set; }
        public Int32 SortOrderId { get; set; }
        public Int32 Rotation { get; set; }
        public Int32 TemporaryScanId { get; set; }
        public String NAR { get; set; }
        public String HERNAR { get; set; }
        /// <summary>
        /// Leaves arrays and strings null and all numbers zero until callers set them.
        /// </summary>
        public DTemporaryScan() { }
    }
}
