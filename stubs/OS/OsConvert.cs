// Stand-in for the maker's OS services library (Velneto.LorsaTix.OS), which cannot be had:
// only the members that the wizard calls, working through .NET and System.IO.
using System;
using System.Text;

namespace Velneto.LorsaTix.OS
{
    public static class OsConvert
    {
        /// <summary>
        /// The UTF-8 text that the Base64 text holds, or defaultValue where it is not Base64.
        /// </summary>
        public static string StringFromBase64(string text, string defaultValue)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(text));
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }
    }
}
