// Stand-in for Microsoft.Xna.Framework.Storage (XNA 3.1): containers are real folders under a per-user data folder; see README.md.

using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// A storage device: the per-user data folder, LocalApplicationData/XnaStorage, or the folder that XNA_STORAGE_ROOT names.
    /// </summary>
    public sealed class StorageDevice
    {
        internal StorageDevice()
        {
        }

        /// <summary>
        /// Always true: the folder is always there.
        /// </summary>
        public bool IsConnected
        {
            get { return true; }
        }

        /// <summary>
        /// Opens the container of a title: a folder named after it, created if missing.
        /// </summary>
        public StorageContainer OpenContainer(string titleName)
        {
            string root = Environment.GetEnvironmentVariable("XNA_STORAGE_ROOT");

            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "XnaStorage");
            }

            return new StorageContainer(Directory.CreateDirectory(Path.Combine(root, titleName)).FullName);
        }
    }

    /// <summary>
    /// An open container: a folder where the game reads and writes its files.
    /// </summary>
    public sealed class StorageContainer : IDisposable
    {
        private readonly string m_path;

        internal StorageContainer(string path)
        {
            m_path = path;
        }

        /// <summary>
        /// The full path of the container's folder.
        /// </summary>
        public string Path
        {
            get { return m_path; }
        }

        /// <summary>
        /// Closes the container; the files are already on disk.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
