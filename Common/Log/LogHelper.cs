using System;
using System.Diagnostics;
using log4net;

namespace AV.Log
{
    /// <summary>
    /// Log levels the callers name when they write through ContextLog.
    /// </summary>
    public enum LogLevelEnum
    {
        Debug
    }

    /// <summary>
    /// Hands out log4net loggers named after the class that asks for one.
    /// </summary>
    public static class LogHelper
    {
        public static ILog GetLogger()
        {
            var caller = new StackFrame(1, false).GetMethod();
            return LogManager.GetLogger(caller?.DeclaringType ?? typeof(LogHelper));
        }
    }
}

/// <summary>
/// Writes a formatted message at the given level, prefixed with the calling method as context.
/// Kept in the global namespace so every caller sees it without a using line.
/// </summary>
public static class ContextLogExtension
{
    public static void ContextLog(this ILog log, AV.Log.LogLevelEnum level, string format, params object[] args)
    {
        var caller = new StackFrame(1, false).GetMethod();
        string message = (caller == null ? "" : caller.DeclaringType?.Name + "." + caller.Name + ": ") + string.Format(format, args);
        if (level == AV.Log.LogLevelEnum.Debug) log.Debug(message);
    }
}
