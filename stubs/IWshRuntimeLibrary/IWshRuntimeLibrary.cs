// Stand-in for the Windows Script Host object model (the COM interop assembly IWshRuntimeLibrary),
// which no registry serves and which needs COM. Only the members that CustomActions calls: a shell
// makes a shortcut object for a path, and Save writes it there for real, a .url file as an
// Internet shortcut and any other file as a plain text file that names its target.
using System;
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        void Save();
    }

    public interface WshURLShortcut
    {
        string TargetPath { get; set; }
        void Save();
    }

    public class WshShellClass
    {
        /// <summary>
        /// The shortcut serves as a WshURLShortcut for a path ending in .url and as an
        /// IWshShortcut for any other; Save writes the form that the path's extension asks for.
        /// </summary>
        public object CreateShortcut(string PathLink)
        {
            return new Shortcut(PathLink);
        }
    }

    class Shortcut : IWshShortcut, WshURLShortcut
    {
        private string m_strPathLink;

        public Shortcut(string strPathLink)
        {
            m_strPathLink = strPathLink;
        }

        public string TargetPath { get; set; }

        public void Save()
        {
            if (m_strPathLink.EndsWith(".url", StringComparison.OrdinalIgnoreCase))
                File.WriteAllText(m_strPathLink, "[InternetShortcut]\r\nURL=" + TargetPath + "\r\n");
            else
                File.WriteAllText(m_strPathLink, TargetPath + "\r\n");
        }
    }
}
