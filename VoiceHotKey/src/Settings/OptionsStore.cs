using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using NLog;

namespace VoiceHotKey.Settings;

/// <summary>
/// One options file: loaded once, then the same mutable instance for every caller. Changed saves it
/// (at once, or after a quiet period) and LongChanged follows once changes have stopped for a while.
/// </summary>
public sealed class OptionsStore<T> where T : class, new()
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private static readonly TimeSpan QuietPeriod = TimeSpan.FromSeconds(3);

    private readonly string _filePath;
    private readonly JsonTypeInfo<T> _typeInfo;
    private readonly object _lock = new();
    private readonly Timer _quietTimer;
    private T? _value;
    private bool _savePending;

    public OptionsStore(string filePath, JsonTypeInfo<T> typeInfo)
    {
        _filePath = filePath;
        _typeInfo = typeInfo;
        _quietTimer = new Timer(_ => OnQuiet());
        // A save that waits for the quiet period is not lost when the program ends.
        AppDomain.CurrentDomain.ProcessExit += (_, _) => SavePending();
    }

    /// <summary>
    /// Raised after the quiet period that follows the last Changed.
    /// </summary>
    public event EventHandler<T>? LongChanged;

    internal bool FileExists => File.Exists(_filePath);

    public T Load()
    {
        var value = _value;
        if (value is not null)
        {
            return value;
        }

        lock (_lock)
        {
            return _value ??= Read();
        }
    }

    public Task<T> LoadAsync()
    {
        var value = _value;
        return value is not null ? Task.FromResult(value) : Task.Run(Load);
    }

    public void Save()
    {
        var value = Load();
        lock (_lock)
        {
            _savePending = false;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
                var tempPath = _filePath + ".tmp";
                File.WriteAllText(tempPath, JsonSerializer.Serialize(value, _typeInfo));
                File.Move(tempPath, _filePath, true);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to save {file}", _filePath);
            }
        }
    }

    public Task SaveAsync() => Task.Run(Save);

    /// <summary>
    /// Saves now, or with saveNow false once the changes have stopped for a while (for changes made
    /// keystroke by keystroke).
    /// </summary>
    public void Changed(bool saveNow = true)
    {
        if (saveNow)
        {
            Save();
        }
        else
        {
            lock (_lock)
            {
                _savePending = true;
            }
        }

        _quietTimer.Change(QuietPeriod, Timeout.InfiniteTimeSpan);
    }

    private void OnQuiet()
    {
        SavePending();
        try
        {
            LongChanged?.Invoke(this, Load());
        }
        catch (Exception e)
        {
            Logger.Error(e, "LongChanged handler failed for {file}", _filePath);
        }
    }

    private void SavePending()
    {
        bool pending;
        lock (_lock)
        {
            pending = _savePending;
        }

        if (pending)
        {
            Save();
        }
    }

    private T Read()
    {
        try
        {
            if (File.Exists(_filePath))
            {
                return JsonSerializer.Deserialize(File.ReadAllText(_filePath), _typeInfo) ?? new T();
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "Failed to read {file}, using defaults", _filePath);
        }

        return new T();
    }
}
