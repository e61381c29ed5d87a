/*
 * A list box that turns taps, recognized keys and mouse wheel movement into ActionSelectorActions
 * values raised through its Action event, so a listener decides what each input does. The key and
 * wheel handlers are attached on Loaded and removed on Unloaded, so they run only while the
 * control is loaded. Each accepted wheel event asks for one step without wrapping. Keys that are
 * not recognized fall back to the normal ListBox key handling.
 */
using System;
using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Input;
using VoiceHotKey.Utils;

namespace VoiceHotKey.UI.ActionSelection;

internal class ActionsListBox : ListBox
{
    /// <summary>
    /// Returning ListBox makes this subclass use the ListBox theme and styles.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(ListBox);

    private long _pointerWheelChangedTimestamp = Stopwatch.GetTimestamp();
    /// <summary>
    /// Direction of the last accepted wheel step, used together with the timestamp to throttle
    /// repeats.
    /// </summary>
    private ActionSelectorActions _wheelAction;

    public ActionsListBox()
    {
        AutoScrollToSelectedItem = true;
        
        Tapped += OnTapped;
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void OnUnloaded(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        this.RemoveHandler(PointerWheelChangedEvent, PointerWheelChangedEventHandler);
        this.RemoveHandler(KeyDownEvent, KeyDownEventHandler);
    }

    private void OnLoaded(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        this.AddHandler(PointerWheelChangedEvent, PointerWheelChangedEventHandler, Avalonia.Interactivity.RoutingStrategies.Bubble);
        this.AddHandler(KeyDownEvent, KeyDownEventHandler, Avalonia.Interactivity.RoutingStrategies.Bubble);
    }

    private void KeyDownEventHandler(object? sender, KeyEventArgs e)
    {
        var action = ActionSelectorUtils.GetListBoxAction(e);
        if (ActionSelectorActions.Unknown == action)
        {
            // Keys with no mapped action keep the default ListBox key handling.
            base.OnKeyDown(e);
            return;
        }

        e.Handled = true;
        Action?.Invoke(this, action);
    }

    private void PointerWheelChangedEventHandler(object? sender, PointerWheelEventArgs e)
    {
        e.Handled = true;

        var deltaValue = Math.Abs(e.Delta.Y);
        
        // Ignore if the delta is too small
        if (deltaValue <= 0.001)
        {
            return;
        }

        // A negative Y delta means the wheel turned down, which maps to Next.
        var direction = e.Delta.Y < 0 ? ActionSelectorActions.Next : ActionSelectorActions.Prev;

        // Throttle the wheel events until the pointer wheel value resets
        if (_pointerWheelChangedTimestamp.GetElapsedTime() < TimeSpan.FromMilliseconds(50) &&
            direction == _wheelAction && deltaValue < 1.0)
        {
            // For example, two Next events 20 ms apart with delta 0.5 drop the second, while a
            // delta of 1.0 or a change of direction is always accepted.
            return;
        }
        _pointerWheelChangedTimestamp = Stopwatch.GetTimestamp();
        _wheelAction = direction;

        if (direction == ActionSelectorActions.Next)
        {
            Action?.Invoke(this, ActionSelectorActions.NextNoLoop);
        }
        else
        {
            Action?.Invoke(this, ActionSelectorActions.PrevNoLoop);
        }
    }

    public void FocusFirstOption()
    {
        const int firstItemIndexToSelect = 0;
        SelectedIndex = firstItemIndexToSelect;
        // The container can be null if the item has no generated container yet; then only the
        // selection changes.
        var container = ContainerFromIndex(firstItemIndexToSelect);
        if (container == null || !container.Focusable)
        {
            return;
        }
        container.Focus();
    }

    private void OnTapped(object? sender, TappedEventArgs e)
    {
        Action?.Invoke(this, ActionSelectorActions.Activate);
    }

    public event EventHandler<ActionSelectorActions>? Action;

    /// <summary>
    /// Wheel input reaches this list only through the handler registered in OnLoaded.
    /// </summary>
    protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
    {
        // Prevent the default behavior of scrolling the list box.
    }
}
