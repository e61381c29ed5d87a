/*
 * Shows one status window per screen while any caller reports a non-idle status, and closes them
 * all once no status remains. Each caller is keyed by a Guid. SetAsync moves the update onto the
 * UI thread, stores or removes the caller's status, merges all statuses by priority, and then
 * creates, updates or closes the windows. A cancel click in any window turns off cancel in all of
 * them and is raised again as UserCancelled.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Threading;
using VoiceHotKey.UI;
using VoiceHotKey.Utils;

namespace VoiceHotKey.ViewModels;

public class StatusWindowManager
{
    public event EventHandler? UserCancelled;
    private readonly List<StatusWindow> _statusWindows = [];
    private readonly ConcurrentDictionary<Guid, Status> _activeStatuses = new();

    public async Task SetAsync(Guid guid, Status status)
    {
        await Dispatcher.UIThread.InvokeAsync(() => { SetInternal(guid, status); });
    }

    /// <summary>
    /// Starts a new caller under a fresh Guid. The caller must keep that Guid and later pass
    /// Status.Idle with it, or its entry keeps the windows open.
    /// </summary>
    public async Task<Guid> SetAsync(Status status)
    {
        var guid = Guid.NewGuid();
        await SetAsync(guid, status);
        return guid;
    }

    private void SetInternal(Guid guid, Status status)
    {
        if (status == Status.Idle)
        {
            // Idle means this caller is done, so its entry is removed instead of stored.
            _activeStatuses.TryRemove(guid, out _);
        }
        else
        {
            _activeStatuses.AddOrUpdate(guid, status, (_, _) => status);
        }

        var finalStatus = ResolveFinalStatus();

        if (finalStatus == Status.Idle)
        {
            Close();
        }
        else if (_statusWindows.Count == 0)
        {
            var mainWindow = AvaloniaUtils.GetMainWindowOrDefault();

            var statusWindow = new StatusWindow()
            {
                Status = finalStatus
            };

            _statusWindows.Add(statusWindow);

            foreach (var screen in statusWindow.Screens.All)
            {
                if (screen.IsPrimary)
                {
                    statusWindow.Screen = screen;
                }
                else
                {
                    _statusWindows.Add(new StatusWindow()
                    {
                        Screen = screen,
                        Status = finalStatus
                    });
                }
            }

            foreach (var sw in _statusWindows)
            {
                if (mainWindow is not null)
                {
                    sw.HasOwner = true;
                    sw.Show(mainWindow);
                }
                else
                {
                    sw.Show();
                }

                sw.UserCancelled += StatusWindowOnUserCancelled;
            }
        }
        else
        {
            // Windows already exist, so only their status changes; no windows are added for
            // screens connected later.
            foreach (var sw in _statusWindows)
            {
                sw.Status = finalStatus;
            }
        }
    }

    private void StatusWindowOnUserCancelled(object? sender, EventArgs e)
    {
        foreach (var sw in _statusWindows)
        {
            sw.DisableCancel();
        }

        UserCancelled?.Invoke(sender, e);
    }

    /// <summary>
    /// Record wins at once; otherwise the order is AI, then Save, then Transcribe. For example
    /// {Transcribe, Save} gives Save, and no entries gives Idle.
    /// </summary>
    private Status ResolveFinalStatus()
    {
        var hasAi = false;
        var hasTranscribe = false;
        var hasSave = false;

        foreach (var currentStatus in _activeStatuses.Values)
        {
            switch (currentStatus)
            {
                case Status.Record:
                    return Status.Record;

                case Status.AI:
                    hasAi = true;
                    break;

                case Status.Transcribe:
                    hasTranscribe = true;
                    break;

                case Status.Save:
                    hasSave = true;
                    break;
            }
        }

        if (hasAi)
        {
            return Status.AI;
        }

        if (hasSave)
        {
            return Status.Save;
        }

        if (hasTranscribe)
        {
            return Status.Transcribe;
        }

        return Status.Idle;
    }

    private void Close()
    {
        // The windows stay while any entry remains, including entries whose status isn't one of
        // those ResolveFinalStatus checks.
        if (_activeStatuses.Count > 0)
        {
            return;
        }

        foreach (var statusWindow in _statusWindows)
        {
            statusWindow.UserCancelled -= StatusWindowOnUserCancelled;

            // Errors while closing are ignored, so the remaining windows are still unsubscribed
            // and closed and the list is still cleared.
            try
            {
                if (statusWindow.HasOwner)
                {
                    statusWindow.Close(null);
                }
                else
                {
                    statusWindow.Close();
                }
            }
            catch
            {
                // ignored
            }
        }

        _statusWindows.Clear();
    }
}
