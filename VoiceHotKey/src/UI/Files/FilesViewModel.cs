/*
 * Transcribes an audio file that the user either picks through FilePath or records through a
 * recording pipeline, and exposes the text, error, progress and command state to the view. Setting
 * FilePath runs the validation rules and then StartRecognition. RecordingCommand starts a
 * recording, and pressing it again completes that recording. Both paths set up a pipeline context
 * with the shared progress reporters and force the window to minimize. They also register a cancel
 * action and, when the pipeline calls back, restore state on the UI thread. IsBusy and IsRecording
 * drive the derived CanHandleFiles and CanCancel flags.
 */
using System.Reactive;
using System.Runtime;
using System.Threading.Tasks;
using Avalonia.Threading;
using ReactiveUI;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;
using VoiceHotKey.Lang;
using VoiceHotKey.Pipelines;
using VoiceHotKey.Services;
using VoiceHotKey.Services.VoiceHotKeyService;
using VoiceHotKey.Settings;

namespace VoiceHotKey.UI.Files;

internal sealed class FilesViewModel : ReactiveValidationObject
{
	private readonly NotificationService _notificationService;

	private readonly IAccountService _accountService;

	private readonly PipelinesFactory _pipelinesFactory;

	private string _filePath = string.Empty;

	private string? _finalText;
	private string? _errorText;

	private bool _isBusy;

	private double _progressValue;

	private bool _isRecording;

	private bool _isDiarization = true;

	private string _progressStage = string.Empty;

	private readonly Progress<TranscribeProgress> _transcribeProgress;
	private readonly Progress<UploadProgress> _uploadProgress;

	private Func<bool>? _completeRecordingAction;
	private Action? _userCancelAction;

	public FilesViewModel(
		NotificationService notificationService,
		IAccountService accountService,
		PipelinesFactory pipelinesFactory)
	{
		_notificationService = notificationService;
		_accountService = accountService;
		_pipelinesFactory = pipelinesFactory;

		// The cancel action is read and cleared before it is invoked, so a second press cannot
		// invoke it again. CanCancel also turns false straight away.
		CancelCommand = ReactiveCommand.Create(() =>
		{
			var cancelAction = _userCancelAction;
			SetUserCancelAction(null);
			cancelAction?.Invoke();
		},
		this.WhenAnyValue(x => x.CanCancel));

		// While a recording runs, the same command completes it through the context. The command
		// is enabled only while not busy.
		RecordingCommand = ReactiveCommand.Create(() =>
		{
			if (IsRecording)
			{
				_completeRecordingAction?.Invoke();
			}
			else
			{
				StartRecording();
			}
		},
		this.WhenAnyValue(x => x.IsBusy, (isBusy) => isBusy == false));

		// An async lambda makes this a command whose result is the Task. Clipboard failures are
		// caught and shown as notifications. The command is enabled only when FinalText is
		// non-empty.
		CopyFinalTextCommand = ReactiveCommand.Create(async () =>
		{
			try
			{
				var clipboard = GlobalDependencies.Clipboard;
				if (clipboard is not null)
				{
					await clipboard.SetTextAsync(FinalText);
					notificationService.Popup(Resources.CopiedToClipboard);
				}
				else
				{
					notificationService.Error("Clipboard not available");
				}
			}
			catch (Exception ex)
			{
				notificationService.Error(ex.Message);
			}
		},
		this.WhenAnyValue(x => x.FinalText, (text) => string.IsNullOrEmpty(text) is false));

		// A blank path passes both rules, so clearing the field shows no error. StartRecognition
		// refuses to run while any rule fails.
		this.ValidationRule(viewModel => viewModel.FilePath,
			path => string.IsNullOrWhiteSpace(path) || IsFileExists(path),
			Resources.FileNotExistsOrCantBeAccessed);

		this.ValidationRule(viewModel => viewModel.FilePath,
			path => string.IsNullOrWhiteSpace(path) || IsSupportedFormat(path),
			string.Format(Resources.NotSupportedFileFormat,
				String.Join(", ", Constants.AudioFileExtensions)));

		// Reports are marshalled to the UI thread. Text chunks are appended to FinalText. The
		// ratio is position over duration, for example 30 s of 120 s gives 0.25. A missing value
		// gives -1, which shows as indeterminate.
		_transcribeProgress = new Progress<TranscribeProgress>(progress =>
			Dispatcher.UIThread.Invoke(() =>
			{
				ProgressStage = Resources.TranscribingProgressStage;
				
				if (string.IsNullOrEmpty(progress.ProgressText) is false)
				{
					if (string.IsNullOrEmpty(FinalText))
					{
						FinalText = progress.ProgressText;
					}
					else
					{
						FinalText += progress.ProgressText;
					}
				}

				if (progress.Duration is null || progress.Progress is null)
				{
					ProgressValue = -1;
				}
				else
				{
					ProgressValue = progress.Progress.Value.TotalSeconds / progress.Duration.Value.TotalSeconds;
				}
			}));
		
		// For example, 512 uploaded of 2048 gives 0.25. A Total below 1 gives -1, which also
		// avoids dividing by zero.
		_uploadProgress = new Progress<UploadProgress>(progress =>
			Dispatcher.UIThread.Invoke(() =>
			{
				ProgressStage = Resources.UploadingProgressStage;

				if (progress.Total < 1)
				{
					ProgressValue = -1;
				}
				else
				{
					ProgressValue = (double)progress.Uploaded / progress.Total;
				}
			}));
	}

