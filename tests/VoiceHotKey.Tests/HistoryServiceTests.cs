/*
 * Saves, lists, removes and clears history items through HistoryService. Each result is read back
 * with a new instance, so only what was persisted is checked. Items are expected newest first by
 * Created, and a second save for the same file leaves one entry with the later text.
 */
using VoiceHotKey.Services.History;
using Xunit;

namespace VoiceHotKey.Tests;

public class HistoryServiceTests
{
    /// <summary>
    /// Created is counted back from now, so a smaller minutesAgo means a newer item.
    /// </summary>
    private static HistoryItem Item(string file, int minutesAgo, string text = "text") => new()
    {
        Created = DateTimeOffset.Now.AddMinutes(-minutesAgo),
        FilePath = file,
        FinalText = text
    };

    private static async Task<string[]> ListAsync(HistoryService history)
    {
        var result = new List<string>();
        await foreach (var item in history.GetAsync())
        {
            result.Add($"{item.FilePath}:{item.FinalText}");
        }

        return result.ToArray();
    }

    [Fact]
    public async Task History_saves_lists_newest_first_removes_and_clears()
    {
        using var _ = new FreshConfigFolder();
        var history = new HistoryService(new Pathes());
        var saved = new List<HistoryItem>();
        history.ItemSaved += (_, item) => saved.Add(item);

        history.Save(Item("a.wav", 3));
        history.Save(Item("c.wav", 1));
        history.Save(Item("b.wav", 2));
        // Saving b.wav again leaves a single b.wav entry with the new text, yet ItemSaved fires
        // for this save too, which makes four events.
        history.Save(Item("b.wav", 2, "again"));

        Assert.Equal(4, saved.Count);
        var reloaded = new HistoryService(new Pathes());
        Assert.Equal(["c.wav:text", "b.wav:again", "a.wav:text"], await ListAsync(reloaded));
        Assert.Equal("c.wav", (await reloaded.FirstOrDefaultAsync())?.FilePath);

        // The item passed is a new instance whose Created is computed later than the saved one,
        // yet c.wav is still removed.
        reloaded.Remove(Item("c.wav", 1));
        Assert.Equal(["b.wav:again", "a.wav:text"], await ListAsync(new HistoryService(new Pathes())));

        reloaded.ClearHistory();
        Assert.Empty(await ListAsync(new HistoryService(new Pathes())));
        Assert.Null(await reloaded.FirstOrDefaultAsync());
    }
}
