// Stand-in for the system's input devices: the Windows program's hooks see the real keyboard and
// mouse (SetWindowsHookEx); here the keys and buttons come as lines on the program's standard input,
// for example "key down RightCtrl", "key up RightCtrl", "mouse down Middle", "mouse up Middle", and
// "select <text>", the stand-in foreground window's selected text.
using System;
using System.Threading;

namespace VoiceHotKey.Desktop.Platforms;

/// <summary>
/// Reads standard input on a background thread, once started by a hook, and hands each line to
/// the hooks (GlobalKeyboardHook.Input, GlobalMouseHook.Input), which raise their events on the UI
/// thread in the order the lines came, and to the platform (WindowsPlatform's selection).
/// </summary>
public static class StandardInput
{
    private static int _started;

    public static event Action<string>? LineRead;

    public static event Action<Exception>? ReadFailed;

    public static void Start()
    {
        if (Interlocked.Exchange(ref _started, 1) == 1)
        {
            return;
        }

        new Thread(Read) { IsBackground = true, Name = "StandardInput" }.Start();
    }

    private static void Read()
    {
        try
        {
            string? line;
            while ((line = Console.In.ReadLine()) != null)
            {
                LineRead?.Invoke(line);
            }
        }
        catch (Exception e)
        {
            ReadFailed?.Invoke(e);
        }
    }

    /// <summary>
    /// Splits "&lt;device&gt; &lt;down|up&gt; &lt;name&gt;"; false for any other line.
    /// </summary>
    public static bool TryParse(string line, string device, out bool down, out string name)
    {
        var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        down = parts.Length == 3 && parts[1].Equals("down", StringComparison.OrdinalIgnoreCase);
        name = parts.Length == 3 ? parts[2] : "";
        return parts.Length == 3 && parts[0].Equals(device, StringComparison.OrdinalIgnoreCase) &&
               (down || parts[1].Equals("up", StringComparison.OrdinalIgnoreCase));
    }
}
