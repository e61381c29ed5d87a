/*
 * Avalonia settings control whose view model is a SettingsViewModel.
 */
using Avalonia.ReactiveUI;

namespace VoiceHotKey.UI.Settings;

internal partial class SettingsView : ReactiveUserControl<SettingsViewModel>
{
	public SettingsView()
	{
		// Builds the controls from the paired markup; they are unavailable before this.
		InitializeComponent();
	}
}
