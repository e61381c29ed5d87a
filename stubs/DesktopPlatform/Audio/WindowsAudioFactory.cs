// Stand-in for the Windows audio factory (WASAPI capture with an Ogg/Opus writer, WaveOut playback):
// the recorder writes a WAV of the recorded time taken from the microphone's file (see Microphone),
// and the player plays nothing: it raises PlaybackStopped after the file's length.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using VoiceHotKey.Lang;
using VoiceHotKey.Platforms.Audio;

namespace VoiceHotKey.Desktop.Platforms.Audio;

public class WindowsAudioFactory : IAudioFactory
{
    public IAudioPlayer Player(string filePath)
    {
        return new FilePlayer(WavFile.Read(filePath).DurationMs);
    }

    /// <summary>
    /// There is one microphone, so every device id records it.
    /// </summary>
    public IAudioRecorder Recorder(string? deviceId, string filePath)
    {
        return new FileRecorder(filePath);
    }
}

/// <summary>
/// Records the microphone in real time: LevelChanged every 50 ms with the level of the stretch it
/// is hearing, and on stop a WAV (the requested path with the .wav extension) of the time recorded.
/// </summary>
internal sealed class FileRecorder : IAudioRecorder
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private const int LevelIntervalMs = 50;

    private readonly string _filePath;
    private readonly Stopwatch _stopwatch = new();
    private Microphone? _microphone;
    private WavFile? _sound;
    private long _start;
    private Timer? _levelTimer;

    public FileRecorder(string filePath)
    {
        _filePath = filePath;
    }

    public event EventHandler<double>? LevelChanged;

    public void Start()
    {
        _microphone = Microphone.Current();
        if (_microphone == null || _microphone.Offline)
        {
            throw new InvalidOperationException(Resources.MicrophoneOfflineErrorMessage);
        }

        _sound = _microphone.Sound();
        _start = _microphone.Position;
        _stopwatch.Start();
        _levelTimer = new Timer(_ => ReportLevel(), null, LevelIntervalMs, LevelIntervalMs);
        Logger.Info("Recording {file} from frame {start}", _microphone.Id, _start);
    }

    private void ReportLevel()
    {
        var sound = _sound!;
        var window = sound.SampleRate * LevelIntervalMs / 1000;
        var heard = _start + _stopwatch.ElapsedMilliseconds * sound.SampleRate / 1000;
        LevelChanged?.Invoke(this, sound.Level(Math.Max(_start, heard - window), window));
    }

    public Task<AudioRecording> StopAsync()
    {
        _stopwatch.Stop();
        _levelTimer?.Dispose();
        var sound = _sound!;
        var frames = _stopwatch.ElapsedMilliseconds * sound.SampleRate / 1000;
        _microphone!.Position = (_start + frames) % sound.FrameCount;

        var recorded = new WavFile(sound.SampleRate, sound.Channels, sound.Frames(_start, frames));
        var path = Path.ChangeExtension(_filePath, ".wav");
        recorded.Write(path);
        var level = recorded.Level(0, recorded.FrameCount);
        Logger.Info("Recorded {ms} ms into {path}", recorded.DurationMs, path);
        return Task.FromResult(new AudioRecording(path, recorded.DurationMs)
        {
            MaxLevel = (float)level
        });
    }

    public void Dispose()
    {
        _levelTimer?.Dispose();
    }
}

internal sealed class FilePlayer : IAudioPlayer
{
    private readonly int _durationMs;
    private readonly CancellationTokenSource _stop = new();

    public FilePlayer(int durationMs)
    {
        _durationMs = durationMs;
    }

    public event EventHandler? PlaybackStopped;

    public void Play()
    {
        Task.Delay(_durationMs, _stop.Token).ContinueWith(t =>
        {
            if (!t.IsCanceled)
            {
                PlaybackStopped?.Invoke(this, EventArgs.Empty);
            }
        });
    }

    public void Dispose()
    {
        _stop.Cancel();
    }
}

/// <summary>
/// The microphone's level every 100 ms, as it hears its file from where it is now.
/// </summary>
internal sealed class FileLevelTracker : IAudioLevelTracker
{
    private readonly Timer? _timer;

    public FileLevelTracker(string deviceId, Microphone? microphone)
    {
        DeviceId = deviceId;
        try
        {
            if (microphone == null || microphone.Offline)
            {
                throw new InvalidOperationException(Resources.MicrophoneOfflineErrorMessage);
            }

            var sound = microphone.Sound();
            var start = microphone.Position;
            var stopwatch = Stopwatch.StartNew();
            var window = sound.SampleRate / 10;
            _timer = new Timer(_ =>
            {
                var heard = start + stopwatch.ElapsedMilliseconds * sound.SampleRate / 1000;
                LevelChanged?.Invoke(this, sound.Level(Math.Max(start, heard - window), window));
            }, null, 100, 100);
        }
        catch (Exception e)
        {
            Error = e;
        }
    }

    public string DeviceId { get; }

    public Exception? Error { get; }

    public event EventHandler<double>? LevelChanged;

    public void Dispose()
    {
        _timer?.Dispose();
    }
}
