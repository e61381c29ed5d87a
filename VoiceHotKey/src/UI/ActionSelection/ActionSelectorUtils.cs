using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;

namespace VoiceHotKey.UI.ActionSelection;

/// <summary>
/// Finds the action buttons of the selector window and maps keys to selector actions.
/// </summary>
internal static class ActionSelectorUtils
{
    /// <summary>
    /// Visible buttons tagged "Action" inside the item controls tagged "Row" of OptionsContainer,
    /// in display order. Rows without a visible button are not counted.
    /// </summary>
    public static IEnumerable<ActionOption> EnumerateOptions(Window window)
    {
        var container = window.FindControl<ItemsControl>("OptionsContainer");
        if (container == null)
        {
            yield break;
        }

        var index = 0;
        var row = 0;
        foreach (var rowControl in container.GetVisualDescendants().OfType<ItemsControl>().Where(x => Equals(x.Tag, "Row")))
        {
            var column = 0;
            foreach (var button in rowControl.GetVisualDescendants().OfType<Button>().Where(x => Equals(x.Tag, "Action") && x.IsVisible))
            {
                yield return new ActionOption(button, index++, row, column++);
            }

            if (column > 0)
            {
                row++;
            }
        }
    }

    /// <summary>
    /// The option whose button has the keyboard focus, or the empty option.
    /// </summary>
    public static ActionOption GetSelectedOption(Window window)
    {
        var focused = window.FocusManager?.GetFocusedElement();
        return EnumerateOptions(window).FirstOrDefault(x => x.Button == focused) ?? ActionOption.Empty;
    }

    public static bool IsEmptyOrNull(ActionOption? option)
    {
        return option == null || option.IsEmpty;
    }

    public static ActionSelectorActions GetListBoxAction(KeyEventArgs e)
    {
        var controlPressed = e.KeyModifiers.HasFlag(KeyModifiers.Control);
        return e.Key switch
        {
            Key.Escape => ActionSelectorActions.Cancel,
            Key.Enter when controlPressed => ActionSelectorActions.AsIs,
            Key.Enter => ActionSelectorActions.Activate,
            Key.Up => ActionSelectorActions.PrevRow,
            Key.Down => ActionSelectorActions.NextRow,
            Key.Left => ActionSelectorActions.PrevItem,
            Key.Right => ActionSelectorActions.NextItem,
            Key.Tab when e.KeyModifiers.HasFlag(KeyModifiers.Shift) => ActionSelectorActions.Prev,
            Key.Tab => ActionSelectorActions.Next,
            _ => ActionSelectorActions.Unknown,
        };
    }

    /// <summary>
    /// Keys other than Escape and Ctrl+Enter give None: the text box edits with them.
    /// </summary>
    public static ActionSelectorActions GetTextBoxAction(KeyEventArgs e)
    {
        return e.Key switch
        {
            Key.Escape => ActionSelectorActions.Cancel,
            Key.Enter when e.KeyModifiers.HasFlag(KeyModifiers.Control) => ActionSelectorActions.AsIs,
            _ => ActionSelectorActions.None,
        };
    }
}
