/*
 * Code-behind for the plan-upgrade window: it upper-cases the button caption, closes the window on
 * Escape, and runs the button's bound command on Enter or Space.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.ReactiveUI;
using VoiceHotKey.Lang;

namespace VoiceHotKey.UI.Plan
{
	internal partial class UpgradePlanWindowView : ReactiveWindow<UpgradePlanWindowViewModel>
	{
		public UpgradePlanWindowView()
		{
			InitializeComponent();

			ButtonText.Text = Lang.Resources.UpgradeTariffPlan.ToUpperInvariant();
		}

		private void InputElement_OnKeyDown(object? sender, KeyEventArgs e)
		{
			try
			{
				switch (e.Key)
				{
					case Key.Escape:
						Close();
						break;
					case Key.Enter:
					case Key.Space:
						// Command is null-checked because the button may have no command bound.
						UpgradePlanButton.Command?.Execute(null);
						break;
				}
			}
			catch
			{
			}
		}
	}
}
