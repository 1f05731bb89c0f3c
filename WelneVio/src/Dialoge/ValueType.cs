namespace WelneVio.Dialoge
{
    /// <summary>Art des Werts, den die InputBox abfragt und prüft.</summary>
    public enum ValueType
    {
        IntGroesser1,
        Date,
        DateNullable,
        String
    }
}
