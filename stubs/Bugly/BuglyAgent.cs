// Stand-in for the Bugly crash-report SDK (BuglyAgent), a service that can't be had here: it
// keeps the app id and each report for the host's part (a test) to read.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public static class BuglyAgent
{
    public static string appId;
    /// <summary>Each report as { name, message, stackTrace }.</summary>
    public static List<string[]> reports = new List<string[]>();

    public static void InitWithAppId(string id)
    {
        appId = id;
    }

    public static void EnableExceptionHandler()
    {
    }

    public static void RegisterLogCallback(Action<string, string, LogType> callback)
    {
    }

    public static void ReportException(string name, string message, string stackTrace)
    {
        reports.Add(new string[] { name, message, stackTrace });
    }

    /// <summary>One line per frame: the type and method.</summary>
    public static string StacksToString(StackFrame[] stacks)
    {
        List<string> lines = new List<string>();
        foreach (StackFrame frame in stacks)
        {
            System.Reflection.MethodBase method = frame.GetMethod();
            lines.Add(method == null ? "?" : (method.DeclaringType == null ? string.Empty : method.DeclaringType.Name + ".") + method.Name);
        }
        return string.Join("\n", lines);
    }
}
