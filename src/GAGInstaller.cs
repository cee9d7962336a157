/*
 * Custom installer actions run by the installation framework on install, uninstall and rollback.
 * They register an application's modules, license handling and localized data with a host
 * application's profiles. Install first calls InitFolders, which fills the shared path fields from
 * Context.Parameters. Unless the "host" parameter is "AD", Install then extends the machine PATH,
 * writes machine and per-user registry keys, sets up the license file type and license service,
 * registers COM components and loader entries in every host profile, renames data folders, builds
 * the start menu and copies support files. Uninstall and Rollback both run UndoCustomActions,
 * which reverses these steps in an order that depends on the same fields. Language and AcadVersion
 * read flags under the user's Setup10 key and steer registry paths and localized names throughout,
 * so those flags must read the same at install and uninstall time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.ServiceProcess;
using System.Security.AccessControl;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace CustomActions
{


    /// <summary>
    /// RunInstaller(true) lets the installation framework find this Installer subclass, create it
    /// and call Install, Uninstall or Rollback with the custom action's parameters available
    /// through Context.Parameters.
    /// </summary>
    [RunInstaller(true)]

    public class GAGInstaller : Installer
    {
        #region Unsafe functions

        /// <summary>
        /// These native registry calls take and return raw key handles as 32-bit unsigned values,
        /// and the predefined roots below are passed the same way. Each Reg* function returns 0 on
        /// success and a Win32 error code otherwise, which is why the helpers compare results with
        /// 0.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegDisableReflectionKey(Int32 hKey);
        /// <summary>
        /// uiSam carries the access mask together with a WOW64 view flag. phkResult receives the
        /// opened handle and keeps its old value when the call fails.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegOpenKeyEx(uint hKey, string subKey, uint uiOptions, uint uiSam, ref uint phkResult);
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegCloseKey(uint hKey);
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegCreateKeyEx(uint hKey, string strSubKey, uint uiReserved, string strClass, uint uiOptions, uint uiSam,
            uint lpSecurityAttributes, ref uint phkResult, ref uint puiDisposition);
        /// <summary>
        /// uiSize is a byte count, so string data must include its terminating null in that count.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegSetValueEx(uint hKey, string strValueName, uint uiReserved, uint uiType, byte[] lpData, int uiSize);
        /// <summary>
        /// Passing a null lpData makes the call report only the needed size in iSize.
        /// GetRegistryValue uses this to size its buffer before making a second call.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegQueryValueEx(uint hKey, string strValue, uint lpReserved, ref uint uiType, byte[] lpData, ref int iSize);
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegDeleteKey(uint hKey, string strSubKey);
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegDeleteValue(uint hKey, string strValueName);
        /// <summary>
        /// uiSam selects which registry view the key is deleted from. The key must have no subkeys,
        /// so deeper trees go through RegDeleteKeyRecursive.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegDeleteKeyEx(uint hKey, string strSubKey, uint uiSam, uint Reserved);
        /// <summary>
        /// uiStrNameLen is counted in characters. On entry it holds the buffer capacity and on
        /// return the name length without its null, so the caller must reset it before each call.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegEnumKeyEx(uint hKey, uint uiIndex, char[] lpstrName, ref int uiStrNameLen,
            uint lpReserved, uint lpClass, uint lpcClass, uint lpftLastWriteTime);

        /// <summary>
        /// Service manager handles come back as IntPtr and are IntPtr.Zero on failure. Each handle
        /// that opens is released with CloseServiceHandle.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr OpenSCManager(string lpMachineName, string lpSCDB, int scParameter);
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr OpenService(IntPtr SCHANDLE, string lpSvcName, int dwNumServiceArgs);
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern void CloseServiceHandle(IntPtr SCHANDLE);

        #endregion

        #region Constants

        //Constants
        private const string TALLAVAN_LICENSE_SERVER = "Welvidex License Server";
        /// <summary>
        /// This extension is registered under HKEY_CLASSES_ROOT by WriteLicRegistry and is also
        /// looked up under the per-user FileExts key, so both places use this exact spelling.
        /// </summary>
        private const string LICENSE_FILE_EXTENSION = ".ACLic";
        private const string LICENSE_FILE_NAME = "advance.ACLic";
        private const string TALLAVAN_LICENSEINSTALL = "ACLicenseInstall";
        private const string TALLAVAN_LICENSEINSTALLEXT = "ACLicenseInstall.exe";
        /// <summary>
        /// This path includes the hive name because it goes to Registry.GetValue and SetValue,
        /// which take full paths. The key constants after it are relative and go to the native
        /// helpers with a separate root handle.
        /// </summary>
        private const string FLEXLM_LICENSE_MANAGER = @"HKEY_LOCAL_MACHINE\Software\FLEXlm License Manager\";
        private const string REGVAL_WELVIDEX_LIC = @"WELVIDEX_ACLIC_LICENSE_FILE";
        /// <summary>
        /// Relative to HKEY_LOCAL_MACHINE. FindAcadPaths enumerates version keys below this key and
        /// the next one.
        /// </summary>
        private const string TALLAVAN_AUTOCAD_KEY = @"Software\Autodesk\AutoCAD";
        private const string TALLAVAN_AUTOCADLT_KEY = @"Software\Autodesk\AutoCAD LT";

        private const string TALLAVAN_APPADVANCE = "Advance";
        private const string TALLAVAN_APPLOADER = "TALLAVANLoader10";
        private const string TALLAVAN_APPLISTGEN = "TALLAVANRebarListGen";
        private const string TALLAVAN_OBJECTENABLER = "TALLAVANObjectEnabler";

        /// <summary>
        /// A relative path with a trailing backslash. Besides its machine-wide use, it is joined
        /// after "HKEY_CURRENT_USER\" by Language, AcadVersion and AcadLTVersion, and is passed
        /// under HKEY_CURRENT_USER by RemoveCURegistry.
        /// </summary>
        private const string REG_HKLM_ADVANCE = @"Software\Welvidex\Advance\";
        private const string REG_HKCU_ADVANCE = @"HKEY_CURRENT_USER\Software\Welvidex\Advance\";
        /// <summary>
        /// Holds one value per installed product. RegisterApplications writes PRODUCT_NAME here,
        /// and RemoveStartMenu checks this key for another product before it removes the shared
        /// menu folder.
        /// </summary>
        private const string REG_HKLM_GRTCINSTALLS = @"Software\Welvidex\InstalledPrograms";
        /// <summary>
        /// Subkey of the user's Advance key. Its value names (R16, R17, R18 and the language codes)
        /// act as flags for AcadVersion, AcadLTVersion and Language. RemoveTemporaryRegistry
        /// deletes it near the end of an uninstall.
        /// </summary>
        private const string VAL_SETUP = "Setup10";
        /// <summary>
        /// Appended as one more subkey below the version key, so the installed key becomes
        /// REG_HKLM_ADVANCE + "R17\10.1\" when the R17 flag is set.
        /// </summary>
        private const string TALLAVAN_VERSION = "10.1";
        private const string WELVIDEX_STARTMENU = "Welvidex";

        /// <summary>
        /// These file names are joined to m_strBinDir and written as loader module paths in the
        /// registry.
        /// </summary>
        private const string TALLAVAN_LOADER_ARX = "TALLAVANLoader10.arx";
        private const string TALLAVAN_REBARLISTGEN_ARX = "TALLAVANRebarListGen10.arx";
        private const string TALLAVAN_ADVANCE10_ARX = "advance10.arx";
        private const string PRODUCT_NAME = "AdvanceConcrete";

        /// <summary>
        /// Shape files that InstallAutoCADFiles copies into the Fonts folder of each host install.
        /// </summary>
        private const string SHX_DUTCH = "TALLAVANDutchSymbol.shx";
        private const string SHX_BELGIUM = "TALLAVANBelgiumSymbol.shx";
        private const string SHX_LTYPECADKON = "cadkon.shx";

        /// <summary>
        /// The pattern and linetype names below are candidate destination files. AppendFile appends
        /// to whichever of them already exist in a support folder and never creates one.
        /// </summary>
        private const string ACADPAT = "acad.pat";
        private const string ACADISOPAT = "acadiso.pat";

        private const string ACLTPAT = "aclt.pat";
        private const string ACLTISOPAT = "acltiso.pat";

        private const string ACLT17PAT = "acadlt.pat";
        private const string ACLT17ISOPAT = "acadltiso.pat";

        private const string ACADLIN = "acad.lin";
        private const string ACADISOLIN = "acadiso.lin";

        private const string ADVANCEPAT = "advance.pat";
        private const string ADVANCEISOPAT = "advanceiso.pat";

        private const string ACLTLIN = "aclt.lin";
        private const string ACLTISOLIN = "acltiso.lin";

        private const string ACLT17LIN = "acadlt.lin";
        private const string ACLT17ISOLIN = "acadltiso.lin";

        /// <summary>
        /// Marker strings looked for in a destination file. When a file already contains its
        /// marker, AppendFileContent leaves it unchanged, so running the install again does not
        /// append the same block twice.
        /// </summary>
        private const string PATCTRL = "*ZEM_OBECNE";
        private const string LINCTRL = "cadkon.shx";

        /// <summary>
        /// Value names read from a profile's General key. The first is tried, and the second is
        /// read only when the first is absent.
        /// </summary>
        private const string REGACADSUPPORT = "ACAD";
        private const string REGACLTSUPPORT = "Support";

        /// <summary>
        /// Default name of the start-menu product folder. CreateStartMenu swaps in localized names
        /// for some languages, and RemoveStartMenu deletes all four possible names.
        /// </summary>
        private const string MENU_PRODUCT_NAME = "Advance Concrete 2010";

        private const string AUTOREBAR_DLL = "TALLAVANAutoRebar10.dll";

        /// <summary>
        /// Per-language resource libraries chosen by DeleteResourceFiles. Languages without their
        /// own file fall back to CADIHMUS_DLL.
        /// </summary>
        private const string CADIHMFR_DLL = "TALLAVANCadIhmFra10.dll";
        private const string CADIHMDU_DLL = "TALLAVANCadIhmDut10.dll";
        private const string CADIHMGR_DLL = "TALLAVANCadIhmGer10.dll";
        private const string CADIHMUS_DLL = "TALLAVANCadIhmEng10.dll";
        private const string CADIHMPL_DLL = "TALLAVANCadIhmPol10.dll";
        private const string CADIHMCZ_DLL = "TALLAVANCadIhmCze10.dll";

        /// <summary>
        /// Access masks that are combined with one of the WOW64 flags below. The helpers add
        /// KEY_WOW64_64KEY so that a 32-bit installer process reaches the 64-bit registry view
        /// instead of the redirected one.
        /// </summary>
        private const Int32 KEY_READ = 131097;
        private const Int32 KEY_ALL_ACCESS = 983103;
        private const Int32 KEY_WOW64_32KEY = 0x0200;
        private const Int32 KEY_WOW64_64KEY = 0x0100;

        /// <summary>
        /// Predefined root handles, passed as the parent handle to the native helpers.
        /// </summary>
        private const UInt32 HKEY_CLASSES_ROOT = 0x80000000;
        private const UInt32 HKEY_CURRENT_USER = 0x80000001;
        private const UInt32 HKEY_LOCAL_MACHINE = 0x80000002;
        /// <summary>
        /// Value type codes that the two handle overloads of SetRegistryValue pass to
        /// RegSetValueEx.
        /// </summary>
        private const UInt32 REG_SZ = 1;
        private const UInt32 REG_DWORD = 4;
        private const UInt32 RRF_RT_REG_SZ = 0x00000002;

        /// <summary>
        /// Service manager database name and access rights used by IsLicenseServerInstalled.
        /// </summary>
        private const string SERVICES_ACTIVE_DATABASE = "ServicesActive";
        private const Int32 STANDARD_RIGHTS_REQUIRED = 0xF0000;
        private const Int32 SERVICE_QUERY_CONFIG = 0x1;
        private const Int32 SC_MANAGER_CONNECT = 0x1;
        private const Int32 SC_MANAGER_CREATE_SERVICE = 0x2;
        private const Int32 SC_MANAGER_ENUMERATE_SERVICE = 0x4;
        private const Int32 SC_MANAGER_LOCK = 0x8;
        private const Int32 SC_MANAGER_QUERY_LOCK_STATUS = 0x10;
        private const Int32 SC_MANAGER_MODIFY_BOOT_CONFIG = 0x20;
        private const Int32 SC_MANAGER_ALL_ACCESS = 0xF003F;

        #endregion

        /// <summary>
        /// Designer container released in Dispose. Nothing assigns it, so Dispose only reaches the
        /// base call.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The path fields below stay null until InitFolders runs, and both Install and
        /// UndoCustomActions call it first. They are built by plain concatenation, so each
        /// installer parameter they use is expected to end with a backslash.
        /// </summary>
        private string m_strTargetDir = null;
        private string m_strMenuDir = null;
        private string m_strBinDir = null;
        private string m_strUnitsDir = null;
        private string m_strDriverDir = null;

        private string m_strCommonDir = null;
        private string m_strCommonx86Dir = null;
        private string m_strWelvidexCommonDir = null;
        private string m_strWelvidexCommonx86Dir = null;
        private string m_strAutodeskCommonDir = null;
        private string m_strDSCCommonDir = null;

        private string m_strProgramDir = null;

        private string m_strLicDir = null;

        private string m_strWinDir = null;
        private string m_strSystemDir = null;

        private string m_strListDir = null;
        private string m_strSymbolDir = null;

        /// <summary>
        /// The relative HKEY_LOCAL_MACHINE key of the installed version, ending in a backslash, for
        /// example REG_HKLM_ADVANCE + "R17\10.1\". Its version part is the AcadVersion result at
        /// the moment InitFolders ran.
        /// </summary>
        private string m_strAdvanceLMReg = null;

        /// <summary>
        /// The start-menu programs folder from the installer parameters. The shared
        /// WELVIDEX_STARTMENU folder and the product subfolders are created below it.
        /// </summary>
        private string m_strProgramsMenuDir = null;
        private string m_strAppDataDir = null;

        /// <summary>
        /// The constructor only wires the AfterInstall handler through InitializeComponent. All
        /// path state is set later by InitFolders.
        /// </summary>
        public GAGInstaller()
        {
            InitializeComponent();
        }

        private void GAGInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
        }




        static void ShowError(Exception e)
        {
        }

        #region Misc functions to look for Acad/AcadLT version

        private string AcadVersion()
        {
            // The flags are tried in the order R16, R17, R18, and the first non-empty string wins.
            // With none set the result is R16. If the Setup10 key is missing, GetValue returns
            // null, which also differs from "" and so also yields R16. The cast expects string
            // values and throws on any other kind.
            if ((string)Registry.GetValue(@"HKEY_CURRENT_USER\" + REG_HKLM_ADVANCE + VAL_SETUP, "R16", "") != "")
                return "R16";
            else if ((string)Registry.GetValue(@"HKEY_CURRENT_USER\" + REG_HKLM_ADVANCE + VAL_SETUP, "R17", "") != "")
                return "R17";
            else if ((string)Registry.GetValue(@"HKEY_CURRENT_USER\" + REG_HKLM_ADVANCE + VAL_SETUP, "R18", "") != "")
                return "R18";
            else
                return "R16";
        }

        private string AcadLTVersion()
        {
            // Uses the same flags and precedence as AcadVersion, mapped to the other key family's
            // prefixes: R16 gives R9, R17 gives R12, R18 gives R15, and the default is R9. Callers
            // always pass both results to FindAcadPaths together, so the two mappings must stay
            // paired.
            if ((string)Registry.GetValue(@"HKEY_CURRENT_USER\" + REG_HKLM_ADVANCE + VAL_SETUP, "R16", "") != "")
                return "R9";
            else if ((string)Registry.GetValue(@"HKEY_CURRENT_USER\" + REG_HKLM_ADVANCE + VAL_SETUP, "R17", "") != "")
                return "R12";
            else if ((string)Registry.GetValue(@"HKEY_CURRENT_USER\" + REG_HKLM_ADVANCE + VAL_SETUP, "R18", "") != "")
                return "R15";
            else
                return "R9";
        }

        /// <summary>
        /// Appends one key path for each profile found below strAutoCADKey in HKEY_LOCAL_MACHINE,
        /// keeping entries already in tabAcadPath, so two calls collect both key families. Each
        /// path is relative to the root and has the form key\version\profile\. Returns false only
        /// when the root key cannot be opened; version keys that fail to open are skipped. Example:
        /// strAcadVer "R17", version keys "R17.1" and "R16.2", and profiles "A" and "B" under
        /// "R17.1" add key\R17.1\A\ and key\R17.1\B\.
        /// </summary>
        private bool FindAcadPaths(string strAcadVer, string strAutoCADKey, ref string[] tabAcadPath)
        {
            uint regKey = 0;
            int result = OpenRegistryKey(HKEY_LOCAL_MACHINE, strAutoCADKey, ref regKey);
            if (result != 0) return false;

            string[] tabKeys = EnumRegistrySubKeys(regKey) ?? new string[0];
            // New entries are written after the ones already present.
            int index = tabAcadPath.GetLength(0);

            // look recursively for Acad Profile key
            foreach (string strKey in tabKeys)
            {
                // Only version keys whose name begins with strAcadVer are used. An IndexOf result
                // of 0 means a match at the very start, so "R17.1" passes for "R17" and "R16.2"
                // does not. The match is case-sensitive.
                if (strKey.IndexOf(strAcadVer) != 0) continue;

                // open acad ver key
                uint hKeyAcad = 0;
                result = OpenRegistryKey(regKey, strKey, ref hKeyAcad);
                if (result != 0) continue;

                // look for configuration keys
                string[] tabProfile = EnumRegistrySubKeys(hKeyAcad) ?? new string[0];

                // EnumRegistrySubKeys returns null when a key has no subkeys. The ?? above turns
                // that into an empty array, so the loop below adds nothing.
                int nrAcadPath = tabProfile.GetLength(0);
                // The array grows by exactly the number of profiles before any of them is written,
                // which keeps index inside its bounds.
                Array.Resize(ref tabAcadPath, tabAcadPath.GetLength(0) + nrAcadPath);

                // persist in array
                string strDestKey = FormatPath(strAutoCADKey) + FormatPath(strKey);

                foreach (string strSubKey in tabProfile)
                {
                    // FormatPath gives each part exactly one trailing backslash, so the parts join
                    // without doubled or missing separators.
                    string strERDestKey = strDestKey + FormatPath(strSubKey);
                    tabAcadPath.SetValue(strERDestKey, index);
                    index++;
                }

                // The version key handle is closed here. The root handle stays open until the loop
                // ends, because every version key is opened relative to it.
                result = RegCloseKey(hKeyAcad);
            }

            result = RegCloseKey(regKey);
            return true;
        }

        private string FormatPath(string strPath)
        {
            // Strips all trailing backslashes and adds exactly one: "a\\" and "a" both become
            // "a\", and an empty string becomes "\".
            return strPath.TrimEnd('\\') + '\\';
        }

        #endregion

        /// <summary>
        /// Standard dispose pattern: the container is released only on explicit disposal, and then
        /// the base Installer cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.AfterInstall += new InstallEventHandler(this.GAGInstaller_AfterInstall);
        }

        #endregion

        #region Misc commands

        /// <summary>
        /// Runs a program with its arguments, without a window, and blocks until it exits. The exit
        /// code is not read. Exceptions, such as a program that cannot be found, are caught, so
        /// callers go on with their next step.
        /// </summary>
        public void LaunchApp(string strAppName, string strCmdLine)
        {
            try
            {
                Process pd = new Process();
                ProcessStartInfo p = new ProcessStartInfo(strAppName, strCmdLine);
                // The running process keeps the PATH it started with, so the current machine PATH
                // is copied into this process first; it may have gained entries from AddPath
                // earlier in this run. With UseShellExecute false, the child inherits this
                // process's environment and so can find programs in those folders.
                string strPaths = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine);
                Environment.SetEnvironmentVariable("PATH", strPaths, EnvironmentVariableTarget.Process);
                p.CreateNoWindow = true;
                // UseShellExecute must be false for CreateNoWindow to take effect and for the
                // child to inherit the environment set above.
                p.UseShellExecute = false;
                pd.StartInfo = p;
                pd.Start();
                // Waiting keeps the steps strictly ordered: each registration or removal starts
                // only after the previous program has finished.
                pd.WaitForExit();
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        #endregion

        #region Registry API helper

        /// <summary>
        /// Adds strPath to the machine PATH unless it is already there, updating both the raw
        /// registry value and the machine environment variable. Returns false when nothing was
        /// added. The two copies are split on ';' and walked with the same index, so they are
        /// expected to hold the same number of entries in the same order.
        /// </summary>
        public bool AddPath(string strPath)
        {
            // prepare to add
            string strRegKey = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";
            string strRegValue = "PATH";

            // Get registry version
            string strReg = GetRegistryValue(HKEY_LOCAL_MACHINE, strRegKey, strRegValue, "");
            // Where the machine environment is missing (Mono off Windows), the registry value stands in.
            string strVar = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine) ?? strReg;
            // tabReg keeps unexpanded entries such as %SystemRoot%\system32. The loop below relies
            // on this to tell variable-based entries from absolute ones.
            string[] tabReg = strReg.Split(';');
            string[] tabVar = strVar.Split(';');

            // strPathDir is the other spelling of the same folder, with the trailing backslash
            // removed or added, so the duplicate check accepts either form. For example, "C:\App\"
            // is also tested as "C:\App". The comparison is exact and case-sensitive.
            string strPathDir = strPath;
            // Normalize path
            if (strPathDir.EndsWith(@"\"))
            {
                strPathDir = strPathDir.TrimEnd('\\');
            }
            else
                strPathDir += @"\";

            // Let s see if the path is already in the list
            foreach (string strItem in tabReg)
            {
                if (strItem == strPath || strItem == strPathDir)
                    return false;
            }

            string strNewReg = "";
            string strNewVar = "";

            // The new entry goes just before the first entry that does not start with '%', and '%'
            // entries keep their place. Trace for PATH "%A%;%B%;C:\Tools" and strPath "C:\App\":
            // "%A%;", then "%A%;%B%;", then "%A%;%B%;C:\App\;C:\Tools", after which strPath
            // becomes empty.
            int count = 0;
            foreach (string strItem in tabReg)
            {
                // if the item starts with a percent (%WINDIR%\system32;)
                if (strItem.StartsWith("%"))
                {
                    // simply copy it, with the separator before it once an absolute entry is written
                    strNewReg += strPath == "" ? ";" + strItem : strItem + ";";
                    // While strPath is still unused, a '%' entry is written with its separator
                    // after it, so the insertion can follow directly. Once strPath is empty, the
                    // separator goes before each entry instead.
                    strNewVar += strPath == "" ? ";" + tabVar[count] : tabVar[count] + ";";
                }
                else  // the path is absolute
                {
                    // insert the new path before
                    strNewReg += strPath + ";" + strItem;
                    strNewVar += strPath + ";" + tabVar[count];
                    // Clearing strPath marks the insertion as done. Later absolute entries then
                    // get only a leading separator, and the append after the loop adds nothing.
                    strPath = "";
                }
                count++;
            }

            // When every entry starts with '%', strPath is still set here and lands at the end:
            // "%A%;%B%" gives "%A%;%B%;C:\App\".
            strNewReg += strPath; // add the rest of the path (not empty if not cleared before)
            strNewVar += strPath; // idem

            // The registry copy is written as a REG_SZ value through the path overload, which
            // opens the Environment key but does not create it.
            int iResult = SetRegistryValue(HKEY_LOCAL_MACHINE, strRegKey, strRegValue, strNewReg);
            if (strNewVar != null)
            {
                // The Environment call writes the same machine variable again, so this value is
                // the one that remains. The call also announces the change to running programs.
                Environment.SetEnvironmentVariable("PATH", strNewVar, EnvironmentVariableTarget.Machine);
            }

            return true;
        }


		
		/// <summary>
		/// Adds an allow rule that gives Everyone read and execute rights. ObjectInherit with
		/// InheritOnly makes the rule apply to files inside the folder, not to the folder itself or
		/// its subfolders. A missing folder makes GetAccessControl throw, and the exception reaches
		/// the caller.
		/// </summary>
		private void ModifyAccessControl(string strPath)
		{
			DirectoryInfo folder = new DirectoryInfo(strPath);
            DirectorySecurity folderSecurity = folder.GetAccessControl();
            folderSecurity.AddAccessRule(new FileSystemAccessRule("Everyone", FileSystemRights.ReadAndExecute,
                InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
            folder.SetAccessControl(folderSecurity);
		}


		/// <summary>
		/// The three calls share no handler, so a failure on one folder skips the folders after it
		/// and ends in the catch block of Install.
		/// </summary>
		private void OverrideAccessControl()
		{
		    ModifyAccessControl(m_strWelvidexCommonDir);
		    ModifyAccessControl(m_strBinDir);
		    ModifyAccessControl(m_strWelvidexCommonx86Dir);
		}
		
        #endregion

        #region Installation process

        /// <summary>
        /// InitFolders must run first, because every later step reads the path fields it sets. The
        /// order after it carries dependencies: WriteLMRegistry stores PATHBIN before
        /// RegisterComponents reads it, and MakeDemoLicense prepares the folder and registry entry
        /// for the license file that CreateFlexLMService passes to the service installer. An
        /// exception that escapes a step skips the remaining steps. base.Install still runs,
        /// because it sits outside the try.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            try
            {
                InitFolders();
                if (!InstallAD())
                {
                    AddPath(m_strWelvidexCommonDir);
                    AddPath(m_strBinDir);
                    AddPath(m_strAutodeskCommonDir);
                    AddPath(m_strAppDataDir);
                    WriteLMRegistry();
                    WriteCURegistry();
                    WriteLicRegistry(true);
                    SetupLicense();
                    MakeDemoLicense();
                    CreateFlexLMService();
                    RegisterComponents();
                    RegisterApplications();
                    RenameListFolders();
                    RenameSymbolFolders();
                    CreateStartMenu();
                    InstallAutoCADFiles();
                    DeleteAutoFiles();
                    OverrideAccessControl();
                }
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }

            base.Install(stateSaver);
        }

        /// <summary>
        /// Returns true only when the installer parameter "host" equals "AD" exactly; a missing
        /// parameter reads as null and gives false. On true, only the common folder is added to
        /// PATH, and Install skips every other step.
        /// </summary>
        private bool InstallAD()
        {
            // are we AutoCAD ?
            string host = Context.Parameters["host"];

            if (host == "AD")
            {
                AddPath(m_strWelvidexCommonDir);
                return true;
            }

            return false;
        }


        /// <summary>
        /// Collects host profiles from both key families and derives each install's Fonts and
        /// UserDataCache\Support folders from its location value. It then adds the support folders
        /// listed in each of the user's profiles and copies the two shape files into every Fonts
        /// folder. For the CZ language only, it also extends the linetype and pattern files in the
        /// support folders. Any exception ends the whole method.
        /// </summary>
        private void InstallAutoCADFiles()
        {
            try
            {
                string[] tabArrayFiles = { SHX_BELGIUM, SHX_DUTCH };
                string[] tabAutoCadPath = new string[0];

                FindAcadPaths(AcadVersion(), TALLAVAN_AUTOCAD_KEY, ref tabAutoCadPath);
                FindAcadPaths(AcadLTVersion(), TALLAVAN_AUTOCADLT_KEY, ref tabAutoCadPath);

                string[] tabAcadPath = new string[0];
                string[] tabSupportPath = new string[0];

                // Both arrays start with one slot per profile. tabAcadPath is trimmed to the
                // filled count below, but tabSupportPath keeps null slots for profiles that have
                // no location value. Those slots are skipped later, because Directory.Exists
                // returns false for null.
                Array.Resize(ref tabAcadPath, tabAutoCadPath.Length);
                Array.Resize(ref tabSupportPath, tabAutoCadPath.Length);

                int index = 0;
                // build target path tab
                foreach (string strAcad in tabAutoCadPath)
                {
                    // "AcadLocation" is read first and "Location" is the fallback. If both are
                    // empty, the profile adds no folders.
                    string strValue = GetRegistryValue(HKEY_LOCAL_MACHINE, strAcad, "AcadLocation", "");
                    if (strValue.Length == 0)
                        strValue = GetRegistryValue(HKEY_LOCAL_MACHINE, strAcad, "Location", "");

                    if (strValue.Length > 0)
                    {
                        tabAcadPath[index] = Path.Combine(strValue, "Fonts");
                        tabSupportPath[index] = Path.Combine(strValue, @"UserDataCache\Support");
                        index++;
                    }
                }
                Array.Resize(ref tabAcadPath, index);

                foreach (string strAcadKey in tabAutoCadPath)
                {
                    // Look for the Profiles default keys
                    string strProfileKey = strAcadKey + @"Profiles\";
                    // The relative profile path found under HKEY_LOCAL_MACHINE is looked up under
                    // HKEY_CURRENT_USER with Profiles\ added. Profiles the current user does not
                    // have are skipped.
                    Microsoft.Win32.RegistryKey rootKey = Registry.CurrentUser.OpenSubKey(strProfileKey);
                    if (rootKey == null) continue;
                    string[] tabConfig = rootKey.GetSubKeyNames();
                    rootKey.Close();
                    foreach (string strConfig in tabConfig)
                    {
                        string strConfigKey = @"HKEY_CURRENT_USER\" + strProfileKey + strConfig + @"\General";
                        string strConfigDir = Registry.GetValue(strConfigKey, REGACADSUPPORT, null) as string;
                        if (strConfigDir == null)
                            strConfigDir = Registry.GetValue(strConfigKey, REGACLTSUPPORT, "") as string;

                        // The support value is a ';'-separated list, and each item becomes one
                        // more candidate folder. For example, "C:\a;C:\b" appends two entries
                        // after the ones already collected.
                        string[] tabTargetDir = strConfigDir.Split(';');
                        int nrSupport = tabSupportPath.Length;
                        Array.Resize(ref tabSupportPath, tabSupportPath.Length + tabTargetDir.Length);
                        foreach (string strSubSupportDir in tabTargetDir)
                        {
                            tabSupportPath[nrSupport++] = strSubSupportDir;
                        }
                    }
                }

                // Each shape file is copied from the Bin folder into every Fonts folder, replacing
                // any existing copy.
                foreach (string strFile in tabArrayFiles)
                {
                    // copy files in AcadFontsSupport
                    foreach (string strTargetDir in tabAcadPath)
                    {
                        string strSrc = m_strBinDir + strFile;
                        File.Copy(strSrc, Path.Combine(strTargetDir, strFile), true);
                    }
                }

                if (Language() == "CZ")
                {
                    // Create directory
                    foreach (string strTargetDir in tabSupportPath)
                    {
                        // Check that the dual Acad config directory is here
                        if (Directory.Exists(strTargetDir))
                        {
                            // The shape file is copied only into folders that already hold one of
                            // the two linetype files.
                            if (File.Exists(Path.Combine(strTargetDir, ACADISOLIN)) || File.Exists(Path.Combine(strTargetDir, ACADLIN)))
                            {
                                string strSrc = m_strBinDir + SHX_LTYPECADKON;
                                File.Copy(strSrc, Path.Combine(strTargetDir, SHX_LTYPECADKON), true);
                            }

                            // Pat files to effectively copy
                            string[] tabPatFiles = { ACADPAT, ACLTPAT, ACLT17PAT };
                            // ACADPAT is the single source for all three destination names, and
                            // ACADISOPAT is the source for the three ISO names. The linetype calls
                            // below follow the same pattern with LINCTRL as the marker.
                            AppendFile(ACADPAT, tabPatFiles, strTargetDir, PATCTRL);
                            string[] tabPatIsoFiles = { ACADISOPAT, ACLTISOPAT, ACLT17ISOPAT };
                            AppendFile(ACADISOPAT, tabPatIsoFiles, strTargetDir, PATCTRL);

                            // Lin files to copy
                            string[] tabLinIsoFiles = { ACADISOLIN, ACLTISOLIN, ACLT17ISOLIN };
                            AppendFile(ACADISOLIN, tabLinIsoFiles, strTargetDir, LINCTRL);
                            string[] tabLinFiles = { ACADLIN, ACLTLIN, ACLT17LIN };
                            AppendFile(ACADLIN, tabLinFiles, strTargetDir, LINCTRL);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        /// <summary>
        /// Appends the Bin copy of strSourceFileName to each listed file that already exists in
        /// strDestFolder. Names that are not present are skipped, so no new file is created.
        /// </summary>
        private void AppendFile(string strSourceFileName, string[]tabDestFileName, string strDestFolder, string strControl)
        {
            String strSourcePath = m_strBinDir + strSourceFileName;
            foreach (string strFileName in tabDestFileName)
            {
                string strDestPath = Path.Combine(strDestFolder, strFileName);
                if (File.Exists(strDestPath))
                {
                    AppendFileContent(strSourcePath, strDestPath, strControl);
                }
            }
        }

        /// <summary>
        /// An empty control string turns appending off entirely. Otherwise the destination is read
        /// and left alone if it already contains the control string; only if it does not is the
        /// whole source appended. Both files are handled in Encoding.Default, the system code page.
        /// Errors are caught per file, so one failing file does not stop AppendFile from handling
        /// the next.
        /// </summary>
        private static void AppendFileContent(string strSourceFile, string strDestFile, string strControlString)
        {
            try
            {
                bool bDontAppend = (strControlString.Length == 0);
                if (!bDontAppend)
                {
                    string text = File.ReadAllText(strDestFile, Encoding.Default);
                    if (text.Contains(strControlString))
                    {
                        bDontAppend = true;
                    }
                }

                if (!bDontAppend)
                {
                    string text = File.ReadAllText(strSourceFile, Encoding.Default);
                    File.AppendAllText(strDestFile, text, Encoding.Default);
                }
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        /// <summary>
        /// Builds &lt;programs menu&gt;\&lt;WELVIDEX_STARTMENU&gt;\&lt;product&gt;\ with a
        /// localized help subfolder and adds shortcuts to both. It adds URL shortcuts to the top
        /// folder only when the folder holds none yet, and finally deletes every .lnk file directly
        /// in the top folder. The product name chosen here must stay among the four names that
        /// RemoveStartMenu deletes.
        /// </summary>
        private void CreateStartMenu()
        {
            try
            {
                string strGainsbourg = Path.Combine(m_strProgramsMenuDir, WELVIDEX_STARTMENU);
                ResourceManager rm = new ResourceManager("CustomActions.Strings", Assembly.GetExecutingAssembly());
                // The help folder name comes from the resource "<language>_HelpMenu". If that
                // resource is missing, GetString returns null and Path.Combine below throws, which
                // ends the method.
                string strSubs = rm.GetString(Language() + "_HelpMenu");
                string strProduct = MENU_PRODUCT_NAME;
                if (Language() == "FR" || Language() == "FR_CA")
                {
                    strProduct = "Advance Béton 2010";
                }
                else if (Language() == "GR")
                {
                    strProduct = "Advance Massivbau 2010";
                }
                else if (Language() == "RO")
                {
                    strProduct = "Advance Beton 2010";
                }
                String strFolder = Path.Combine(strGainsbourg, strProduct);
                String strFolderEx = Path.Combine(strFolder, strSubs);
                Directory.CreateDirectory(strFolder);
                Directory.CreateDirectory(strFolderEx);
                CreateShortcut("SelfTraining", strFolderEx);
                CreateShortcut("OnlineHelp", strFolderEx);
                CreateShortcut("WhatsNew", strFolderEx);
                CreateShortcut("Readme", strFolder);
                CreateShortcutEx("AskLicense", m_strWelvidexCommonx86Dir, strFolder);

                // Checking for existing .url files stops a reinstall, or a second product that
                // shares the top folder, from adding the three links twice.
                string[] urls = Directory.GetFiles(strGainsbourg, "*.url", SearchOption.TopDirectoryOnly);
                if (urls.Length == 0)
                {
                    CreateURLShortcut("Avantages", strGainsbourg);
                    CreateURLShortcut("HomePage", strGainsbourg);
                    CreateURLShortcut("Contact", strGainsbourg);
                }

                // Only the top folder is searched, so the shortcuts just created in the product
                // subfolders stay in place.
                string[] wrongfiles = Directory.GetFiles(strGainsbourg, "*.lnk", SearchOption.TopDirectoryOnly);
                foreach (string wrongfile in wrongfiles)
                {
                    File.Delete(wrongfile);
                }
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        /// <summary>
        /// The shortcut's file name and target both come from resources keyed by language and
        /// strWhat. For language "US" and strWhat "Readme", the file is the value of US_Readme plus
        /// ".lnk", and the target is m_strTargetDir followed by the value of US_ReadmeFILE.
        /// </summary>
        private void CreateShortcut(string strWhat, string strWhere)
        {
            string strLanguage = Language();

            ResourceManager rm = new ResourceManager("CustomActions.Strings", Assembly.GetExecutingAssembly());

            string strFileName = Path.Combine(strWhere, rm.GetString(strLanguage + "_" + strWhat) + ".lnk");
            ShellShortcut shortcut = new ShellShortcut(strFileName);
            shortcut.Path = m_strTargetDir + rm.GetString(strLanguage + "_" + strWhat + "FILE");
            shortcut.Save();
        }

        /// <summary>
        /// Works like CreateShortcut, except that the target is resolved against strFrom instead of
        /// m_strTargetDir. CreateStartMenu calls it with the x86 common folder.
        /// </summary>
        private void CreateShortcutEx(string strWhat, string strFrom, string strWhere)
        {
            string strLanguage = Language();

            ResourceManager rm = new ResourceManager("CustomActions.Strings", Assembly.GetExecutingAssembly());

            string strFileName = Path.Combine(strWhere, rm.GetString(strLanguage + "_" + strWhat) + ".lnk");
            ShellShortcut shortcut = new ShellShortcut(strFileName);
            shortcut.Path = strFrom + rm.GetString(strLanguage + "_" + strWhat + "FILE");
            shortcut.Save();
        }

        /// <summary>
        /// Creates an internet shortcut through the Windows Script Host COM object. The file name
        /// comes from "&lt;language&gt;_&lt;strWhat&gt;" and the link target from
        /// "&lt;language&gt;_&lt;strWhat&gt;URL".
        /// </summary>
        private void CreateURLShortcut(string strWhat, string strWhere)
        {
            string strLanguage = Language();

            ResourceManager rm = new ResourceManager("CustomActions.Strings", Assembly.GetExecutingAssembly());
            string strFileName = Path.Combine(strWhere, rm.GetString(strLanguage + "_" + strWhat) + ".url");
            IWshRuntimeLibrary.WshShellClass oShell = new IWshRuntimeLibrary.WshShellClass();
            IWshRuntimeLibrary.WshURLShortcut oLink = (IWshRuntimeLibrary.WshURLShortcut)oShell.CreateShortcut(strFileName);
            oLink.TargetPath = rm.GetString(strLanguage + "_" + strWhat + "URL");
            oLink.Save();
        }

        /// <summary>
        /// Maps a code returned by Language to the number that WriteLMRegistry stores as
        /// "Language". Any code not listed, including null, gives 1033.
        /// </summary>
        private uint LangID(string strLanguage)
        {
            switch (strLanguage)
            {
                case "FR":
                    return 1036;
                case "US":
                    return 1033;
                case "GR":
                    return 1031;
                case "DU":
                    return 1043;
                case "PL":
                    return 1045;
                case "CZ":
                    return 1029;
                case "ENG_INT":
                    return 9;
                case "ENG_UK":
                    return 2057;
                case "FR_CA":
                    return 3084;
                case "RO":
                    return 24;
            }
            return 1033;
        }

        #endregion

        #region Registry API helper

        /// <summary>
        /// Opens with full access in the 64-bit registry view. Full access to machine-wide keys
        /// needs administrator rights; without them the call returns a nonzero code, which
        /// GetRegistryValue turns into its default.
        /// </summary>
        private int OpenRegistryKey(UInt32 iKeyParent, string strKeyName, ref UInt32 iRegOpenedKey)
        {
            return RegOpenKeyEx(iKeyParent, strKeyName, 0, KEY_ALL_ACCESS | KEY_WOW64_64KEY, ref iRegOpenedKey);
        }

        /// <summary>
        /// Same as the overload above, except that the caller chooses the access mask and view.
        /// WriteLicRegistry uses this to switch the WOW64 flag on or off.
        /// </summary>
        private int OpenRegistryKey(UInt32 iKeyParent, string strKeyName, ref UInt32 iRegOpenedKey, uint uiSam)
        {
            return RegOpenKeyEx(iKeyParent, strKeyName, 0, uiSam, ref iRegOpenedKey);
        }

        /// <summary>
        /// RegDeleteKeyEx removes only a key that has no subkeys, so RegDeleteKeyRecursive empties
        /// the key before calling this.
        /// </summary>
        private int DeleteRegistryKey(UInt32 iKeyParent, string strSubKey)
        {
            return RegDeleteKeyEx(iKeyParent, strSubKey, KEY_ALL_ACCESS | KEY_WOW64_64KEY, 0);
        }

        /// <summary>
        /// Encodes the string as UTF-16 into a buffer two bytes longer than the text, which leaves
        /// two zero bytes as the terminator, and passes that full length. For "abc" that is 6 bytes
        /// of text, an 8-byte buffer and a size of (3 + 1) * 2 = 8. A null string throws at
        /// ToCharArray.
        /// </summary>
        private int SetRegistryValue(UInt32 iRegOpenedKey, string strValueName, string strValue)
        {
            char[] ch = strValue.ToCharArray();
            byte[] chBytes = new byte[System.Text.Encoding.Unicode.GetByteCount(ch) + 2];
            System.Text.Encoding.Unicode.GetBytes(ch, 0, ch.Length, chBytes, 0);
            return RegSetValueEx(iRegOpenedKey, strValueName, 0, REG_SZ, chBytes, (strValue.Length + 1) * 2);
        }

        /// <summary>
        /// Stores the value as a 4-byte DWORD using BitConverter's byte order.
        /// </summary>
        private int SetRegistryValue(UInt32 iRegOpenedKey, string strValueName, UInt32 uiValue)
        {
            byte[] chBytes = BitConverter.GetBytes(uiValue);
            return RegSetValueEx(iRegOpenedKey, strValueName, 0, REG_DWORD, chBytes, 4);
        }

        /// <summary>
        /// Opens an existing key, writes one value and closes the key. If the key does not exist,
        /// the open error is returned unchanged and nothing is written. Callers that need a new key
        /// must create it first.
        /// </summary>
        private int SetRegistryValue(UInt32 iKeyParent, string strKeyName, string strValueName, string strValue)
        {
            uint iRegOpenedKey = 0;

            int iResult = OpenRegistryKey(iKeyParent, strKeyName, ref iRegOpenedKey);
            if (iResult != 0) return iResult;

            iResult = SetRegistryValue(iRegOpenedKey, strValueName, strValue);
            RegCloseKey(iRegOpenedKey);
            return iResult;
        }

        private int SetRegistryValue(UInt32 iKeyParent, string strKeyName, string strValueName, UInt32 uiValue)
        {
            uint iRegOpenedKey = 0;

            int iResult = OpenRegistryKey(iKeyParent, strKeyName, ref iRegOpenedKey);
            if (iResult != 0) return iResult;

            iResult = SetRegistryValue(iRegOpenedKey, strValueName, uiValue);
            RegCloseKey(iRegOpenedKey);
            return iResult;
        }

        /// <summary>
        /// RegCreateKeyEx opens the key when it exists and creates it otherwise, so these calls can
        /// be repeated on a reinstall. Whether the key was created or opened is discarded.
        /// </summary>
        private int CreateRegistryKey(UInt32 iKeyParent, string strKeyName, ref UInt32 iRegCreatedKey)
        {
            uint iRetVal = 0;

            return RegCreateKeyEx(iKeyParent, strKeyName, 0, null, 0, KEY_ALL_ACCESS | KEY_WOW64_64KEY, 0,
                ref iRegCreatedKey, ref iRetVal);
        }

        private int CreateRegistryKey(UInt32 iKeyParent, string strKeyName, ref UInt32 iRegCreatedKey, uint uiSam)
        {
            uint iRetVal = 0;

            return RegCreateKeyEx(iKeyParent, strKeyName, 0, null, 0, uiSam, 0,
                ref iRegCreatedKey, ref iRetVal);
        }

        //. Open the registry key if it exists. Returns the key value
        //. If value doesn't exist, returns the default
        private string GetRegistryValue(UInt32 iKeyParent, string strKeyName, string strValueName, string strDefaultValue)
        {
            // Returns strDefaultValue in four cases: the key cannot be opened, the value is
            // missing, the value holds no more than a terminator, or the second read fails. The
            // first query passes a null buffer only to learn the size.
            uint iRegOpenedKey = 0;
            int iResult = OpenRegistryKey(iKeyParent, strKeyName, ref iRegOpenedKey);
            if (iResult != 0) return strDefaultValue;

            uint uiValueType = 0;
            int iValueSize = 0;
            byte[] chBytes = null;
            iResult = RegQueryValueEx(iRegOpenedKey, strValueName, 0, ref uiValueType, chBytes, ref iValueSize);
            // A size of 2 or less is at most a lone null, so an empty string also gives the
            // default.
            if (iValueSize <= 2)
            {
                RegCloseKey(iRegOpenedKey);
                return strDefaultValue;
            }

            chBytes = new byte[iValueSize];
            iResult = RegQueryValueEx(iRegOpenedKey, strValueName, 0, ref uiValueType, chBytes, ref iValueSize);
            RegCloseKey(iRegOpenedKey);
            if (iResult != 0 || iValueSize <= 2) return strDefaultValue;

            // Decodes the bytes as UTF-16 and drops the last two. For "abc" stored with its
            // terminator, 8 bytes come back and 6 are decoded.
            return System.Text.Encoding.Unicode.GetString(chBytes, 0, iValueSize - 2); //. Strip the terminating null
        }

        //. Enumerates the keys underneath the specified key.
        //. Final string array is index from 0 to Length - 1.
        private static string[] EnumRegistrySubKeys(UInt32 iRegKey)
        {
            // Counts the subkeys in one pass, allocates the array, then reads the names in a
            // second pass. Returns null instead of an empty array when there are none. The
            // 1024-character buffer is longer than any registry key name. iBufSize is reset after
            // each call because the call overwrites it with the name length.
            UInt32 i = 0;
            UInt32 iKeyCount = 0;
            char[] chNameBuf = new char[1024];
            int iBufSize = 1024;
            int res = 0;

            //. First pass: only count the sub keys
            while ((res = RegEnumKeyEx(iRegKey, iKeyCount, chNameBuf, ref iBufSize, 0, 0, 0, 0)) == 0)
            {
                iBufSize = 1024;
                iKeyCount++; //. We just need the key count at this point
            }

            if (iKeyCount == 0) return null;

            string[] strKeyNames = new string[iKeyCount];

            //. Second pass: save the names of the sub keys
            while ((res = RegEnumKeyEx(iRegKey, i, chNameBuf, ref iBufSize, 0, 0, 0, 0)) == 0)
            {
                // iBufSize now holds the length of the returned name without its null, so exactly
                // that many characters are copied.
                string str = new string(chNameBuf, 0, iBufSize);
                strKeyNames[i] = str;
                iBufSize = 1024;
                i++;
            }

            return strKeyNames;
        }

        //. Recursively deletes the keys under the specified key, then the key itself
        private bool RegDeleteKeyRecursive(UInt32 iKeyParent, string strSubKey)
        {
            // Deletes the subtree depth first: for A containing B containing C, C is deleted, then
            // B, then A. Each child is deleted relative to this key's open handle, and the key
            // itself is deleted relative to its parent only after its own handle is closed.
            // Returns false when the key does not open or when any child deletion fails.
            uint iRegOpenedKey = 0;
            int iResult = OpenRegistryKey(iKeyParent, strSubKey, ref iRegOpenedKey);
            if (iResult != 0) return false;

            string[] tabSubKeysNames = EnumRegistrySubKeys(iRegOpenedKey);
            if (tabSubKeysNames != null)
            {
                foreach (string strSubKeyName in tabSubKeysNames)
                {
                    if (!RegDeleteKeyRecursive(iRegOpenedKey, strSubKeyName))
                        return false;
                }
            }

            RegCloseKey(iRegOpenedKey);
            iResult = DeleteRegistryKey(iKeyParent, strSubKey);
            return (iResult == 0);
        }

        /// <summary>
        /// Creates Applications\&lt;strAppName&gt; under the given key with four subkeys: an empty
        /// Commands key, Groups and Name each holding one value whose name and data are strAppName,
        /// and Loader whose MODULE value is strLoader. Result codes are stored but not checked.
        /// </summary>
        private void WriteApplicationRegistry(UInt32 iRegAdvance, string strAppName, string strLoader)
        {
            try
            {
                uint iRegOpenedKey = 0;
                uint iRegCreatedKey = 0;

                uint iRegCommands = 0;
                uint iRegGroups = 0;
                uint iRegLoader = 0;
                uint iRegName = 0;

                int iResult = CreateRegistryKey(iRegAdvance, "Applications", ref iRegOpenedKey);

                iResult = CreateRegistryKey(iRegOpenedKey, strAppName, ref iRegCreatedKey);
                iResult = CreateRegistryKey(iRegCreatedKey, "Commands", ref iRegCommands);
                iResult = RegCloseKey(iRegCommands);
                iResult = CreateRegistryKey(iRegCreatedKey, "Groups", ref iRegGroups);
                iResult = SetRegistryValue(iRegGroups, strAppName, strAppName);
                iResult = RegCloseKey(iRegGroups);
                iResult = CreateRegistryKey(iRegCreatedKey, "Loader", ref iRegLoader);
                iResult = SetRegistryValue(iRegLoader, "MODULE", strLoader);
                iResult = RegCloseKey(iRegLoader);
                iResult = CreateRegistryKey(iRegCreatedKey, "Name", ref iRegName);
                iResult = SetRegistryValue(iRegName, strAppName, strAppName);
                iResult = RegCloseKey(iRegName);

                iResult = RegCloseKey(iRegCreatedKey);
                iResult = RegCloseKey(iRegOpenedKey);
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        /// <summary>
        /// Builds the key
        /// Software\&lt;WELVIDEX_STARTMENU&gt;\&lt;TALLAVAN_APPADVANCE&gt;\&lt;AcadVersion&gt;\&lt;TALLAVAN_VERSION&gt;
        /// under HKEY_LOCAL_MACHINE one level at a time with create calls, so it works on a machine
        /// that has none of these keys. It fills the version key with application, command, group,
        /// loader, name and rebar script entries. It then writes Language, PATHBIN and PATHDATA
        /// through the path helper.
        /// </summary>
        private void WriteLMRegistry()
        {
            try
            {
                uint iRegSoftware = 0;
                uint iRegStartMenu = 0;
                uint iRegAdvance = 0;
                uint iRegAcadVersion = 0;
                uint iRegMajorVer = 0;

                int iResult = CreateRegistryKey(HKEY_LOCAL_MACHINE, "Software", ref iRegSoftware);
                iResult = CreateRegistryKey(iRegSoftware, WELVIDEX_STARTMENU, ref iRegStartMenu);
                iResult = CreateRegistryKey(iRegStartMenu, TALLAVAN_APPADVANCE, ref iRegAdvance);
                // The chain matches REG_HKLM_ADVANCE plus the same AcadVersion result, so it
                // creates exactly the key named by m_strAdvanceLMReg.
                iResult = CreateRegistryKey(iRegAdvance, AcadVersion(), ref iRegAcadVersion);
                iResult = CreateRegistryKey(iRegAcadVersion, TALLAVAN_VERSION, ref iRegMajorVer);

                string strLicDir = m_strLicDir;
                strLicDir.TrimEnd('\\');
                // License is written on the version-prefix key, one level above TALLAVAN_VERSION.
                // RemoveLMRegistry deletes only the lower key, so this value stays after an
                // uninstall.
                iResult = SetRegistryValue(iRegAcadVersion, "License", strLicDir);

                WriteApplicationRegistry(iRegMajorVer, TALLAVAN_APPLOADER, m_strBinDir + TALLAVAN_LOADER_ARX);
                WriteApplicationRegistry(iRegMajorVer, TALLAVAN_APPLISTGEN, m_strBinDir + TALLAVAN_REBARLISTGEN_ARX);

                uint iRegCommands = 0;
                iResult = CreateRegistryKey(iRegMajorVer, "Commands", ref iRegCommands);
                iResult = SetRegistryValue(iRegCommands, "TALLAVAN_LOAD", "TALLAVAN_LOAD");
                iResult = SetRegistryValue(iRegCommands, "grtcload", "grtcload");
                iResult = RegCloseKey(iRegCommands);

                uint iRegGroups = 0;
                iResult = CreateRegistryKey(iRegMajorVer, "Groups", ref iRegGroups);
                iResult = SetRegistryValue(iRegGroups, "ADV_MAIN", "ADV_MAIN");
                iResult = SetRegistryValue(iRegGroups, "advance", "advance");
                iResult = RegCloseKey(iRegGroups);

                uint iRegLoader = 0;
                iResult = CreateRegistryKey(iRegMajorVer, "Loader", ref iRegLoader);
                iResult = SetRegistryValue(iRegLoader, "MODULE", m_strBinDir + TALLAVAN_ADVANCE10_ARX);
                iResult = RegCloseKey(iRegLoader);

                uint iRegName = 0;
                iResult = CreateRegistryKey(iRegMajorVer, "Name", ref iRegName);
                iResult = SetRegistryValue(iRegName, "advance", "advance");
                iResult = RegCloseKey(iRegName);

                uint iRegRebarsScript = 0;
                iResult = CreateRegistryKey(iRegMajorVer, "Rebar scripts", ref iRegRebarsScript);
                // Each value name is a fixed identifier mapped to a script name, and this list is
                // the complete set the version key receives.
                iResult = SetRegistryValue(iRegRebarsScript, "{3f9ddb01-507c-4975-b4bc-61c39c7289f4}", "SlabOpeningRect");
                iResult = SetRegistryValue(iRegRebarsScript, "{29c9fb86-7291-4d9c-95d2-28f69a9dbbd9}", "WindowRect");
                iResult = SetRegistryValue(iRegRebarsScript, "{c5ee8da9-488c-4247-949e-d8296c147e39}", "FootingI");
                iResult = SetRegistryValue(iRegRebarsScript, "{1dfbe2aa-06a9-4200-abee-654bc9b3408b}", "DoorRect");
                iResult = SetRegistryValue(iRegRebarsScript, "{ab15ee1a-39cd-4c77-b9c6-ca97254818fb}", "WindowCirc");
                iResult = SetRegistryValue(iRegRebarsScript, "{84EB177E-96BD-4c06-B6E8-F00007F40739}", "DoorCirc");
                iResult = SetRegistryValue(iRegRebarsScript, "{7cd1d077-d08b-4065-bdb1-0c689a1a4ef3}", "ColumnCirc");
                iResult = SetRegistryValue(iRegRebarsScript, "{ed1cacad-dba9-4b3b-b8ad-eddaeeec4027}", "WallOpeningCirc");
                iResult = SetRegistryValue(iRegRebarsScript, "{8298dfe6-3874-45c4-8f82-0cfab6009283}", "BeamRect");
                iResult = SetRegistryValue(iRegRebarsScript, "{bea0aa5f-a7b1-49f0-a716-09000cf17147}", "WallOpeningRect");
                iResult = SetRegistryValue(iRegRebarsScript, "{ecb1d864-b14a-4c68-865a-e9736c89fc8d}", "ColumnRect");
                iResult = SetRegistryValue(iRegRebarsScript, "{9cf7e6ef-660c-4a17-bf35-4a671db7302b}", "SlabOpeningCirc");
                iResult = SetRegistryValue(iRegRebarsScript, "{a6a67a02-2f7f-449c-a646-8031a03110a5}", "Lintel");
                iResult = SetRegistryValue(iRegRebarsScript, "{343cb02b-cc41-4314-8279-dab8867c03d9}", "BeamRectWithMesh");
                iResult = SetRegistryValue(iRegRebarsScript, "{6c40a603-093c-4ef2-8e32-0283779ead98}", "Wall");
                iResult = SetRegistryValue(iRegRebarsScript, "{55db93cf-3423-4afe-b7fa-192e26448750}", "FootingParametric");
                iResult = SetRegistryValue(iRegRebarsScript, "{70471929-93c7-4074-b4fa-ef0f1bc368fe}", "Slab");
                iResult = SetRegistryValue(iRegRebarsScript, "{37fdefd6-93fb-4627-877f-6c9949ec1862}", "Stairs");
                iResult = SetRegistryValue(iRegRebarsScript, "{77964af4-f1f6-4f1d-b352-cbc41bd93e59}", "UserSection");
                iResult = SetRegistryValue(iRegRebarsScript, "{01b37212-0c08-4568-9515-bfe3a531dea9}", "BeamContinuous");
                iResult = SetRegistryValue(iRegRebarsScript, "{3a18bc40-948b-480c-8230-5a3c6fb5088e}", "OpeningRectPart");
                iResult = SetRegistryValue(iRegRebarsScript, "{76df02fc-1339-4018-be05-222bcffe7a55}", "OpeningElevatorPit");
                iResult = RegCloseKey(iRegRebarsScript);

                // Each registry handle is independent, so closing parents before children does not
                // affect the closes that follow.
                iResult = RegCloseKey(iRegSoftware);
                iResult = RegCloseKey(iRegStartMenu);
                iResult = RegCloseKey(iRegAdvance);
                iResult = RegCloseKey(iRegAcadVersion);
                iResult = RegCloseKey(iRegMajorVer);

                // These writes open m_strAdvanceLMReg without creating it, so they must come after
                // the create chain above. Written earlier, the open would fail and nothing would
                // be stored.
                iResult = SetRegistryValue(HKEY_LOCAL_MACHINE, m_strAdvanceLMReg, "Language", LangID(Language()));

                // PATHBIN is stored without its trailing backslash, and RegisterComponents later
                // adds "\Bin\". With targetDir "C:\App\", PATHBIN is stored as "C:\App" and read
                // back as "C:\App\Bin\".
                string strTargetDir = m_strTargetDir.TrimEnd('\\');
                iResult = SetRegistryValue(HKEY_LOCAL_MACHINE, m_strAdvanceLMReg, "PATHBIN", strTargetDir);

                string strAppDataDir = m_strAppDataDir.TrimEnd('\\');
                iResult = SetRegistryValue(HKEY_LOCAL_MACHINE, m_strAdvanceLMReg, "PATHDATA", strAppDataDir);
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        /// <summary>
        /// Registers the license file type machine-wide and clears the current user's per-extension
        /// entries for it. The extension key's default value names the class
        /// TALLAVAN_LICENSEINSTALL, whose shell\Open\Command runs the license installer on the
        /// opened file. bTry64Reg adds KEY_WOW64_64KEY to every open and create. The sum equals a
        /// bitwise OR here, because that flag bit is not part of KEY_ALL_ACCESS.
        /// </summary>
        private void WriteLicRegistry(bool bTry64Reg)
        {
            try
            {
                
                uint regKey = 0;
                uint regKeyParam = KEY_ALL_ACCESS;
                if (bTry64Reg)
                    regKeyParam = KEY_ALL_ACCESS + KEY_WOW64_64KEY;

                CreateRegistryKey(HKEY_CLASSES_ROOT, LICENSE_FILE_EXTENSION, ref regKey, regKeyParam);
                // An empty value name writes the key's default value.
                SetRegistryValue(regKey, "", TALLAVAN_LICENSEINSTALL);
                RegCloseKey(regKey);

                uint regRoot = 0;
                CreateRegistryKey(HKEY_CLASSES_ROOT, TALLAVAN_LICENSEINSTALL, ref regRoot, regKeyParam);

                uint regShell = 0;
                CreateRegistryKey(regRoot, "shell", ref regShell, regKeyParam);

                uint regOpen = 0;
                CreateRegistryKey(regShell, "Open", ref regOpen, regKeyParam);

                uint regCommand = 0;
                CreateRegistryKey(regOpen, "Command", ref regCommand, regKeyParam);
                // With m_strWelvidexCommonDir "D:\X\", the command is "D:\X\ACLicenseInstall.exe"
                // "%1", with both parts quoted. The shell replaces %1 with the full path of the
                // opened file.
                String strCommand = '"' + m_strWelvidexCommonDir + TALLAVAN_LICENSEINSTALLEXT + "\" \"%1\"";

                SetRegistryValue(regCommand, "", strCommand);

                RegCloseKey(regCommand);
                RegCloseKey(regOpen);
                RegCloseKey(regShell);
                RegCloseKey(regRoot);

                // Cancel the open with commands
                uint CUroot = 0;
                // The chain walks down to the Explorer FileExts key under HKEY_CURRENT_USER one
                // level at a time. A level that fails to open leaves its handle at 0, and every
                // call below it then returns an error code instead of throwing.
                OpenRegistryKey(HKEY_CURRENT_USER, "Software", ref CUroot, regKeyParam);
                uint CUM = 0;
                OpenRegistryKey(CUroot, "Microsoft", ref CUM, regKeyParam);
                uint CUW = 0;
                OpenRegistryKey(CUM, "Windows", ref CUW, regKeyParam);
                uint CUCV = 0;
                OpenRegistryKey(CUW, "CurrentVersion", ref CUCV, regKeyParam);
                uint CUE = 0;
                OpenRegistryKey(CUCV, "Explorer", ref CUE, regKeyParam);
                uint CUF = 0;
                OpenRegistryKey(CUE, "FileExts", ref CUF, regKeyParam);
                uint CUFL = 0;
                OpenRegistryKey(CUF, LICENSE_FILE_EXTENSION, ref CUFL, regKeyParam);

                // Delete Open With List
                RegDeleteKey(CUFL, "OpenWithList");
                // RegDeleteKey removes a key only when it has no subkeys. So the two list keys go
                // first, and the extension key is deleted after its handle is closed.
                RegDeleteKey(CUFL, "OpenWithProgids");

                RegCloseKey(CUFL);
                RegDeleteKey(CUF, LICENSE_FILE_EXTENSION);

                RegCloseKey(CUF);
                RegCloseKey(CUE);
                RegCloseKey(CUCV);
                RegCloseKey(CUW);
                RegCloseKey(CUM);
                RegCloseKey(CUroot);
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        /// <summary>
        /// Writes the per-user defaults with the managed registry API, below the same version path
        /// as the machine-wide entries: Settings chosen by language, Browser window values and
        /// three SymbolFolders entries. CreateSubKey opens keys that already exist, so a reinstall
        /// overwrites the values in place.
        /// </summary>
        private void WriteCURegistry()
        {
            try
            {
                RegistryKey softwareKey = Registry.CurrentUser.CreateSubKey("Software");
                RegistryKey gainsbourgKey = softwareKey.CreateSubKey(WELVIDEX_STARTMENU);
                RegistryKey advanceKey = gainsbourgKey.CreateSubKey(TALLAVAN_APPADVANCE);
                RegistryKey acadVersionKey = advanceKey.CreateSubKey(AcadVersion());
                RegistryKey majorKey = acadVersionKey.CreateSubKey(TALLAVAN_VERSION);
                RegistryKey settingsKey = majorKey.CreateSubKey("Settings");
                settingsKey.SetValue("WizardNewEnabled", "1");

                // Every code that Language can return has a case here, so one block of settings is
                // always written. ENG_INT uses the same values as US.
                switch (Language())
                {
                    case "FR":
                        settingsKey.SetValue("Country", "France");
                        settingsKey.SetValue("ReinfStandard", "NF P 02-016");
                        settingsKey.SetValue("ReinfMeshStandard", "NF A 35-016/024");
                        settingsKey.SetValue("Symbol", "€");
                        settingsKey.SetValue("Money", "Euro");
                        // Number-like settings such as Metrics are passed as strings and so are
                        // stored as string values. The Browser values below are ints and are
                        // stored as DWORD values.
                        settingsKey.SetValue("Metrics", "4");
                        settingsKey.SetValue("Catalog", "Europe");
                        break;
                    case "US":
                        settingsKey.SetValue("Country", "United States");
                        settingsKey.SetValue("ReinfStandard", "ACI");
                        settingsKey.SetValue("ReinfMeshStandard", "CSA A23 I");
                        settingsKey.SetValue("Symbol", "$");
                        settingsKey.SetValue("Money", "Dollars");
                        settingsKey.SetValue("Metrics", "5");
                        settingsKey.SetValue("Catalog", "US");
                        break;
                    case "DU":
                        settingsKey.SetValue("Country", "België");
                        settingsKey.SetValue("ReinfStandard", "NBN A 24-302");
                        settingsKey.SetValue("ReinfMeshStandard", "NBN A 24-303");
                        settingsKey.SetValue("Symbol", "€");
                        settingsKey.SetValue("Money", "Euro");
                        settingsKey.SetValue("Metrics", "4");
                        settingsKey.SetValue("Catalog", "Europe");
                        break;
                    case "GR":
                        settingsKey.SetValue("Country", "Deutschland");
                        settingsKey.SetValue("ReinfStandard", "DIN 1356-10");
                        settingsKey.SetValue("ReinfMeshStandard", "DIN 1045");
                        settingsKey.SetValue("Symbol", "€");
                        settingsKey.SetValue("Money", "Euro");
                        settingsKey.SetValue("Metrics", "4");
                        settingsKey.SetValue("Catalog", "Europe");
                        break;
                    case "PL":
                        settingsKey.SetValue("Country", "Polska");
                        settingsKey.SetValue("ReinfStandard", "PN-B-03264");
                        settingsKey.SetValue("ReinfMeshStandard", "PN-B-03264");
                        settingsKey.SetValue("Symbol", "Zl");
                        settingsKey.SetValue("Money", "Zloty");
                        settingsKey.SetValue("Metrics", "1");
                        settingsKey.SetValue("Catalog", "Europe");
                        break;
                    case "CZ":
                        settingsKey.SetValue("Country", "Česká Republika");
                        settingsKey.SetValue("ReinfStandard", "DIN 1356-10");
                        settingsKey.SetValue("ReinfMeshStandard", "DIN 1045");
                        settingsKey.SetValue("Symbol", "€");
                        settingsKey.SetValue("Money", "Euro");
                        settingsKey.SetValue("Metrics", "4");
                        settingsKey.SetValue("Catalog", "Europe");
                        break;
                    case "ENG_INT":
                        settingsKey.SetValue("Country", "United States");
                        settingsKey.SetValue("ReinfStandard", "ACI");
                        settingsKey.SetValue("ReinfMeshStandard", "CSA A23 I");
                        settingsKey.SetValue("Symbol", "$");
                        settingsKey.SetValue("Money", "Dollars");
                        settingsKey.SetValue("Metrics", "5");
                        settingsKey.SetValue("Catalog", "US");
                        break;
                    case "ENG_UK":
                        settingsKey.SetValue("Country", "United Kingdom");
                        settingsKey.SetValue("ReinfStandard", "BS 8666 2005");
                        settingsKey.SetValue("ReinfMeshStandard", "BS 4483 2005");
                        settingsKey.SetValue("Symbol", "L");
                        settingsKey.SetValue("Money", "Pounds");
                        settingsKey.SetValue("Metrics", "5");
                        settingsKey.SetValue("Catalog", "US");
                        break;
                    case "FR_CA":
                        settingsKey.SetValue("Country", "Canada");
                        settingsKey.SetValue("ReinfStandard", "CSA A23 M");
                        settingsKey.SetValue("ReinfMeshStandard", "CSA A23 M");
                        settingsKey.SetValue("Symbol", "$");
                        settingsKey.SetValue("Money", "Dollars");
                        settingsKey.SetValue("Metrics", "4");
                        settingsKey.SetValue("Catalog", "Europe");
                        break;
                    case "RO":
                        settingsKey.SetValue("Country", "România");
                        settingsKey.SetValue("ReinfStandard", "STAS 438/1,3-89");
                        settingsKey.SetValue("ReinfMeshStandard", "P 59-86");
                        settingsKey.SetValue("Symbol", "RON");
                        settingsKey.SetValue("Money", "Leu");
                        settingsKey.SetValue("Metrics", "4");
                        settingsKey.SetValue("Catalog", "Europe");
                        break;
                }
                settingsKey.Close();

                RegistryKey browserKey = majorKey.CreateSubKey("Browser");
                browserKey.SetValue("height", 240);
                browserKey.SetValue("IsFloating", 1);
                browserKey.SetValue("left", 59);
                browserKey.SetValue("top", 129);
                browserKey.SetValue("width", 202);
                browserKey.Close();

                // The subkey names use the same resource keys as RenameSymbolFolders, so the
                // registry entries carry the same localized names as the renamed folders. A
                // missing resource gives null, and CreateSubKey then throws, which ends the
                // method.
                ResourceManager rm = new ResourceManager("CustomActions.Strings", Assembly.GetExecutingAssembly());
                string strSymbolFormwork = rm.GetString(Language() + "_SymbolFormwork");
                string strSymbolRebar = rm.GetString(Language() + "_SymbolRebar");
                string strDynamicReinforcement = rm.GetString(Language() + "_DynamicReinforcement");

                RegistryKey symbolsKey = majorKey.CreateSubKey("SymbolFolders");
                RegistryKey formworkKey = symbolsKey.CreateSubKey(strSymbolFormwork);
                // Each folder key has exactly one of the three flags set to 1, which marks its
                // category.
                formworkKey.SetValue("Formwork", 1);
                formworkKey.SetValue("Reinforcement", 0);
                formworkKey.SetValue("DynamicReinforcement", 0);
                formworkKey.Close();

                RegistryKey rebarKey = symbolsKey.CreateSubKey(strSymbolRebar);
                rebarKey.SetValue("Formwork", 0);
                rebarKey.SetValue("Reinforcement", 1);
                rebarKey.SetValue("DynamicReinforcement", 0);
                rebarKey.Close();

                RegistryKey drKey = symbolsKey.CreateSubKey(strDynamicReinforcement);
                drKey.SetValue("Formwork", 0);
                drKey.SetValue("Reinforcement", 0);
                drKey.SetValue("DynamicReinforcement", 1);
                drKey.Close();

                symbolsKey.Close();

                majorKey.Close();
                acadVersionKey.Close();
                advanceKey.Close();
                gainsbourgKey.Close();
                softwareKey.Close();
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        /// <summary>
        /// The country folders inside Formwork and Reinforcement are renamed while those parents
        /// still have their original names. Renaming the parents first would leave the inner paths
        /// pointing at folders that no longer exist.
        /// </summary>
        private void RenameSymbolFolders()
        {
            RenameCountryFolders(m_strSymbolDir + @"Formwork\");
            RenameCountryFolders(m_strSymbolDir + @"Reinforcement\");
            TranslateDir(m_strSymbolDir, @"Formwork", "SymbolFormwork");
            TranslateDir(m_strSymbolDir, @"Reinforcement", "SymbolRebar");
            TranslateDir(m_strSymbolDir, @"Dynamic Reinforcement", "DynamicReinforcement");
            TranslateDir(m_strSymbolDir, @"User", "SymbolOthers");
        }

        /// <summary>
        /// Renames the fixed subfolders of one country folder to their localized names. "Bars" and
        /// "Bars &amp; Fabrics" are separate folders, so the order between them does not matter.
        /// </summary>
        private void RenameListSubFolders(string strListDir)
        {
            TranslateDir(strListDir, @"Bars", "Bars");
            TranslateDir(strListDir, @"Bars & Fabrics", "BarsMeshes");
            TranslateDir(strListDir, @"Fabrics", "Meshes");
            TranslateDir(strListDir, @"Formwork", "Formwork");
            TranslateDir(strListDir, @"Bar supports", "BarSupports");
        }

        /// <summary>
        /// Subfolders are renamed inside each country folder first, and then RenameCountryFolders
        /// renames the country folders themselves, for the same path reason as in
        /// RenameSymbolFolders.
        /// </summary>
        private void RenameListFolders()
        {
            RenameListSubFolders(m_strListDir + @"Belgium\");
            RenameListSubFolders(m_strListDir + @"Canada\");
            RenameListSubFolders(m_strListDir + @"France\");
            RenameListSubFolders(m_strListDir + @"Germany\");
            RenameListSubFolders(m_strListDir + @"Italy\");
            RenameListSubFolders(m_strListDir + @"Netherlands\");
            RenameListSubFolders(m_strListDir + @"Poland\");
            RenameListSubFolders(m_strListDir + @"Romania\");
            RenameListSubFolders(m_strListDir + @"Switzerland\");
            RenameListSubFolders(m_strListDir + @"US\");
            RenameListSubFolders(m_strListDir + @"Czech\");
            RenameCountryFolders(m_strListDir);
        }

        /// <summary>
        /// Moves strParentDir + strOld to strParentDir plus the resource
        /// "&lt;language&gt;_&lt;strNew&gt;", so strParentDir must end with a backslash. For
        /// example, for the France list folder and language GR, "Bars" becomes the value of
        /// GR_Bars. A missing source folder, or a resource equal to the old name, makes
        /// Directory.Move throw. The catch keeps each rename independent of the others.
        /// </summary>
        private void TranslateDir(string strParentDir, string strOld, string strNew)
        {
            try
            {
                ResourceManager rm = new ResourceManager("CustomActions.Strings", Assembly.GetExecutingAssembly());
                Directory.Move(strParentDir + strOld, strParentDir + rm.GetString(Language() + "_" + strNew));
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        private void RenameCountryFolders(string strListDir)
        {
            TranslateDir(strListDir, "Belgium", "Belgium");
            TranslateDir(strListDir, "Canada", "Canada");
            TranslateDir(strListDir, "France", "France");
            TranslateDir(strListDir, "Germany", "Germany");
            TranslateDir(strListDir, "Italy", "Italy");
            TranslateDir(strListDir, "Netherlands", "Netherlands");
            TranslateDir(strListDir, "Poland", "Poland");
            TranslateDir(strListDir, "Romania", "Romania");
            TranslateDir(strListDir, "Switzerland", "Switzerland");
            // The folder "US" uses the resource key "UnitedStates"; in every other call the folder
            // name and key are the same.
            TranslateDir(strListDir, "US", "UnitedStates");
            TranslateDir(strListDir, "Sweden", "Sweden");
            TranslateDir(strListDir, "Czech", "Czech");
        }

        /// <summary>
        /// Registers three modules in every host profile. The main module gets two commands, two
        /// groups, no REGPATH and LoadCtrls 0x01 + 0x04 + 0x08 = 13. The loader gets 0x02, and the
        /// list generator gets 13. The last line records PRODUCT_NAME under REG_HKLM_GRTCINSTALLS,
        /// which must already exist because the path helper does not create keys.
        /// </summary>
        private void RegisterApplications()
        {
            RegisterApp(TALLAVAN_APPADVANCE, m_strBinDir + TALLAVAN_ADVANCE10_ARX, @"",
                       0x01 + 0x04 + 0x08, new string[] { "TALLAVAN_LOAD", "grtcload" }, new string[] { "ADV_MAIN", "advance" });
            RegisterApp(TALLAVAN_APPLOADER, m_strBinDir + TALLAVAN_LOADER_ARX, @"HKEY_LOCAL_MACHINE\" +
                       m_strAdvanceLMReg + @"Applications\TALLAVANLoader10", 0x02);
            RegisterApp(TALLAVAN_APPLISTGEN, m_strBinDir + TALLAVAN_REBARLISTGEN_ARX, @"HKEY_LOCAL_MACHINE\" +
                       m_strAdvanceLMReg + @"Applications\TALLAVANRebarListGen", 0x01 + 0x04 + 0x08);
            SetRegistryValue(HKEY_LOCAL_MACHINE, REG_HKLM_GRTCINSTALLS, PRODUCT_NAME, "Installed");
        }

        /// <summary>
        /// For each profile under both key families, opens the existing Applications key under
        /// HKEY_LOCAL_MACHINE and creates the module's key. It writes Description, Loader,
        /// LoadCtrls as a DWORD, REGPATH when strRegHome is not empty, and Commands and Groups
        /// whose values carry their own names. For the loader module, the same entries are also
        /// written per user. Results are not checked, so a profile without an Applications key gets
        /// nothing written.
        /// </summary>
        private void RegisterApp(string strAppName, string strLoader, string strRegHome, int dwFlag,
                                string[] tabCommands, string[] tabGroups)
        {
            try
            {
                string[] tabAutoCadPath = new string[0];

                FindAcadPaths(AcadVersion(), TALLAVAN_AUTOCAD_KEY, ref tabAutoCadPath);
                FindAcadPaths(AcadLTVersion(), TALLAVAN_AUTOCADLT_KEY, ref tabAutoCadPath);

                foreach (string strKey in tabAutoCadPath)
                {
                    uint iRegOpenedKey = 0;
                    string strAppsKey = strKey + @"Applications\";
                    int iResult = OpenRegistryKey(HKEY_LOCAL_MACHINE, strAppsKey, ref iRegOpenedKey);
                    uint iRegApp = 0;
                    iResult = CreateRegistryKey(iRegOpenedKey, strAppName, ref iRegApp);
                    iResult = SetRegistryValue(iRegApp, "Description", strAppName);
                    // Only when the profile key contains "ACAD-201:409" and the loader path
                    // contains the loader name is the loader replaced by
                    // TALLAVANLoader10_2004.arx. The check is "> 0", so a match at position 0 is
                    // not counted.
                    if (strAppsKey.IndexOf("ACAD-201:409") > 0 && strLoader.IndexOf(TALLAVAN_APPLOADER) > 0)
                    {
                        string strPath = m_strBinDir + @"TALLAVANLoader10_2004.arx";
                        iResult = SetRegistryValue(iRegApp, "Loader", strPath);
                    }
                    else
                    {
                        iResult = SetRegistryValue(iRegApp, "Loader", strLoader);
                    }
                    // dwFlag is stored as a DWORD through the uint overload.
                    iResult = SetRegistryValue(iRegApp, "LoadCtrls", (uint)dwFlag);
                    if (strRegHome.Length > 0) iResult = SetRegistryValue(iRegApp, "REGPATH", strRegHome);
                    uint iRegCommands = 0;
                    iResult = CreateRegistryKey(iRegApp, "Commands", ref iRegCommands);

                    foreach (string strCommand in tabCommands)
                    {
                        SetRegistryValue(iRegCommands, strCommand, strCommand);
                    }

                    uint iRegGroups = 0;
                    iResult = CreateRegistryKey(iRegApp, "Groups", ref iRegGroups);

                    foreach (string strGroup in tabGroups)
                    {
                        SetRegistryValue(iRegGroups, strGroup, strGroup);
                    }

                    RegCloseKey(iRegGroups);
                    RegCloseKey(iRegCommands);
                    RegCloseKey(iRegApp);
                    RegCloseKey(iRegOpenedKey);
                }

                // Only the loader module is also registered under HKEY_CURRENT_USER, using the
                // same profile paths.
                if (strAppName == TALLAVAN_APPLOADER) // Per user load
                {
                    foreach (string strKey in tabAutoCadPath)
                    {
                        uint iRegOpenedKey = 0;
                        uint iDummy = 0;
                        string strAppsKey = strKey + @"Applications\";
                        // Creating and then closing the key makes sure the per-user Applications
                        // path exists, because the open that follows does not create it. The
                        // handle from that open is the one used below.
                        int iResult = CreateRegistryKey(HKEY_CURRENT_USER, strAppsKey, ref iDummy);
                        RegCloseKey(iDummy);
                        iResult = OpenRegistryKey(HKEY_CURRENT_USER, strAppsKey, ref iRegOpenedKey);
                        uint iRegApp = 0;
                        iResult = CreateRegistryKey(iRegOpenedKey, strAppName, ref iRegApp);
                        iResult = SetRegistryValue(iRegApp, "Description", strAppName);
                        // Unlike the machine-wide branch, this test checks only the profile path
                        // and not strLoader.
                        if (strAppsKey.IndexOf("ACAD-201:409") > 0)
                        {
                            string strPath = m_strBinDir + @"TALLAVANLoader10_2004.arx";
                            iResult = SetRegistryValue(iRegApp, "Loader", strPath);
                        }
                        else
                        {
                            iResult = SetRegistryValue(iRegApp, "Loader", strLoader);
                        }

                        iResult = SetRegistryValue(iRegApp, "LoadCtrls", (uint)dwFlag);
                        if (strRegHome.Length > 0) iResult = SetRegistryValue(iRegApp, "REGPATH", strRegHome);
                        uint iRegCommands = 0;
                        iResult = CreateRegistryKey(iRegApp, "Commands", ref iRegCommands);

                        foreach (string strCommand in tabCommands)
                        {
                            SetRegistryValue(iRegCommands, strCommand, strCommand);
                        }

                        uint iRegGroups = 0;
                        iResult = CreateRegistryKey(iRegApp, "Groups", ref iRegGroups);

                        foreach (string strGroup in tabGroups)
                        {
                            SetRegistryValue(iRegGroups, strGroup, strGroup);
                        }

                        RegCloseKey(iRegGroups);
                        RegCloseKey(iRegCommands);
                        RegCloseKey(iRegApp);
                        RegCloseKey(iRegOpenedKey);
                    }
                }
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        /// <summary>
        /// Removes the module's key and all its subkeys from the Applications key of every host
        /// profile under HKEY_LOCAL_MACHINE. For a profile without that key, RegDeleteKeyRecursive
        /// just returns false.
        /// </summary>
        private void UnregisterApp(string strAppName)
        {
            try
            {
                string[] tabAutoCadPath = new string[0];

                FindAcadPaths(AcadVersion(), TALLAVAN_AUTOCAD_KEY, ref tabAutoCadPath);
                FindAcadPaths(AcadLTVersion(), TALLAVAN_AUTOCADLT_KEY, ref tabAutoCadPath);

                foreach (string strKey in tabAutoCadPath)
                {
                    uint iRegOpenedKey = 0;
                    int iResult = OpenRegistryKey(HKEY_LOCAL_MACHINE, strKey + @"Applications\", ref iRegOpenedKey);
                    RegDeleteKeyRecursive(iRegOpenedKey, strAppName);
                    RegCloseKey(iRegOpenedKey);
                }
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        private void RegisterApp(string strAppName, string strLoader, string strRegHome, int dwFlag)
        {
            // Passing empty command and group lists still creates the Commands and Groups keys,
            // but leaves them empty.
            RegisterApp(strAppName, strLoader, strRegHome, dwFlag, new string[0], new string[0]);
        }

        /// <summary>
        /// Derives every folder path and the machine registry key from installer parameters. Paths
        /// are joined by plain concatenation, so each parameter is expected to end with a
        /// backslash; for example, targetDir "C:\App\" gives m_strBinDir "C:\App\Bin\". A missing
        /// parameter reads as null, which concatenation treats as empty, giving relative paths such
        /// as "Bin\".
        /// </summary>
        private void InitFolders()
        {
            m_strAppDataDir = Context.Parameters["commonAppDataDir"] + @"Welvidex\AdvanceConcrete\2010\";
            m_strTargetDir = Context.Parameters["targetDir"];
            // m_strMenuDir and m_strBinDir name the same folder.
            m_strMenuDir = m_strTargetDir + @"Bin\";
            m_strBinDir = m_strTargetDir + @"Bin\";
            m_strUnitsDir = m_strAppDataDir + @"Support\";
            m_strDriverDir = m_strTargetDir + @"Driver\";
            m_strCommonDir = Context.Parameters["commonFilesDir"];
            m_strCommonx86Dir = Context.Parameters["commonFilesx86Dir"];
            m_strWelvidexCommonDir = m_strCommonDir + @"Welvidex\";
            m_strWelvidexCommonx86Dir = m_strCommonx86Dir + @"Welvidex\";
            m_strAutodeskCommonDir = m_strCommonDir + @"Autodesk Shared\AcDwgFilter\";
            m_strDSCCommonDir = m_strCommonDir + @"DSC CCT GmbH\Common\Bin\";
            

            // Licensing 
            m_strProgramDir = Context.Parameters["programFilesDir"];
            m_strLicDir = Context.Parameters["commonAppDataDir"] + @"Welvidex\License\";

            m_strWinDir = Context.Parameters["winDir"];
            m_strSystemDir = Context.Parameters["sysDir"];
            m_strListDir = m_strAppDataDir + @"Support\Template\List\";
            m_strSymbolDir = m_strAppDataDir + @"Support\Symbol\";

            // This key is built from AcadVersion at call time, so the Setup10 flags must read the
            // same at install and at uninstall for both to address the same key.
            m_strAdvanceLMReg = REG_HKLM_ADVANCE + AcadVersion() + "\\" + TALLAVAN_VERSION + "\\";
            m_strProgramsMenuDir = Context.Parameters["programsMenuDir"];
        }

        #endregion




        #region Undo installation
        /// <summary>
        /// Uninstall and Rollback share UndoCustomActions. base.Uninstall runs after it, because
        /// UndoCustomActions catches its own exceptions.
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            UndoCustomActions();
            base.Uninstall(savedState);
        }

        /// <summary>
        /// Both deletions share one try block, so if the Symbol folder is missing, the List folder
        /// is left in place.
        /// </summary>
        public void DeleteListFolders()
        {
            try
            {
                Directory.Delete(m_strSymbolDir, true);
                Directory.Delete(m_strListDir, true);
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }


        /// <summary>
        /// Deletes a folder tree if it exists. Each top-level file first has its attributes reset
        /// to Archive alone, which clears read-only, and is then deleted on its own, so one refused
        /// file does not stop the rest. The recursive Directory.Delete then removes whatever
        /// remains.
        /// </summary>
        public void RecursiveDeleteAll(string strPath)
        {
            try
            {
                if (Directory.Exists(strPath))
                {
                    String[] Files = Directory.GetFiles(strPath);

                    // Delete all files from the Directory
                    foreach (String file in Files)
                    {
                        try
                        {
                            File.SetAttributes(file, FileAttributes.Archive);
                            File.Delete(file);
                        } catch (System.UnauthorizedAccessException e)
                        {
                            ShowError(e);
                        }
                    }

                    // An exception here, including one caused by a file refused above, is caught
                    // by the outer handler.
                    Directory.Delete(strPath, true);
                }
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        public void DeleteData()
        {
            try
            {
                string strCommonApp = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                string strLocalApp = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                string strRoaming = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                string strLocalPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

                // These steps expect the Personal folder to sit two levels below the profiles
                // root. If the path has fewer than two backslashes, LastIndexOf returns -1 and
                // Substring throws, which sends control to the catch.
                int iLastIndexOfSlash = strLocalPath.LastIndexOf("\\");
                string strPathWithoutMyDocument = strLocalPath.Substring(0, iLastIndexOfSlash);
                int iLastIndexOfSlash2 = strPathWithoutMyDocument.LastIndexOf("\\");
                string strPathWithoutDocAndSettings = strPathWithoutMyDocument.Substring(0, iLastIndexOfSlash2);
                string strUserName = strLocalPath.Substring(iLastIndexOfSlash2 + 1, iLastIndexOfSlash - iLastIndexOfSlash2 - 1);

                // Very first delete the common application data
                string strDataPath = strCommonApp + @"\Welvidex\AdvanceConcrete\2010";
                RecursiveDeleteAll(strDataPath);

                // When the roaming path does not contain the user name, the other users' folders
                // cannot be built by replacement, so only the common folder is deleted.
                int nIndex = strRoaming.IndexOf(strUserName);
                if (nIndex < 0)
                {
                    // This is true in Vista but not in XP: we can just ignore and leave.
                    return;
                }
                string[] tabDirs = Directory.GetDirectories(strPathWithoutDocAndSettings);
                foreach (string strOne in tabDirs)
                {
                    string strSuffix = strOne.Substring(strPathWithoutDocAndSettings.Length);

                    string strMySourceDir = strRoaming + @"\Welvidex\AdvanceConcrete\2010";
                    string strTargetDir = strMySourceDir.Replace(strUserName, strSuffix);
                    RecursiveDeleteAll(strTargetDir);

                    strMySourceDir = strLocalApp + @"\Welvidex\AdvanceConcrete\2010";
                    strTargetDir = strMySourceDir.Replace(strUserName, strSuffix);
                    RecursiveDeleteAll(strTargetDir);
                }
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        /// <summary>
        /// Rollback runs the same undo steps as uninstall.
        /// </summary>
        public override void Rollback(IDictionary savedState)
        {
            UndoCustomActions();
            base.Rollback(savedState);
        }

        /// <summary>
        /// Reverses Install in an order with dependencies. InitFolders runs first to set the paths.
        /// RegisterEnabler reads its module path from the machine key before RemoveLMRegistry
        /// deletes that key. RemoveTemporaryRegistry deletes the Setup10 flags only after every
        /// step that calls Language or AcadVersion. The Bin folder is deleted last, because
        /// UnRegisterComponents runs tools stored in it.
        /// </summary>
        private void UndoCustomActions()
        {
            try
            {
                InitFolders();

                if (UndoAD()) return;

                // UninstallLicense stops the license service before anything else is removed.
                UninstallLicense();

                DeleteData();

                // Delete common directory
                DeletePathCommonFiles();

                // Remove path to binaries
                DelPath(m_strBinDir);

                // DelPath removes only entries that have a ';' before them. The common folder is
                // handled by DeletePathCommonFiles instead, which keeps it in PATH while it still
                // holds files.
                DelPath(m_strAutodeskCommonDir);

                DelPath(m_strAppDataDir);


                // Unregister applications
                UnregisterApplications();

                // Unregister Controls and other dlls
                UnRegisterComponents();
                // UnregisterApplications has just removed the TALLAVAN_APPADVANCE entries;
                // RegisterEnabler may register that name again with a different module.
                RegisterEnabler();

                // Remove registries
                RemoveLMRegistry();
                RemoveCURegistry();

                // Delete List/Symbol folder to force regenerating them
                DeleteListFolders();

                RemoveTemporaryRegistry();

                // Remove shortcuts
                RemoveStartMenu();

                RecursiveDeleteAll(m_strBinDir);
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        /// <summary>
        /// Uses the same host test as InstallAD. For the "AD" host, the only undo step is removing
        /// the common folder from PATH when it holds no files.
        /// </summary>
        private bool UndoAD()
        {
            // are we AutoCAD ?
            string host = Context.Parameters["host"];

            if (host == "AD")
            {
                DeletePathCommonFiles();
                return true;
            }
            
            return false;
        }


        /// <summary>
        /// Deletes one product folder under the shared start-menu folder, with everything in it. A
        /// missing folder throws and is caught, so RemoveStartMenu can try every name.
        /// </summary>
        private void RemoveStartMenuEx(string strMenuProductName)
        {
            try
            {
                // Delete the start menu
                string strGainsbourg = Path.Combine(m_strProgramsMenuDir, WELVIDEX_STARTMENU);
                string strFolder = Path.Combine(strGainsbourg, strMenuProductName);
                Directory.Delete(strFolder, true);
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        private void RemoveStartMenu()
        {

            try
            {
                // These four names are the ones CreateStartMenu can produce: the default and the
                // FR/FR_CA, RO and GR variants.
                RemoveStartMenuEx(MENU_PRODUCT_NAME);
                RemoveStartMenuEx("Advance Béton 2010");
                RemoveStartMenuEx("Advance Beton 2010");
                RemoveStartMenuEx("Advance Massivbau 2010");

                // If other products are still registered, do not delete
                string strValueAS = GetRegistryValue(HKEY_LOCAL_MACHINE, REG_HKLM_GRTCINSTALLS, "AdvanceSteel", "KeyNotFound");
                // GetRegistryValue returns the sentinel "KeyNotFound" both when the other
                // product's value is missing and when it is empty, so either case counts as not
                // installed.
                if (strValueAS == "KeyNotFound")
                {
                    string strGainsbourg = Path.Combine(m_strProgramsMenuDir, WELVIDEX_STARTMENU);
                    string[] tabDirs = Directory.GetDirectories(strGainsbourg);
                    // The shared folder is deleted only when it has no subfolders and exactly
                    // three files, all of them .url files, which matches the three links
                    // CreateStartMenu adds. Any other content keeps the folder.
                    if (tabDirs.GetLength(0) == 0)
                    {
                        string[] tabFiles = Directory.GetFiles(strGainsbourg);
                        if (tabFiles.GetLength(0) == 3)
                        {
                            string[] tabFilesUrl = Directory.GetFiles(strGainsbourg, "*.url");
                            if (tabFilesUrl.GetLength(0) == 3)
                            {
                                Directory.Delete(strGainsbourg, true);
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        /// <summary>
        /// Picks the resource library for the current language and deletes it from the Bin folder
        /// together with AUTOREBAR_DLL. FR_CA shares FR's file, RO and the English codes use the US
        /// file, and any other code keeps the US default. File.Delete does not throw when the file
        /// is missing.
        /// </summary>
        private void DeleteResourceFiles()
        {
            try
            {
                string strResourceDLL = CADIHMUS_DLL;

                string langue = Language();
                switch (langue)
                {
                    case "FR":
                    case "FR_CA":
                        strResourceDLL = CADIHMFR_DLL;
                        break;
                    case "DU":
                        strResourceDLL = CADIHMDU_DLL;
                        break;
                    case "US":
                    case "ENG_UK":
                    case "ENG_INT":
                        strResourceDLL = CADIHMUS_DLL;
                        break;
                    case "CZ":
                        strResourceDLL = CADIHMCZ_DLL;
                        break;
                    case "GR":
                        strResourceDLL = CADIHMGR_DLL;
                        break;
                    case "RO":
                        strResourceDLL = CADIHMUS_DLL;
                        break;
                    case "PL":
                        strResourceDLL = CADIHMPL_DLL;
                        break;
                }

                File.Delete(m_strBinDir + strResourceDLL);
                File.Delete(m_strBinDir + AUTOREBAR_DLL);
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        private void RemoveLMRegistry()
        {
            try
            {
                // With the R17 flag this gives REG_HKLM_ADVANCE + "R17\10.1". Only that key and
                // its subtree are deleted, so the version-prefix key and its License value remain.
                string strGalDir = REG_HKLM_ADVANCE + AcadVersion();
                strGalDir += @"\" + TALLAVAN_VERSION;
                RegDeleteKeyRecursive(HKEY_LOCAL_MACHINE, strGalDir);
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        /// <summary>
        /// Deletes the same relative path under HKEY_CURRENT_USER, which removes the Settings,
        /// Browser and SymbolFolders keys written by WriteCURegistry.
        /// </summary>
        private void RemoveCURegistry()
        {
            try
            {
                string strGalDir = REG_HKLM_ADVANCE + AcadVersion();
                strGalDir += @"\" + TALLAVAN_VERSION;
                RegDeleteKeyRecursive(HKEY_CURRENT_USER, strGalDir);
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        /// <summary>
        /// Deletes the Setup10 key that holds the flags; passing false means a missing key is not
        /// an error. DeleteSubKey throws when the key still has subkeys, and a missing Advance key
        /// gives null, which throws at the call; both are caught. After this runs, Language returns
        /// "US" and AcadVersion returns "R16".
        /// </summary>
        private void RemoveTemporaryRegistry()
        {
            try
            {
                RegistryKey softwareKey = Registry.CurrentUser.OpenSubKey(@"Software\Welvidex\Advance", true);
                softwareKey.DeleteSubKey(VAL_SETUP, false);
                softwareKey.Close();
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        /// <summary>
        /// Reads the module path stored under the object enabler's Loader key in the machine
        /// registry. When that file exists, TALLAVAN_APPADVANCE is registered again in every host
        /// profile with that module as its loader. An empty or missing value gives "", and
        /// File.Exists("") is false.
        /// </summary>
        private void RegisterEnabler()
        {
            string strModule = GetRegistryValue(HKEY_LOCAL_MACHINE, m_strAdvanceLMReg + @"Applications\TALLAVANObjectEnabler\Loader", "MODULE", "");
            if (File.Exists(strModule))
            {
                RegisterApp(TALLAVAN_APPADVANCE, strModule, @"HKEY_LOCAL_MACHINE\" +
                   m_strAdvanceLMReg + @"Applications\TALLAVANObjectEnabler", 0x01 + 0x04 + 0x08);
            }
        }

        /// <summary>
        /// Removes the three module keys from every profile, then deletes the PRODUCT_NAME value
        /// that RegisterApplications wrote.
        /// </summary>
        private void UnregisterApplications()
        {
            UnregisterApp(TALLAVAN_APPADVANCE);
            UnregisterApp(TALLAVAN_APPLOADER);
            UnregisterApp(TALLAVAN_APPLISTGEN);

            try
            {
                uint iRegOpenedKey = 0;

                int iResult = OpenRegistryKey(HKEY_LOCAL_MACHINE, REG_HKLM_GRTCINSTALLS, ref iRegOpenedKey);
                RegDeleteValue(iRegOpenedKey, PRODUCT_NAME);
                RegCloseKey(iRegOpenedKey);
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        /// <summary>
        /// The PATH entry is dropped only when the common folder holds no files; subfolders are not
        /// counted. When the folder does not exist, Directory.GetFiles throws, and the error is
        /// caught here.
        /// </summary>
        private void DeletePathCommonFiles()
        {
            try
            {
                // Delete only if directory is empty
                string[] tabFiles = Directory.GetFiles(m_strWelvidexCommonDir);
                if (tabFiles.Length == 0)
                {
                    DelPath(m_strWelvidexCommonDir);
                }
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        /// <summary>
        /// Removes ";" + strRemove from the machine PATH by exact, case-sensitive text match. The
        /// entry must be spelled as AddPath wrote it and must not be the first entry. For
        /// "A;C:\App\Bin\;B" and "C:\App\Bin\", the result is "A;B". If there is no machine PATH,
        /// nothing changes.
        /// </summary>
        private void DelPath(string strRemove)
        {
            string strPaths = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine);
            if (strPaths != null)
            {
                strPaths = strPaths.Replace(";" + strRemove, "");
                Environment.SetEnvironmentVariable("PATH", strPaths, EnvironmentVariableTarget.Machine);
            }
        }

        #endregion

        #region Licensing

        /// <summary>
        /// Stops the license service first. Unless a file named ACLicenseInstaller.exe exists in
        /// the common folder, it then deletes the machine-wide extension key and runs the service
        /// installer with -r for the TALLAVAN_LICENSE_SERVER name. When that file is present,
        /// nothing else is removed here.
        /// </summary>
        private void UninstallLicense()
        {
            string strRegKeyLicFile = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\FLEXlm License Manager\Welvidex License Server", "License", @"C:\Program Files\Welvidex\License\2010\Advance.aclic");
            StopLicenseServer();

            if (File.Exists(m_strWelvidexCommonDir + "ACLicenseInstaller.exe"))
            {
            }
            else
            {
                RegDeleteKeyRecursive(HKEY_CLASSES_ROOT, LICENSE_FILE_EXTENSION);

                string m_strFlexLMInstallApp = m_strWelvidexCommonDir + @"FlexLM116\installs.exe";
                string m_strFlexLMInstallArgs = " -n \"Welvidex License Server\" -r ";
                LaunchApp(m_strFlexLMInstallApp, m_strFlexLMInstallArgs);
            }
        }

        /// <summary>
        /// Creating a ServiceController does not check that the service exists. For a missing
        /// service, CanStop throws InvalidOperationException, which is caught here. Stop requests
        /// the stop and returns without waiting for the service to end.
        /// </summary>
        private static void StopLicenseServer()
        {
            try
            {
                ServiceController svcController = new ServiceController(TALLAVAN_LICENSE_SERVER);
                if (svcController.CanStop)
                    svcController.Stop();
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        /// <summary>
        /// Tests the language flags in the fixed order FR, DU, GR, PL, CZ, ENG_UK, ENG_INT, FR_CA,
        /// RO and returns the first non-empty one, or "US" when none is set. For example, with both
        /// DU and RO set, DU wins. Each call reads the registry again.
        /// </summary>
        private string Language()
        {
            string strLang = (string)Registry.GetValue(@"HKEY_CURRENT_USER\" + REG_HKLM_ADVANCE + VAL_SETUP, "FR", "");
            // The null test covers a missing Setup10 key, for which GetValue returns null instead
            // of the default.
            if (strLang != null && strLang.Length > 0)
                return "FR";

            strLang = (string)Registry.GetValue(@"HKEY_CURRENT_USER\" + REG_HKLM_ADVANCE + VAL_SETUP, "DU", "");
            if (strLang != null && strLang.Length > 0)
                return "DU";

            strLang = (string)Registry.GetValue(@"HKEY_CURRENT_USER\" + REG_HKLM_ADVANCE + VAL_SETUP, "GR", "");
            if (strLang != null && strLang.Length > 0)
                return "GR";

            strLang = (string)Registry.GetValue(@"HKEY_CURRENT_USER\" + REG_HKLM_ADVANCE + VAL_SETUP, "PL", "");
            if (strLang != null && strLang.Length > 0)
                return "PL";

            strLang = (string)Registry.GetValue(@"HKEY_CURRENT_USER\" + REG_HKLM_ADVANCE + VAL_SETUP, "CZ", "");
            if (strLang != null && strLang.Length > 0)
                return "CZ";

            strLang = (string)Registry.GetValue(@"HKEY_CURRENT_USER\" + REG_HKLM_ADVANCE + VAL_SETUP, "ENG_UK", "");
            if (strLang != null && strLang.Length > 0)
                return "ENG_UK";

            strLang = (string)Registry.GetValue(@"HKEY_CURRENT_USER\" + REG_HKLM_ADVANCE + VAL_SETUP, "ENG_INT", "");
            if (strLang != null && strLang.Length > 0)
                return "ENG_INT";

            strLang = (string)Registry.GetValue(@"HKEY_CURRENT_USER\" + REG_HKLM_ADVANCE + VAL_SETUP, "FR_CA", "");
            if (strLang != null && strLang.Length > 0)
                return "FR_CA";

            strLang = (string)Registry.GetValue(@"HKEY_CURRENT_USER\" + REG_HKLM_ADVANCE + VAL_SETUP, "RO", "");
            if (strLang != null && strLang.Length > 0)
                return "RO";

            return "US";
        }
        #endregion

        #region Registry Components

        //RegSvr32 on ATL and MFC Dlllscript.rgs
        private void RegisterComponents()
        {
            // PATHBIN is the value that WriteLMRegistry stored without a trailing backslash, so
            // adding "\Bin\" rebuilds the Bin folder path. When PATHBIN is missing, the empty
            // default leaves just "\Bin\".
            string strPathBin = GetRegistryValue(HKEY_LOCAL_MACHINE, m_strAdvanceLMReg, "PATHBIN", "") + "\\Bin\\";
            if (strPathBin == null) return;

            string strRegGrafRsgExe = strPathBin + "regrgs.exe";
            string strArgGr = null;

            string strFileGrDbReader = m_strWelvidexCommonDir + "GrDbReader.exe";
            // The reader is registered from the common folder before any script is processed.
            LaunchApp(strFileGrDbReader, "/regserver");

            // Each .rgs file is first run through regrgs.exe, then parsed here to add any CLSID
            // and TypeLib keys that are still missing, and then deleted; afterwards the RGS folder
            // itself is removed. A missing RGS folder makes GetFiles throw, and the exception
            // leaves this method and skips the remaining Install steps.
            string[] tabRgsFile = Directory.GetFiles(strPathBin + @"RGS");

            foreach (string strFile in tabRgsFile)
            {
                // With strPathBin "C:\App\Bin\", the argument is /s "C:\App\Bin\RGS\x.rgs"
                // MODULE="C:\App\Bin\\". The literal adds one more backslash before the closing
                // quote.
                strArgGr = "/s \"" + strFile + "\" MODULE=\"" + strPathBin + "\\\"";
                LaunchApp(strRegGrafRsgExe, strArgGr);

                StreamReader sr = null;
                try
                {
                    sr = File.OpenText(strFile);
                    string strCls = null;
                    string strClsDesc = null;
                    string strDll = null;
                    string strPrg = null;
                    string strInd = null;
                    string strThr = null;
                    string strLib = null;
                    // The script is scanned line by line, and each recognized keyword fills one
                    // field. A class is written as soon as its CLSID, DLL path and type library
                    // have all been seen.
                    while (!sr.EndOfStream)
                    {
                        string strLine = sr.ReadLine();
                        // A ForceRemove line supplies the class id in braces and the description
                        // between the first two single quotes. For example, "ForceRemove {1111} =
                        // s 'My Class'" gives "{1111}" and "My Class". A brace or quote at
                        // position 0 is not accepted, because the tests require an index above 0.
                        if (strLine.Contains("ForceRemove") == true)
                        {
                            int a = strLine.IndexOf('{');
                            int b = strLine.IndexOf('}');
                            if (b > a && a > 0)
                            {
                                strCls = strLine.Substring(a, b - a + 1);
                                a = strLine.IndexOf('\'');
                                if (a > 0)
                                {
                                    b = strLine.IndexOf('\'', a + 1);
                                    if (b > a)
                                    {
                                        strClsDesc = strLine.Substring(a + 1, b - a - 1);
                                    }
                                }
                            }
                        }

                        // "VersionIndependentProgID" also contains "ProgID", so such lines are
                        // excluded here and handled by the next test.
                        if (strLine.Contains("ProgID") == true
                            && strLine.Contains("VersionIndependentProgID") == false)
                        {
                            int a = strLine.IndexOf('\'');
                            if (a > 0)
                            {
                                int b = strLine.IndexOf('\'', a + 1);
                                if (b > a)
                                {
                                    strPrg = strLine.Substring(a + 1, b - a - 1);
                                }
                            }
                        }

                        if (strLine.Contains("VersionIndependentProgID") == true)
                        {
                            int a = strLine.IndexOf('\'');
                            if (a > 0)
                            {
                                int b = strLine.IndexOf('\'', a + 1);
                                if (b > a)
                                {
                                    strInd = strLine.Substring(a + 1, b - a - 1);
                                }
                            }
                        }

                        if (strLine.Contains("InprocServer32") == true)
                        {
                            int a = strLine.IndexOf('\'');
                            if (a > 0)
                            {
                                int b = strLine.IndexOf('\'', a + 1);
                                if (b > a)
                                {
                                    strDll = strLine.Substring(a + 1, b - a - 1);
                                    // %MODULE% is replaced by the Bin path, so with the path above
                                    // '%MODULE%x.dll' becomes C:\App\Bin\x.dll.
                                    strDll = strDll.Replace("%MODULE%", strPathBin);
                                }
                            }
                        }

                        if (strLine.Contains("ThreadingModel") == true)
                        {
                            int a = strLine.IndexOf('\'');
                            if (a > 0)
                            {
                                int b = strLine.IndexOf('\'', a + 1);
                                if (b > a)
                                {
                                    strThr = strLine.Substring(a + 1, b - a - 1);
                                }
                            }
                        }

                        if (strLine.Contains("TypeLib") == true)
                        {
                            int a = strLine.IndexOf('{');
                            int b = strLine.IndexOf('}');
                            if (b > a && a > 0)
                            {
                                strLib = strLine.Substring(a, b - a + 1);
                            }
                        }

                        // Only strCls and strDll are cleared after writing. The type library,
                        // ProgIDs, threading model and description therefore carry over to the
                        // next class in the same file unless later lines replace them.
                        if (strCls != null && strDll != null && strLib != null)
                        {
                            uint iRegOpenedKey = 0;
                            uint iRegTypeLibs = 0;
                            uint iRegOpenClsid = 0;
                            uint iRegTypeLibDef = 0;

                            int iResult = OpenRegistryKey(HKEY_CLASSES_ROOT, @"CLSID", ref iRegOpenedKey);
                            if (iResult == 0)
                            {
                                iResult = OpenRegistryKey(iRegOpenedKey, strCls, ref iRegOpenClsid);
                                // Keys are written only when the CLSID is not registered yet, so
                                // an entry left by regrgs.exe above stays as it is. The
                                // description, ProgID and VersionIndependentProgID are expected to
                                // have been read, because the string helper throws on null.
                                if (iResult != 0)
                                {
                                    // Key/Values not already defined
                                    uint hKey = 0;
                                    uint hKeyEx = 0;
                                    uint iRegistry = 0;
                                    uint iRegTypeLib = 0;

                                    CreateRegistryKey(iRegOpenedKey, strCls, ref iRegOpenClsid);
                                    SetRegistryValue(iRegOpenClsid, "", strClsDesc);
                                    CreateRegistryKey(iRegOpenClsid, "ProgID", ref hKey);
                                    SetRegistryValue(hKey, "", strPrg);
                                    RegCloseKey(hKey);
                                    CreateRegistryKey(iRegOpenClsid, "VersionIndependentProgID", ref hKeyEx);
                                    SetRegistryValue(hKeyEx, "", strInd);
                                    RegCloseKey(hKeyEx);
                                    CreateRegistryKey(iRegOpenClsid, "InprocServer32", ref iRegistry);
                                    SetRegistryValue(iRegistry, "", strDll);
                                    if (strThr != null)
                                    {
                                        SetRegistryValue(iRegistry, "ThreadingModel", strThr);
                                    }
                                    RegCloseKey(iRegistry);
                                    CreateRegistryKey(iRegOpenClsid, "TypeLib", ref iRegTypeLib);
                                    SetRegistryValue(iRegTypeLib, "", strLib);
                                    RegCloseKey(iRegTypeLib);
                                    // Also programmable
                                    uint iKey = 0;
                                    CreateRegistryKey(iRegOpenClsid, "Programmable", ref iKey);
                                    RegCloseKey(iKey);

                                    RegCloseKey(iRegOpenClsid);
                                }
                                else
                                {
                                    RegCloseKey(iRegOpenClsid);
                                }
                                RegCloseKey(iRegOpenedKey);
                            }

                            iResult = OpenRegistryKey(HKEY_CLASSES_ROOT, @"TypeLib", ref iRegTypeLibs);
                            if (iResult == 0)
                            {
                                iResult = OpenRegistryKey(iRegTypeLibs, strLib, ref iRegTypeLibDef);
                                if (iResult != 0)
                                {
                                    // Key/Values not already defined
                                    uint idVer = 0;
                                    uint idLoc = 0;
                                    uint idLib = 0;
                                    // The type library is recorded as version 1.0, locale 0,
                                    // win64, pointing at the same DLL path as the class.
                                    CreateRegistryKey(iRegTypeLibs, strLib, ref iRegTypeLibDef);
                                    CreateRegistryKey(iRegTypeLibDef, "1.0", ref idVer);
                                    CreateRegistryKey(idVer, "0", ref idLoc);
                                    CreateRegistryKey(idLoc, "win64", ref idLib);
                                    SetRegistryValue(idLib, "", strDll);
                                    RegCloseKey(idLib);
                                    RegCloseKey(idLoc);
                                    RegCloseKey(idVer);
                                    RegCloseKey(iRegTypeLibDef);
                                }
                                else
                                {
                                    RegCloseKey(iRegTypeLibDef);
                                }

                                RegCloseKey(iRegTypeLibs);
                            }

                            strCls = null;
                            strDll = null;
                        }
                    }
                    sr.Close();
                }
                catch (System.Exception e)
                {
                    if (sr != null) sr.Close();
                    ShowError(e);
                }
                // The script is deleted whether or not parsing succeeded, because the catch above
                // does not rethrow.
                File.Delete(strFile);
            }
            RecursiveDeleteAll(strPathBin + @"RGS");
        }

        //RegSvr32 on ATL and MFC dlllscript.rgs
        private void UnRegisterComponents()
        {
            // Fills seven fixed slots. Slots 0 and 1 hold the language's x86 and x64 controls in
            // the common folder, slots 2 to 5 hold controls and msxml3.dll in Bin, and slot 6
            // holds the property list control, preferring the 64-bit file. Each file that exists
            // is unregistered silently with regsvr32. Then the script, the two managed assemblies
            // and the reader are unregistered, and any .rgs files left in Bin\RGS are run with /u
            // and deleted.
            string[] tabCOMDll = new string[7];
            // FR_CA shares FR's controls. Codes without their own branch, including the English
            // ones, use the Us files.
            if (Language() == "FR" || Language() == "FR_CA")
            { 
                tabCOMDll.SetValue(m_strWelvidexCommonDir + @"TALLAVANAcadControls10x86Fr.ocx", 0);
                tabCOMDll.SetValue(m_strWelvidexCommonDir + @"TALLAVANAcadControls10x64Fr.ocx", 1);
            }
            else if (Language() == "DU")
            {
                tabCOMDll.SetValue(m_strWelvidexCommonDir + @"TALLAVANAcadControls10x86Du.ocx", 0);
                tabCOMDll.SetValue(m_strWelvidexCommonDir + @"TALLAVANAcadControls10x64Du.ocx", 1);
            }
            else if (Language() == "GR")
            {
                tabCOMDll.SetValue(m_strWelvidexCommonDir + @"TALLAVANAcadControls10x86Gr.ocx", 0);
                tabCOMDll.SetValue(m_strWelvidexCommonDir + @"TALLAVANAcadControls10x64Gr.ocx", 1);
            }
            else if (Language() == "PL")
            {
                tabCOMDll.SetValue(m_strWelvidexCommonDir + @"TALLAVANAcadControls10x86Pl.ocx", 0);
                tabCOMDll.SetValue(m_strWelvidexCommonDir + @"TALLAVANAcadControls10x64Pl.ocx", 1);
            }
            else if (Language() == "CZ")
            {
                tabCOMDll.SetValue(m_strWelvidexCommonDir + @"TALLAVANAcadControls10x86Cz.ocx", 0);
                tabCOMDll.SetValue(m_strWelvidexCommonDir + @"TALLAVANAcadControls10x64Cz.ocx", 1);
            }
            else if (Language() == "RO")
            {
                tabCOMDll.SetValue(m_strWelvidexCommonDir + @"TALLAVANAcadControls10x86Ro.ocx", 0);
                tabCOMDll.SetValue(m_strWelvidexCommonDir + @"TALLAVANAcadControls10x64Ro.ocx", 1);
            }
            else
            {
                tabCOMDll.SetValue(m_strWelvidexCommonDir + @"TALLAVANAcadControls10x86Us.ocx", 0);
                tabCOMDll.SetValue(m_strWelvidexCommonDir + @"TALLAVANAcadControls10x64Us.ocx", 1);
            }
            tabCOMDll.SetValue(m_strBinDir + @"ExtremityOffset10.ocx", 2);
            tabCOMDll.SetValue(m_strBinDir + @"MultiSelectComboUnit10.ocx", 3);
            tabCOMDll.SetValue(m_strBinDir + @"MultiSelectUnitCtrl10.ocx", 4);
            tabCOMDll.SetValue(m_strBinDir + @"msxml3.dll", 5);

            // When the 64-bit property list is present, unregister it instead
			if (File.Exists(m_strWelvidexCommonDir + @"GRSPropList10-64.ocx"))
            {
                tabCOMDll.SetValue(m_strWelvidexCommonDir + @"GRSPropList10-64.ocx", 6);
            }
            else
            {
                tabCOMDll.SetValue(m_strWelvidexCommonDir + @"GRSPropList10.ocx", 6);
            }

            // Every slot is filled above, so no null reaches File.Exists.
            foreach (string strFileApp in tabCOMDll)
            {
                if (File.Exists(strFileApp))
                    LaunchApp("regsvr32.exe", " /s /u \"" + strFileApp + "\"");
            }

            string strReggrafrsgExe = m_strBinDir + "regrgs.exe";
            string strArg = "/s /u \"" + m_strBinDir + "script.rgs\" MODULE=\"" + m_strSystemDir + "atl.dll\"";
            LaunchApp(strReggrafrsgExe, strArg);

            //Unregister all dlls
            string reggrafAssemblyExe = m_strBinDir + "regasm.exe";
            // regasm.exe is the copy in Bin, run with /u to undo the /codebase registration of
            // each assembly.
            string reggrafAssemblyArgs = "\"" + m_strBinDir + "GRTCBMPtoWMF.dll\" /codebase /s /u ";
            LaunchApp(reggrafAssemblyExe, reggrafAssemblyArgs);

            reggrafAssemblyArgs = "\"" + m_strBinDir + "AdvanceRibbon10.dll\" /codebase /s /u";
            LaunchApp(reggrafAssemblyExe, reggrafAssemblyArgs);

            // Unregister Grdb
            string strFileGrDbReader = m_strBinDir + "grdbreader.exe";
            LaunchApp(strFileGrDbReader, "/unregserver");

            // Process script.rgs in Driver
            try
            {
                // A missing RGS folder throws here and is caught, so only this last part is
                // skipped.
                string[] tabRgsFile = Directory.GetFiles(m_strBinDir + @"RGS");

                foreach (string strFile in tabRgsFile)
                {
                    strArg = "/s /u \"" + strFile + "\" MODULE=\"" + m_strBinDir + "\\\"";
                    LaunchApp(strReggrafrsgExe, strArg);
                    File.Delete(strFile);
                }
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        private void InstallThirdParty()
        {
            try
            {
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        /// <summary>
        /// Deletes generated menu files from Bin and standard.uts from the support folder.
        /// File.Delete ignores missing files, but a missing folder throws and skips the deletions
        /// after it.
        /// </summary>
        private void DeleteAutoFiles()
        {
            try
            {
                File.Delete(m_strMenuDir + "advance10.mnr");
                File.Delete(m_strMenuDir + "advance10.mnc");
                File.Delete(m_strMenuDir + "TALLAVANListGen.mnr");
                File.Delete(m_strMenuDir + "TALLAVANListGen.mnc");
                File.Delete(m_strMenuDir + "TALLAVANListGen.cui");
                File.Delete(m_strUnitsDir + "standard.uts");
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        private void SetupLicense()
        {
            RegisterACLIC();
        }

        private void RegisterACLIC()
        {
            // Remove the Command value of
            // HKEY_CLASSES_ROOT\AdvanceConcreteLicenseFile\Shell\Open\Command
            try
            {
                RegistryKey aclreg = Registry.ClassesRoot.OpenSubKey(@"AdvanceConcreteLicenseFile\Shell\Open\Command", true);
                // DeleteValue removes the value named "Command", not the key's default value, and
                // throws when that value does not exist. A missing key gives null, which throws at
                // this call. Both cases are caught.
                aclreg.DeleteValue("Command");
                aclreg.Close();
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }



        /// <summary>
        /// Does nothing when FLEXLM_LICENSE_MANAGER already holds a non-empty REGVAL_WELVIDEX_LIC
        /// value. Otherwise it points that value at LICENSE_FILE_NAME in the 2010 subfolder of
        /// m_strLicDir and creates both folders. It then calls GACMakeDemo.GetFullNameFullVersion
        /// with a date-derived number, the file name, and the license and Windows folders without
        /// trailing backslashes.
        /// </summary>
        private void MakeDemoLicense()
        {
            try
            {
                string strRegVal = (string)Microsoft.Win32.Registry.GetValue(FLEXLM_LICENSE_MANAGER, REGVAL_WELVIDEX_LIC, "");
                if (strRegVal != null && strRegVal.Length > 0) return;
                    string strLicDir = m_strLicDir + @"2010\";
                    // Registry.SetValue creates the key if it does not exist yet.
                    Registry.SetValue(FLEXLM_LICENSE_MANAGER, REGVAL_WELVIDEX_LIC, strLicDir + LICENSE_FILE_NAME);

                    DateTime dt = DateTime.Today;
                    // The number depends only on today's date. When day + month + year add up to
                    // 2030, it is (2030 + 77) * 77 = 162239. It is passed by reference.
                    int lFacility = (dt.Day + dt.Month + dt.Year + 77) * 77;
                    // CreateDirectory does nothing when the folder already exists. The parent
                    // folder is created before its 2010 subfolder.
                    Directory.CreateDirectory(m_strLicDir);
                    Directory.CreateDirectory(strLicDir);
                    GACMakeDemo.GetFullNameFullVersion(ref lFacility, LICENSE_FILE_NAME, strLicDir.TrimEnd('\\'), m_strWinDir.TrimEnd('\\'), 15, "10100");
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }


        /// <summary>
        /// Reports whether a service named TALLAVAN_LICENSE_SERVER can be opened on the local
        /// machine. Opening the manager with full access needs administrator rights. Any failure
        /// returns false, and every handle that was opened is closed on each path.
        /// </summary>
        private bool IsLicenseServerInstalled()
        {
          // Open the database
          IntPtr hSCM = OpenSCManager("", SERVICES_ACTIVE_DATABASE, SC_MANAGER_ALL_ACCESS);
          if (hSCM.Equals(IntPtr.Zero))
          {
              return false;
          }

          // open our service
          IntPtr hService = OpenService(hSCM, TALLAVAN_LICENSE_SERVER, SERVICE_QUERY_CONFIG);
          if (hService.Equals(IntPtr.Zero))
          {
              CloseServiceHandle(hSCM);
              return false;
          }

          CloseServiceHandle(hService);
          CloseServiceHandle(hSCM);

          return true;
        }

        /// <summary>
        /// Returns at once when the service already exists. Otherwise it stops any service with
        /// that name, then runs the installer with -r to remove an old registration. It installs
        /// the service again with the license file under m_strLicDir and the server executable from
        /// the common folder, and finally writes 3 as the service's Start DWORD.
        /// </summary>
        private void CreateFlexLMService()
        {
            try
            {
                if (IsLicenseServerInstalled())
                {
                    return;
                }

                StopLicenseServer();

                string m_strFlexLMInstallApp = m_strWelvidexCommonDir + @"FlexLM116\installs.exe";
                string m_strFlexLMInstallArgs = " -n \"Welvidex License Server\" -r ";
                LaunchApp(m_strFlexLMInstallApp, m_strFlexLMInstallArgs);

                m_strFlexLMInstallArgs = " -n \"Welvidex License Server\" ";
                // Both paths are quoted so that spaces in them stay intact. The full argument
                // reads -n "<service name>" -c "<m_strLicDir>2010\advance.ACLic" -e "<server
                // executable in the common folder>".
                string m_strFlexLMInstallCopyArg = " -c \"" + m_strLicDir + @"2010\advance.ACLic""";
                string m_strFlexLMInstallExecArg = " -e \""
                                                      + m_strWelvidexCommonDir
                                                      + @"FlexLM116\lmgrd.exe""";
                LaunchApp(m_strFlexLMInstallApp, m_strFlexLMInstallArgs + m_strFlexLMInstallCopyArg + m_strFlexLMInstallExecArg);

                string strReg = @"HKEY_LOCAL_MACHINE\System\CurrentControlSet\Services\Welvidex License Server";
                // Registry.SetValue with RegistryValueKind.DWord writes a DWORD value and creates
                // the service key if it does not exist.
                Registry.SetValue(strReg, "Start", 3, RegistryValueKind.DWord);
            }
            catch (System.Exception e)
            {
                ShowError(e);
            }
        }

        #endregion
    }
 }
