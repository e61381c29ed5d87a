/*
 * A pop-up window for choosing what to do with entered text: a text box sits above a grid of
 * action buttons, and it can be driven by keyboard or mouse. On load it focuses the option
 * matching the stored LastPromptId, adds a tunnelling key handler and watches for minimizing. On
 * open it places itself at the keyboard caret or in the screen centre, then activates itself if
 * another window is in front. Keys, input-box events and clicks become ActionSelectorActions
 * handled by OnAction. OnAction either moves focus between options or passes an action to the view
 * model with Close as its callback.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using VoiceHotKey.Platforms;
using VoiceHotKey.Settings;

namespace VoiceHotKey.UI.ActionSelection;

internal partial class ActionSelectorView : ReactiveWindow<ActionSelectorViewModel>
{
    public ActionSelectorView()
    {
        InitializeComponent();
        // In the designer only the first option is focused, and none of the runtime handlers are
        // attached.
        if (Design.IsDesignMode)
        {
            Loaded += (_, _) =>
            {
                SelectOptionByIndex(false, 0);
            };
            return;
        }
        Loaded += OnLoaded; 
        Unloaded += OnUnloaded;
        Opened += HandleOpened;
        Resized += OnResized;
        Closing += OnClosing;
    }

    /// <summary>
    /// A programmatic close, such as the Close callback passed to the view model, ends here. A
    /// close by the user is turned into a Cancel so the view model still receives an action.
    /// </summary>
    private void OnClosing(object? sender, WindowClosingEventArgs e)
    {
        ProgressBar.IsIndeterminate = false;
        if (e.IsProgrammatic)
        {
            return;
        }

        OnAction(this, ActionSelectorActions.Cancel);
    }

    private void OnResized(object? sender, WindowResizedEventArgs e)
    {
        // Caps the input box at half the client height; a 400-pixel-high client limits it to 200.
        InputTextBox.MaxHeight = e.ClientSize.Height /2.0;
    }

    public IPlatformWindow? PlatformWindow { get; set; }
    public KeyboardCursorPosition? KeyboardCursorPosition { get; set; }

    private void OnUnloaded(object? sender, RoutedEventArgs e)
    {
        RemoveHandler(KeyDownEvent, KeyDownEventHandler);
        InputTextBox.Action -= OnAction;
        _observer?.Dispose();
        _observer = null;
    }

    private IDisposable? _observer;

    /// <summary>
    /// Positions the window first, then checks whether another window holds the foreground.
    /// </summary>
    private void HandleOpened(object? sender, EventArgs e)
    {
        if (KeyboardCursorPosition != null)
        {
            ShowAtCursor();
        }
        else
        {
            ShowInCenter();
        }

        var platform = App.ServiceProvider?.GetRequiredService<IPlatform>();
        if (platform == null)
        {
            return;
        }
        var window = platform.GetActiveWindowOrDefault();
        // Matches only a non-null window whose IsVoiceHotKey is false; a null active window causes
        // no activation.
        if (window is {IsVoiceHotKey: false})
        {
            // activate our window
            Logger.Warn("Wrong window!");
            var handle = TryGetPlatformHandle();
            if (handle != null)
            {
                if (handle.Handle == IntPtr.Zero)
                {
                    Logger.Warn("Handle is zero");
                    return;
                }

                Logger.Warn("Activate our window");
                platform.ActivateWindow(handle);
            }
            else
            {
                Logger.Warn("Failed to get platform handle");
            }
        }
    }
    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

    private void ShowInCenter()
    {
        if (PlatformWindow == null)
        {
            return;
        }

        var screen = PlatformWindow.GetScreenOrDefault(this);

        if (screen == null)
        {
            return;
        }

        WindowStartupLocation = WindowStartupLocation.Manual;
        // Working area values are device pixels, while Width and Height are scaled into pixels.
        // With width 1920, Width 400 and scaling 1.5, left = 960 - 300 = 660. WorkingArea.X is
        // then added so screens that do not start at the origin are centred correctly.
        var left = screen.WorkingArea.Width / 2.0 - Width / 2 * screen.Scaling;
        var top = screen.WorkingArea.Height / 2.0 - Height / 2 * screen.Scaling;
        Position = new PixelPoint((int)left + screen.WorkingArea.X, (int)top + screen.WorkingArea.Y);
    }

    private void ShowAtCursor()
    {
        var screen = Screens.ScreenFromWindow(this);
        if (screen == null)
        {
            return;
        }

        // Only called when KeyboardCursorPosition is set. By default the window opens below the
        // caret's bottom edge, 5 pixels lower, with its left edge at the caret.
        var posX = KeyboardCursorPosition!.Left;
        var posY = KeyboardCursorPosition.Bottom;
        var heightOffset = 5;
        var bounds = screen.Bounds;

        var width = Width * screen.Scaling;
        var height = Height * screen.Scaling;
        // If the window would spill past the right edge, its right edge is put at the caret
        // instead. With bounds.Right 1920, caret at 1800 and width 300, 2100 overflows, so posX
        // becomes 1500.
        if (bounds.Right < posX + width)
        {
            // place window on left to cursor
            posX = KeyboardCursorPosition.Left - (int)width;
        }
        // The window is flipped above the caret's top edge, and the offset turns negative so the
        // 5-pixel gap stays between window and caret.
        if (bounds.Bottom < posY + height)
        {
            // place window on top to cursor
            posY = KeyboardCursorPosition.Top - (int)height;
            heightOffset = -5;
        }
        Position = new PixelPoint(posX, posY + heightOffset);
    }

    /// <summary>
    /// Without a service provider nothing is selected and no handlers are added, so the keyboard
    /// navigation, input-box events and minimize watch stay inactive.
    /// </summary>
    private void OnLoaded(object? sender, RoutedEventArgs e)
    {
        var serviceProvider = App.ServiceProvider;
        if (serviceProvider == null)
        {
            return;
        }
        var aiOptions = serviceProvider.GetRequiredService<IAppOptionsManager>().AI.Load();
        // Prefers the option whose ActionViewModel resolves to the stored id, otherwise the first
        // option. If there are no options, SelectOption ignores the empty result and nothing gets
        // focus.
        if (!string.IsNullOrEmpty(aiOptions.LastPromptId))
        {
            // find last viewmodel
            var lastOption = ActionSelectorUtils.EnumerateOptions(this)
                .FirstOrDefault(x => x.Button?.DataContext is ActionViewModel avm && avm.ResolveId() == aiOptions.LastPromptId);
            if (lastOption != null)
            {
                SelectOption(lastOption);
            }
            else
            {
                SelectOption(ActionSelectorUtils.EnumerateOptions(this).FirstOrDefault());
            }
        }
        else
        {
            SelectOption(ActionSelectorUtils.EnumerateOptions(this).FirstOrDefault());
        }

        // Tunnel routing with handledEventsToo lets the window see keys before focused buttons
        // consume them.
        AddHandler(KeyDownEvent, KeyDownEventHandler, RoutingStrategies.Tunnel, handledEventsToo: true);
        InputTextBox.Action += OnAction;
        // WindowStateProperty.Changed reports changes from every window, hence the sender check;
        // minimizing this one counts as Cancel.
        _observer = WindowStateProperty.Changed.Subscribe(x =>
        {
            if (x.Sender == this && x.NewValue == WindowState.Minimized)
            {
                OnAction(this, ActionSelectorActions.Cancel);
            }
        });
    }

    /// <summary>
    /// The single dispatcher for keyboard, input-box and mouse actions. Activation goes to the view
    /// model with Close as its callback, and that close is programmatic, so OnClosing does not send
    /// a second Cancel.
    /// </summary>
    private void OnAction(object? sender, ActionSelectorActions action)
    {
        switch (action)
        {
            case ActionSelectorActions.Cancel:
                ((ActionSelectorViewModel)DataContext!).ActivateAction(ActionViewModel.CancelAction, false, Close);
                break;
            case ActionSelectorActions.AsIs:
                ((ActionSelectorViewModel)DataContext!).ActivateAction(ActionViewModel.AsIsAction, false, Close);
                break;
            case ActionSelectorActions.Activate:
            case ActionSelectorActions.ActivateInPlace:
            {
                var option = ActionSelectorUtils.GetSelectedOption(this);
                if (option.Button?.DataContext is not ActionViewModel model)
                {
                    return;
                }
                // The show-more entry changes the option list in place and does not close the
                // window. Reselecting the same index keeps focus at that position in the updated
                // list.
                if (model is ShowMoreActionViewModel)
                {
                    model.Activate(string.Empty, string.Empty, _ => { }, _ => { });
                    SelectOptionByIndex(false, option.Index);
                    return;
                }
                // ActivateInPlace comes from a right click on a button or a key mapped by
                // ActionSelectorUtils.
                var inPlace = action == ActionSelectorActions.ActivateInPlace;

                ((ActionSelectorViewModel)DataContext!).ActivateAction(model, inPlace, Close);
                break;
            }
            case ActionSelectorActions.Next:
                NextOption(true);
                break;
            case ActionSelectorActions.Prev:
                PrevOption(true);
                break;
            case ActionSelectorActions.NextNoLoop:
                NextOption(false);
                break;
            case ActionSelectorActions.PrevNoLoop:
                PrevOption(false);
                break;
            case ActionSelectorActions.PrevItem:
                SelectItem(-1);
                break;
            case ActionSelectorActions.NextItem:
                SelectItem(1);
                break;
            case ActionSelectorActions.PrevRow:
                SelectRow(-1);
                break;
            case ActionSelectorActions.NextRow:
                SelectRow(1);
                break;
        }
    }

    /// <summary>
    /// Moves to column 0 of the neighbouring row. If no such row exists and the current row is 0,
    /// focus returns to the input box. That also happens moving down when there is only one row.
    /// </summary>
    private void SelectRow(int offset)
    {
        var option = ActionSelectorUtils.GetSelectedOption(this);
        if (option.IsEmpty)
        {
            return;
        }
        
        var next = ActionSelectorUtils.EnumerateOptions(this)
            .FirstOrDefault(x => x.Row == option.Row + offset
                                 && x.Column == 0);
        if (ActionSelectorUtils.IsEmptyOrNull(next))
        {
            if (option.Row == 0)
            {
                InputTextBox.Focus(NavigationMethod.Unspecified);
            }
            return;
        }

        SelectOption(next);
    }

    private void SelectOption(ActionOption actionOption)
    {
        if (ActionSelectorUtils.IsEmptyOrNull(actionOption))
        {
            return;
        }
        actionOption.Button!.Focus(NavigationMethod.Tab);
    }

    /// <summary>
    /// Moves within the current row; at either end the missing neighbour is ignored by
    /// SelectOption, so focus stays put.
    /// </summary>
    private void SelectItem(int offset)
    {
        var option = ActionSelectorUtils.GetSelectedOption(this);
        if (option.IsEmpty)
        {
            return;
        }

        var next = ActionSelectorUtils.EnumerateOptions(this)
            .FirstOrDefault(x => x.Row == option.Row
                                 && x.Column == option.Column + offset);
        SelectOption(next);
    }
    /// <summary>
    /// At index 0, looping means going back up to the input box; without looping focus stays where
    /// it is.
    /// </summary>
    private void PrevOption(bool allowLoops)
    {
        var option = ActionSelectorUtils.GetSelectedOption(this);
        if (option.Index == 0)
        {
            if (allowLoops)
            {
                InputTextBox.Focus(NavigationMethod.Unspecified);
            }
        }
        else
        {
            SelectOptionByIndex(false, option.Index - 1);
        }
    }

    /// <summary>
    /// From the input box the first option is taken; otherwise the next index, wrapping to the
    /// first when looping is allowed.
    /// </summary>
    private void NextOption(bool allowLoops)
    {
        if (InputTextBox.IsFocused)
        {
            SelectOptionByIndex(false, 0);
        }
        else
        {
            var option = ActionSelectorUtils.GetSelectedOption(this);
            SelectOptionByIndex(allowLoops, option.Index + 1);
        }
    }

    /// <summary>
    /// An index past the end wraps to the first option and a negative one to the last. With five
    /// options, index 5 selects index 0. Without looping, a missing index leaves focus unchanged.
    /// </summary>
    private void SelectOptionByIndex(bool allowLoops, int optionIndex)
    {
        var next = ActionSelectorUtils.EnumerateOptions(this)
            .FirstOrDefault(x => x.Index == optionIndex);
        if (next != null)
        {
            SelectOption(next);
        }
        else
        {
            if (allowLoops && optionIndex > 0)
            {
                SelectOption(ActionSelectorUtils.EnumerateOptions(this).FirstOrDefault());
            }
            else if (allowLoops && optionIndex < 0)
            {
                SelectOption(ActionSelectorUtils.EnumerateOptions(this).LastOrDefault());
            }
        }
    }

    /// <summary>
    /// While the input box has focus, keys are left to it; it reports navigation through its own
    /// Action event. Keys that map to no action pass through, and mapped keys are marked handled.
    /// </summary>
    private void KeyDownEventHandler(object? sender, KeyEventArgs e)
    {
        if (InputTextBox.IsFocused)
        {
            base.OnKeyDown(e);
            return;
        }
        
        var action = ActionSelectorUtils.GetListBoxAction(e);
        if (action == ActionSelectorActions.Unknown)
        {
            base.OnKeyDown(e);
            return;
        }
        e.Handled = true;
        OnAction(sender, action);
    }

    private void ActionButton_OnClick(object? sender, RoutedEventArgs e)
    {
        OnAction(sender, ActionSelectorActions.Activate);
    }

    /// <summary>
    /// Focusing the button on release makes it the selected option that OnAction reads. Only a
    /// right release activates here, in place.
    /// </summary>
    private void ActionButton_OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (sender is not Button button)
        {
            return;
        }
        button.Focus(NavigationMethod.Tab);
        if (e.InitialPressMouseButton == MouseButton.Right)
        {
            OnAction(sender, ActionSelectorActions.ActivateInPlace);
        }
    }
}
