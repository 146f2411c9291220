/*
 * Writes timestamped log lines to the console and to rotating files under AppDataDirectory/logs,
 * redacting the app key and service URLs in file output. Every entry point funnels into
 * Log(object, string), and a single SemaphoreSlim serialises all file access, including
 * initialisation, Clear and reading the logs back. Files roll over through LogFileRotator at 51200
 * bytes, keeping up to 10 chunks.
 */
using Xamarin.Essentials;
using System;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace GalveTor.Services
{
    public class Logger
    {
        private static readonly int maxLogChunkLength = 51200; // Each log chunk must be less than 50 KB
        private static readonly int maxLogsLength = 512000; // Total logs size must be less than 500 KB
        /// <summary>
        /// 512000 / 51200 = 10 chunk files at most.
        /// </summary>
        private static readonly int maxNumberOfLogChunks = maxLogsLength / maxLogChunkLength;

        private static ILogFileRotator logFileRotator;
        /// <summary>
        /// Count 1 makes this a mutex that is not reentrant, so code run while it is held (the
        /// rotator, for example) must not call Log, or it blocks forever.
        /// </summary>
        private static readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);

        private static Logger instance = new Logger();
        private static bool LoggedInitialisationError = false;


        static Logger()
        {
            semaphoreSlim.Wait();
            try
            {
                InitialiseLogs();
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }

        public static void Clear()
        {
            semaphoreSlim.Wait();
            try
            {
                // Runs under the semaphore so no write can hit the folder between the delete and
                // re-creation. The rotator is rebuilt afterwards.
                Directory.Delete(Path.Combine(FileSystem.AppDataDirectory, "logs"), true);
                InitialiseLogs();
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }

        private static void InitialiseLogs()
        {
            System.Console.WriteLine(FileSystem.AppDataDirectory);
            string logDir = Path.Combine(FileSystem.AppDataDirectory, "logs");

            Directory.CreateDirectory(logDir);
            logFileRotator = new LogFileRotator(maxLogChunkLength, maxNumberOfLogChunks, logDir, "logs.txt");
        }

        private static string RedactUrlsEtc(string logMessage)
        {
            if(logMessage == null)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder(logMessage);
            // The app key and known base URLs are replaced with short labels before text reaches
            // the file. Console output is not redacted.
            sb.Replace(new KeyFactory().GetGalveTorAppKey(), "<redacted>");
            sb.Replace(Constants.UAT_BASE_URL, "uat");
            sb.Replace(Constants.DEFAULT_LIVE_URL, "live");
            sb.Replace(Constants.BASE_SERVICE_URL, "dev");
            sb.Replace("rest/","");
            return sb.ToString();
        }

        public static void LogInfo(string logMessage, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            string filename = Path.GetFileNameWithoutExtension(sourceFilePath);
            
            // Produces lines such as " - BackupService.BackupGarage()@42 - message".
            Log(string.Format(" - {0}.{1}()@{2}", filename, memberName, sourceLineNumber) + " - " + logMessage);
        }

        public static void LogDebug(string logMessage, Exception exception = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
        }

        public static void LogError(string logMessage, Exception exception = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            string filename = Path.GetFileNameWithoutExtension(sourceFilePath);
            string message = string.Format(" - {0}.{1}()@{2}", filename, memberName, sourceLineNumber);
            if(exception != null)
            {
                // The stack trace goes between the caller location and the message text.
                message = message + " - " + exception.StackTrace;
            }
            message = message + " - " + logMessage;

            Log(message);
        }

        public static void Log(string logMessage)
        {
            Log(null, logMessage);
        }

        public static void Log(object source, string logMessage)
        {
            // Runs while the semaphore is held. Rotation is checked before appending, so a file
            // can exceed the chunk limit by one entry until the next write rotates it.
            void WriteLog(string msg)
            {
                logFileRotator.CheckAndRotate();

                File.AppendAllText(logFileRotator.LogFile, Logger.RedactUrlsEtc(msg));
            }

            semaphoreSlim.Wait();
            try
            {
                string ui;
                int threadId = Environment.CurrentManagedThreadId;
                // A thread with a synchronization context is tagged " UI" and any other thread "
                // BG".
                if (SynchronizationContext.Current == null)
                {
                    ui = " BG";
                }
                else
                {
                    ui = " UI";
                }

                string log = null;
                if (source != null)
                {

                    string name = source.GetType().Name;
                    // For a Type, its full name is used and then cut after the last dot, so
                    // typeof(A.B) logs as "B".
                    if (source is Type)
                    {
                        name = source.ToString();
                    }

                    int lastIndex = name.LastIndexOf(".", StringComparison.Ordinal);
                    if(lastIndex != -1)
                    {
                        name = name.Substring(lastIndex+1);
                    }
                    
                    // Entries with a source add its short name between the thread id and the
                    // message. Both formats end with a newline.
                    log = string.Format("VS {0} {1}:{2} - {3} - {4}{5}", DateTime.UtcNow.ToString(Constants.UTC_DATE_TIME_FORMAT_WITH_MILLI), ui, threadId, name, logMessage, Environment.NewLine);

                } else
                {
                    log = string.Format("VS {0} {1}:{2}{3}{4}", DateTime.UtcNow.ToString(Constants.UTC_DATE_TIME_FORMAT_WITH_MILLI), ui, threadId, logMessage, Environment.NewLine);
                }

                Console.Out.WriteLine(log);

                WriteLog(log);
			} catch (Exception e)
			{
                // A failure while writing is printed to the console and swallowed, so logging
                // never throws into the caller.
                Console.Out.WriteLine("Unable to write log due to "+e.Message);
			} finally
            {
                semaphoreSlim.Release();
            }
        }

        public static async Task<string> getLogAsString()
        {
            // WaitAsync lets the caller await the lock instead of blocking its thread while a
            // write is in progress.
            await semaphoreSlim.WaitAsync();
            try
            {
                return logFileRotator.GetLogAsString();
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }
    }
}
