/*
 * Rotates a log file through numbered siblings in one folder once it grows past a size limit. The
 * live file is the given name (index 0), and older chunks get ".N" inserted before the extension,
 * a higher N meaning older. CheckAndRotate renumbers every chunk up by one, dropping the oldest
 * when the count limit is reached, and starts a blank live file. GetLogAsString reads the chunks
 * back oldest-first.
 */
using System;
using System.IO;
using System.Text;

namespace GalveTor.Services
{
    public class LogFileRotator : ILogFileRotator
    {
        private readonly string logFileExtension;
        private readonly string logFilenameWithoutExtension;

        public int MaxLogFileLength { get; }

        public int MaxNumLogFiles { get; }

        public string LogPath { get; }

        public string LogFilename { get; }

        public string LogFile { get; }

        public LogFileRotator(int maxLogFileLength, int maxNumLogFiles, string logPath, string logFilename)
        {
            MaxLogFileLength = maxLogFileLength;
            MaxNumLogFiles = maxNumLogFiles;
            LogPath = logPath;
            LogFilename = logFilename;
            LogFile = Path.Combine(LogPath, LogFilename);
            logFileExtension = Path.GetExtension(LogFilename);
            logFilenameWithoutExtension = Path.GetFileNameWithoutExtension(LogFilename);
        }

        /// <summary>
        /// "logs.txt" has no dot left after removing the extension and gets index 0, while
        /// "logs.3.txt" becomes "logs.3" and gets index 3. A non-numeric suffix makes Int32.Parse
        /// throw.
        /// </summary>
        private int GetLogIndexFromFilename(string filename)
        {
            string filenameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
            int logIndex = 0;
            if (filenameWithoutExtension.Contains("."))
            {
                logIndex = Int32.Parse(filenameWithoutExtension.Substring(filenameWithoutExtension.LastIndexOf('.') + 1));
            }

            return logIndex;
        }

        private string[] GetOrderedLogFiles()
        {
            // Every file in the folder with the same extension is counted, not only files sharing
            // the log's base name.
            string[] logFiles = Directory.GetFiles(LogPath, "*" + logFileExtension, SearchOption.TopDirectoryOnly);
            string[] orderedLogFiles = new string[logFiles.Length];
            foreach (string filename in logFiles)
            {
                int logIndex = GetLogIndexFromFilename(filename);
                // The array is sized to the file count, so indices must run 0..n-1 without gaps
                // for each file to land in its slot.
                orderedLogFiles[logIndex] = filename;
            }

            return orderedLogFiles;
        }

        public void CheckAndRotate()
        {
            FileInfo currentLogFileInfo = new FileInfo(LogFile);

            if (currentLogFileInfo.Exists
                && currentLogFileInfo.Length > MaxLogFileLength)
            {
                Console.WriteLine("LogFileRotator: Creating new log file");
                string[] orderedLogFiles = GetOrderedLogFiles();

                // With the limit of 10 and files logs.txt plus logs.1 to logs.9, logs.9 is deleted
                // and the array shrinks to 9 entries before renumbering.
                if (orderedLogFiles.Length == MaxNumLogFiles)
                {
                    Console.WriteLine("LogFileRotator: Deleting oldest log file");
                    File.Delete(orderedLogFiles[orderedLogFiles.Length - 1]);
                    Array.Resize(ref orderedLogFiles, orderedLogFiles.Length - 1);
                }

                // Renaming starts from the highest index so each target name is free. For example,
                // logs.8 becomes logs.9 before logs.7 becomes logs.8, and logs.txt ends as logs.1.
                for (int index = orderedLogFiles.Length - 1; index >= 0; index--)
                {
                    int newIndex = index + 1;
                    string newFilename = Path.Combine(LogPath, String.Format("{0}.{1}{2}",
                        logFilenameWithoutExtension, newIndex, logFileExtension));

                    Console.WriteLine("LogFileRotator: Reordering log files -  " + Path.GetFileName(orderedLogFiles[index])
                        + " to " + Path.GetFileName(newFilename));

                    File.Move(orderedLogFiles[index], newFilename);
                }

                // Create a new blank log file
                using (File.Create(LogFile))
                {
                }
            }
        }

        public string GetLogAsString()
        {
            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                string[] orderedLogFiles = GetOrderedLogFiles();

                // Index order is reversed so the oldest chunk comes first and the result reads
                // chronologically. Any read error returns an empty string instead of throwing.
                for (int index = orderedLogFiles.Length - 1; index >= 0; index--)
                {
                    stringBuilder.Append(File.ReadAllText(orderedLogFiles[index]));
                }

                return stringBuilder.ToString();
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception reading logs - " + e.Message);
            }

            return string.Empty;
        }
    }
}
