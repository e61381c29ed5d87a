/*
 * Shows a small status window whose icon reflects recording, transcribing or AI work, and places
 * it near the bottom-right of a chosen screen when it opens. Setting Status stores the styled
 * property and toggles which image and whether the cancel button is visible. Clicking cancel
 * raises UserCancelled. Once DisableCancel runs, later Transcribe states keep the button hidden.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform;
using VoiceHotKey.Lang;

namespace VoiceHotKey.UI
{
    public partial class StatusWindow : Window
    {
        /// <summary>
        /// Defaults to Idle, so the setter's switch runs only when Status is assigned.
        /// </summary>
        public static readonly StyledProperty<Status> StatusProperty = 
            AvaloniaProperty.Register<StatusWindow, Status>(nameof(Status), Status.Idle);

        public event EventHandler? UserCancelled;

        public Screen? Screen { get; set; }

        public StatusWindow()
        {
            InitializeComponent();
            if (Global.SoftwareRendering)
            {
                TransparencyLevelHint = new[] {WindowTransparencyLevel.Transparent};
            }

            Opened += HandleOpened;
        }

        private void HandleOpened(object? sender, EventArgs e)
        {
            // With no Screen assigned the window keeps whatever position it opened at.
            if (Screen is null)
            {
                return;
            }

            var right = Screen.WorkingArea.Right;
            var bottom = Screen.WorkingArea.Bottom;

            // The window size is scaled up while the 30 margin is scaled down; with Right 1920,
            // Width 200 and Scaling 1.5 this gives 1920 - 300 - 20 = 1600.
            var left = right - Width * Screen.Scaling - 30 / Screen.Scaling;
            var top = bottom - Height * Screen.Scaling - 30 / Screen.Scaling;

            Position = new PixelPoint((int)left, (int)top);
        }

        public Status Status
        {
            get => GetValue(StatusProperty);
            set
            {
                SetValue(StatusProperty, value);
                switch (value)
                {
                    case Status.Transcribe:
                        // Ties visibility to IsEnabled, so after DisableCancel the button stays
                        // hidden here.
                        CancelButton.IsVisible = CancelButton.IsEnabled;
                        TranscribeImage.IsVisible = true;
                        RecordingImage.IsVisible = false;
                        AIImage.IsVisible = false;
                        break;
                    case Status.Record:
                        // Back from Transcribe or AI in split mode (AutoTranscribe).
                        CancelButton.IsVisible = false;
                        TranscribeImage.IsVisible = false;
                        RecordingImage.IsVisible = true;
                        AIImage.IsVisible = false;
                        break;
                    case Status.AI:
                        CancelButton.IsVisible = false;
                        TranscribeImage.IsVisible = false;
                        RecordingImage.IsVisible = false;
                        AIImage.IsVisible = true;
                        break;
                    // Idle and any other value only hide the cancel button; the images keep their
                    // last visibility.
                    default:
                        CancelButton.IsVisible = false;
                        break;
                }
            }
        }

        public bool HasOwner { get; set; }

        private void CancelButton_OnClick(object? sender, RoutedEventArgs e)
        {
            // Passes the button as sender rather than the window.
            UserCancelled?.Invoke(sender, EventArgs.Empty);
        }

        public void DisableCancel()
        {
            CancelButton.IsEnabled = false;
            CancelButton.IsVisible = false;
        }
    }
}
