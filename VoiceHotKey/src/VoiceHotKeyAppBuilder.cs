/*
 * Builds and starts the program's dependency injection container. It registers HTTP clients,
 * whatever the optional UsePlatform callback adds, the view models and services, the action
 * handlers and NLog logging, and then builds the provider. Unless Global.PreJIT is set, it wires
 * hook failure notices, seeds default activation options and installs the keyboard and mouse hooks
 * on the UI thread where allowed. It also creates the activation monitor and the tray view model.
 * After that it starts the update schedule, the auto-refreshing managers, config setup and the
 * health service. Last, it reads Avalonia's clipboard by reflection into GlobalDependencies.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Input.Platform;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using NLog.Config;
using NLog.Extensions.Logging;
using NLog.Targets;
using NLog.Targets.Wrappers;
using static Microsoft.Extensions.Logging.LoggingBuilderExtensions;
using VoiceHotKey.ActionsHandlers;
using VoiceHotKey.Activation;
using VoiceHotKey.Lang;
using VoiceHotKey.Pipelines;
using VoiceHotKey.Platforms.Mouse;
using VoiceHotKey.Platforms.Keyboard;
using VoiceHotKey.Services;
using VoiceHotKey.Services.History;
using VoiceHotKey.Services.VoiceHotKeyService;
using VoiceHotKey.Settings;
using VoiceHotKey.UI.AI;
using VoiceHotKey.ViewModels;
using VoiceHotKey.UI.About;
using VoiceHotKey.UI.ActionSelection;
using VoiceHotKey.UI.Account;
using VoiceHotKey.UI.Files;
using VoiceHotKey.UI.History;
using VoiceHotKey.UI.Permissions;
using VoiceHotKey.UI.Settings;
using VoiceHotKey.UI.Settings.Fragments;
using VoiceHotKey.UI.Settings.Fragments.HotKeysEditor;
using VoiceHotKey.UI.Trial;

namespace VoiceHotKey
{
    internal sealed class VoiceHotKeyAppBuilder
    {
        /// <summary>
        /// Read once per Build, during registration, so it must be set before Build is called; null
        /// adds no platform services.
        /// </summary>
        public static Action<IServiceCollection>? UsePlatform { get; set; }

        /// <summary>
        /// The tray view model of the running program, made by Build.
        /// </summary>
        public static ApplicationViewModel? ApplicationViewModel { get; set; }

        public ServiceProvider Build()
        {
            // One instance serves both as the registered singleton and as the source of the log
            // directory in ConfigureLogging.
            var pathes = new Pathes();

            var services = new ServiceCollection();

            services.AddHttpClient();
            // Clients created by this name get the retry policy; clients from the plain factory
            // registered above do not.
            services
               .AddHttpClient("VoiceHotKeyBackendClient")
               .AddPolicyHandler(VoiceHotKeyBackendClient.GetRetryPolicy());

            // Runs before the registrations below, so a single-service resolution of a type
            // registered both here and below returns the later registration.
            UsePlatform?.Invoke(services);

            // scoped services
            services
                .AddScoped<SubstitutionsEditorViewModel>()
                .AddScoped<AboutViewModel>()
                .AddScoped<HistoryViewModel>()
                .AddScoped<AITabViewModel>()
                .AddScoped<SettingsTabViewModel>()
                .AddScoped<MicrophonesViewModel>()
                .AddScoped<HotKeysEditorViewModel>()
                .AddScoped<SettingsViewModel>()
                .AddScoped<TrialLicenseExpireSoonWindowViewModel>()
                .AddScoped<FilesViewModel>()
                .AddScoped<AccountViewModel>()
                .AddScoped<MainViewModel>()
                .AddScoped<StartupPermissionViewModel>()
                .AddScoped<KeyboardPermissionViewModel>()
                .AddScoped<EditorSharedContext>();

            services.AddSingleton(pathes);
            
            // a singleton services
            services
                .AddSingleton<ApplicationViewModel>()
                .AddSingleton<VoiceHotKeyBackendClient>()
                .AddSingleton<ActivationContextManager>()
                .AddSingleton<BalancersManager>()
                .AddSingleton<AIModelsManager>()
                .AddSingleton<AIServersManager>()
                .AddSingleton<ActivationMonitor>()
                .AddSingleton<StatusWindowManager>()
                .AddSingleton<PipelinesFactory>()
                .AddSingleton<HistoryService>()
                .AddSingleton<RemindService>()
                .AddSingleton<UserConfigsService>()
                .AddSingleton<ProblemReportService>()
                .AddSingleton<AIActionsProvider>()
                .AddSingleton<HealthService>()
                .AddSingleton<IAppOptionsManager, AppOptionsManager>()
                .AddSingleton<IAccountService, AccountService>()
                .AddSingleton<ISystemInformationService, SystemInformationService>()
                .AddSingleton<TextPreprocessor>()
                .AddSingleton<NotificationService>()
                .AddSingleton<IUpdatesManagement, UpdatesManagement>();

            // A consumer asking for IEnumerable<IActionHandler> gets all three handlers in this
            // order, while a single IActionHandler resolves to the last one, CopyAIActionHandler.
            services
                .AddSingleton<IActionHandler, ShowHistoryActionHandler>()
                .AddSingleton<IActionHandler, TranscribeLastActionHandler>()
                .AddSingleton<IActionHandler, CopyAIActionHandler>()
                .AddSingleton<ActionsHandler>();

            // Must come before BuildServiceProvider, because registrations added after the build
            // are not seen by the provider.
            ConfigureLogging(services, pathes);

            var serviceProvider = services.BuildServiceProvider();

            // With PreJIT set, the hooks, option defaults and tray view model are skipped, so
            // ApplicationViewModel is not assigned here, but the services started after this block
            // still start.
            if (!Global.PreJIT)
            {
                // No registration in this method supplies the hook interfaces, so UsePlatform must
                // add them or GetRequiredService throws InvalidOperationException.
                var globalKeyboardHook = serviceProvider.GetRequiredService<IGlobalKeyboardHook>();
                // NotificationService is resolved only when a failure is raised, not at
                // subscription.
                globalKeyboardHook.HookFailed += (_, exception) =>
                    serviceProvider.GetRequiredService<NotificationService>().Error(exception, Resources.FailedToTrackKeyboard);

                var globalMouseHook = serviceProvider.GetRequiredService<IGlobalMouseHook>();
                globalMouseHook.HookFailed += (_, exception) =>
                    serviceProvider.GetRequiredService<NotificationService>().Error(exception, Resources.FailedToTrackMouse);

                var optionsManager = serviceProvider.GetRequiredService<IAppOptionsManager>();

                // When EnsureHasDefault returns false, activation tracking defaults are derived
                // from the loaded hotkeys, and Changed is raised only if SetDefaultTracking
                // reports a change.
                if (!optionsManager.EnsureHasDefault())
                {
                    var defaultHotKeyOptions = optionsManager.HotKeys.Load();
                    if (optionsManager.Activation.SetDefaultTracking(defaultHotKeyOptions)) optionsManager.Changed();
                }

                // AllowTrackingKeyboard is compared with true, so both null and false leave the
                // hook off.
                if (optionsManager.Activation.AllowTrackingKeyboard == true)
                {
                    // Dispatcher.Invoke waits for Hook to finish, so the hooks exist before
                    // ActivationMonitor is created below.
                    Avalonia.Threading.Dispatcher.UIThread.Invoke(() => globalKeyboardHook.Hook());
                }

                if (optionsManager.Activation.AllowTrackingMouse == true)
                {
                    Avalonia.Threading.Dispatcher.UIThread.Invoke(() => globalMouseHook.Hook());
                }

                // The monitor subscribes to the hooks when it is made and the tray view model runs
                // the sessions it starts: both exist from the start, with or without a window.
                serviceProvider.GetRequiredService<ActivationMonitor>();
                ApplicationViewModel = serviceProvider.GetRequiredService<ApplicationViewModel>();
            }

            // These start whether or not PreJIT is set.
            serviceProvider.GetRequiredService<IUpdatesManagement>().ScheduleAutoUpdate();

            serviceProvider.GetRequiredService<BalancersManager>().SetupAutoRefresh();
            serviceProvider.GetRequiredService<AIServersManager>().SetupAutoRefresh();
            serviceProvider.GetRequiredService<AIModelsManager>().SetupAutoRefresh();
            serviceProvider.GetRequiredService<UserConfigsService>().Setup();
            serviceProvider.GetRequiredService<HealthService>().Start();

            // Runs after every service has started, so an exception from ResolveClipboard leaves
            // them running and the provider unreturned.
            GlobalDependencies.Clipboard = ResolveClipboard();

            return serviceProvider;
        }

        [RequiresUnreferencedCode("DynamicBehavior is incompatible with trimming.")]
        private IClipboard ResolveClipboard()
        {
            // AvaloniaLocator.Current is read by reflection, including non-public members, and its
            // GetService(Type) is then called with typeof(IClipboard).
            var locatorProperty = typeof(Avalonia.AvaloniaLocator)
                .GetProperty("Current", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);

            if (locatorProperty == null)
                throw new InvalidOperationException("Failed to get AvaloniaLocator.Current Property");

            var locator = locatorProperty.GetValue(null);

            if(locator == null)
                throw new InvalidOperationException("Failed to get AvaloniaLocator.Current Object");

            var method = locator.GetType()
                .GetMethod("GetService", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            if (method == null)
                throw new InvalidOperationException("Failed to get AvaloniaLocator.Current.GetService Method");

            var clipboardObj = method.Invoke(locator, new object?[] { typeof(IClipboard) });

            // A null result fails this pattern too and falls through to the throw below.
            if(clipboardObj is IClipboard clipboard)
                return clipboard;

            throw new InvalidOperationException("clipboardObj is not IClipboard");
        }

        private static void ConfigureLogging(IServiceCollection serviceCollection, Pathes pathes)
        {
            var config = new LoggingConfiguration();

            // Each event is written as a log4j XML event, with a leading space before it.
            const string layout = " ${log4jxmlevent}";

            // The log goes to app.log4j in LogsDir. It is archived daily with rolling numbers, and
            // at most 10 archives are kept.
            var fileTarget = new FileTarget
            {
                FileName = System.IO.Path.Combine(pathes.LogsDir, "app.log4j"),
                Layout = layout,
                Encoding = Encoding.UTF8,
                ArchiveEvery = FileArchivePeriod.Day,
                ArchiveNumbering = ArchiveNumberingMode.Rolling,
                MaxArchiveFiles = 10,
            };
            // The wrapper queues events and writes them on a background thread, so logging calls
            // do not wait on file I/O.
            var asyncTarget = new AsyncTargetWrapper(fileTarget);

            var targets = new List<Target>
            {
                asyncTarget
            };

            // With one target this loop adds three rules; any target added to the list gets the
            // same three.
            foreach (var target in targets)
            {
                // FinalMinLevel stops events below Warn from matching loggers at this rule, so the
                // catch-all rule never sees them. For example, a Debug event from System.Net.Http
                // is dropped, while a Warn event from it, or a Trace event from
                // VoiceHotKey.Services, is written. These rules must come before the catch-all
                // rule.
                config.LoggingRules.Add(new LoggingRule("System.*", target)
                {
                    FinalMinLevel = LogLevel.Warn
                });

                config.LoggingRules.Add(new LoggingRule("Microsoft.*", target)
                {
                    FinalMinLevel = LogLevel.Warn
                });

                config.LoggingRules.Add(new LoggingRule(
                    loggerNamePattern: "*",
                    minLevel: LogLevel.Trace,
                    target));
            }

            serviceCollection.AddLogging(builder =>
            {
                // Removing the default providers means ILogger instances from the container write
                // only through NLog with this config.
                builder.ClearProviders();
                builder.AddNLog(config);
            });

            // Static NLog loggers obtained from LogManager use the same rules and file as the
            // container's loggers.
            LogManager.Configuration = config;
        }
    }
}
