/*
 * Enumerations and a column struct used by the data service code. DatenTyp selects the conversion
 * in Extender.ParseDB. Spalte holds one column's name, flags, length and type.
 */
using System;
using System.Xml.Serialization;

namespace WebDAL.PV
{
    public enum DateiEndung
    {
        UPD,
        GES
    }

    public enum DateiTyp
    {
        /// <summary>
        /// ART carries the explicit value 5001, so casting 5001 yields ART.
        /// </summary>
        ART = 5001
    }

    public enum DatenDienstTyp
    {
        TAXVDA,
        PV
    }

    public enum DatenSatz
    {
        Kein,
        KSatz,
        FSatz,
        ISatz,
        USatz,
        DSatz,
        ESatz
    }

    public enum DatenTyp
    {
        AN3,
        DT8,
        FLA,
        MPG,
        NU1,
        PZN
    }

    public struct Spalte
    {
        public string name;
        /// <summary>
        /// Nullable Boolean, so this field has three states: true, false, and not set.
        /// </summary>
        public Boolean? nullable;
        public bool pk;
        public bool vLength;
        public int length;
        public DatenTyp datatype;
    }
}
