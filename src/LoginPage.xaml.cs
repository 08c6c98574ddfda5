/*
 * Lets the user log in by entering an account code twice, with an optional email and owner name.
 * When the login button is clicked, the handler first checks the network and the two code fields,
 * and then asks the server whether the account code exists. A known code is saved with the
 * optional fields to AppSettings before navigating to MainPage. Any exception is logged and its
 * message is shown.
 */
using System;
using System.Threading.Tasks;
using IxteRex.Helpers;
using IxteRex.Logic;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace IxteRex
{
    public sealed partial class LoginPage : Page
    {
        public LoginPage()
        {
            InitializeComponent();
        }

        private async void loginBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Returns before validation or the loading ring when the network check fails.
                if (!HelpMethods.isNetworkAvailable(true))
                    return;

                bool fieldsOk = await checkFields();

                if (fieldsOk)
                {
                    LoadingRing.Visibility = Visibility.Visible;

                    // The ring stays visible on success because the page navigates away; every
                    // other path collapses it.
                    bool smartAccountExists = await ServerDataLogic.SmartAccountCheck(accCodeTextBox.Text);

                    if (smartAccountExists)
                    {
                        // Settings are stored before navigating, so MainPage already sees the new
                        // account code.
                        saveData();
                        Frame.Navigate(typeof(MainPage));
                    }
                    else
                    {
                        LoadingRing.Visibility = Visibility.Collapsed;
                        await HelpMethods.ShowMessageAsync("Account Code doesn't exist!");
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.LogException(exc);

                // The exception may come after the ring was shown, so it is collapsed here too.
                LoadingRing.Visibility = Visibility.Collapsed;
                await HelpMethods.ShowMessageAsync(exc.Message);
            }
        }

        private async Task<bool> checkFields()
        {
            // An empty field is reported before a mismatch; Equals is ordinal and case-sensitive,
            // so "abc" and "ABC" do not match.
            if (accCodeTextBox.Text.Length == 0 || reAccCodeTextBox.Text.Length == 0)
            {
                await HelpMethods.ShowMessageAsync("Account code field is required");
                return false;
            }
            else if (!accCodeTextBox.Text.Equals(reAccCodeTextBox.Text))
            {
                await HelpMethods.ShowMessageAsync("The account codes do not match!");
                return false;
            }
            else
            {
                return true;
            }
        }

        private void saveData()
        {
            AppSettings.AccountCode = accCodeTextBox.Text;

            // An empty email or owner field leaves any previously stored value unchanged.
            if (emailTextBox.Text.Length > 0)
                AppSettings.Email = emailTextBox.Text;

            if (ownerTextBox.Text.Length > 0)
                AppSettings.CreatedBy = ownerTextBox.Text;
        }
    }
}
