/*
 * Every public method funnels into Write, which emits one Trace entry whose category is the level
 * name. When an exception is given, its full ToString text, including the stack trace, follows the
 * message on a new line.
 */
using System.Diagnostics;

namespace DraneTia.Shared.Logging;

/// <summary>
/// The product's shared logger: writes level, message and exception through <see cref="Trace"/>.
/// </summary>
public static class MessageLogger
{
    public static void LogError(Exception exception, string message)
    {
        Write("Error", message, exception);
    }

    public static void LogError(string message)
    {
        Write("Error", message, null);
    }

    public static void LogError(Exception exception)
    {
        // A null exception gives a null message, and Write then passes null to Trace.WriteLine.
        Write("Error", exception?.Message, exception);
    }

    public static void LogWarning(string message)
    {
        Write("Warning", message, null);
    }

    public static void LogInformation(string message)
    {
        Write("Information", message, null);
    }

    private static void Write(string level, string message, Exception exception)
    {
        // Example: LogError(ex, "Load failed") writes "Load failed", a newline and ex.ToString()
        // under the category "Error".
        Trace.WriteLine(exception == null ? message : message + Environment.NewLine + exception, level);
    }
}
