/*
 * Contract exposing a log file path, a rotation check and the log's contents as a string.
 */
namespace GalveTor.Services
{
    public interface ILogFileRotator
    {
        string LogFile { get; }

        void CheckAndRotate();

        string GetLogAsString();
    }
}
