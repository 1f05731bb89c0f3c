/*
 * Holds a struct in a mutable class, so holders share one value.
 */
namespace WelneVio
{
    public class ValueWrapper<T> where T : struct
    {
        public T Value { get; set; }

        public ValueWrapper(T value)
        {
            Value = value;
        }
    }
}
