/*
 * Turns key presses and mouse clicks in a row's capture text box into that row's HotKeyValue.
 * Tunnelling handlers on the whole view use GetCaptureItem to check that an event came from inside
 * a text box with the HotKeyCapture class, and take the HotKeyItem from the source's DataContext.
 * _pressedKeys collects the keys held down between KeyDown and KeyUp, so each new key widens the
 * combination. Focus on a capture box switches global hotkey activation off until the focus
 * leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using VoiceHotKey.Platforms.Mouse;

namespace VoiceHotKey.UI.Settings.Fragments.HotKeysEditor;

/// <summary>
/// Captures a hotkey in a row's box: the keys held together, or a middle or side mouse button.
/// Backspace clears the row. Hotkeys are off while a box has the focus.
/// </summary>
internal partial class HotKeysEditorView : ReactiveUserControl<HotKeysEditorViewModel>
{
    /// <summary>
    /// Keys currently held; emptied when a box gets the focus and as each key is released.
    /// </summary>
    private readonly HashSet<Key> _pressedKeys = [];
    private IDisposable? _activationDisabled;

    public HotKeysEditorView()
    {
        InitializeComponent();
        // Tunnelled, so the text box never sees the keys.
        AddHandler(KeyDownEvent, OnCaptureKeyDown, RoutingStrategies.Tunnel);
        AddHandler(KeyUpEvent, OnCaptureKeyUp, RoutingStrategies.Tunnel);
        AddHandler(PointerPressedEvent, OnCapturePointerPressed, RoutingStrategies.Tunnel);
    }

    private static HotKeyItem? GetCaptureItem(RoutedEventArgs e)
    {
        // FindAncestorOfType with true includes the source itself, so an event from the text box
        // or from any part inside it counts.
        return e.Source is Control { DataContext: HotKeyItem item } control
               && control.FindAncestorOfType<TextBox>(true) is { } textBox && textBox.Classes.Contains("HotKeyCapture")
            ? item
            : null;
    }

    private void OnCaptureKeyDown(object? sender, KeyEventArgs e)
    {
        // Tab is left unhandled so the focus can still move between boxes.
        if (GetCaptureItem(e) is not { } item || e.Key is Key.Tab or Key.None)
        {
            return;
        }

        e.Handled = true;
        // Backspace clears the row only when pressed alone; with other keys held, it becomes part
        // of the combination.
        if (e.Key == Key.Back && _pressedKeys.Count == 0)
        {
            item.HotKeyValue = HotKeyValue.Empty;
            return;
        }

        // A key pressed with nothing held starts a new combination.
        _pressedKeys.Add(e.Key);
        // Sorting by HotKeyValue.KeyOrder gives the same value for the same keys, whatever order
        // they were pressed in.
        item.HotKeyValue = new HotKeyValue(_pressedKeys.OrderBy(HotKeyValue.KeyOrder).ToArray(), null);
    }

    private void OnCaptureKeyUp(object? sender, KeyEventArgs e)
    {
        // Removed even when the event did not come from a capture box, so a key released elsewhere
        // does not stay in the set.
        _pressedKeys.Remove(e.Key);
        if (GetCaptureItem(e) is not null)
        {
            e.Handled = true;
        }
    }

    private void OnCapturePointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (GetCaptureItem(e) is not { } item)
        {
            return;
        }

        // The update kind tells which button went down; left and right clicks map to null and are
        // left unhandled.
        var mouseKey = e.GetCurrentPoint(null).Properties.PointerUpdateKind switch
        {
            PointerUpdateKind.MiddleButtonPressed => new MouseButtonKey(MouseButtons.Middle, 0),
            PointerUpdateKind.XButton1Pressed => new MouseButtonKey(MouseButtons.Extra, 1),
            PointerUpdateKind.XButton2Pressed => new MouseButtonKey(MouseButtons.Extra, 2),
            _ => null
        };
        if (mouseKey is not null)
        {
            e.Handled = true;
            // A mouse hotkey carries no keys, so it replaces any key combination in the row.
            item.HotKeyValue = new HotKeyValue([], mouseKey);
        }
    }

    private void HotKeyTextBox_OnGotFocus(object? sender, GotFocusEventArgs e)
    {
        _pressedKeys.Clear();
        // ??= avoids taking a second token while one is held; with no ViewModel, activation stays
        // on.
        _activationDisabled ??= ViewModel?.DisableActivation();
    }

    private void HotKeyTextBox_OnLostFocus(object? sender, RoutedEventArgs e)
    {
        _activationDisabled?.Dispose();
        _activationDisabled = null;
    }
}
