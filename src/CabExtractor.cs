/*
 * Exposes a native CabExtract.dll export as a static method that takes two strings and returns
 * bool.
 */
using System.Runtime.InteropServices;
namespace CustomActions
{
    class CabExtractor
    {
        [DllImport("CabExtract.dll")]
        public static extern bool CabExtract (
        string strCab,
        string strDest);
        public CabExtractor()
        {
        }
    }
}
