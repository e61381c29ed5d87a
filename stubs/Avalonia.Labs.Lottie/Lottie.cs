// Stand-in for the Avalonia.Labs.Lottie package (not served here): an animation renderer is not
// rebuilt, so this control keeps its Path and draws nothing.
using Avalonia;
using Avalonia.Controls;

namespace Avalonia.Labs.Lottie;

public class Lottie : Control
{
    public static readonly StyledProperty<string?> PathProperty =
        AvaloniaProperty.Register<Lottie, string?>(nameof(Path));

    public string? Path
    {
        get => GetValue(PathProperty);
        set => SetValue(PathProperty, value);
    }
}
