using Microsoft.Xna.Framework.Net;
using System.IO;

namespace XNaN.Objects.Network {
    /// <summary>
    /// Receives one file: call StartDownload, then WriteData for each chunk, then FinishDownload.
    /// </summary>
    public class FileDownload {
        public FileDownload(NetworkGamer from, string path) {
            m_from = from;
            m_path = path;
        }

        /// <summary>
        /// Wer soll die Datei senden
        /// </summary>
        private NetworkGamer m_from;
        public NetworkGamer From {
            get { return m_from; }
        }
        /// <summary>
        /// Ob der Vorgang begonnen hat
        /// </summary>
        private bool m_sendingStarted;
        public bool SendingStarted {
            get { return m_sendingStarted; }
        }
        /// <summary>
        /// Ob der Vorgang beendet wurde
        /// </summary>
        private bool m_sendingFinished;
        public bool SendingFinished {
            get { return m_sendingFinished; }
        }
        /// <summary>
        /// Datenstream zum schreiben der Datei
        /// </summary>
        private FileStream m_fileStream;
        /// <summary>
        /// Speicherort der Datei
        /// </summary>
        private string m_path = "";
        public string Path {
            get {
                return m_path;
            }
        }

        /// <summary>
        /// Wenn Download gestartet wird
        /// </summary>
        /// <param name="filename">Name der Datei</param>
        public void StartDownload(string filename) {
            // FileMode.Create overwrites an existing file; the path comes from the constructor's
            // directory plus filename.
            m_fileStream = new FileStream(System.IO.Path.Combine(m_path, filename), FileMode.Create);
            m_sendingStarted = true;
        }
        /// <summary>
        /// Wenn Bytes geschrieben werden
        /// </summary>
        /// <param name="bytes">Datei als Byte</param>
        /// <param name="numberOfBytes">Anzahl der geschriebenen Bytes</param>
        public void WriteData(byte[] bytes, int numberOfBytes) {
            // Chunks arriving before StartDownload or after FinishDownload are dropped silently.
            if (m_sendingStarted) {
                m_fileStream.Write(bytes, 0, numberOfBytes);
            }
        }
        /// <summary>
        /// Wenn der Download beendet wurde
        /// </summary>
        public void FinishDownload() {
            // Must follow StartDownload, since m_fileStream stays null until then.
            m_fileStream.Close();
            m_sendingStarted = false;
            m_sendingFinished = true;
        }
    }
}
