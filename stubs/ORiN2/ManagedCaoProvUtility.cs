// Stand-in for the ORiN2 SDK's ManagedCaoProvUtility class.
using System.Runtime.InteropServices;

namespace ORiN2.ManagedCaoProvBase
{
    /// <summary>
    /// Value conversions for values handed to COM.
    /// </summary>
    public static class ManagedCaoProvUtility
    {
        /// <summary>
        /// A decimal becomes a COM currency (<see cref="CurrencyWrapper"/>); anything else passes unchanged.
        /// </summary>
        public static object ConvertDecimalToCy(object value)
        {
            if (value is decimal number)
            {
                return new CurrencyWrapper(number);
            }
            return value;
        }
    }
}
