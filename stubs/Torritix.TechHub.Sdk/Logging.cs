// Stand-in for the maker's SDK logging: the log interface the library writes to, and a console log.
namespace Torritix.TechHub.Sdk.Common.Utilities.Logging;

public interface IDtpLog
{
    IDtpLog Trace(string message);
    IDtpLog Trace(Exception exception, string message);
    IDtpLog Debug(string message);
    IDtpLog Debug(Exception exception, string message);
    IDtpLog Debug(Exception exception);
    IDtpLog Info(string message);
    IDtpLog Warning(string message);
    IDtpLog Warning(Exception exception, string message);
    IDtpLog Error(string message);
    IDtpLog Error(Exception exception, string message);
}

/// <summary>
/// Writes each line, with its level, to the console.
/// </summary>
public class ConsoleLog : IDtpLog
{
    public IDtpLog Trace(string message) => Write("TRACE", message);
    public IDtpLog Trace(Exception exception, string message) => Write("TRACE", message, exception);
    public IDtpLog Debug(string message) => Write("DEBUG", message);
    public IDtpLog Debug(Exception exception, string message) => Write("DEBUG", message, exception);
    public IDtpLog Debug(Exception exception) => Write("DEBUG", exception.Message, exception);
    public IDtpLog Info(string message) => Write("INFO", message);
    public IDtpLog Warning(string message) => Write("WARNING", message);
    public IDtpLog Warning(Exception exception, string message) => Write("WARNING", message, exception);
    public IDtpLog Error(string message) => Write("ERROR", message);
    public IDtpLog Error(Exception exception, string message) => Write("ERROR", message, exception);

    private IDtpLog Write(string level, string message, Exception? exception = null)
    {
        Console.WriteLine(exception is null ? $"[{level}] {message}" : $"[{level}] {message}: {exception}");
        return this;
    }
}
