using System;

namespace AIT2CouponingData
{
    /// <summary>
    /// Shorthand fixing Key to int and Value to string.
    /// </summary>
    public class SimpleKeyValuePair : SimpleKeyValuePair<int, string>
    {
        public SimpleKeyValuePair() : base() { }
        public SimpleKeyValuePair(int key, string value) : base(key, value) { }
    }

    public class SimpleKeyValuePair<T1, T2>
    {
        public T1 Key {get;set;}
        public T2 Value { get; set; }
        /// <summary>
        /// Neither constructor sets this; it stays 0 until assigned.
        /// </summary>
        public Decimal Value2 { get; set; }
        public SimpleKeyValuePair() { }
        public SimpleKeyValuePair(T1 key, T2 value)
        {
            this.Key = key;
            this.Value = value;
        }
    }
}
