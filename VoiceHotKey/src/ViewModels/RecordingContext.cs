/*
 * Records one audio clip to a dated file, then either discards it or transcribes it, pastes the
 * result and saves a history entry. Start picks an unused path under year/month/day folders,
 * starts the recorder and then completes a task completion source, even if starting failed.
 * TerminateAsync and StopAsync both await that source before touching the recorder. Status moves
 * through Record, Save, Transcribe and Idle, and each real change is raised through StatusChanged.
 * One HistoryItem gathers the path, creation time, duration, texts and errors, and StopAsync
 * returns it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using NLog;
using VoiceHotKey.Audio;
using VoiceHotKey.Exceptions;
using VoiceHotKey.Lang;
using VoiceHotKey.Services;
using VoiceHotKey.Services.History;
using VoiceHotKey.Settings;
using VoiceHotKey.UI;

namespace VoiceHotKey.ViewModels;

class RecordingContext
{
    private readonly VoiceHotKeyService.VoiceHotKeyBackendClient _client;
    private readonly VoiceHotKeyService.BalancersManager _balancersManager;
    private readonly ILogger<RecordingContext> _logger;
    private readonly HistoryService _historyService;
    private readonly NotificationService _notificationService;
    private readonly AppOptionsManager _appOptionsManager;
    private readonly Pathes _pathes;
    private readonly TextPreprocessor _textPreprocessor;
    private AudioRecorder? _audioRecorder;
    /// <summary>
    /// Completed at the end of Start. Both stop methods wait on it, so they never read
    /// _audioRecorder before Start has either assigned it or left it null.
    /// </summary>
    private readonly TaskCompletionSource _startTaskCompletionSource = new();
    /// <summary>
    /// Filled in step by step by Start and StopAsync; its FilePath also backs the public FilePath
    /// property.
    /// </summary>
    private readonly HistoryItem _historyItem = new();
    public Guid Guid { get; } = Guid.NewGuid();

    public RecordingContext(AppOptionsManager appOptionsManager, Pathes pathes,
        NotificationService notificationService,
        VoiceHotKeyService.VoiceHotKeyBackendClient client, VoiceHotKeyService.BalancersManager balancersManager,
        TextPreprocessor textPreprocessor,
        ILogger<RecordingContext> logger, HistoryService historyService)
    {
        _appOptionsManager = appOptionsManager;
        _pathes = pathes;
        _notificationService = notificationService;
        _client = client;
        _balancersManager = balancersManager;
        _textPreprocessor = textPreprocessor;
        _logger = logger;
        _historyService = historyService;
    }

    public event EventHandler<Status>? StatusChanged;
    public Status CurrentStatus { get; private set; }

    public bool DisablePaste { get; set; }

    public string? FilePath => _historyItem.FilePath;

    public void Start()
    {
        SetStatus(Status.Record);
        _logger.LogTrace("start recording");
        // The callback only logs and shows the error for the directory d that could not be used;
        // the message says the default directory is used instead.
        var recordingsDir = _pathes.RecordingsDir(_appOptionsManager.Recording, (d, e) =>
        {
            var message = $"Failed to use '{d}' for recording. Fallback to default {_pathes.DefaultRecordingsDir}";
            _logger.LogError(e, message);
            _notificationService.Error(e, message);
        });
        var now = DateTime.Now;
        // Each recording day gets its own nested yyyy, MM and dd folder under the chosen
        // recordings directory.
        string directory = Path.Join(recordingsDir, now.ToString("yyyy"), now.ToString("MM"), now.ToString("dd"));

        if (!Directory.Exists(directory))
            Directory.CreateDirectory(directory);

        // The name is built from the one captured time; while that file already exists, each pass
        // adds a rising number to it.
        string pathToFile;
        var attempt = 0;
        do
        {
            // attempt++ == 0 tests the old value, so the first pass has no suffix and the second
            // already reads attempt as 2. At 14:05:09.042 the names tried are rec-140509.42.ogg,
            // then rec-140509.42-2.ogg, then -3. Millisecond is not zero-padded, so 42 stays "42".
            pathToFile = Path.Join(directory, $"rec-{now:HHmmss}.{now.Millisecond}{(attempt++ == 0 ? "" : "-" + attempt)}.ogg");
        } while (File.Exists(pathToFile));

        _historyItem.FilePath = pathToFile;
        _historyItem.Created = DateTimeOffset.Now;
        // A failure is logged, shown and stored on the history item but not rethrown. If the
        // constructor throws, _audioRecorder stays null and both stop methods return early.
        try
        {
            _audioRecorder = new AudioRecorder(_appOptionsManager.Recording, pathToFile);
            _audioRecorder.Start();
        }
        catch (Exception e)
        {
            _logger.LogError(e, Resources.FailedToStartRecording);
            _notificationService.Error(e, Resources.FailedToStartRecording);
            _historyItem.SetError(e);
        }

        // Placed after the try/catch so that waiting stop calls are released whether or not
        // recording started.
        _startTaskCompletionSource.SetResult();
    }

    /// <summary>
    /// Discards a recording: it sets Idle first, then stops and disposes the recorder without
    /// transcribing or saving history.
    /// </summary>
    public async Task TerminateAsync()
    {
        await _startTaskCompletionSource.Task;
        SetStatus(Status.Idle);

        if (_audioRecorder == null)
            return;
        _logger.LogTrace("stop recording");
        await _audioRecorder.StopAsync();
        await _audioRecorder.DisposeAsync();
    }


    /// <summary>
    /// Returns null, without saving history, when no recorder exists or the clip is under the
    /// duration threshold. Every other path, including a missing file, an empty transcription or an
    /// exception, ends in the finally block, which saves the item.
    /// </summary>
    public async Task<HistoryItem?> StopAsync(VoiceHotKeyService.TranscribeRequestOptions transcribeRequestOptions)
    {
        await _startTaskCompletionSource.Task;
        if (_audioRecorder == null)
        {
            SetStatus(Status.Idle);
            return null;
        }

        SetStatus(Status.Save);
        _logger.LogTrace("stop recording");
        await _audioRecorder.StopAsync();
        var filePath = _audioRecorder.PathToFile;
        // Duration is read after StopAsync but before DisposeAsync, while the recorder is still
        // usable.
        var duration = _audioRecorder!.Duration;
        _historyItem.Duration = duration;
        await _audioRecorder.DisposeAsync();
        // A threshold of 0 or less turns the check off. With a threshold of 2, a clip of duration
        // 1.5 is dropped and no history entry is written.
        if (_appOptionsManager.Transcribe.DurationThreshold > 0
            && duration < _appOptionsManager.Transcribe.DurationThreshold)
        {
            SetStatus(Status.Idle);
            _logger.LogTrace($"file duration {duration} was less then threshold");
            return null;
        }

        try
        {
            if (!File.Exists(filePath))
            {
                _historyItem.SetError("Recorded file not found");
                _logger.LogError("file not exists after stop. " + filePath);
                _notificationService.Error(string.Format(Resources.FailedToRecordFile_0_NotFound, filePath));
                return _historyItem;
            }

            _logger.LogTrace("sending to server " + filePath);
            SetStatus(Status.Transcribe);
            var resp = await _client.TranscribeAsync(_balancersManager, filePath,
                transcribeRequestOptions,
                Constants.TranscribeTimeout);
            // Idle is set before pasting; the Idle set in finally is then ignored by SetStatus,
            // since the status does not change.
            SetStatus(Status.Idle);
            _historyItem.TranscribedText = resp.Text;
            _historyItem.GPTText = resp.GPT;
            _historyItem.Options = transcribeRequestOptions;
            var textToUse = _historyItem.ResolveTextToUse();
            // Blank or whitespace-only text only raises an info notification. Nothing is pasted,
            // and the item is saved with FinalText left unset.
            if (string.IsNullOrWhiteSpace(textToUse))
            {
                var msg = string.Format(Resources.TranscriptionEmptyFile_0, filePath);
                _logger.LogInformation(msg);
                _notificationService.Info(msg);
                return _historyItem;
            }

            _historyItem.FinalText = _textPreprocessor.Process(textToUse);
            // With DisablePaste set, the processed text is kept in the history item only.
            if (!DisablePaste)
            {
                _logger.LogTrace(
                    $"pasting '{_historyItem.FinalText}' from {filePath}. original text '{resp.Text}' gpt '{resp.GPT}'");
                await PasteHelper.PasteAsync(_historyItem.FinalText, _logger);
            }

            _notificationService.ShowEvaluationLicenseExpireSoonDialogInBackground();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error on transcribing " + filePath);
            // License failures get their own dialog. Any other error shows its message with the
            // file path and clears a shown license error.
            switch (e)
            {
                case LicenseApiException licenseApiException:
                    _notificationService.ShowLicenseError(licenseApiException);
                    break;
                default:
                    _notificationService.Error($"{e.Message}\n\n{Resources.File}:\n{filePath}.");
                    _notificationService.ClearLicenseError();
                    break;
            }

            _historyItem.SetError(e);
        }
        finally
        {
            // Runs on every exit from the try, including its early returns, so each transcription
            // attempt ends Idle and is saved once.
            SetStatus(Status.Idle);
            _historyService.Save(_historyItem);
        }

        return _historyItem;
    }

    /// <summary>
    /// Repeated calls with the same status raise nothing, so listeners see each transition only
    /// once.
    /// </summary>
    private void SetStatus(Status status)
    {
        if (CurrentStatus == status) return;
        CurrentStatus = status;
        StatusChanged?.Invoke(this, status);
    }
}
