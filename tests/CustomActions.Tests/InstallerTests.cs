/*
 * Runs the setup through Machine, which drives example/start.sh on a fresh temporary folder per
 * test, and then checks the results as files and as registry keys stored as folders. A test that
 * needs a prepared state runs the "layout" action first, seeds keys or files, and only then runs
 * install, uninstall or rollback. Machine.Run fails the test on any nonzero exit, so a test also
 * proves that its action ran to the end. Values are compared as text, so paths must match
 * character for character, backslashes included.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace CustomActions.Tests
{
    /// <summary>
    /// The installer's jobs and the rules they rest on, each run through example/start.sh on a
    /// folder of its own.
    /// </summary>
    public class InstallerTests
    {
        /// <summary>
        /// Case here does not matter: Machine.Key lowers each name to find the key's folder.
        /// </summary>
        private const string PRODUCT_KEY = @"Software\Welvidex\Advance\R17\10.1";
        private const string PROFILE_APPS = @"Software\Autodesk\AutoCAD\R17.0\ACAD-5001:409\Applications";
        private const string ENVIRONMENT = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";
        private const string FLEXLM = @"Software\FLEXlm License Manager";
        private const string SERVICE = @"System\CurrentControlSet\Services\Welvidex License Server";
        private const string INSTALLS = @"Software\Welvidex\InstalledPrograms";
        private const string CLASS1 = @"CLSID\{6F3A1C21-2B7D-4E55-9A1B-0C2D3E4F5A61}";
        private const string CLASS2 = @"CLSID\{6F3A1C22-2B7D-4E55-9A1B-0C2D3E4F5A61}";
        /// <summary>
        /// DATA and MENU are relative to the machine's folder and are used only through PathOf.
        /// </summary>
        private const string DATA = @"data/Welvidex/AdvanceConcrete/2010/Support/";
        private const string MENU = "menu/Welvidex/";

        [Fact]
        public void InstallRegistersTheProductInTheChosenLanguage()
        {
            using (Machine machine = new Machine())
            {
                machine.Run("install", "/language=FR", "/acad=R17");

                Assert.Equal(machine.PathOf("target"), machine.Value("HKLM", PRODUCT_KEY, "PATHBIN"));
                Assert.Equal(machine.PathOf(@"data\Welvidex\AdvanceConcrete\2010"), machine.Value("HKLM", PRODUCT_KEY, "PATHDATA"));
                Assert.Equal("1036", machine.Value("HKLM", PRODUCT_KEY, "Language"));
                Assert.Equal("France", machine.Value("HKCU", PRODUCT_KEY + @"\Settings", "Country"));
                foreach (string strClass in new[] { CLASS1, CLASS2 })
                {
                    // Only the start of the server path is checked, under target\Bin.
                    Assert.StartsWith(machine.PathOf(@"target\Bin\"), machine.Value("HKCR", strClass + @"\InprocServer32", ""));
                    Assert.Equal("{0B8D6A52-93C4-4F0E-8E61-2A7C5D3B9F10}", machine.Value("HKCR", strClass + @"\TypeLib", ""));
                }
                Assert.True(machine.HasKey("HKCR", @"TypeLib\{0B8D6A52-93C4-4F0E-8E61-2A7C5D3B9F10}\1.0\0\win64"));
                foreach (string strApp in new[] { "Advance", "TALLAVANLoader10", "TALLAVANRebarListGen" })
                    Assert.True(machine.HasKey("HKLM", PROFILE_APPS + @"\" + strApp), strApp);
                Assert.True(Directory.Exists(machine.PathOf(DATA + "Template/List/Allemagne/Armatures & Treillis")));
                // The list folder appears only under its French name, not under the English one.
                Assert.False(Directory.Exists(machine.PathOf(DATA + "Template/List/Germany")));
                Assert.True(Directory.Exists(machine.PathOf(DATA + "Symbol/Ferraillage/Etats-Unis")));
                Assert.True(Directory.Exists(machine.PathOf(DATA + "Symbol/Utilisateur")));
                foreach (string strLink in new[] { "Aide/Autoformation.lnk", "Aide/Aide en ligne.lnk", "Aide/Nouveautés.lnk", "Lisez-moi.lnk", "Demande de licence.lnk" })
                    Assert.True(File.Exists(machine.PathOf(MENU + "Advance Béton 2010/" + strLink)), strLink);
                // A non-.url shortcut is saved as a text file that names its target, so reading it
                // back gives the target path.
                Assert.Equal(machine.PathOf(@"common86\Welvidex\ACLicenseRequest.exe"),
                    File.ReadAllText(machine.PathOf(MENU + "Advance Béton 2010/Demande de licence.lnk")).Trim());
                // Exactly three Internet shortcuts sit in the menu root, outside the product's own
                // subfolder.
                Assert.Equal(3, Directory.GetFiles(machine.PathOf(MENU), "*.url").Length);
                Assert.Contains("URL=http://", File.ReadAllText(machine.PathOf(MENU + "Contact.url")));
                Assert.True(File.Exists(machine.PathOf("cad/Fonts/TALLAVANBelgiumSymbol.shx")));
                Assert.True(File.Exists(machine.PathOf("cad/Fonts/TALLAVANDutchSymbol.shx")));
                Assert.Equal("ACLicenseInstall", machine.Value("HKCR", ".ACLic", ""));
                Assert.Equal(machine.PathOf(@"data\Welvidex\License\2010\advance.ACLic"), machine.Value("HKLM", FLEXLM, "WELVIDEX_ACLIC_LICENSE_FILE"));
                // GetFiles throws when the folder is missing, so this checks that the licence
                // folder exists and that it holds no file.
                Assert.Empty(Directory.GetFiles(machine.PathOf("data/Welvidex/License/2010")));
            }
        }

        [Fact]
        public void InstallForHostADOnlyAddsTheCommonFolderToPath()
        {
            using (Machine machine = new Machine())
            {
                // Host AD is expected to touch only PATH.
                machine.Run("install", "/host=AD", "/language=FR", "/acad=R17");

                // Before the first absolute entry, after the "%" ones.
                Assert.Equal(@"%SystemRoot%\system32;%SystemRoot%;" + machine.PathOf(@"common\Welvidex\") + @";C:\Tools",
                    machine.Value("HKLM", ENVIRONMENT, "PATH"));
                // The other PATH entries come from the layout, since this test sets no PATH
                // itself.
                Assert.False(machine.HasKey("HKLM", @"Software\Welvidex"));
            }
        }

        [Fact]
        public void UninstallTakesTheInstallBack()
        {
            using (Machine machine = new Machine())
            {
                // The shared list of installed products, left by another product.
                machine.Run("layout");
                // A key is a folder in this store, so creating the folder makes an empty key that
                // install then writes into.
                Directory.CreateDirectory(machine.Key("HKLM", INSTALLS));
                machine.Run("install", "/language=FR", "/acad=R17");
                Assert.Equal("Installed", machine.Value("HKLM", INSTALLS, "AdvanceConcrete"));
                machine.Run("uninstall");

                Assert.False(machine.HasKey("HKLM", PRODUCT_KEY));
                Assert.False(machine.HasKey("HKCU", PRODUCT_KEY));
                // GetDirectories throws on a missing folder: the applications key must survive
                // with no subkeys left.
                Assert.Empty(Directory.GetDirectories(machine.Key("HKLM", PROFILE_APPS)));
                Assert.False(machine.HasKey("HKCR", ".ACLic"));
                Assert.False(Directory.Exists(machine.PathOf(DATA + "Template/List")));
                Assert.False(Directory.Exists(machine.PathOf(DATA + "Symbol")));
                Assert.False(Directory.Exists(machine.PathOf(MENU)));
                Assert.False(Directory.Exists(machine.PathOf("target/Bin")));
                // Setup.Main wrote this key from /language and /acad at install time.
                Assert.False(machine.HasKey("HKCU", @"Software\Welvidex\Advance\Setup10"));
                // Value gives null whether the value or the whole key is gone, so either outcome
                // passes.
                Assert.Null(machine.Value("HKLM", INSTALLS, "AdvanceConcrete"));
            }
        }

        [Fact]
        public void UninstallGoesOnAfterAPartialInstall()
        {
            using (Machine machine = new Machine())
            {
                // Dutch has no help menu name, so the start menu is not made.
                machine.Run("install", "/language=DU", "/acad=R17");
                // Deleting the common folder leaves the install partial; uninstall must still exit
                // 0 and remove the rest.
                Directory.Delete(machine.PathOf("common/Welvidex"), true);
                machine.Run("uninstall");

                Assert.False(Directory.Exists(machine.PathOf(MENU)));
                Assert.False(machine.HasKey("HKLM", PRODUCT_KEY));
                Assert.False(Directory.Exists(machine.PathOf("target/Bin")));
            }
        }

        [Fact]
        public void UninstallForHostADOnlyTakesThePathStep()
        {
            using (Machine machine = new Machine())
            {
                machine.Run("install", "/language=FR", "/acad=R17");
                machine.Run("uninstall", "/host=AD");

                // Uninstall with /host=AD must leave the product's values, binaries and setup
                // choices in place.
                Assert.Equal("1036", machine.Value("HKLM", PRODUCT_KEY, "Language"));
                Assert.True(Directory.Exists(machine.PathOf("target/Bin")));
                Assert.True(machine.HasKey("HKCU", @"Software\Welvidex\Advance\Setup10"));
            }
        }

        [Fact]
        public void RegistrarScriptsRegisterOnlyNewClassesWithATypeLib()
        {
            using (Machine machine = new Machine())
            {
                machine.Run("layout");
                // The script declares one class with no TypeLib and one with a TypeLib, both
                // marked ForceRemove.
                File.WriteAllText(machine.PathOf("target/Bin/RGS/Controls10.rgs"),
                    "HKCR\n{\n\tNoRemove CLSID\n\t{\n"
                    + "\t\tForceRemove {6F3A1C21-2B7D-4E55-9A1B-0C2D3E4F5A61} = s 'Plain Class'\n\t\t{\n"
                    + "\t\t\tInprocServer32 = s '%MODULE%Controls10.dll'\n\t\t}\n"
                    + "\t\tForceRemove {6F3A1C22-2B7D-4E55-9A1B-0C2D3E4F5A61} = s 'BarList Class'\n\t\t{\n"
                    + "\t\t\tInprocServer32 = s '%MODULE%Controls10.dll'\n"
                    + "\t\t\t'TypeLib' = s '{0B8D6A52-93C4-4F0E-8E61-2A7C5D3B9F10}'\n\t\t}\n\t}\n}\n");
                // SetValue rewrites the key's values.xml with this one value, so the second class
                // counts as already registered.
                machine.SetValue("HKCR", CLASS2, "", "Registered before");
                machine.Run("install", "/language=FR", "/acad=R17");

                // The class without a TypeLib gets no key, and the class already present keeps its
                // old value and gains no server key.
                Assert.False(machine.HasKey("HKCR", CLASS1));
                Assert.Equal("Registered before", machine.Value("HKCR", CLASS2, ""));
                Assert.False(machine.HasKey("HKCR", CLASS2 + @"\InprocServer32"));
            }
        }

        [Fact]
        public void AddPathLeavesAFolderAlreadyListed()
        {
            using (Machine machine = new Machine())
            {
                machine.Run("layout");
                // The folder is tried without and with its trailing backslash; the same machine is
                // reused, so the second install also runs over the first one's state.
                foreach (string strListed in new[] { machine.PathOf(@"common\Welvidex"), machine.PathOf(@"common\Welvidex\") })
                {
                    string strPath = @"%SystemRoot%;C:\Tools;" + strListed;
                    machine.SetValue("HKLM", ENVIRONMENT, "PATH", strPath);
                    machine.Run("install", "/host=AD");

                    // Either form counts as already listed, and PATH stays exactly as set.
                    Assert.Equal(strPath, machine.Value("HKLM", ENVIRONMENT, "PATH"));
                }
            }
        }

        [Fact]
        public void AddPathKeepsTheSeparatorAfterAnAbsoluteEntry()
        {
            using (Machine machine = new Machine())
            {
                machine.Run("layout");
                string strPath = @"C:\Java\bin;%SystemRoot%\system32;%SystemRoot%";
                machine.SetValue("HKLM", ENVIRONMENT, "PATH", strPath);
                machine.Run("install", "/host=AD");

                // With an absolute entry first, the folder goes in front:
                // "C:\Java\bin;%SystemRoot%\system32;%SystemRoot%" becomes
                // "<dir>\common\Welvidex\;C:\Java\bin;%SystemRoot%\system32;%SystemRoot%". In the
                // host AD test above, by contrast, the "%" entries come first and the folder goes
                // after them.
                Assert.Equal(machine.PathOf(@"common\Welvidex\") + ";" + strPath, machine.Value("HKLM", ENVIRONMENT, "PATH"));
            }
        }

        [Fact]
        public void InstallWithNoChoiceIsUSForR16()
        {
            using (Machine machine = new Machine())
            {
                // With no /language and no /acad, the product is registered under R16 with US
                // values.
                machine.Run("install");

                Assert.Equal("1033", machine.Value("HKLM", @"Software\Welvidex\Advance\R16\10.1", "Language"));
                Assert.Equal("United States", machine.Value("HKCU", @"Software\Welvidex\Advance\R16\10.1\Settings", "Country"));
            }
        }

        [Fact]
        public void CzechInstallAppendsTheSupportFilesOnce()
        {
            using (Machine machine = new Machine())
            {
                machine.Run("install", "/language=CZ", "/acad=R17");
                // Laying out again between the two installs must not lead to a second copy of the
                // appended text.
                machine.Run("layout");
                machine.Run("install", "/language=CZ", "/acad=R17");

                string strSupport = "cad/UserDataCache/Support/";
                foreach (string strFile in new[] { "acad.pat", "acadiso.pat" })
                    Assert.Single(Regex.Matches(File.ReadAllText(machine.PathOf(strSupport + strFile)), @"\*ZEM_OBECNE").Cast<Match>());
                foreach (string strFile in new[] { "acad.lin", "acadiso.lin" })
                    Assert.Single(Regex.Matches(File.ReadAllText(machine.PathOf(strSupport + strFile)), "cadkon.shx").Cast<Match>());
                // The file still starts with its own first pattern, so the added text goes after
                // the existing content.
                Assert.StartsWith("*SOLID", File.ReadAllText(machine.PathOf(strSupport + "acad.pat")));
                Assert.True(File.Exists(machine.PathOf(strSupport + "cadkon.shx")));
            }
        }

        [Fact]
        public void InstallCopiesTheCADFilesPastAProfileWithNoFolderNorUserProfiles()
        {
            using (Machine machine = new Machine())
            {
                machine.Run("layout");
                // This second profile key holds only ProductName, with no folder and no user
                // profiles; install must get past it and still copy the files.
                machine.SetValue("HKLM", @"Software\Autodesk\AutoCAD\R17.0\ACAD-5001:40C", "ProductName", "AutoCAD");
                machine.Run("install", "/language=CZ", "/acad=R17");

                Assert.True(File.Exists(machine.PathOf("cad/Fonts/TALLAVANBelgiumSymbol.shx")));
                Assert.True(File.Exists(machine.PathOf("cad/Fonts/TALLAVANDutchSymbol.shx")));
                Assert.True(File.Exists(machine.PathOf("cad/UserDataCache/Support/cadkon.shx")));
            }
        }

        [Fact]
        public void RollbackKeepsTheSharedMenuFolderWhenItHoldsMore()
        {
            using (Machine machine = new Machine())
            {
                machine.Run("install", "/language=FR", "/acad=R17");
                // A file from elsewhere in the shared menu folder must keep that folder from being
                // deleted.
                File.WriteAllText(machine.PathOf(MENU + "Other product.txt"), "");
                machine.Run("rollback");

                Assert.False(Directory.Exists(machine.PathOf(MENU + "Advance Béton 2010")));
                // Four files remain: the three Internet shortcuts from install plus the extra
                // file.
                Assert.Equal(4, Directory.GetFiles(machine.PathOf(MENU)).Length);
                Assert.False(machine.HasKey("HKLM", PRODUCT_KEY));
            }
        }

        [Fact]
        public void InstallLeavesAnExistingLicencePathAndService()
        {
            using (Machine machine = new Machine())
            {
                machine.Run("layout");
                machine.SetValue("HKLM", FLEXLM, "WELVIDEX_ACLIC_LICENSE_FILE", @"C:\Licences\mine.ACLic");
                // SetValue creates the service key, so the service counts as present.
                machine.SetValue("HKLM", SERVICE, "DisplayName", "Welvidex License Server");
                machine.Run("install", "/language=FR", "/acad=R17");

                Assert.Equal(@"C:\Licences\mine.ACLic", machine.Value("HKLM", FLEXLM, "WELVIDEX_ACLIC_LICENSE_FILE"));
                // With a licence path already set, install makes no licence folder.
                Assert.False(Directory.Exists(machine.PathOf("data/Welvidex/License")));
                // Null means that install wrote no Start value into the service key.
                Assert.Null(machine.Value("HKLM", SERVICE, "Start"));
            }
        }
    }
}
