using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Avalonia.Threading;
using NLog;
using VoiceHotKey.Utils;

namespace VoiceHotKey.Services;

public interface ISystemInformationService
{
    InfoData GetInfo();
    string GetDeviceId();
    string GetOS();
}

/// <summary>
/// What the backend is told about this computer: screens, languages, a device id and the OS.
/// </summary>
internal class SystemInformationService : ISystemInformationService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly Pathes _pathes;
    private readonly Lazy<string> _deviceId;
    private List<ScreenInfo>? _screens;
    private Task? _screensReading;

    public SystemInformationService(Pathes pathes)
    {
        _pathes = pathes;
        _deviceId = new Lazy<string>(ReadDeviceId);
    }

    public InfoData GetInfo()
    {
        return new InfoData
        {
            Screens = GetScreens(),
            Languages = new LanguagesInfo
            {
                System = CultureInfo.InstalledUICulture.Name,
                Region = RegionInfo.CurrentRegion.Name,
                App = (VoiceHotKey.Lang.Resources.Culture ?? CultureInfo.CurrentUICulture).Name
            }
        };
    }

    public string GetDeviceId() => _deviceId.Value;

    public string GetOS() => RuntimeInformation.OSDescription;

    /// <summary>
    /// The screens are read on the UI thread. Other threads get the screens last read and start a
    /// new read; only the very first waits (a little) for it.
    /// </summary>
    private List<ScreenInfo>? GetScreens()
    {
        try
        {
            if (Dispatcher.UIThread.CheckAccess())
            {
                return _screens = ReadScreens() ?? _screens;
            }

            var reading = _screensReading;
            if (reading is null || reading.IsCompleted)
            {
                _screensReading = Dispatcher.UIThread.InvokeAsync(() => { _screens = ReadScreens() ?? _screens; }).GetTask();
                if (reading is null)
                {
                    _screensReading.Wait(TimeSpan.FromSeconds(1));
                }
            }
        }
        catch (Exception e)
        {
            Logger.Warn(e, "Failed to read the screens");
        }

        return _screens;
    }

    private static List<ScreenInfo>? ReadScreens()
    {
        var screens = AvaloniaUtils.GetMainWindowOrDefault()?.Screens;
        return screens?.All.Select(x => new ScreenInfo
        {
            Width = x.Bounds.Width,
            Height = x.Bounds.Height,
            IsPrimary = x.IsPrimary,
            Scaling = x.Scaling
        }).ToList();
    }

    /// <summary>
    /// A hash of the machine's own id (machine-id on Linux, MachineGuid on Windows), or else an id
    /// kept in the app-data folder.
    /// </summary>
    private string ReadDeviceId()
    {
        var machineId = ReadMachineId();
        if (!string.IsNullOrWhiteSpace(machineId))
        {
            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("VoiceHotKey:" + machineId.Trim())))[..32];
        }

        var path = Path.Combine(_pathes.AppDataDir, "device.id");
        try
        {
            if (File.Exists(path))
            {
                var stored = File.ReadAllText(path).Trim();
                if (stored.Length > 0)
                {
                    return stored;
                }
            }

            var id = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(_pathes.AppDataDir);
            File.WriteAllText(path, id);
            return id;
        }
        catch (Exception e)
        {
            Logger.Error(e, "Failed to keep the device id");
            return Guid.NewGuid().ToString("N");
        }
    }

    private static string? ReadMachineId()
    {
        try
        {
            if (OperatingSystem.IsWindows())
            {
                using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
                return key?.GetValue("MachineGuid") as string;
            }

            foreach (var file in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
            {
                if (File.Exists(file))
                {
                    return File.ReadAllText(file);
                }
            }
        }
        catch (Exception e)
        {
            Logger.Warn(e, "Failed to read the machine id");
        }

        return null;
    }
}

public class InfoData
{
    public List<ScreenInfo>? Screens { get; set; }
    public LanguagesInfo? Languages { get; set; }
}

public class ScreenInfo
{
    public int Width { get; set; }
    public int Height { get; set; }
    public bool IsPrimary { get; set; }
    public double Scaling { get; set; }
}

public class LanguagesInfo
{
    public string? System { get; set; }
    public string? Region { get; set; }
    public string? App { get; set; }
}
