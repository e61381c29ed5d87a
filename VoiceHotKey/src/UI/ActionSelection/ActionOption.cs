using Avalonia.Controls;

namespace VoiceHotKey.UI.ActionSelection;

/// <summary>
/// An action button of the selector with its place: Index over all visible buttons, Row and
/// Column within the rows. The empty option (no button) has Index -1.
/// </summary>
internal sealed record ActionOption(Button? Button, int Index, int Row, int Column)
{
    public static readonly ActionOption Empty = new(null, -1, -1, -1);

    public bool IsEmpty => Button == null;
}
