using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using VoiceHotKey.Services.VoiceHotKeyService;

namespace VoiceHotKey.Tests;

/// <summary>
/// The backend stand-in (stubs/VoiceHotKeyBackend) on a free 127.0.0.1 port. One process serves the whole test run:
/// the options every test shares cache its address (balancers, AI servers), so it must not change between tests.
/// It ends with the test run; disposing a handle leaves it running.
/// </summary>
internal sealed class BackendStandIn : IAsyncDisposable
{
    private static readonly SemaphoreSlim Gate = new(1, 1);
    private static BackendStandIn? _shared;

    private readonly Process _process;
    private readonly List<string> _output = new();

    public string Url { get; }

    private BackendStandIn(Process process, string url)
    {
        _process = process;
        Url = url;
    }

    public static async Task<BackendStandIn> StartAsync()
    {
        await Gate.WaitAsync();
        try
        {
            if (_shared == null || _shared._process.HasExited)
                _shared = await StartProcessAsync();
            VoiceHotKeyBackendClient.VoiceHotKeyBackendBaseAddress = _shared.Url;
            return _shared;
        }
        finally
        {
            Gate.Release();
        }
    }

    private static async Task<BackendStandIn> StartProcessAsync()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var url = $"http://127.0.0.1:{port}";
        var data = Directory.CreateTempSubdirectory("vhk-backend-").FullName;
        var start = new ProcessStartInfo("dotnet")
        {
            // Its standard input stays open while this process lives, so it ends with this process however that ends.
            ArgumentList = { FindDll(), "--urls", url, "--data", data, "--exit-with-stdin", "true" },
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        var process = Process.Start(start)!;
        var standIn = new BackendStandIn(process, url);
        process.OutputDataReceived += (_, e) =>
        {
            if (e.Data == null) return;
            lock (standIn._output) standIn._output.Add(e.Data);
        };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        AppDomain.CurrentDomain.ProcessExit += (_, _) => standIn.Stop();

        using var http = new HttpClient();
        for (var started = Stopwatch.StartNew(); started.Elapsed < TimeSpan.FromSeconds(30); await Task.Delay(100))
        {
            if (process.HasExited)
                break;
            try
            {
                if ((await http.GetStringAsync(url + "/ping")).Contains("pong"))
                    return standIn;
            }
            catch (HttpRequestException)
            {
                // not listening yet
            }
        }

        standIn.Stop();
        throw new InvalidOperationException("The backend stand-in did not answer /ping at " + url);
    }

    /// <summary>
    /// The stand-in's build output: beside this assembly's output in the same bin root (VHK_OBJ builds), or
    /// stubs/VoiceHotKeyBackend/bin in the source tree, with this assembly's configuration and framework.
    /// </summary>
    private static string FindDll()
    {
        var here = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        var framework = here.Name;
        var configuration = here.Parent!.Name;
        for (var dir = here; dir != null; dir = dir.Parent)
        {
            foreach (var candidate in new[]
                     {
                         Path.Combine(dir.FullName, "VoiceHotKeyBackend", configuration, framework, "VoiceHotKeyBackend.dll"),
                         Path.Combine(dir.FullName, "stubs", "VoiceHotKeyBackend", "bin", configuration, framework, "VoiceHotKeyBackend.dll"),
                     })
            {
                if (File.Exists(candidate))
                    return candidate;
            }
        }

        throw new FileNotFoundException("VoiceHotKeyBackend.dll not found above " + here.FullName);
    }

    /// <summary>
    /// The last sign-in code the stand-in printed for this e-mail (waits up to 5 s for the line).
    /// </summary>
    public string? CodeFor(string email)
    {
        var pattern = new Regex("^code for " + Regex.Escape(email) + @": (\d+)$");
        for (var started = Stopwatch.StartNew(); started.Elapsed < TimeSpan.FromSeconds(5); Thread.Sleep(50))
        {
            lock (_output)
            {
                var match = _output.Select(x => pattern.Match(x)).LastOrDefault(x => x.Success);
                if (match != null)
                    return match.Groups[1].Value;
            }
        }

        return null;
    }

    /// <summary>
    /// Operator switches of the stand-in: an account state that refuses (TrialEnd, EvaluationEnd, LicenseExpired,
    /// UpgradePlan; null clears) and whether the recognition farms are online.
    /// </summary>
    public Task RefuseAsync(string token, string? error) =>
        PostAsync($"/standin/refuse?token={Uri.EscapeDataString(token)}&error={error}");

    public Task SetFarmsOnlineAsync(bool online) => PostAsync($"/standin/farms?online={online}");

    private async Task PostAsync(string pathAndQuery)
    {
        using var http = new HttpClient();
        (await http.PostAsync(Url + pathAndQuery, null)).EnsureSuccessStatusCode();
    }

    private void Stop()
    {
        try
        {
            if (!_process.HasExited)
                _process.Kill(true);
        }
        catch (InvalidOperationException)
        {
            // already gone
        }
    }

    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
}
