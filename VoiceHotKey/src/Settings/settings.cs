/*
 * Keeps the interface options (culture, theme, whether the window opens at startup) in a plain
 * text file of Name=value lines. The shared Instance reads the file once, when it is first built,
 * and Save writes every value back.
 */
namespace VoiceHotKey.Settings;

public class SubstitutionOptions {
    public List<SubstitutionPair> Items { get; set; } = [];

}

public class UIOptions {
    public UIOptions() {
        var fileName = Pathes.UIOptionsFilePath();
        try {
            if (!File.Exists(fileName)) return;
            using var sr = File.OpenText(fileName);
            while (!sr.EndOfStream) {
                var line = sr.ReadLine();
                if (string.IsNullOrWhiteSpace(line)) continue;
                // Unknown names are skipped, and a value that fails to parse keeps its default.
                if (line.StartsWith("CultureName="))
                    CultureName = line.Substring("CultureName=".Length);
                else if (line.StartsWith("AppTheme=")) {
                    if (Enum.TryParse(line.Substring("AppTheme=".Length), true, out AppTheme theme))
                        AppTheme = theme;
                }
                else if (line.StartsWith("OpenWindowOnStartUp=")) {
                    if (bool.TryParse(line.Substring("OpenWindowOnStartUp=".Length), out bool openWindowOnStartUp))
                        OpenWindowOnStartUp = openWindowOnStartUp;
                }
            }
        } catch {
        }
    }

    public string? CultureName { get; set; }
    public AppTheme AppTheme { get; set; }
    public bool OpenWindowOnStartUp { get; set; } = true;

    public void Save() {
        // The write runs in the background, and the caller does not wait for it.
        _ = Task.Run(() => {
            try {
                using var sw = new StreamWriter(Pathes.UIOptionsFilePath());
                // A blank culture is left out of the file, so the next read leaves CultureName
                // null.
                if (!string.IsNullOrWhiteSpace(CultureName))
                    sw.WriteLine("CultureName=" + CultureName);
                sw.WriteLine($"AppTheme={AppTheme}");
                sw.WriteLine($"OpenWindowOnStartUp={OpenWindowOnStartUp}");
            } catch {
            }
        });
    }

    public static UIOptions Instance { get; } = new UIOptions();
}
