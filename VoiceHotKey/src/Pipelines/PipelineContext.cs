using System.Collections.Concurrent;
using NLog;
using VoiceHotKey.Activation;
using VoiceHotKey.Platforms;
using VoiceHotKey.Platforms.Audio;
using VoiceHotKey.Services.VoiceHotKeyService;
using VoiceHotKey.Utils;

namespace VoiceHotKey.Pipelines;

/// <summary>
/// The state of one pipeline run (for AutoTranscribe, of every pass of it): the recording, the
/// texts, the status and the tokens and tasks the middlewares share. Its data stays readable after
/// Dispose.
/// </summary>
internal class PipelineContext : IPipelineContext, IDisposable
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly IAudioFactory? _audioFactory;
    private readonly IAppOptionsManager? _appOptionsManager;
    private readonly Func<string>? _newRecordingPath;
    private readonly CancellationTokenSource _userCancellation = new();
    private readonly ConcurrentDictionary<string, IDisposable> _tokens = new();
    private readonly ConcurrentDictionary<string, Task> _tasks = new();
    private TaskCompletionSource _completeRecording = NewCompletion();
    private IAudioRecorder? _recorder;
    private bool _heardSound;
    private long _silenceStart;
    private bool _disposed;

    /// <summary>
    /// A context that records from the microphone; newRecordingPath gives the file of each pass.
    /// </summary>
    public PipelineContext(IAudioFactory audioFactory, IAppOptionsManager appOptionsManager, Func<string> newRecordingPath)
    {
        _audioFactory = audioFactory;
        _appOptionsManager = appOptionsManager;
        _newRecordingPath = newRecordingPath;
    }

    /// <summary>
    /// A context for a file that already exists: there is nothing to record.
    /// </summary>
    public PipelineContext(string recordingFilePath)
    {
        RecordingFilePath = recordingFilePath;
        TranscribeOptions = TranscribeRequestOptions.Default with { IsFile = true };
        _completeRecording.TrySetResult();
    }

    public Guid Guid { get; } = Guid.NewGuid();

    public DateTimeOffset Timestamp { get; private set; } = DateTimeOffset.Now;

    /// <summary>
    /// Raised with this context as sender.
    /// </summary>
    public event EventHandler<PipelineContextStatus>? StatusChanged;

    public PipelineContextStatus CurrentStatus { get; private set; }

    public Exception? Error { get; private set; }

    public CancellationToken UserCancellationToken => _userCancellation.Token;

    public ActivationContext? ActivationContext { get; set; }

    public IPlatformWindow? PlatformWindow { get; set; }

    /// <summary>
    /// AutoTranscribe: each pass ends when the microphone falls silent, and the next pass starts.
    /// </summary>
    public bool Split { get; set; }

    public string? RecordingFilePath { get; set; }

    /// <summary>
    /// Milliseconds; negative when unknown, which skips the short-recording check.
    /// </summary>
    public int Duration { get; set; } = -1;

    public string? TranscribedText { get; set; }

    public string? TranscribedLang { get; set; }

    public string? CompletionText { get; set; }

    public string? FinalText { get; set; }

    public TranscribeRequestOptions TranscribeOptions { get; set; } = TranscribeRequestOptions.Default;

    public IProgress<UploadProgress>? UploadProgress { get; set; }

    public IProgress<TranscribeProgress>? TranscribeProgress { get; set; }

    public Task CompleteRecordingTask => _completeRecording.Task;

    public void SetStatus(PipelineContextStatus status)
    {
        if (CurrentStatus == status)
        {
            return;
        }

        CurrentStatus = status;
        StatusChanged?.Invoke(this, status);
    }

    /// <summary>
    /// A run the user cancelled stays Cancelled: the error it caused is kept but is no failure.
    /// </summary>
    public void SetError(Exception error)
    {
        Error = error;
        if (!IsCancelled())
        {
            SetStatus(PipelineContextStatus.Error);
        }
    }

    public bool IsCancelled() => CurrentStatus == PipelineContextStatus.Cancelled;

    public bool IsError() => CurrentStatus == PipelineContextStatus.Error;

    public bool IsCompleted() => CurrentStatus == PipelineContextStatus.Completed;

    public bool IsCancelledOrError() => IsCancelled() || IsError();

    public void UserCancel()
    {
        if (_disposed)
        {
            return;
        }

        _userCancellation.Cancel();
        SetStatus(PipelineContextStatus.Cancelled);
    }

    /// <summary>
    /// Starts a pass: clears what the previous pass left and starts the recorder on a new file.
    /// </summary>
    public void StartRecording()
    {
        Global.UpdateLastRemindTimestamp();
        Timestamp = DateTimeOffset.Now;
        RecordingFilePath = null;
        Duration = -1;
        TranscribedText = null;
        TranscribedLang = null;
        CompletionText = null;
        FinalText = null;
        _heardSound = false;
        _silenceStart = 0;

        var recorder = _audioFactory!.Recorder(_appOptionsManager!.Recording.DeviceId, _newRecordingPath!());
        recorder.LevelChanged += RecorderOnLevelChanged;
        _recorder = recorder;
        recorder.Start();
    }

    /// <summary>
    /// Ends the current pass's recording; false when it was already ended.
    /// </summary>
    public bool CompleteRecording()
    {
        return _completeRecording.TrySetResult();
    }

    /// <summary>
    /// Stops the recorder, takes the file and its length, and makes the completion of the next pass.
    /// </summary>
    public async Task StopRecordingAsync()
    {
        var recorder = _recorder;
        _recorder = null;
        _completeRecording = NewCompletion();
        if (recorder == null)
        {
            return;
        }

        recorder.LevelChanged -= RecorderOnLevelChanged;
        try
        {
            var recording = await recorder.StopAsync();
            RecordingFilePath = recording.FilePath;
            Duration = recording.Duration;
        }
        finally
        {
            recorder.Dispose();
        }
    }

    /// <summary>
    /// In Split mode a pass ends once the level, after some sound, stays under SilenceThreshold for
    /// SilenceDurationThreshold ms.
    /// </summary>
    private void RecorderOnLevelChanged(object? sender, double level)
    {
        if (!Split)
        {
            return;
        }

        var options = _appOptionsManager!.Recording;
        if (level >= options.SilenceThreshold)
        {
            _heardSound = true;
            _silenceStart = 0;
            return;
        }

        if (!_heardSound)
        {
            return;
        }

        var now = Environment.TickCount64;
        if (_silenceStart == 0)
        {
            _silenceStart = now;
        }

        if (now - _silenceStart >= options.SilenceDurationThreshold && CompleteRecording())
        {
            Logger.Info("Silence for {ms} ms: complete the chunk", now - _silenceStart);
        }
    }

    public void AddToken(string key, IDisposable token)
    {
        _tokens[key] = token;
    }

    public void DisposeToken(string key)
    {
        if (_tokens.TryRemove(key, out var token))
        {
            token.Dispose();
        }
    }

    public void AddTask(string key, Task task)
    {
        _tasks[key] = task;
    }

    /// <summary>
    /// A finished task when none was added under the key.
    /// </summary>
    public Task GetTask(string key)
    {
        return _tasks.TryGetValue(key, out var task) ? task : Task.CompletedTask;
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        foreach (var key in _tokens.Keys)
        {
            DisposeToken(key);
        }

        var recorder = _recorder;
        _recorder = null;
        if (recorder != null)
        {
            recorder.LevelChanged -= RecorderOnLevelChanged;
            recorder.Dispose();
        }

        _userCancellation.Dispose();
    }

    private static TaskCompletionSource NewCompletion() => new(TaskCreationOptions.RunContinuationsAsynchronously);
}
