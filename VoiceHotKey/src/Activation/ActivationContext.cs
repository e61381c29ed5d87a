/*
 * Holds the state of one activation: an ordered list of items, one for each hotkey event added,
 * tied to the stroke that created it, plus an optional timeout timer. Each Add appends an item
 * and, for items that carry a hotkey, restarts or stops the timer. When the timer elapses, the
 * CancelledByTimeout event is raised so the owner can act on it. Dispose only stops the timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using VoiceHotKey.Pipelines;
using VoiceHotKey.Settings;
using Timer = System.Timers.Timer;

namespace VoiceHotKey.Activation;

internal class ActivationContext : IDisposable
{
    private readonly AudioRecordingOptions _recordingOptions;
    private Timer? _timeoutTimer;

    public Guid Guid { get; } = Guid.NewGuid();
    private ActivationContextItem?[] _activations = Array.Empty<ActivationContextItem>();

    public ActivationContext(AudioRecordingOptions recordingOptions, Guid strokeGuid)
    {
        StrokeGuid = strokeGuid;
        _recordingOptions = recordingOptions;
    }

    public Guid StrokeGuid { get; }

    public IReadOnlyList<ActivationContextItem?> Activations => _activations;

    public bool IsHandled { get; set; }

    public void Add(HotKeyRecord? hotKeyRecord, Guid strokeGuid)
    {
        // Copy-on-write: a new array one element longer replaces the old one, so a list obtained
        // earlier from Activations keeps its old contents.
        var newArr = new ActivationContextItem?[_activations.Length + 1];
        Array.Copy(_activations, newArr, _activations.Length);
        newArr[newArr.Length - 1] = new ActivationContextItem(hotKeyRecord, strokeGuid);
        _activations = newArr;

        ManageTimeout(hotKeyRecord);
    }

    private void ManageTimeout(HotKeyRecord? hotKeyRecord)
    {
        // Items without a hotkey leave any running timer untouched.
        if (hotKeyRecord == null)
        {
            return;
        }

        _timeoutTimer?.Dispose();
        _timeoutTimer = null;

        if (!HotKeyRecord.HoldOptions.HasTimeout(hotKeyRecord.HoldOption))
        {
            return;
        }

        if (_recordingOptions.RecordingTimeout <= 0)
        {
            return;
        }

        // RecordingTimeout is in minutes, e.g. 2 gives 120000 ms; System.Timers.Timer repeats by
        // default, so Elapsed keeps firing on a pool thread every interval until the timer is
        // disposed.
        _timeoutTimer = new Timer(TimeSpan.FromMinutes(_recordingOptions.RecordingTimeout).TotalMilliseconds);
        _timeoutTimer.Elapsed += TimeoutTimerOnElapsed;
        _timeoutTimer.Start();
    }

    private void TimeoutTimerOnElapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        CancelledByTimeout?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler? CancelledByTimeout;

    public bool TryGetLastWithHotKey(out ActivationContextItem? activationContextItem)
    {
        // Scans from newest to oldest; Add never stores a null item.
        for (int i = _activations.Length - 1; i >= 0; i--)
        {
            var activation = _activations[i]!;
            if (activation.HotKeyRecord != null)
            {
                activationContextItem = activation;
                return true;
            }
        }

        activationContextItem = null;
        return false;
    }

    public bool TryGetLast(out ActivationContextItem? activationContextItem)
    {
        if (_activations.Length == 0)
        {
            activationContextItem = null;
            return false;
        }

        activationContextItem = _activations[_activations.Length - 1]!;
        return true;
    }

    public PipelineContext? FindActiveContext()
    {
        // Returns the Context of the oldest item that has one.
        return _activations.Select(x => x!.Context).FirstOrDefault(x => x != null);
    }

    public void Dispose()
    {
        _timeoutTimer?.Dispose();
    }

    public override string ToString()
    {
        return Guid + " IsHandled: " + IsHandled;
    }
}
