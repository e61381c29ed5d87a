/*
 * Dialog model for choosing a microphone and setting the silence threshold. While the dialog is
 * active, it sorts the shared microphone list and tracks input levels, and it stops tracking when
 * the dialog is deactivated. Cancel and Confirm send null or the chosen microphone through the
 * CloseDialog interaction. TrySelectAsync builds the view and model and awaits the dialog's
 * result.
 */
using JetBrains.Annotations;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using VoiceHotKey.Utils;

namespace VoiceHotKey.UI.Settings.Dialogs
{
	[UsedImplicitly]
	internal class SelectMicrophoneDialogViewModel : ReactiveObject, IActivatableViewModel
	{
		#region Поля, свойства и конструкторы

		public Interaction<MicrophoneViewModel, bool> CloseDialog { get; } = new();
		public ViewModelActivator Activator { get; } = new();

		private readonly IAppOptionsManager _appOptionsManager;

		/// <summary>
		/// Конструктор
		/// </summary>
		public SelectMicrophoneDialogViewModel(MicrophoneViewModel selectedMicrophoneViewModel, MicrophonesViewModel microphonesViewModel, IAppOptionsManager appOptionsManager)
		{
			_appOptionsManager = appOptionsManager;

			SelectedMicrophone = selectedMicrophoneViewModel;
			MicrophonesViewModel = microphonesViewModel;

			// Tracking runs only while activated, because the disposable registered here stops it
			// on deactivation.
			this.WhenActivated(disposables =>
			{
				MicrophonesViewModel.Sort();
				MicrophonesViewModel.StartLevelTracking();

				Disposable.Create(() =>
				{
					MicrophonesViewModel.StopLevelTracking();
				}).DisposeWith(disposables);
			});
		}

		public float SilenceThreshold
		{
			get => _appOptionsManager.Recording.SilenceThreshold;
			set
			{
				// The value is written straight into the shared recording options, and Changed is
				// called before bindings are notified.
				_appOptionsManager.Recording.SilenceThreshold = value;
				_appOptionsManager.Changed();
				this.RaisePropertyChanged();
			}
		}

		public MicrophoneViewModel SelectedMicrophone { get; set; }
		public MicrophonesViewModel MicrophonesViewModel { get; }

		#endregion Поля, свойства и конструкторы

		#region Реализация команд

		public async Task CancelAsync()
		{
			// A null result tells callers of TrySelectAsync that nothing was chosen.
			await CloseDialog.Handle(null);
		}

		public async Task ConfirmAsync(MicrophoneViewModel microphoneViewModel)
		{
			await CloseDialog.Handle(microphoneViewModel);
		}

		public static async Task<MicrophoneViewModel> TrySelectAsync(MicrophoneViewModel microphoneViewModel, MicrophonesViewModel microphonesViewModel, IAppOptionsManager appOptionsManager)
		{
			SelectMicrophoneDialogViewModel viewModel = new(microphoneViewModel, microphonesViewModel, appOptionsManager);
			SelectMicrophoneDialogView view = new()
			{
				DataContext = viewModel
			};
			// The awaited result is whatever value the dialog closes with, so it can be null.
			return await view.ShowDialog<MicrophoneViewModel>(AvaloniaUtils.GetMainWindowOrDefault());
		}

		#endregion Реализация команд
	}
}
