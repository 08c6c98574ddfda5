/*
 * Main menu page whose buttons open the estimate, unsent-history, history and settings pages
 * through one helper that checks the frame. Each time the page is navigated to, it runs first-run
 * propagation. Any exception from that is logged and swallowed, so the page still displays.
 */
using System;
using IxteRex.Helpers;
using IxteRex.Logic;
using IxteRex.Types;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace IxteRex
{
    public sealed partial class MainPage : Page
    {
        public MainPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            try
            {
                // OnNavigatedTo runs on every arrival at this page, including back navigation, so
                // this is not limited to one call.
                SmartAppGuard.PropagateFirstRun();
            }
            catch (Exception exception)
            {
                ExceptionHandler.LogException(exception);
            }
        }

        private void photos_btn_Click(object sender, RoutedEventArgs e)
        {
            openPage(typeof(EstimatePage), -1);
        }

        private void unsentBtn_Click(object sender, RoutedEventArgs e)
        {
            openPage(typeof(HistoryPage), HistoryType.Unsent);
        }

        private void history_btn_Click(object sender, RoutedEventArgs e)
        {
            openPage(typeof(HistoryPage), HistoryType.History);
        }

        private void settingsBtn_Click(object sender, RoutedEventArgs e)
        {
            openPage(typeof(SettingsPage));
        }

        /// <summary>
        /// Defaults the navigation parameter to null, so SettingsPage receives no parameter.
        /// </summary>
        private void openPage(Type sourcePageType, object parameter = null)
        {
            if (Frame != null)
                Frame.Navigate(sourcePageType, parameter);
            else
            {
                ExceptionHandler.LogMessage("Frame is null!", LogLevel.Error);
                // The message task is not awaited, so openPage returns before the dialog closes.
                HelpMethods.ShowMessageAsync("Can't open page!");
            }
        }
    }
}
