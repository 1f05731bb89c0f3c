/*
 * Defines a key/value callback delegate and a none/optional/required value-kind enum.
 */
using System.Security.Permissions;

namespace Mono.Options
{
    public delegate void OptionAction<TKey, TValue>(TKey key, TValue value);
}

namespace Mono.Options
{
    public enum OptionValueType
    {
        None,
        Optional,
        Required,
    }
}
