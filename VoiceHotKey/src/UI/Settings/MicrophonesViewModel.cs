/*
 * Keeps the settings list of microphones in step with the platform and shows a live input level
 * for each one. Reload merges the platform's devices and the saved primary and secondary devices
 * into Items, and StartMonitoring hooks device-change events, which are applied on the UI thread.
 * StartLevelTracking opens one level tracker per item and StopLevelTracking disposes them all.
 * _isTracking tells the device-change handler whether to open trackers for devices that appear or
 * come back online.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Threading;
using ReactiveUI;
using VoiceHotKey.Platforms;
using VoiceHotKey.Platforms.Audio;
using VoiceHotKey.Settings;

namespace VoiceHotKey.UI.Settings;

internal class MicrophonesViewModel : ReactiveObject
{
    private readonly IPlatform _platform;
    private readonly IAppOptionsManager _appOptionsManager;
    private bool _isTracking = false;
    private readonly List<IAudioLevelTracker> _audioLevelTrackers = new();
    /// <summary>
    /// Maps each tracker to the handler attached to its LevelChanged event, so the exact delegate
    /// can be detached before the tracker is disposed.
    /// </summary>
    private readonly ConcurrentDictionary<IAudioLevelTracker, EventHandler<double>> _levelSubscribers = new();

    public ObservableCollection<MicrophoneViewModel> Items { get; } = new();

    public MicrophonesViewModel(IPlatform platform, IAppOptionsManager appOptionsManager)
    {
        _platform = platform;
        _appOptionsManager = appOptionsManager;
    }

    public void Reload()
    {
        // Default is only inserted into an empty list, so it ends up first, and Sort keeps it at
        // index zero.
        if (Items.Count == 0)
        {
            Items.Add(MicrophoneViewModel.Default);
        }

        foreach (var audioDevice in _platform.GetAudioDevices())
        {
            // Devices already in the list only get their offline flag refreshed, so a repeated
            // reload does not duplicate entries.
            var microphoneViewModel = Items.FirstOrDefault(x => x.Id == audioDevice.Id);
            if (microphoneViewModel != null)
            {
                microphoneViewModel.Offline = audioDevice.Offline;
                continue;
            }

            var viewModel = new MicrophoneViewModel(audioDevice.Id, audioDevice.Name)
            {
                Offline = audioDevice.Offline,
            };
            Items.Add(viewModel);
        }

        // Saved devices that the platform no longer reports are still added and marked offline, so
        // the configured microphone stays in the list. A missing id or name skips this step.
        var recording = _appOptionsManager.Recording;
        if (!string.IsNullOrEmpty(recording.DeviceId)
            && !string.IsNullOrEmpty(recording.DeviceName)
            && Items.All(x => x.Id != recording.DeviceId))
        {
            var microphoneViewModel = new MicrophoneViewModel(recording.DeviceId, recording.DeviceName)
            {
                Offline = true,
            };
            Items.Add(microphoneViewModel);
        }

        if (!string.IsNullOrEmpty(recording.SecondaryDeviceId)
            && !string.IsNullOrEmpty(recording.SecondaryDeviceName)
            && Items.All(x => x.Id != recording.SecondaryDeviceId))
        {
            var microphoneViewModel = new MicrophoneViewModel(recording.SecondaryDeviceId,
                recording.SecondaryDeviceName)
            {
                Offline = true,
            };
            Items.Add(microphoneViewModel);
        }
    }

    public void StartMonitoring()
    {
        _platform.AudioDeviceChanged += PlatformOnAudioDeviceChanged;
    }

    public void StopMonitoring()
    {
        _platform.AudioDeviceChanged -= PlatformOnAudioDeviceChanged;
    }

    public void StopLevelTracking()
    {
        _isTracking = false;
        foreach (var microphone in Items)
        {
            microphone.Level = 0;
        }

        // Handlers are detached before each tracker is disposed, and then both collections are
        // emptied for the next StartLevelTracking.
        foreach (var audioLevelTracker in _audioLevelTrackers)
        {
            if (_levelSubscribers.TryRemove(audioLevelTracker, out var handler))
            {
                audioLevelTracker.LevelChanged -= handler;
            }

            audioLevelTracker.Dispose();
        }

        _levelSubscribers.Clear();
        _audioLevelTrackers.Clear();
    }

    public void StartLevelTracking()
    {
        _isTracking = true;
        foreach (var microphone in Items)
        {
            StartTracking(microphone);
        }
    }

    private void StartTracking(MicrophoneViewModel microphoneViewModel)
    {
        var audioLevelTracker = _platform.CreateAudioLevelTracker(microphoneViewModel.Id);
        // The tracker is recorded even when it reports an error, so StopLevelTracking still
        // disposes it. A failing device is only marked offline and gets no handler.
        _audioLevelTrackers.Add(audioLevelTracker);
        if (audioLevelTracker.Error != null)
        {
            microphoneViewModel.Offline = true;
            return;
        }

        // Level values are posted to the Avalonia UI thread rather than set on the thread that
        // raises LevelChanged.
        EventHandler<double> subscriber = (_, level) =>
        {
            Dispatcher.UIThread.Post(() => { microphoneViewModel.Level = level; });
        };

        if (_levelSubscribers.TryRemove(audioLevelTracker, out var handler))
        {
            audioLevelTracker.LevelChanged -= handler;
        }

        audioLevelTracker.LevelChanged += subscriber;
        _levelSubscribers.TryAdd(audioLevelTracker, subscriber);
    }

    /// <summary>
    /// The whole update runs on the UI thread because it changes Items and the tracker list. A
    /// known device gets its offline flag updated and, while tracking is on, its old tracker
    /// replaced. An unknown device is added as a new item.
    /// </summary>
    private void PlatformOnAudioDeviceChanged(object? sender, IAudioDevice audioDevice)
    {
        Dispatcher.UIThread.Post(() =>
        {
            var microphone = Items.FirstOrDefault(x => x.Id == audioDevice.Id);
            if (microphone != null)
            {
                microphone.Offline = audioDevice.Offline;
                if (_isTracking)
                {
                    var audioLevelTracker = _audioLevelTrackers.FirstOrDefault(x => x.DeviceId == audioDevice.Id);
                    if (audioLevelTracker != null)
                    {
                        _audioLevelTrackers.Remove(audioLevelTracker);
                        if (_levelSubscribers.TryRemove(audioLevelTracker, out var handler))
                        {
                            audioLevelTracker.LevelChanged -= handler;
                        }

                        audioLevelTracker.Dispose();
                    }

                    // A device that went offline keeps no tracker, and one that came back online
                    // gets a fresh one.
                    if (!audioDevice.Offline)
                    {
                        StartTracking(microphone);
                    }
                }

                return;
            }

            var microphoneViewModel = new MicrophoneViewModel(audioDevice.Id, audioDevice.Name)
            {
                Offline = audioDevice.Offline,
            };
            if (_isTracking && !microphoneViewModel.Offline)
            {
                StartTracking(microphoneViewModel);
            }

            Items.Add(microphoneViewModel);
        });
    }

    /// <summary>
    /// When both arguments are empty the method returns Default. Otherwise an id match wins, then a
    /// name match, else null. Because Default's Name is the localized default-microphone text, a
    /// name equal to that text returns Default.
    /// </summary>
    public MicrophoneViewModel? GetOrDefault(string deviceId, string deviceName)
    {
        if (string.IsNullOrEmpty(deviceId) && string.IsNullOrEmpty(deviceName))
        {
            return MicrophoneViewModel.Default;
        }

        if (!string.IsNullOrEmpty(deviceId))
        {
            var byId = Items.FirstOrDefault(x => x.Id == deviceId);
            if (byId != null)
            {
                return byId;
            }
        }

        if (!string.IsNullOrEmpty(deviceName))
        {
            var byName = Items.FirstOrDefault(x => x.Name == deviceName);
            if (byName != null)
            {
                return byName;
            }
        }

        return null;
    }

    public void Sort()
    {
        if (Items.Count < 2)
        {
            return;
        }

        // OrderBy is stable, so online devices keep their relative order ahead of offline ones.
        // For example, [Default, A offline, B, C offline] becomes [Default, B, A, C]. Items[0]
        // stays first and is not sorted.
        var orderedItems = Items.Skip(1).OrderBy(x => x.Offline ? 10 : 0).ToList();
        var defaultItem = Items[0];

        Items.Clear();
        Items.Add(defaultItem);

        foreach (var orderedItem in orderedItems)
        {
            Items.Add(orderedItem);
        }
    }
}
