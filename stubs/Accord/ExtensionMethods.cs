// Stand-in for Accord.NET's GetDescription extension (Accord is served by no registry here).
using System.ComponentModel;

namespace Accord
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// The DescriptionAttribute text of an enum value, else its name.
        /// </summary>
        public static string GetDescription<T>(this T value)
        {
            var field = typeof(T).GetField(value.ToString());
            var attributes = (DescriptionAttribute[])field?.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes?.Length > 0 ? attributes[0].Description : value.ToString();
        }
    }
}
