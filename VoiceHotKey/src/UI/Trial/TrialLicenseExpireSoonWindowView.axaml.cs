/*
 * A window that closes when Escape is released and, on Enter or Space release, runs the command
 * bound to BuySubscriptionButton, if one is set.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace VoiceHotKey.UI.Trial
{
  public partial class TrialLicenseExpireSoonWindowView : Window
  {
    public TrialLicenseExpireSoonWindowView()
    {
      InitializeComponent();
    }

    private void InputElement_OnKeyUp(object? sender, KeyEventArgs e)
    {
      // Any exception from closing or from the command is swallowed inside this handler.
      try
      {
        switch (e.Key)
        {
          case Key.Escape:
            Close();
            break;
          case Key.Enter:
          case Key.Space:
            BuySubscriptionButton.Command?.Execute(null);
            break;
        }
      }
      catch { }
    }
  }
}
