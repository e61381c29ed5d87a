/*
 * Attached Command and CommandParameter properties that run a command when Enter is pressed on an
 * element. Setting Command to an ICommand hooks the element's KeyDown event, and setting it to
 * anything else unhooks it. The handler reads both properties when the key is pressed, so they can
 * change after attachment.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace VoiceHotKey.Behaviors
{
    public class EnterPressBehavior : AvaloniaObject
    {
        public static readonly AttachedProperty<ICommand?> CommandProperty =
            AvaloniaProperty.RegisterAttached<EnterPressBehavior, Interactive, ICommand?>("Command");

        public static readonly AttachedProperty<object?> CommandParameterProperty =
            AvaloniaProperty.RegisterAttached<EnterPressBehavior, Interactive, object?>("CommandParameter");

        static EnterPressBehavior()
        {
            // Only changes to Command attach or detach the handler; changing CommandParameter
            // alone has no effect until Enter is pressed.
            CommandProperty.Changed.AddClassHandler<Interactive>(HandleCommandChanged);
        }

        private static void HandleCommandChanged(Interactive interactElem, AvaloniaPropertyChangedEventArgs args)
        {
            if (args.NewValue is ICommand)
            {
                interactElem.AddHandler(InputElement.KeyDownEvent, Handler);
            }
            else
            {
                interactElem.RemoveHandler(InputElement.KeyDownEvent, Handler);
            }
        }

        private static void Handler(object? s, KeyEventArgs e)
        {
            if (s is not Interactive elem)
            {
                return;
            }

            // Events already handled by the element or an earlier handler are skipped; this
            // handler never marks the event as handled itself.
            if (e.Handled)
            {
                return;
            }

            if (e.Key != Key.Enter)
            {
                return;
            }

            // The command runs only if CanExecute returns true for the current parameter.
            var parameter = elem.GetValue(CommandParameterProperty);
            ICommand? command = elem.GetValue(CommandProperty);
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        public static void SetCommand(AvaloniaObject element, ICommand? commandValue)
        {
            element.SetValue(CommandProperty, commandValue);
        }

        public static ICommand? GetCommand(AvaloniaObject element)
        {
            return element.GetValue(CommandProperty);
        }

        public static void SetCommandParameter(AvaloniaObject element, object parameter)
        {
            element.SetValue(CommandParameterProperty, parameter);
        }

        public static object GetCommandParameter(AvaloniaObject element)
        {
            return element.GetValue(CommandParameterProperty);
        }
    }
}
