using System;
using UnityEngine;

[Flags]
public enum LogLevel
{
    DEBUG = 1,
    INFO = 2,
    ERROR = 4,
}

public class LoggerHelper
{
    // The mask holds the levels that are written (as a log mask does): Mask adds a level, and a
    // message whose level is not in the mask is dropped.
    private static LogLevel m_mask;

    private static Action<string, string, string> m_report;

    public static void Init()
    {
        m_mask = 0;
    }

    public static void Mask(LogLevel level)
    {
        m_mask |= level;
    }

    public static void registReport(Action<string, string, string> report)
    {
        m_report = report;
    }

    public static void Debug(string message)
    {
        if ((m_mask & LogLevel.DEBUG) != 0)
        {
            UnityEngine.Debug.Log(message);
        }
    }

    public static void Info(string message)
    {
        if ((m_mask & LogLevel.INFO) != 0)
        {
            UnityEngine.Debug.Log(message);
        }
    }

    public static void Error(string message)
    {
        if ((m_mask & LogLevel.ERROR) != 0)
        {
            UnityEngine.Debug.LogError(message);
        }
    }

    /// <summary>
    /// Written as an error, and reported through the registered reporter (name, message, stack).
    /// </summary>
    public static void Except(Exception ex)
    {
        Error(ex.ToString());
        if (m_report != null)
        {
            m_report(ex.GetType().Name, ex.Message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Log callback: an exception that reaches the log is reported.
    /// </summary>
    public static void ProcessExceptionReport(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Exception && m_report != null)
        {
            m_report(type.ToString(), condition, stackTrace);
        }
    }
}
