/*
 * Wraps the ByteCobra logger so each message carries a signature prefix, a local time stamp, a
 * category path and a stack trace. Every public entry point funnels into one of four category
 * overloads, which start the logger on first use and then pass the formatted text plus the
 * caller's file and line to Log. Calls without a category use NONE.
 */
using ByteCobra.Logging;
using ByteCobra.Logging.Settings;
using System.Runtime.CompilerServices;

public class ScpLog
{
    public const string LOG_SIGNATURE = "%*__";
    public const string STACK_TRACE = "<<StackTrace>>";

    /// <summary>
    /// Set once and never reset; it guards the one-time startup.
    /// </summary>
    private static bool _isLoggerStarted = false;

    private static void StartLogger()
    {
        if (_isLoggerStarted)
        {
            return;
        }
        LogSettings.CaptureStackTrace = true;

        // Set before the Info call below, because Info calls StartLogger while this flag is false;
        // setting it afterwards would recurse without end.
        _isLoggerStarted = true;

        // print all categories
        var msg = "Logger starting...";
        foreach (var category in LogCategories.GetLogCategoriesList())
        {
            msg += "\n" + category.Value;
        }

        Info(msg, LogCategories.SETTINGS);
    }

    public enum ELogType { DEBUG, INFO, WARNING, ERROR }

    /// <summary>
    /// Caller info is filled only when the argument is left out, so each overload forwards file and
    /// line explicitly to keep the original call site rather than this file.
    /// </summary>
    public static void GeneralLog(ELogType logType, string msg, [CallerFilePath] string file = "", [CallerLineNumber] int line = 1)
    {
        GeneralLog(logType, msg, LogCategories.NONE, file, line);
    }

    public static void GeneralLog(ELogType logType, string msg, ILogCategory logCategory, [CallerFilePath] string file = "", [CallerLineNumber] int line = 1)
    {
        // Values outside the four cases log nothing.
        switch (logType)
        {
            case ELogType.DEBUG:
                Debug(msg, logCategory, file, line);
                break;
            case ELogType.INFO:
                Info(msg, logCategory, file, line);
                break;
            case ELogType.WARNING:
                Warning(msg, logCategory, file, line);
                break;
            case ELogType.ERROR:
                Error(msg, logCategory, file, line);
                break;
        }
    }

    public static void Debug(string msg, [CallerFilePath] string file = "", [CallerLineNumber] int line = 1)
    {
        Debug(msg, LogCategories.NONE, file, line);
    }

    public static void Debug(string msg, ILogCategory logCategory, [CallerFilePath] string file = "", [CallerLineNumber] int line = 1)
    {
        if (!_isLoggerStarted)
        {
            StartLogger();
        }

        Log.Debug(ConvertLogMessage(msg, logCategory), file, line);
    }


    public static void Info(string msg, [CallerFilePath] string file = "", [CallerLineNumber] int line = 1)
    {
        Info(msg, LogCategories.NONE, file, line);
    }

    public static void Info(string msg, ILogCategory logCategory, [CallerFilePath] string file = "", [CallerLineNumber] int line = 1)
    {
        if (!_isLoggerStarted)
        {
            StartLogger();
        }

        Log.Info(ConvertLogMessage(msg, logCategory), file, line);
    }

    public static void Warning(string msg, [CallerFilePath] string file = "", [CallerLineNumber] int line = 1)
    {
        Warning(msg, LogCategories.NONE, file, line);
    }

    public static void Warning(string msg, ILogCategory logCategory, [CallerFilePath] string file = "", [CallerLineNumber] int line = 1)
    {
        if (!_isLoggerStarted)
        {
            StartLogger();
        }

        Log.Warning(ConvertLogMessage(msg, logCategory), file, line);
    }

    public static void Error(string msg, [CallerFilePath] string file = "", [CallerLineNumber] int line = 1)
    {
        Error(msg, LogCategories.NONE, file, line);
    }

    public static void Error(string msg, ILogCategory logCategory, [CallerFilePath] string file = "", [CallerLineNumber] int line = 1)
    {
        if (!_isLoggerStarted)
        {
            StartLogger();
        }

        Log.Error(ConvertLogMessage(msg, logCategory), true, file, line);
    }

    // format: %*__[HH:mm:ss] [CATEGORY] message \n<<StackTrace>> stack trace
    private static string ConvertLogMessage(string msg, ILogCategory logCategory)
    {
        string logMessageCategory = "[" + logCategory.Value + "] ";

        // Skipping two frames drops this method and the category overload that called it, so the
        // trace starts at that overload's caller; for calls through the no-category overloads or
        // GeneralLog, the first frames shown are those wrappers.
        var st = new System.Diagnostics.StackTrace(2, true);
        var sterror = "\n" + STACK_TRACE + st.ToString();

        // Local clock in 24-hour form, e.g. "[14:05:09] ".
        string timeSign = "[" + System.DateTime.Now.ToString("HH:mm:ss") + "] ";

        return LOG_SIGNATURE + timeSign + logMessageCategory + msg + sterror;
    }
}
