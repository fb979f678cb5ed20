using System.Diagnostics;
using System.Reflection;

namespace AtokPh
{
    public class VersionModel
    {
        /// <summary>
        /// Version data is read once per instance from this assembly's file version resource, so it
        /// reports the product version stamped on the built file.
        /// </summary>
        private readonly FileVersionInfo mFileInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

        public VersionModel() 
        {
        }

        public string ToolName => mFileInfo.FileDescription;
        public string Version => "Ver." + mFileInfo.ProductVersion;
        public string Copyright => mFileInfo.LegalCopyright;
    }
}
