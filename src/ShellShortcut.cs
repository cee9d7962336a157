namespace CustomActions
{
    /// <summary>
    /// A shell link saved at the given path, pointing at Path, made through the Windows Script
    /// Host shortcut object.
    /// </summary>
    public class ShellShortcut
    {
        private string m_strLinkPath = null;

        public ShellShortcut(string strLinkPath)
        {
            m_strLinkPath = strLinkPath;
        }

        public string Path { get; set; }

        public void Save()
        {
            IWshRuntimeLibrary.WshShellClass oShell = new IWshRuntimeLibrary.WshShellClass();
            IWshRuntimeLibrary.IWshShortcut oLink = (IWshRuntimeLibrary.IWshShortcut)oShell.CreateShortcut(m_strLinkPath);
            oLink.TargetPath = Path;
            oLink.Save();
        }
    }
}
