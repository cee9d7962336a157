using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace CustomActions.Tests
{
    /// <summary>
    /// A new temporary folder that example/start.sh lays out and runs the setup host on, as a user
    /// runs it, with the registry store it uses read and written as files.
    /// </summary>
    public sealed class Machine : IDisposable
    {
        public readonly string m_strDir = Path.Combine(Path.GetTempPath(), "ca-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// example/start.sh ACTION DIR PARAMS..., which must end well.
        /// </summary>
        public void Run(string strAction, params string[] tabParams)
        {
            string strRoot = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(strRoot, "example", "start.sh")))
                strRoot = Path.GetDirectoryName(strRoot.TrimEnd('/'));
            string strArgs = string.Join(" ", new[] { Path.Combine(strRoot, "example", "start.sh"), strAction, m_strDir }
                .Concat(tabParams).Select(s => "\"" + s + "\""));
            ProcessStartInfo info = new ProcessStartInfo("bash", strArgs);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process process = Process.Start(info))
            {
                string strOutput = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, strOutput);
            }
        }

        public string PathOf(string strPath)
        {
            return Path.Combine(m_strDir, strPath);
        }

        /// <summary>
        /// The folder of a key: hive HKLM, HKCR or HKCU, names in lower case as Mono keeps them.
        /// </summary>
        public string Key(string strHive, string strKey)
        {
            string strDir = strHive == "HKCU" ? PathOf("home/.mono/registry/CurrentUser")
                : PathOf(strHive == "HKLM" ? "registry/LocalMachine" : "registry/ClassesRoot");
            foreach (string strName in strKey.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
                strDir = Path.Combine(strDir, strName.ToLowerInvariant());
            return strDir;
        }

        public bool HasKey(string strHive, string strKey)
        {
            return Directory.Exists(Key(strHive, strKey));
        }

        /// <summary>
        /// The value's text, or null when the key or the value is missing.
        /// </summary>
        public string Value(string strHive, string strKey, string strName)
        {
            string strFile = Path.Combine(Key(strHive, strKey), "values.xml");
            if (!File.Exists(strFile)) return null;
            return XDocument.Load(strFile).Root.Elements("value")
                .Where(e => (string)e.Attribute("name") == strName).Select(e => e.Value).FirstOrDefault();
        }

        /// <summary>
        /// Makes the key if need be, and gives it this one string value.
        /// </summary>
        public void SetValue(string strHive, string strKey, string strName, string strValue)
        {
            Directory.CreateDirectory(Key(strHive, strKey));
            File.WriteAllText(Path.Combine(Key(strHive, strKey), "values.xml"), new XElement("values",
                new XElement("value", new XAttribute("name", strName), new XAttribute("type", "string"), strValue)).ToString());
        }

        public void Dispose()
        {
            if (Directory.Exists(m_strDir)) Directory.Delete(m_strDir, true);
        }
    }
}
