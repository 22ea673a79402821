/*
 * Appends text lines, raw text or hex-formatted bytes to a file, creating its folder first; each
 * call opens, appends to and closes the file, so no handle stays open between calls.
 */
using System.IO;
using System.Threading;

namespace LogFile_utility
{
    public class LogFile
    {
        public LogFile()
        {
        }

        public void WriteTextFile(string FilePath , string data) //Write data + \n
        {
            // Runs before the writer opens because StreamWriter does not create missing folders; a
            // relative path resolves against the current directory.
            DetectDirectory(FilePath);
            using (StreamWriter sw = new StreamWriter(FilePath, true))
            {
                sw.WriteLine(data);
            }
        }
        public void WriteText(string FilePath , string data) //Write data
        {
            DetectDirectory(FilePath);
            using (StreamWriter sw = new StreamWriter(FilePath, true))
            {
                sw.Write(data);
            }
        }
        public void WriteTextFile(string FilePath, byte[] data) //Write byte[]
        {
            DetectDirectory(FilePath);
            using (StreamWriter sw = new StreamWriter(FilePath,true))
            {
                Thread.Sleep(10); 
                if (!File.Exists(FilePath))
                    File.Create(FilePath);
                for (int ct = 0; ct < data.Length; ct++)
                {
                    // Breaks the line before every 16th byte after the first, so 20 bytes give a
                    // row of 16 and a row of 4; no newline ends the dump, so the next append
                    // continues its last row.
                    if (ct % 16 == 0 && ct != 0)
                        sw.WriteLine("");
                    // X2 gives two uppercase hex digits, so 10 becomes 0A, each followed by a
                    // space.
                    sw.Write(data[ct].ToString("X2") + " ");
                }
            }
        }

        private void DetectDirectory(string FilePath)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(FilePath));
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
        }
    }
}
