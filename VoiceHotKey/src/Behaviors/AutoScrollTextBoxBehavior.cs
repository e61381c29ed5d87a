/*
 * Attached property that, when set to true on an element, moves a TextBox's caret to the end of
 * its text after every text change.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace VoiceHotKey.Behaviors
{
    public class AutoScrollTextBoxBehavior : AvaloniaObject
    {
        public static readonly AttachedProperty<bool> ActiveProperty =
            AvaloniaProperty.RegisterAttached<AutoScrollTextBoxBehavior, Interactive, bool>("Active");

        static AutoScrollTextBoxBehavior()
        {
            // Registered once in the static constructor, so every element that uses Active shares
            // the same handlers.
            ActiveProperty.Changed.AddClassHandler<Interactive>(HandleActiveChanged);
        }

        private static void HandleActiveChanged(Interactive interactElem, AvaloniaPropertyChangedEventArgs args)
        {
            // Only true adds the handler; false or a cleared value removes it.
            if (args.NewValue is bool and true)
            {
                interactElem.AddHandler(TextBox.TextChangedEvent, OnTextChanged);
            }
            else
            {
                interactElem.RemoveHandler(TextBox.TextChangedEvent, OnTextChanged);
            }
        }

        private static void OnTextChanged(object? s, TextChangedEventArgs args)
        {
            if (s is TextBox textBox)
            {
                // Null or empty text leaves the caret where it is.
                if (string.IsNullOrEmpty(textBox.Text))
                {
                    return;
                }

                textBox.CaretIndex = textBox.Text.Length;
            }
        }

        public static void SetActive(AvaloniaObject element, bool value)
        {
            element.SetValue(ActiveProperty, value);
        }

        public static bool GetActive(AvaloniaObject element)
        {
            return element.GetValue(ActiveProperty);
        }
    }
}
