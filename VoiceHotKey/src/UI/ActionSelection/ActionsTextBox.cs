/*
 * A wrapping, multi-line text box that turns navigation keys into Action events for the selector
 * instead of moving the caret. Down on the last visual line raises Next. Other keys go through
 * ActionSelectorUtils.GetTextBoxAction, and only keys it maps to None reach the normal TextBox
 * handling.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Presenters;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.VisualTree;

namespace VoiceHotKey.UI.ActionSelection
{
    internal class ActionsTextBox : TextBox
    {
        /// <summary>
        /// Reuses the TextBox theme, since a subclass would otherwise look for styles keyed on its
        /// own type.
        /// </summary>
        protected override Type StyleKeyOverride => typeof(TextBox);

        public ActionsTextBox()
        {
            TextWrapping = TextWrapping.Wrap;
            AcceptsReturn = true;
        }

        public event EventHandler<ActionSelectorActions> Action;

        public bool IsCursorOnLastLine()
        {
            int caretIndex = CaretIndex;
            var presenter = this.FindDescendantOfType<TextPresenter>();
            if (presenter == null)
            {
                return false;
            }

            // These are the wrapped visual lines of the presenter's layout, so one long paragraph
            // may span several; before templating there is no presenter and the answer is false.
            if (presenter.TextLayout.TextLines.Count < 2)
            {
                return true;
            }
            var index = presenter.TextLayout.GetLineIndexFromCharacterIndex(caretIndex, false);
            var lineCount = presenter.TextLayout.TextLines.Count;
            return index == lineCount - 1;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Down && IsCursorOnLastLine())
            {
                e.Handled = true;
                Action?.Invoke(this, ActionSelectorActions.Next);
                return;
            }

            var action = ActionSelectorUtils.GetTextBoxAction(e);
            if (action == ActionSelectorActions.None)
            {
                base.OnKeyDown(e);
                return;
            }

            e.Handled = true;
            Action?.Invoke(this, action);
        }
    }    
}
