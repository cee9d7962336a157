/*
 * Exposes two Windows Installer functions from msi.dll as static methods.
 */
using System;
using System.Runtime.InteropServices;
namespace CustomActions
{
    class MSILibrary
    {
        /// <summary>
        /// Returns a Windows error code, where zero means success.
        /// </summary>
        [DllImport("msi.dll")]
        public static extern uint MsiInstallProduct(string szPackagePath, string szCommandLine);
        /// <summary>
        /// Sets the installer UI level for later MsiInstallProduct calls in this process.
        /// </summary>
        [DllImport("msi.dll")]
        public static extern uint MsiSetInternalUI(
            uint dwUILevel,
            IntPtr phWnd);
        public MSILibrary()
        {
        }
    }
}
