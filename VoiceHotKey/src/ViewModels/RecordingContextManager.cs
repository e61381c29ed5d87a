/*
 * Creates one RecordingContext per recording with the manager's shared services, and relays every
 * context's status changes through a single StatusChanged event. Start subscribes before starting
 * the context so the first Record status is forwarded. The stop paths unsubscribe only after the
 * context's stop finishes, so the final Idle still reaches listeners. Terminate and Stop run in
 * the background and return at once, while StopAsync lets the caller await the resulting history
 * item.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using VoiceHotKey.Services;
using VoiceHotKey.Services.History;
using VoiceHotKey.Settings;
using VoiceHotKey.UI;

namespace VoiceHotKey.ViewModels;

class RecordingContextManager
{
    private readonly VoiceHotKeyService.VoiceHotKeyBackendClient _client;
    private readonly VoiceHotKeyService.BalancersManager _balancersManager;
    private readonly ILogger<RecordingContextManager> _logger;
    private readonly ILogger<RecordingContext> _contextLogger;
    private readonly HistoryService _historyService;
    private readonly NotificationService _notificationService;
    private readonly AppOptionsManager _appOptionsManager;
    private readonly Pathes _pathes;
    private readonly TextPreprocessor _textPreprocessor;

    public RecordingContextManager(AppOptionsManager appOptionsManager, Pathes pathes,
        NotificationService notificationService,
        VoiceHotKeyService.VoiceHotKeyBackendClient client, VoiceHotKeyService.BalancersManager balancersManager,
        TextPreprocessor textPreprocessor,
        ILogger<RecordingContextManager> logger,
        ILogger<RecordingContext> contextLogger, HistoryService historyService)
    {
        _appOptionsManager = appOptionsManager;
        _pathes = pathes;
        _notificationService = notificationService;
        _client = client;
        _balancersManager = balancersManager;
        _textPreprocessor = textPreprocessor;
        _logger = logger;
        _contextLogger = contextLogger;
        _historyService = historyService;
    }

    public event EventHandler<Status>? StatusChanged;

    private RecordingContext Create() => new RecordingContext(_appOptionsManager, _pathes, _notificationService,
        _client, _balancersManager, _textPreprocessor, _contextLogger, _historyService);


    public RecordingContext Start()
    {
        var recordingContext = Create();
        recordingContext.StatusChanged += RecordingContextOnStatusChanged;
        recordingContext.Start();
        return recordingContext;
    }

    /// <summary>
    /// Every forwarded change also refreshes the global last-remind timestamp. The sender stays the
    /// originating context, so listeners can tell recordings apart, for example by Guid.
    /// </summary>
    private void RecordingContextOnStatusChanged(object? sender, Status status)
    {
        Global.UpdateLastRemindTimestamp();
        StatusChanged?.Invoke(sender, status);
    }

    public void Terminate(RecordingContext recordingContext)
    {
        // The task is discarded, so the caller gets neither completion nor exceptions;
        // unsubscribing runs only once TerminateAsync returns normally.
        _ = Task.Run(async () =>
        {
            await recordingContext.TerminateAsync();
            recordingContext.StatusChanged -= RecordingContextOnStatusChanged;
        });
    }

    public void Stop(HotKeyRecord hotKeyRecord, RecordingContext recordingContext)
    {
        _ = Task.Run(async () =>
        {
            // Request options come from the hot key record. The returned item is dropped here
            // because the context has already saved it to history.
            _ = await recordingContext.StopAsync(VoiceHotKeyService.TranscribeRequestOptions.From(hotKeyRecord));
            recordingContext.StatusChanged -= RecordingContextOnStatusChanged;
        });
    }

    /// <summary>
    /// Awaitable form for callers that need the item, which is null when nothing was recorded or
    /// the clip was under the threshold.
    /// </summary>
    public async Task<HistoryItem?> StopAsync(VoiceHotKeyService.TranscribeRequestOptions options,
        RecordingContext recordingContext)
    {
        var item = await recordingContext.StopAsync(options);
        recordingContext.StatusChanged -= RecordingContextOnStatusChanged;
        return item;
    }
}
