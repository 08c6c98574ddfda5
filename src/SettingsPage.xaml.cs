using System;
using System.Runtime.InteropServices.WindowsRuntime;
using IxteRex.Common;
using IxteRex.Logic;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using IxteRex.Helpers;

namespace IxteRex
{
    /// <summary>
    /// A basic page that provides characteristics common to most applications.
    /// </summary>
    public sealed partial class SettingsPage : Page
    {
        private NavigationHelper navigationHelper;

        /// <summary>
        /// NavigationHelper is used on each page to aid in navigation and 
        /// process lifetime management
        /// </summary>
        public NavigationHelper NavigationHelper
        {
            get { return this.navigationHelper; }
        }

        /// <summary>
        /// This can be changed to a strongly typed view model.
        /// </summary>
        public ObservableDictionary DefaultViewModel
        {
            get { return this.defaultViewModel; }
        }

        public SettingsPage()
        {
            this.InitializeComponent();

            this.navigationHelper = new NavigationHelper(this);
            this.navigationHelper.LoadState += this.navigationHelper_LoadState;
            this.navigationHelper.SaveState += this.navigationHelper_SaveState;

            // The version is read once, when the page is constructed.
            appVersion.Text = SmartAppGuard.GetAppVersion();
        }

        private void navigationHelper_LoadState(object sender, LoadStateEventArgs e)
        {
            CreateByTxtBox.Text = AppSettings.CreatedBy;
            EmailTxtBox.Text = AppSettings.Email;
            AccCodeTxtBox.Text = AppSettings.AccountCode;
        }

        /// <summary>
        /// Creator and email are written back on leaving. The account code is not written here,
        /// because it changes only after the server confirms it in LostFocus.
        /// </summary>
        private void navigationHelper_SaveState(object sender, SaveStateEventArgs e)
        {
            AppSettings.CreatedBy = CreateByTxtBox.Text;
            AppSettings.Email = EmailTxtBox.Text;
        }

        #region Navigation support

        /// <summary>
        /// The methods provided in this section are simply used to allow
        /// NavigationHelper to respond to the page's navigation methods.
        /// <para>
        /// Page specific logic should be placed in event handlers for the  
        /// <see cref="IxteRex.Common.NavigationHelper.LoadState"/>
        /// and <see cref="IxteRex.Common.NavigationHelper.SaveState"/>.
        /// The navigation parameter is available in the LoadState method 
        /// in addition to page state preserved during an earlier session.
        /// </para>
        /// </summary>
        /// <param name="e">Provides data for navigation methods and event
        /// handlers that cannot cancel the navigation request.</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            this.navigationHelper.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            this.navigationHelper.OnNavigatedFrom(e);
        }

        #endregion

        private ObservableDictionary defaultViewModel = new ObservableDictionary();

        /// <summary>
        /// The returned bool is ignored; the call is made to refresh the cached templates and
        /// stages for the stored code.
        /// </summary>
        private async void updateServerData_Click(object sender, RoutedEventArgs e)
        {
            if (HelpMethods.isNetworkAvailable(true))
            {
                LoadingRing.Visibility = Visibility.Visible;
                await ServerDataLogic.SmartAccountCheck(AppSettings.AccountCode);
                LoadingRing.Visibility = Visibility.Collapsed;
                await HelpMethods.ShowMessageAsync("Update complete!");
            }
        }

        /// <summary>
        /// Holds the code captured on focus. Empty means nothing is captured yet, and LostFocus
        /// always resets it, so each new focus takes the current setting.
        /// </summary>
        string _OriginalAccCode = "";

        private void AccCodeTxtBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (_OriginalAccCode.Length == 0)
            {
                _OriginalAccCode = AppSettings.AccountCode;
            }
        }

        private async void AccCodeTxtBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadingRing.Visibility = Visibility.Visible;
                // Empty text, no network or an unchanged code restore the original without asking
                // the server; the finally block still runs and hides the ring.
                if(AccCodeTxtBox.Text.Length ==0 || !HelpMethods.isNetworkAvailable(true) || _OriginalAccCode.Equals(AccCodeTxtBox.Text))
                {
                    AccCodeTxtBox.Text = _OriginalAccCode;
                    return;
                }
                // The new code is stored only when the server confirms it exists.
                if (await ServerDataLogic.SmartAccountCheck(AccCodeTxtBox.Text))
                {
                    AppSettings.AccountCode = AccCodeTxtBox.Text;
                    await HelpMethods.ShowMessageAsync("Account Code successfully changed!");                   
                }
                else
                {
                    AccCodeTxtBox.Text = _OriginalAccCode;
                    await HelpMethods.ShowMessageAsync("Account Code doesn't exist!");
                }                          
            }
            catch (Exception ex)
            {
                // Any failure puts back the code that was in effect before editing.
                AccCodeTxtBox.Text = _OriginalAccCode;
                ExceptionHandler.LogException(ex);
                await HelpMethods.ShowMessageAsync(ex.Message);               
            }
            finally
            {
                _OriginalAccCode = "";
                LoadingRing.Visibility = Visibility.Collapsed;
            }
          
        }
    }
}
