/*
 * Converts mouse buttons to and from names such as "MouseLeft" or "MouseExtra4", so that the
 * output of ToString can be read back by TryParse. Extra buttons are named by their number, and
 * all other buttons by their enum name.
 */
using System.Diagnostics.CodeAnalysis;

namespace VoiceHotKey.Platforms.Mouse;

public record MouseButtonKey(MouseButtons Button, int ExtraButton)
{
    public override string ToString()
    {
        // Extra buttons differ only by ExtraButton, so its value goes into the name, while other
        // buttons ignore it.
        if (Button == MouseButtons.Extra)
        {
            return $"MouseExtra{ExtraButton}";
        }
        else
        {
            return $"Mouse{Button.ToString()}";
        }
    }

    public static bool TryParse(string value, [NotNullWhen(true)] out MouseButtonKey? mouseButtonKey)
    {
        mouseButtonKey = null;
        if (string.IsNullOrWhiteSpace(value) || !value.StartsWith("Mouse"))
        {
            return false;
        }

        var suffix = value.Substring("Mouse".Length);

        // "Extra" is checked before the enum parse, so "MouseExtra5" yields Extra with number 5.
        if (suffix.StartsWith("Extra"))
        {
            suffix = suffix.Substring("Extra".Length);
            if (int.TryParse(suffix, out var number))
            {
                mouseButtonKey = new MouseButtonKey(MouseButtons.Extra, number);
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            // The suffix matches enum names in any letter case, and ExtraButton is set to 0 for
            // these buttons.
            if (Enum.TryParse(suffix, true, out MouseButtons mouseButton))
            {
                mouseButtonKey = new MouseButtonKey(mouseButton, 0);
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
