/*
 * Wraps a stored history item for display and plays its recorded audio on demand. The item's
 * texts, timestamp and error are copied once into read-only properties at construction. Play sets
 * IsPlaying, creates a player through the audio factory for the item's file path, and subscribes
 * to the player's stop event before starting it. When playback stops, Stop runs on the UI thread
 * to clear IsPlaying, detach the handler and dispose the player. If creating or starting the
 * player fails, IsPlaying is reset and the error is reported through the notification service.
 */
using System;
using Avalonia.Threading;
using ReactiveUI;
using VoiceHotKey.Platforms.Audio;
using VoiceHotKey.Services.History;

namespace VoiceHotKey.UI.History;

/// <summary>
/// HistoryItemViewModel
/// </summary>
internal sealed class HistoryItemViewModel: ReactiveObject
{
    private readonly IAudioFactory _audioFactory;
    private readonly NotificationService _notificationService;
    private IAudioPlayer _audioPlayer;
    private bool _isPlaying;

    /// <summary>
    /// HistoryItem
    /// </summary>
    public HistoryItem HistoryItem { get; }

    /// <summary>
    /// HistoryItemViewModel
    /// </summary>
    public HistoryItemViewModel(HistoryItem historyItem, IAudioFactory audioFactory, NotificationService notificationService)
    {
        _audioFactory = audioFactory;
        _notificationService = notificationService;
        HistoryItem = historyItem;
        
        TranscribedText = historyItem.TranscribedText;
        FinalText = historyItem.FinalText;
        // The "G" format is the current culture's general pattern, which is a short date followed
        // by a long time.
        Created = historyItem.Created.ToString("G");
        Error = historyItem.Error;
        // Both null and an empty string count as no error, so IsError is true only for non-empty
        // error text.
        IsError = !string.IsNullOrEmpty(Error);
    }

    /// <summary>
    /// TranscribedText
    /// </summary>
    public string? TranscribedText { get; }

    /// <summary>
    /// FinalText
    /// </summary>
    public string FinalText { get; }

    /// <summary>
    /// Время создания обращения
    /// </summary>
    public string Created { get; }
    
    /// <summary>
    /// Error occured
    /// </summary>
    public bool IsError { get; }
    
    /// <summary>
    /// Error
    /// </summary>
    public string? Error { get; }

    /// <summary>
    /// IsPlaying
    /// </summary>
    public bool  IsPlaying {
        get => _isPlaying;
        private set => this.RaiseAndSetIfChanged(ref _isPlaying, value);
    }

    /// <summary>
    /// Play
    /// </summary>
    public void Play()
    {
        // This is set before the attempt so the view shows playback at once, and the catch block
        // undoes it on failure.
        IsPlaying = true;
        try
        {
            _audioPlayer = _audioFactory.Player(HistoryItem.FilePath);
            // The handler is attached before Play so that a stop raised as soon as playback starts
            // still reaches Stop.
            _audioPlayer.PlaybackStopped += AudioPlayerOnPlaybackStopped;
            _audioPlayer.Play();
        }
        catch (Exception error)
        {
            IsPlaying = false;
            _notificationService.Error(error, "Failed to play media file");
        }
    }

    private void AudioPlayerOnPlaybackStopped(object sender, EventArgs e)
    {
        Stop();
    }

    /// <summary>
    /// Stop
    /// </summary>
    public void Stop()
    {
        // Stop is also called from the PlaybackStopped handler, so the work is sent to the UI
        // thread, where the IsPlaying change notification for bound views is raised.
        Dispatcher.UIThread.Invoke(() =>
        {
            IsPlaying = false;
            // The field is cleared before disposal, so a repeated Stop finds null and does not
            // dispose the same player twice.
            var player = _audioPlayer;
            _audioPlayer = null;
            if (player is not null)
            {
                player.PlaybackStopped -= AudioPlayerOnPlaybackStopped;
                player.Dispose();
            }
        });
    }
}
