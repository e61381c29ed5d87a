/*
 * Turns raw global keyboard and mouse hook events into activation lifecycle calls. Hook events
 * feed a VirtualKeyboard and a VirtualMouse, which recognise hotkeys and report back through
 * HotKeyReceived, HotKeyReleased, Released and, for the keyboard only, Aborted. The handlers here
 * then add items to the current ActivationContext and start, complete or abort it through
 * ActivationContextManager. Disable tokens suppress new hotkeys without stopping releases, and the
 * static IgnoreKeyboard flag drops keyboard input before it reaches the virtual keyboard.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using NLog;
using VoiceHotKey.Platforms;
using VoiceHotKey.Platforms.Keyboard;
using VoiceHotKey.Platforms.Mouse;
using VoiceHotKey.Settings;

namespace VoiceHotKey.Activation;

internal class ActivationMonitor : IDisposable
{
    /// <summary>
    /// Handle returned by Disable; it registers itself when constructed and unregisters on Dispose,
    /// so the monitor stays disabled while any token is alive.
    /// </summary>
    private class ActivationMonitorDisableToken : IDisposable
    {
        private readonly ActivationMonitor _activationMonitor;

        public ActivationMonitorDisableToken(ActivationMonitor activationMonitor)
        {
            _activationMonitor = activationMonitor;
            _activationMonitor._disableTokens.TryAdd(this, Stopwatch.GetTimestamp());
        }

        public void Dispose()
        {
            // Disposing twice is harmless because TryRemove simply finds nothing the second time.
            _activationMonitor._disableTokens.TryRemove(this, out _);
        }
    }

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly IGlobalKeyboardHook _globalKeyboardHook;
    private readonly IGlobalMouseHook _globalMouseHook;
    private readonly ActivationContextManager _activationContextManager;
    private readonly VirtualKeyboard _virtualKeyboard;
    private readonly VirtualMouse _virtualMouse;

    /// <summary>
    /// Keyed by token instance, with the Stopwatch timestamp of its creation as the value.
    /// </summary>
    private readonly ConcurrentDictionary<ActivationMonitorDisableToken, long> _disableTokens = new ConcurrentDictionary<ActivationMonitorDisableToken, long>();
    /// <summary>
    /// Static, so it affects every monitor instance; OnKeyboardPressed checks it for each keyboard
    /// event.
    /// </summary>
    public static bool IgnoreKeyboard { get; set; }

    public ActivationMonitor(IAppOptionsManager appOptionsManager,
        IGlobalKeyboardHook globalKeyboardHook,
        IGlobalMouseHook globalMouseHook, ActivationContextManager activationContextManager,
        IPlatform platform)
    {
        _globalKeyboardHook = globalKeyboardHook;
        _globalMouseHook = globalMouseHook;
        _activationContextManager = activationContextManager;
        _virtualKeyboard = new VirtualKeyboard(appOptionsManager, platform);
        _virtualKeyboard.HotKeyReceived += VirtualDeviceOnHotKeyReceived;
        _virtualKeyboard.Released += VirtualDeviceOnReleased;
        _virtualKeyboard.HotKeyReleased += VirtualDeviceOnHotKeyReleased;
        _virtualKeyboard.Aborted += VirtualDeviceOnAborted;

        _virtualMouse = new VirtualMouse(appOptionsManager);
        _virtualMouse.HotKeyReceived += VirtualDeviceOnHotKeyReceived;
        _virtualMouse.HotKeyReleased += VirtualDeviceOnHotKeyReleased;
        _virtualMouse.Released += VirtualDeviceOnReleased;

        _globalKeyboardHook.KeyboardPressed += OnKeyboardPressed;
        _globalMouseHook.MousePressed += OnMousePressed;
    }

    public bool IsDisabled()
    {
        return !_disableTokens.IsEmpty;
    }

    public IDisposable Disable()
    {
        return new ActivationMonitorDisableToken(this);
    }

    private void OnMousePressed(object? sender, GlobalMouseHookEventArgs e)
    {
        _virtualMouse.Handle(e);
    }

    private void VirtualDeviceOnAborted(object? sender, EventArgs e)
    {
        var ctx = _activationContextManager.GetCurrent();
        if (ctx == null)
        {
            return;
        }

        // Newest item from the stroke that created the context.
        var activationContextItem = ctx.Activations.LastOrDefault(x => x!.StrokeGuid == ctx.StrokeGuid);
        if (activationContextItem == null)
        {
            Logger.Info("Abort context {guid} by aborted", ctx.Guid);
            _activationContextManager.Abort();
            return;
        }

        Logger.Info("Abort context {guid} by aborted for action {action} {hotkey}", ctx.Guid, activationContextItem.Action, activationContextItem.HotKeyRecord);

        // Appending a copy makes that item the last one when the Aborted handlers run, and through
        // ManageTimeout it also resets or stops the context's timer.
        ctx.Add(activationContextItem.HotKeyRecord, activationContextItem.StrokeGuid);

        _activationContextManager.Abort();
    }

    private void VirtualDeviceOnReleased(object? sender, EventArgs e)
    {
        var ctx = _activationContextManager.GetCurrent();
        if (ctx == null)
        {
            return;
        }

        if (ctx.TryGetLastWithHotKey(out var activationContextItem))
        {
            var hotKeyRecord = activationContextItem?.HotKeyRecord;
            if (hotKeyRecord != null)
            {
                // Completes unless the last hotkey both requires recording and has HoldOption
                // "NoHold"; e.g. a recording hotkey with "NoHold" keeps the context open after the
                // keys are released.
                if (!hotKeyRecord.IsRecordingRequired() || hotKeyRecord.HoldOption != "NoHold")
                {
                    Logger.Info("Complete context {guid} by released", ctx.Guid);
                    _activationContextManager.Complete();
                }
            }
        }
    }

    private void VirtualDeviceOnHotKeyReleased(object? sender, HotKeyRecord e)
    {
        if (sender is not IVirtualDevice sourceDevice)
        {
            Logger.Error("Invalid sender {sender}", sender);
            return;
        }

        Logger.Info("Hotkey released {action} {hold} {stroke}", e.Action, e.HoldOption, sourceDevice.StrokeGuid);

        // A release in the same stroke that created the context is ignored; only a hotkey released
        // in a later stroke is added and completes the context.
        if (_activationContextManager.CreationStrokeGuid == sourceDevice.StrokeGuid)
        {
            return;
        }

        var ctx = _activationContextManager.GetCurrent();

        if (ctx == null)
        {
            return;
        }

        Logger.Trace("Add hotkey to context {guid}", ctx.Guid);
        ctx.Add(e, sourceDevice.StrokeGuid);

        Logger.Info("Complete context {guid} by hotkey released", ctx.Guid);
        _activationContextManager.Complete();
    }

    private void VirtualDeviceOnHotKeyReceived(object? sender, HotKeyRecord e)
    {
        if (sender is not IVirtualDevice sourceDevice)
        {
            Logger.Error("Invalid sender {sender}", sender);
            return;
        }

        Logger.Info("Match hotkey {action} {hold} {stroke}", e.Action, e.HoldOption, sourceDevice.StrokeGuid);

        // Disabling blocks only new hotkeys here; the release and abort handlers keep working.
        if (IsDisabled())
        {
            Logger.Info("Hotkey ignored cause disabled");
            return;
        }

        // False covers both a freshly created context and a repeated hotkey within the current
        // context's own stroke; in either case the item is added and Start is raised.
        if (!_activationContextManager.TryGetCurrent(sourceDevice.StrokeGuid, out var ctx))
        {
            if (ctx == null)
            {
                Logger.Trace("Can't create context {stroke}", sourceDevice.StrokeGuid);
                return;
            }

            if (ctx.IsHandled)
            {
                Logger.Trace("Can't create context {stroke} cause handled. context.guid {guid}", sourceDevice.StrokeGuid, ctx.Guid);
                return;
            }

            Logger.Info("Created context {guid} for stroke {stroke}", ctx.Guid, sourceDevice.StrokeGuid);
            ctx.Add(e, sourceDevice.StrokeGuid);

            _activationContextManager.Start();

            return;
        }

        // True means a new stroke arrived while an unhandled context exists, so the hotkey joins
        // that context without raising Start.
        if (ctx == null)
        {
            Logger.Trace("Can't create context {stroke}", sourceDevice.StrokeGuid);
            return;
        }

        Logger.Trace("Add hotkey to context {guid}", ctx.Guid);
        ctx.Add(e, sourceDevice.StrokeGuid);
    }

    private void OnKeyboardPressed(object? sender, GlobalKeyboardHookEventArgs e)
    {
        if (IgnoreKeyboard)
        {
            return;
        }
        _virtualKeyboard.Handle(e);
    }

    /// <summary>
    /// Also disposes the hooks passed to the constructor, so the monitor owns them; the virtual
    /// mouse has no Aborted subscription to remove.
    /// </summary>
    public void Dispose()
    {
        _virtualKeyboard.Aborted -= VirtualDeviceOnAborted;
        _virtualKeyboard.Released -= VirtualDeviceOnReleased;
        _virtualKeyboard.HotKeyReceived -= VirtualDeviceOnHotKeyReceived;
        _virtualKeyboard.HotKeyReleased -= VirtualDeviceOnHotKeyReleased;

        _globalKeyboardHook.KeyboardPressed -= OnKeyboardPressed;
        _globalKeyboardHook.Dispose();

        _virtualMouse.Released -= VirtualDeviceOnReleased;
        _virtualMouse.HotKeyReceived -= VirtualDeviceOnHotKeyReceived;
        _virtualMouse.HotKeyReleased -= VirtualDeviceOnHotKeyReleased;

        _globalMouseHook.MousePressed -= OnMousePressed;
        _globalMouseHook.Dispose();
    }
}
