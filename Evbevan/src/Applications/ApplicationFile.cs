/*
 * Pairs an application version with a path on disk, and Exists refreshes the cached FileInfo on
 * each read so that it reflects files created or deleted later.
 */
using System.IO;

namespace Evbevan.Applications
{
    public class ApplicationFile
    {
        private readonly FileInfo m_FileInfo;

        public ApplicationVersion Version { get; }

        public string FilePath { get { return m_FileInfo.FullName; } }
        public bool Exists
        {
            get
            {
                m_FileInfo.Refresh();
                return m_FileInfo.Exists;
            }
        }

        public ApplicationFile(ApplicationVersion pVersion, string pFilePath)
        {
            this.Version = pVersion;
            m_FileInfo = new FileInfo(pFilePath);
        }
    }
}
