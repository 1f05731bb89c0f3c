namespace AIT2CouponingData
{
    /// <summary>
    /// Plain mutable holder; every property stays null until assigned.
    /// </summary>
    public class DAFeldDataType
    {
        public string ClassName { get; set; }
        public string FieldName { get; set; }
        public string DataType { get; set; }
    }
}
