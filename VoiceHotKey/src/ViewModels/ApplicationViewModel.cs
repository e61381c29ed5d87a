/*
 * Turns hotkey activation events into work. When an activation starts, its last item goes to a
 * matching action handler, joins a pipeline context that is already active in the activation, or
 * starts a new recording pipeline; completion and abort events later end that recording. The
 * constructor subscribes to the activation manager and the remind service, so an event raised
 * before the instance exists is never handled, and each activation event first closes any pending
 * reminder. Tray commands open the main window on a tab through the static Show, which reuses the
 * current main window or builds one with its view model from a new DI scope.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using ReactiveUI;
using VoiceHotKey.Activation;
using VoiceHotKey.ActionsHandlers;
using VoiceHotKey.Pipelines;
using VoiceHotKey.Services;
using VoiceHotKey.Settings;
using VoiceHotKey.Utils;
using VoiceHotKey.Views;

namespace VoiceHotKey.ViewModels;

internal class ApplicationViewModel : ReactiveObject
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly ActionsHandler _actionsHandler;
    private readonly PipelinesFactory _pipelinesFactory;
    private readonly NotificationService _notificationService;
    private readonly RemindService _remindService;
    private readonly IUpdatesManagement _updatesManagement;

    /// <summary>
    /// Shows the settings view.
    /// </summary>
    public ICommand SettingsCommand { get; set; } = ReactiveCommand.Create(() => { return Show(MainWindowTabs.Main); });

    /// <summary>
    /// Shows the history view.
    /// </summary>
    public ICommand HistoryCommand { get; set; } = ReactiveCommand.Create(() => { return Show(MainWindowTabs.History); });

    /// <summary>
    /// Quits the whole application.
    /// </summary>
    public ICommand ExitCommand { get; set; } = ReactiveCommand.Create(AvaloniaUtils.TryShutdown);

    /// <summary>
    /// Throws in design mode. The event handlers attached here stay attached for the life of the
    /// instance, because nothing in this class removes them.
    /// </summary>
    public ApplicationViewModel(IUpdatesManagement updatesManagement, ActionsHandler actionsHandler, RemindService remindService, NotificationService notificationService,
        PipelinesFactory pipelinesFactory, ActivationContextManager activationContextManager)
    {
        if (Design.IsDesignMode)
        {
            throw new InvalidOperationException("This constructor should not be used in design mode");
        }

        _actionsHandler = actionsHandler;
        _remindService = remindService;
        _notificationService = notificationService;
        _pipelinesFactory = pipelinesFactory;
        _updatesManagement = updatesManagement;

        activationContextManager.Started += OnContextStarted;
        activationContextManager.Completed += OnContextCompleted;
        activationContextManager.Aborted += OnContextAborted;
        _remindService.RemindRequired += RemindServiceOnRemindRequired;
    }

    /// <summary>
    /// Called once the main window has loaded. The hotkeys need nothing more: VoiceHotKeyAppBuilder
    /// made the activation monitor and this view model at start.
    /// </summary>
    public void InitializeConsole()
    {
        Logger.Info("Main window loaded");
    }

    private void RemindServiceOnRemindRequired(object sender, EventArgs e)
    {
        _notificationService.Remind();
    }

    /// <summary>
    /// Built on every read, with no change notification; " NOT INSTALLED" is added when IsInstalled
    /// returns false.
    /// </summary>
    public string ToolTipText => $"VoiceHotKey v{_updatesManagement.GetFormattedVersion()}" + (_updatesManagement.IsInstalled() ? "" : " NOT INSTALLED");

    /// <summary>
    /// Only the newest item of the activation is handled; an activation with no items only logs and
    /// returns.
    /// </summary>
    private void OnContextStarted(object? sender, ActivationContext ctx)
    {
        _notificationService.CloseRemind();

        Logger.Trace(">> ActivationMonitorOnHotKeyReceived");

        try
        {
            if (!ctx.TryGetLast(out var activationContextItem) || activationContextItem is null)
            {
                Logger.Trace("no activation availbale");
                return;
            }

            // An action handler wins over recording: it is stored on the item and started on the
            // thread pool without being awaited, so this event handler returns at once.
            var handler = _actionsHandler.GetHandlerOrDefault(activationContextItem.Action);

            if (handler is not null)
            {
                Logger.Trace("found handler!");
                activationContextItem.Handler = handler;
                Task.Run(() => handler.ActivateAsync(ctx, activationContextItem));
                return;
            }

            // A pipeline context already active in this activation is reused. The item is linked
            // to it, and Split is recomputed from this item's action, which decides whether
            // InvokeContext starts another pipeline pass after the current one.
            var activeContext = ctx.FindActiveContext();

            if (activeContext is not null)
            {
                Logger.Trace("set pipeline context for activation context");
                activationContextItem.Context = activeContext;
                activeContext.Split = HotKeyRecord.Actions.ShouldSplit(activationContextItem.Action);
            }
            else
            {
                Logger.Trace("start pipeline");
                // With no active context, a new recording context is created and linked to this
                // activation, so that InvokeContext can mark the activation handled when the
                // recording ends, and then it is started.
                var pipelineContext = _pipelinesFactory.RecordingContext();
                pipelineContext.Split = HotKeyRecord.Actions.ShouldSplit(activationContextItem.Action);
                pipelineContext.ActivationContext = ctx;
                activationContextItem.Context = pipelineContext;
                InvokeContext(pipelineContext);
            }
        }
        finally
        {
            Logger.Trace("<< ActivationMonitorOnHotKeyReceived");
        }
    }

    /// <summary>
    /// Runs the recording pipeline. From the completion callback it runs the pipeline again while
    /// Split stays true and there was no cancel or error. Otherwise it marks the activation handled
    /// and disposes the context. A split action therefore gives pass after pass until
    /// OnContextCompleted sets Split to false.
    /// </summary>
    private void InvokeContext(PipelineContext context)
    {
        _pipelinesFactory.RecordingPipeline().Invoke(context, ctx =>
        {
            if (ctx.IsCancelledOrError() || ctx.Split == false)
            {
                if (context.ActivationContext is not null)
                {
                    context.ActivationContext.IsHandled = true;
                }

                ctx.Dispose();
            }
            else
            {
                InvokeContext(ctx);
            }
        });
    }

    /// <summary>
    /// Ends the recording tied to the aborted activation: the item's own context if it has one,
    /// otherwise the activation's active context; if neither exists it only logs. UserCancel comes
    /// before CompleteRecording in both branches.
    /// </summary>
    private void OnContextAborted(object? sender, ActivationContext ctx)
    {
        _notificationService.CloseRemind();

        Logger.Trace(">> ActivationMonitorOnAborted");

        try
        {
            if (!ctx.TryGetLast(out var activationContextItem) || activationContextItem is null)
            {
                Logger.Trace("activationContextItem not found");
                return;
            }

            if (activationContextItem.Context is not null)
            {
                activationContextItem.Context.UserCancel();
                activationContextItem.Context.CompleteRecording();
            }
            else
            {
                var activeContext = ctx.FindActiveContext();

                if (activeContext is not null)
                {
                    activeContext.UserCancel();
                    activeContext.CompleteRecording();
                }
                else
                {
                    Logger.Trace("activationContextItem doesn't has recording");
                }
            }
        }
        finally
        {
            Logger.Trace("<< ActivationMonitorOnAborted");
        }
    }

    /// <summary>
    /// Split is set to false before every CompleteRecording call here, so the callback in
    /// InvokeContext disposes the context instead of starting another pass.
    /// </summary>
    private void OnContextCompleted(object? sender, ActivationContext ctx)
    {
        _notificationService.CloseRemind();

        Logger.Trace(">> ActivationMonitorOnCompleted");

        try
        {
            if (!ctx.TryGetLast(out var lastActivationContextItem) || lastActivationContextItem is null)
            {
                Logger.Trace("activationContextItem not found");
                return;
            }

            if (lastActivationContextItem.Context is not null)
            {
                Logger.Trace("Completing recording");
                lastActivationContextItem.Context.Split = false;
                lastActivationContextItem.Context.CompleteRecording();
                return;
            }

            var activeContext = ctx.FindActiveContext();

            if (activeContext is not null)
            {
                activeContext.Split = false;

                // If the last hotkey doesn't itself need recording, the shared recording is marked
                // Cancelled before it completes, and the last item's action handler, if there is
                // one, gets the completion on the thread pool.
                if (lastActivationContextItem.HotKeyRecord.IsRecordingRequired())
                {
                    Logger.Trace("Completing recording");
                    activeContext.CompleteRecording();
                }
                else
                {
                    Logger.Trace("cancelling recording, cause last shortcut wasn't recording");
                    activeContext.SetStatus(PipelineContextStatus.Cancelled);
                    activeContext.CompleteRecording();
                    var handler = _actionsHandler.GetHandlerOrDefault(lastActivationContextItem.Action);
                    if (handler is not null)
                    {
                        Logger.Trace("found handler!");
                        Task.Run(() => handler.CompleteAsync(ctx, lastActivationContextItem));
                    }
                }
            }
            else
            {
                Logger.Trace("activationContextItem doesn't has recording");
                // With no recording linked or active, only the action handler is told of the
                // completion, on the thread pool and without being awaited.
                var handler = _actionsHandler.GetHandlerOrDefault(lastActivationContextItem.Action);
                if (handler is not null)
                {
                    Logger.Trace("found handler!");
                    Task.Run(() => handler.CompleteAsync(ctx, lastActivationContextItem));
                }
            }
        }
        finally
        {
            Logger.Trace("<< ActivationMonitorOnCompleted");
        }
    }


    /// <summary>
    /// Shows the main window on the given tab.
    /// </summary>
    [RequiresUnreferencedCode("Calls DynamicBehavior.")]
    public static MainWindow Show(MainWindowTabs tab)
    {
        // Reuses the current main window if it is a MainWindow. Otherwise it creates one and
        // registers it as the main window, and a Closed handler clears that registration, so the
        // next call builds a new window.
        MainWindow?window;
        if (AvaloniaUtils.GetMainWindowOrDefault() is MainWindow currentMainWindow)
        {
            window = currentMainWindow;
        }
        else
        {
            var serviceProvider = App.ServiceProvider;
            // Without a service provider the window gets no view model and is returned at once,
            // without tab selection or the activation steps below.
            if (serviceProvider is null)
            {
                window = new MainWindow();
                window.Closed += (_, _) =>
                {
                    AvaloniaUtils.SetMainWindow(null);
                };
                AvaloniaUtils.SetMainWindow(window);
                window.Show();
                return window;
            }
            // Each new window gets its own DI scope, which is disposed in the Closed handler, so
            // scoped services resolved for the window are released with it.
            var scoped = serviceProvider.CreateScope();
            var viewModel = scoped.ServiceProvider.GetRequiredService<MainViewModel>();

            window = new MainWindow()
            {
                DataContext = viewModel
            };

            window.Closed += (_, _) =>
            {
                AvaloniaUtils.SetMainWindow(null);
                scoped.Dispose();
            };
            AvaloniaUtils.SetMainWindow(window);
            window.Show();
        }

        if (window.DataContext is MainViewModel mainViewModel)
        {
            // The enum value is used directly as the tab index, so the enum order must match the
            // order of the tabs.
            mainViewModel.SelectedTabIndex = (int)tab;
        }

        // A window that isn't active is minimized, set back to Normal and then activated, which
        // also restores a window the user had minimized.
        if (window.IsActive == false)
        {
            window.WindowState = WindowState.Minimized;
            window.WindowState = WindowState.Normal;
            window.Activate();
        }

        return window;
    }
}
