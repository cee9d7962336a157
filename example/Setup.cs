using System;
using System.Collections;
using System.Configuration.Install;
using Microsoft.Win32;

namespace CustomActions.Example
{
    /// <summary>
    /// Does the product setup's part for the custom actions, and no more: makes the install
    /// context from "/name=value" parameters and calls Install, Uninstall or Rollback.
    /// Setup.exe install|uninstall|rollback [/host=AD] [/targetDir=...] ... [/language=FR] [/acad=R17]
    /// </summary>
    class Setup
    {
        static int Main(string[] args)
        {
            if (args.Length == 0 || (args[0] != "install" && args[0] != "uninstall" && args[0] != "rollback"))
            {
                Console.Error.WriteLine("usage: Setup.exe install|uninstall|rollback [/name=value ...]");
                return 2;
            }

            string[] tabParams = new string[args.Length - 1];
            Array.Copy(args, 1, tabParams, 0, tabParams.Length);
            GAGInstaller installer = new GAGInstaller();
            installer.Context = new InstallContext(null, tabParams);
            // Mono's InstallContext keeps the '/' before each name and lowers the case of the
            // values: set them as the .NET Framework parses them.
            foreach (string strParam in tabParams)
            {
                string[] tabPair = strParam.TrimStart('/', '-').Split(new char[] { '=' }, 2);
                installer.Context.Parameters[tabPair[0]] = tabPair.Length > 1 ? tabPair[1] : "";
            }

            if (args[0] == "install")
            {
                // The setup's dialog leaves the chosen language and CAD release where the
                // installer reads them.
                foreach (string strChoice in new string[] { "language", "acad" })
                {
                    string strValue = installer.Context.Parameters[strChoice];
                    if (!String.IsNullOrEmpty(strValue))
                        Registry.SetValue(@"HKEY_CURRENT_USER\Software\Welvidex\Advance\Setup10", strValue, strValue);
                }
                installer.Install(new Hashtable());
            }
            else if (args[0] == "uninstall")
                installer.Uninstall(new Hashtable());
            else
                installer.Rollback(new Hashtable());

            Console.WriteLine(args[0] + " done");
            return 0;
        }
    }
}
