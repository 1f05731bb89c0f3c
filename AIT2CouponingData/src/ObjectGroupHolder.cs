using System;
using System.ComponentModel;

namespace AIT2CouponingData
{
    public class ObjectGroupHolder
    {
        public const string KEINE_ANGABE = "[keine Angabe]";
        /// <summary>
        /// A null or empty name becomes KEINE_ANGABE. A null value becomes DateTime.MinValue.
        /// CompareFunction stays null unless one is given.
        /// </summary>
        public ObjectGroupHolder(object name, object value, GroupDescription description, dlgCompare CompareFkt = null)
        {
            Name = name ?? "";
            if(Name is string && string.IsNullOrEmpty((string)Name))
                Name = KEINE_ANGABE;

            Value = value ?? DateTime.MinValue;
            Description = description;
            if (CompareFkt != null)
                CompareFunction = CompareFkt;
        }

        public ObjectGroupHolder(object name, GroupDescription description)
        {
            Name = name ?? "";
            if(name == null || (name is string && string.IsNullOrEmpty((string)Name)))
                Name = KEINE_ANGABE;

            // The value is the name, so missing names share the KEINE_ANGABE value as well.
            Value = Name;
            Description = description;
        }
        public object Name { get; set; }
        public object Value { get; set; }
        public GroupDescription Description { get; set; }
        public delegate int dlgCompare(object o1, object o2);
        public dlgCompare CompareFunction { get; set; }
    }
}
