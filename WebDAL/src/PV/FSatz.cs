/*
 * Holds one field definition. It records the field's id, name, primary-key and null flags, data
 * type and length. DatenFeld numbers the definition's own parts, starting at one.
 */
using System;

namespace WebDAL.PV
{
    class FSatz
    {
        private Boolean insert;

        public short ID { get; set; }
        public string Name { get; set; }
        public bool PK { get; set; }
        public bool Nullable { get; set; }
        public DatenTyp DatenTyp { get; set; }

        public bool variableLaenge { get; set; }
        public int Feldlaenge { get; set; }
        public Boolean Insert { get { return insert; } set { insert = value; } }

        public enum DatenFeld { ID = 1, IDKlartext, PrimaryKey, Nullable, TypLaenge, Feldlaenge, Format }
    }
}
