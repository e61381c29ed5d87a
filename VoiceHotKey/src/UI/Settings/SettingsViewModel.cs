/*
 * Backs the settings screen. It holds the hot key editor and builds a languages editor from the
 * options manager and the platform. Two toggles store keyboard and mouse tracking in the options'
 * Activation section, report the change to the options manager, and hook or unhook the matching
 * global hook. A stored null counts as false.
 */
using System;
using System.Reactive;
using VoiceHotKey.Platforms;
using VoiceHotKey.Platforms.Keyboard;
using VoiceHotKey.Platforms.Mouse;
using VoiceHotKey.UI.Settings.Fragments;
using VoiceHotKey.UI.Settings.Fragments.HotKeysEditor;
using ReactiveUI;
using ReactiveUI.Validation.Helpers;

namespace VoiceHotKey.UI.Settings
{
	sealed class SettingsViewModel : ReactiveValidationObject
	{
		readonly IAppOptionsManager _appOptionsManager;
		readonly IGlobalKeyboardHook _globalKeyboardHook;
		readonly IGlobalMouseHook _globalMouseHook;

		public SettingsViewModel( HotKeysEditorViewModel hotKeysEditorViewModel,
			IAppOptionsManager appOptionsManager,
			IGlobalKeyboardHook globalKeyboardHook,
			IGlobalMouseHook globalMouseHook,
			IPlatform platform )
		{
			_appOptionsManager = appOptionsManager;
			_globalKeyboardHook = globalKeyboardHook;
			_globalMouseHook = globalMouseHook;
			HotKeysEditorViewModel = hotKeysEditorViewModel;
			TranscribeLanguagesEditorViewModel =
				new( new TranscribeLanguagesEditorLanguagesProvider( appOptionsManager, platform ), platform );

			// Flips the stored flag by going through the property setter, so the hook and
			// notification side effects run as well.
			AllowTrackingKeyboardCommand = ReactiveCommand.Create(() =>
			{
				AllowTrackingKeyboard = !_appOptionsManager.Activation.AllowTrackingKeyboard.GetValueOrDefault();
			});

			AllowTrackingMouseCommand = ReactiveCommand.Create(() =>
			{
				AllowTrackingMouse = !_appOptionsManager.Activation.AllowTrackingMouse.GetValueOrDefault();
			});
		}

		public ReactiveCommand<Unit, Unit> AllowTrackingKeyboardCommand { get; }

		public ReactiveCommand<Unit, Unit> AllowTrackingMouseCommand { get; }

		public bool AllowTrackingKeyboard
		{
			get
			{
				return _appOptionsManager.Activation.AllowTrackingKeyboard.GetValueOrDefault();
			}

			set
			{
				// The options are updated and Changed is called before the hook, so the saved
				// setting is in place even if hooking the keyboard fails.
				_appOptionsManager.Activation.AllowTrackingKeyboard = value;
				_appOptionsManager.Changed();
				if( value )
				{
					_globalKeyboardHook.Hook();
				}
				else
				{
					_globalKeyboardHook.UnHook();
				}
				// The getter reads the options rather than a field, so this notification is needed
				// for bound views to re-read the new value.
				this.RaisePropertyChanged();
			}
		}

		public bool AllowTrackingMouse
		{
			get
			{
				return _appOptionsManager.Activation.AllowTrackingMouse.GetValueOrDefault();
			}

			set
			{
				// Same order as the keyboard toggle: store, report the change, hook or unhook,
				// then notify.
				_appOptionsManager.Activation.AllowTrackingMouse = value;
				_appOptionsManager.Changed();
				if( value )
				{
					_globalMouseHook.Hook();
				}
				else
				{
					_globalMouseHook.UnHook();
				}
				this.RaisePropertyChanged();
			}
		}

		public HotKeysEditorViewModel HotKeysEditorViewModel { get; }

		public LanguagesEditorViewModel TranscribeLanguagesEditorViewModel { get; set; }

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The languages editor is constructed in this class, so it is disposed here on the
				// disposing path.
				TranscribeLanguagesEditorViewModel.Dispose();
			}
			base.Dispose( disposing );
		}
	}
}
