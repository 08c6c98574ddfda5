using System;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using IxteRex.Common;
using IxteRex.Helpers;
using IxteRex.Logic;

namespace IxteRex
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    sealed partial class App : Application
    {
        public App()
        {
            this.InitializeComponent();
            this.Suspending += OnSuspending;
        }

        /// <summary>
        /// Invoked when the application is launched: restores the pages it had when it was terminated,
        /// or opens LoginPage when no account code is stored and MainPage otherwise.
        /// </summary>
        protected override async void OnLaunched(LaunchActivatedEventArgs e)
        {
            // The frame already exists when the app is activated while running, so the setup below
            // only runs on a cold start.
            Frame rootFrame = Window.Current.Content as Frame;

            if (rootFrame == null)
            {
                rootFrame = new Frame();
                // The frame is registered before RestoreAsync so that the restored navigation
                // state is applied to it.
                SuspensionManager.RegisterFrame(rootFrame, "AppFrame");

                try
                {
                    // These steps run before the session is restored. A failure in any of them is
                    // logged, skips the steps after it, and launch goes on with this frame.
                    await HistoryDb.CheckDatabase();
                    await HistoryHelpers.ClearOldEstimates();

                    if (e.PreviousExecutionState == ApplicationExecutionState.Terminated)
                        await SuspensionManager.RestoreAsync();
                }
                catch (Exception ex)
                {
                    ExceptionHandler.LogException(ex);
                }

                Window.Current.Content = rootFrame;
            }

            // Content is non-null only when a session was restored; otherwise the first page is
            // chosen here.
            if (rootFrame.Content == null)
            {
                // An empty account code sends the user to LoginPage.
                if (AppSettings.AccountCode.Length == 0)
                    rootFrame.Navigate(typeof(LoginPage), e.Arguments);
                else
                    rootFrame.Navigate(typeof(MainPage), e.Arguments);
            }

            Window.Current.Activate();
        }

        /// <summary>
        /// Invoked when the application is suspended: saves the session state, pages' states included.
        /// </summary>
        private async void OnSuspending(object sender, SuspendingEventArgs e)
        {
            // The deferral keeps the app from suspending until the session state is written.
            // Complete runs whether or not the save failed.
            var deferral = e.SuspendingOperation.GetDeferral();
            try
            {
                await SuspensionManager.SaveAsync();
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
            }
            deferral.Complete();
        }
    }
}
