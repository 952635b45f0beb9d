/*
 * Declares four ordered log levels, Info through Error, and two interfaces that hand a message to
 * a logger.
 */
namespace CoreLibrary
{
    public enum LogLevel
    {
        Info = 0,
        Normal,
        Warning,
        Error,
    }
}

namespace CoreLibrary.LicenseModules
{
    public interface ILogger
    {
        void LogMsgI(string msg, LogLevel level = LogLevel.Info);
    }

    public interface ILogger2
    {
        void LogMsgI(string msg);
    }
}
