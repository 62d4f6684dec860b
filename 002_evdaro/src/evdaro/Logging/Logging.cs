/*
 * Keeps the application's log in memory, optionally appends each entry to a file, then notifies
 * listeners. Sticky entries are held apart in a dictionary by key. One lock guards both
 * collections, and events are raised only after it is released. Creating a Logging makes it the
 * Default.
 */
namespace evdaro.Logging;

public enum LogTypes
{
    None,
    Debug,
    Information,
    Warning,
    Error,
    Critical
}

public class LogEntry
{
    public DateTime Timestamp { get; init; }
    public LogTypes Type { get; init; }
    public string Message { get; init; } = "";

    /// <summary>
    /// This is the line written to the file: timestamp to milliseconds, type in brackets, then the
    /// message.
    /// </summary>
    public override string ToString() => $"{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Type}] {Message}";
}

/// <summary>
/// The application log: entries go to a file (when one is given) and to whoever listens to
/// <see cref="EntryAdded"/>. Sticky entries stay listed until they are removed by their key.
/// </summary>
public class Logging
{
    private readonly object _lock = new();
    private readonly List<LogEntry> _entries = new();
    private readonly Dictionary<string, LogEntry> _stickyLogs = new();

    public static Logging? Default { get; set; }

    public string? Filename { get; }

    public Logging(string? filename = null)
    {
        Filename = filename;
        // The newest instance replaces any earlier Default.
        Default = this;
    }

    public event EventHandler<LogEntry>? EntryAdded;

    public event EventHandler? StickyLogsChanged;

    public IReadOnlyList<LogEntry> Entries
    {
        // Returns a copy taken under the lock, so callers can enumerate while other threads log.
        get { lock (_lock) return _entries.ToList(); }
    }

    public IReadOnlyList<LogEntry> StickyLogs
    {
        get { lock (_lock) return _stickyLogs.Values.ToList(); }
    }

    public void Log(string message) => Log(LogTypes.Information, message);

    public void Log(Exception exception, string message) => Log(LogTypes.Error, message + System.Environment.NewLine + exception);

    public void Log(LogTypes type, string message)
    {
        var entry = new LogEntry { Timestamp = DateTime.Now, Type = type, Message = message };
        lock (_lock)
        {
            _entries.Add(entry);
            if (Filename != null)
            {
                try
                {
                    // GetFullPath gives a bare file name a folder, so GetDirectoryName has one to
                    // return.
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(Filename))!);
                    File.AppendAllText(Filename, entry + System.Environment.NewLine);
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
            }
        }
        // Raised after the lock is released, so a slow handler does not hold up other threads that
        // are logging.
        EntryAdded?.Invoke(this, entry);
    }

    public void AddStickyLog(string key, LogTypes type, string message)
    {
        lock (_lock)
            _stickyLogs[key] = new LogEntry { Timestamp = DateTime.Now, Type = type, Message = message };
        StickyLogsChanged?.Invoke(this, EventArgs.Empty);
    }

    public void RemoveStickyLog(string key)
    {
        bool removed;
        lock (_lock)
            removed = _stickyLogs.Remove(key);
        // An unknown key raises no event.
        if (removed)
            StickyLogsChanged?.Invoke(this, EventArgs.Empty);
    }
}
