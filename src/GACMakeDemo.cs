/*
 * Binds two void exports from AdvanceMKDemo.dll as static methods; the native code sends results
 * back only through the leading ref int.
 */
using System.Runtime.InteropServices;
namespace CustomActions
{
    class GACMakeDemo
    {
        /// <summary>
        /// With no CharSet given, each string argument is marshalled as ANSI.
        /// </summary>
        [DllImport("AdvanceMKDemo.dll")]
        public static extern void GetFullName(
            ref int    pnValue,
            string     pUserName,
            string     pDest,
            string     pDestLg,
            string     pFeature,
            string     pVersion);
        /// <summary>
        /// Same shape as GetFullName, except that the fifth argument is an int rather than a
        /// string.
        /// </summary>
        [DllImport("AdvanceMKDemo.dll")]
        public static extern void GetFullNameFullVersion(
            ref int    pnValue,
            string     pUserName,
            string     pDest,
            string     pDestLg,
            int        nNoDays,
            string     pVersion);
        public GACMakeDemo()
        {
        }
    }
}