	private bool IsSupportedFormat(string path)
	{
		try
		{
			// When the file is missing, the existence rule already fails and this one reports
			// valid, so only one error message shows for a bad path.
			if (!IsFileExists(path))
				return true;
			if (_accountService.AllowVideo)
				return true;

			// The lowercased extension, including its dot, is checked against the audio list. Any
			// exception makes the format rule fail.
			var extension = Path.GetExtension(path).ToLower();
			return Constants.AudioFileExtensions.Contains(extension);
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Any exception from File.Exists is treated as a missing file.
	/// </summary>
	private bool IsFileExists(string path)
	{
		try
		{
			return File.Exists(path);
		}
		catch
		{
			return false;
		}
	}

	public bool IsDiarization
	{
		get => _isDiarization;
		set => this.RaiseAndSetIfChanged(ref _isDiarization, value);
	}

	/// <summary>
	/// CanCancel depends on this plain field, so its change notification is raised by hand on the
	/// UI thread.
	/// </summary>
	private void SetUserCancelAction(Action? action)
	{
		_userCancelAction = action;
		Dispatcher.UIThread.Invoke(() => this.RaisePropertyChanged(nameof(CanCancel)));
	}

	/// <summary>
	/// IsRecording is set before anything else, so CanHandleFiles turns false at once. The
	/// pipeline's completion callback undoes the setup done here.
	/// </summary>
	private void StartRecording()
	{
		IDisposable? forceMinimizeWindowToken = null;
		PipelineContext? ctx = null;
		try
		{
			IsRecording = true;

			CleanUp();

			ctx = _pipelinesFactory.RecordingContext();

			ctx.TranscribeOptions = new TranscribeRequestOptions(
				Diarization: IsDiarization,
				IsFile: true
			);

			ctx.TranscribeProgress = _transcribeProgress;
			ctx.UploadProgress = _uploadProgress;

			forceMinimizeWindowToken = Global.ForceMinimizeWindow();

			ctx.StatusChanged += PipelineContextOnStatusChanged;
			_completeRecordingAction = ctx.CompleteRecording;
			SetUserCancelAction(ctx.UserCancel);

			// In the callback, the recorded path is written to the backing field and the change is
			// raised directly. This skips the FilePath setter, which would otherwise start a
			// second transcription of the same file.
			var action = _pipelinesFactory.RecordingFilePipeline();
			action(ctx, (ctx) =>
			{
				forceMinimizeWindowToken.Dispose();

				_completeRecordingAction = null;
				SetUserCancelAction(null);
				ctx.StatusChanged -= PipelineContextOnStatusChanged;

				Dispatcher.UIThread.Invoke(async () =>
				{
					if (ctx.IsCompleted())
					{
						_filePath = ctx.RecordingFilePath ?? string.Empty;
						this.RaisePropertyChanged(nameof(FilePath));

						FinalText = ctx.FinalText;
					}
					else if (ctx.IsError())
					{
						ErrorText = ctx.Error?.Message;
					}

					// The busy and recording flags are reset 300 ms after the result has been
					// applied.
					await Task.Delay(300);
					OnFinished();
				});
				
				ctx.Dispose();
			});
		}
		catch (Exception ex)
		{
			// Only IsRecording is reset here, since IsBusy is not set before the pipeline reports
			// Transcribing; the window is no longer force-minimized for this recording.
			forceMinimizeWindowToken?.Dispose();
			if (ctx != null)
				ctx.StatusChanged -= PipelineContextOnStatusChanged;
			IsRecording = false;
			_notificationService.Error(ex);
		}
	}

	private void OnFinished()
	{
		ProgressStage = string.Empty;
		IsBusy = false;
		IsRecording = false;
	}

	/// <summary>
	/// In the Recording status, IsBusy is cleared, so cancel stays disabled. Transcribing sets
	/// IsBusy, which enables cancel and disables RecordingCommand. Other statuses are ignored.
	/// </summary>
	private void PipelineContextOnStatusChanged(object? sender, PipelineContextStatus status)
	{
		Dispatcher.UIThread.Invoke(() =>
		{
			if (status == PipelineContextStatus.Recording)
			{
				IsRecording = true;
				IsBusy = false;
			}
			else if (status == PipelineContextStatus.Transcribing)
			{
				IsBusy = true;
			}
		});
	}

	/// <summary>
	/// A ProgressValue of -1 marks the progress as indeterminate.
	/// </summary>
	private void CleanUp()
	{
		FinalText = null;
		ErrorText = null;
		ProgressValue = -1;
		ProgressStage = string.Empty;
	}
	
	/// <summary>
	/// StartRecognition is called on every set, even when the value is unchanged. Its own guards
	/// decide whether work starts.
	/// </summary>
	public string FilePath
	{
		get => _filePath;
		set
		{
			this.RaiseAndSetIfChanged(ref _filePath, value);
			StartRecognition(value);
		}
	}

	public bool CanHandleFiles => !IsBusy && !IsRecording;

	public string ProgressStage
	{
		get => _progressStage;
		private set => this.RaiseAndSetIfChanged(ref _progressStage, value);
	}

	public double ProgressValue
	{
		get => _progressValue;
		// ProgressIsIndeterminate is derived from this value, so it is re-raised with it.
		private set
		{
			this.RaiseAndSetIfChanged(ref _progressValue, value);
			this.RaisePropertyChanged(nameof(ProgressIsIndeterminate));
		}
	}

	public bool ProgressIsIndeterminate => ProgressValue < 0;

	/// <summary>
	/// Both conditions are needed. Because of this, cancel is unavailable during the recording
	/// stage, when IsBusy is false.
	/// </summary>
	public bool CanCancel => IsBusy && _userCancelAction is not null;

	public bool IsBusy
	{
		get => _isBusy;
		// The two derived flags depend on IsBusy, so they are re-raised.
		private set
		{
			this.RaiseAndSetIfChanged(ref _isBusy, value);
			this.RaisePropertyChanged(nameof(CanHandleFiles));
			this.RaisePropertyChanged(nameof(CanCancel));
		}
	}

	public bool IsRecording
	{
		get => _isRecording;
		private set {
			this.RaiseAndSetIfChanged(ref _isRecording, value);
			this.RaisePropertyChanged(nameof(CanHandleFiles));
		}
	}

	public string? FinalText
	{
		get => _finalText;
		set => this.RaiseAndSetIfChanged(ref _finalText, value);
	}

	public string? ErrorText
	{
		get => _errorText;
		private set => this.RaiseAndSetIfChanged(ref _errorText, value);
	}

	public ReactiveCommand<Unit, Unit> CancelCommand { get; }
	public ReactiveCommand<Unit, Unit> RecordingCommand { get; }
	public ReactiveCommand<Unit, Task> CopyFinalTextCommand { get; }

	/// <summary>
	/// The method returns quietly on an empty path, failed validation or a run already in progress.
	/// IsBusy is set before the context is created, so further FilePath changes during a run are
	/// ignored.
	/// </summary>
	private void StartRecognition(string? pathToFile)
	{
		if (string.IsNullOrEmpty(pathToFile))
			return;
		if (!ValidationContext.IsValid)
			return;
		if (IsBusy)
			return;

		IsBusy = true;

		CleanUp();

		var ctx = _pipelinesFactory.FileContext(pathToFile);

		ctx.TranscribeOptions = new TranscribeRequestOptions(
			Diarization: IsDiarization,
			IsFile: true
		);

		ctx.TranscribeProgress = _transcribeProgress;
		ctx.UploadProgress = _uploadProgress;

		var forceMinimizeWindowToken = Global.ForceMinimizeWindow();
		
		SetUserCancelAction(ctx.UserCancel);

		var action = _pipelinesFactory.TranscribeFilePipeline();
		// In the callback, the window token and the cancel action are released first. The text or
		// error is then applied on the UI thread.
		action(ctx, (ctx) =>
		{
			forceMinimizeWindowToken.Dispose();

			SetUserCancelAction(null);

			ctx.Dispose();

			Dispatcher.UIThread.Invoke(async () =>
			{
				if (ctx.IsCompleted())
				{
					FinalText = ctx.FinalText;
				}
				else if (ctx.IsError())
				{
					ErrorText = ctx.Error?.Message;
				}

				await Task.Delay(300);
				OnFinished();
			});
		});
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			// On disposal, the result text, error and progress are cleared.
			CleanUp();
		}
		
		base.Dispose(disposing);
	}

	/// <summary>
	/// The backing field is cleared directly, so the setter does not start recognition.
	/// </summary>
	public void ClearErrorAndFile()
	{
		this.ErrorText = null;
		this._filePath = string.Empty;
		this.RaisePropertyChanged(nameof(FilePath));
	}
}
