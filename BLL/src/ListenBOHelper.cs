/*
 * Formats a decimal without trailing zeros; for example, 12.500 gives "12.5".
 */
namespace BLL
{
    public static class ListenBOHelper
    {
        public static string ToStringTrim(this decimal d)
        {
            return d.ToString("############.###");
        }

    }
}//EOF
