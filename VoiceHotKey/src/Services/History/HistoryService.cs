using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using NLog;
using VoiceHotKey.Core;

namespace VoiceHotKey.Services.History;

/// <summary>
/// The dictation history: one JSON line per item in history.jsonl of the history folder, listed
/// newest first.
/// </summary>
public class HistoryService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private static readonly Encoding Utf8 = new UTF8Encoding(false);

    private readonly string _filePath;
    private readonly object _lock = new();
    private List<HistoryItem>? _items;

    public HistoryService(Pathes pathes)
    {
        _filePath = Path.Combine(pathes.HistoryDir, "history.jsonl");
    }

    /// <summary>
    /// Raised after an item was saved, on the saving thread.
    /// </summary>
    public event EventHandler<HistoryItem>? ItemSaved;

    /// <summary>
    /// Adds the item, or replaces the item of the same recording.
    /// </summary>
    public void Save(HistoryItem item)
    {
        lock (_lock)
        {
            var items = LoadItems();
            var index = items.FindIndex(x => x.FilePath == item.FilePath);
            if (index >= 0)
            {
                items[index] = item;
                Write(items);
            }
            else
            {
                items.Add(item);
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
                File.AppendAllText(_filePath, Serialize(item) + "\n", Utf8);
            }
        }

        ItemSaved?.Invoke(this, item);
    }

    /// <summary>
    /// The newest item, or null when the history is empty.
    /// </summary>
    public Task<HistoryItem?> FirstOrDefaultAsync()
    {
        return Task.Run(() => Snapshot().FirstOrDefault());
    }

    /// <summary>
    /// Every item, newest first.
    /// </summary>
    public async IAsyncEnumerable<HistoryItem> GetAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var items = await Task.Run(Snapshot, cancellationToken);
        foreach (var item in items)
        {
            cancellationToken.ThrowIfCancellationRequested();
            yield return item;
        }
    }

    public void Remove(HistoryItem item)
    {
        lock (_lock)
        {
            var items = LoadItems();
            if (items.RemoveAll(x => x.FilePath == item.FilePath) > 0)
            {
                Write(items);
            }
        }
    }

    public void ClearHistory()
    {
        lock (_lock)
        {
            _items = [];
            if (File.Exists(_filePath))
            {
                File.Delete(_filePath);
            }
        }
    }

    private List<HistoryItem> Snapshot()
    {
        lock (_lock)
        {
            return LoadItems().OrderByDescending(x => x.Created).ToList();
        }
    }

    private List<HistoryItem> LoadItems()
    {
        if (_items is not null)
        {
            return _items;
        }

        var items = new List<HistoryItem>();
        if (File.Exists(_filePath))
        {
            foreach (var line in File.ReadLines(_filePath, Utf8))
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                try
                {
                    var item = JsonSerializer.Deserialize(line, HistoryItemSourceGenerationContext.Custom.HistoryItem);
                    if (item is not null)
                    {
                        items.Add(item);
                    }
                }
                catch (JsonException e)
                {
                    Logger.Warn(e, "Skipped a broken history line");
                }
            }
        }

        return _items = items;
    }

    private void Write(List<HistoryItem> items)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
        var tempPath = _filePath + ".tmp";
        File.WriteAllLines(tempPath, items.Select(Serialize), Utf8);
        File.Move(tempPath, _filePath, true);
    }

    private static string Serialize(HistoryItem item) =>
        JsonSerializer.Serialize(item, HistoryItemSourceGenerationContext.Custom.HistoryItem);
}
