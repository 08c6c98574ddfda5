using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxteRex.Common;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Popups;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using IxteRex.Types;
using Windows.System;
using IxteRex.Logic;
using IxteRex.Helpers;
using Windows.UI.Xaml.Input;

// The Basic Page item template is documented at
// http://go.microsoft.com/fwlink/?LinkId=234237

namespace IxteRex
{
    /// <summary>
    /// A basic page that provides characteristics common to most applications.
    /// </summary>
    public sealed partial class HistoryPage : Page
    {
        private NavigationHelper navigationHelper;
        private ObservableDictionary defaultViewModel = new ObservableDictionary();
        /// <summary>
        /// Every delete button created, all toggled by the edit button. Buttons of deleted rows
        /// stay in this list.
        /// </summary>
        private List<Button> deleteBtns = new List<Button>();
        /// <summary>
        /// True while a delete confirmation is open, so a tap on the row under it does not
        /// navigate.
        /// </summary>
        private bool buttonClick;
        /// <summary>
        /// Replaced from the navigation parameter. It is History only until then.
        /// </summary>
        private HistoryType historyType = HistoryType.History;

        public HistoryPage()
        {
            this.InitializeComponent();
            this.navigationHelper = new NavigationHelper(this);
            this.navigationHelper.LoadState += navigationHelper_LoadState;
            this.navigationHelper.SaveState += navigationHelper_SaveState;
        }

        /// <summary>
        /// Gets the <see cref="NavigationHelper"/> associated with this <see cref="Page"/>.
        /// </summary>
        public NavigationHelper NavigationHelper
        {
            get { return this.navigationHelper; }
        }

        /// <summary>
        /// Gets the view model for this <see cref="Page"/>.
        /// This can be changed to a strongly typed view model.
        /// </summary>
        public ObservableDictionary DefaultViewModel
        {
            get { return this.defaultViewModel; }
        }

        /// <summary>
        /// The flag is set before the dialog and cleared in finally, so it resets whether the
        /// deletion happens, is declined or fails.
        /// </summary>
        async private void deleteBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                buttonClick = true;
                MessageDialog msg = new MessageDialog("Delete estimate?");
                UICommand okBtn = new UICommand("Yes");
                msg.Commands.Add(okBtn);
                msg.Commands.Add(new UICommand("No"));
                msg.DefaultCommandIndex = 0;
                msg.CancelCommandIndex = 1;
                IUICommand command = await msg.ShowAsync();
                if (command == okBtn)
                {
                    // Tag holds the estimate id as a boxed int.
                    deleteEst((int)(sender as Button).Tag);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                await HelpMethods.ShowMessageAsync(ex.Message);
            }
            finally
            {
                buttonClick = false;
            }
        }

        private void Panel_Tapped(object sender, TappedRoutedEventArgs e)
        {
            if (buttonClick)
                return;

            // The boxed estimate id becomes EstimatePage's navigation parameter.
            object id = (sender as Grid).Tag;
            Frame.Navigate(typeof(EstimatePage), id);
        }

        /// <summary>
        /// Builds one row per estimate: a Border tagged with the id, wrapping a two-column Grid.
        /// The text stretches, and the delete button is sized to its content. deleteEst and
        /// clearBtn_Click rely on every historyPanel child being such a Border.
        /// </summary>
        async private Task CreateElement()
        {
            var estimates = await HistoryX.GetEstimates(historyType);
            foreach (var est in estimates)
            {
                var estNote = new TextBlock()
                {
                    Text = await CreateEstText(est),
                    VerticalAlignment = Windows.UI.Xaml.VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Margin = new Thickness(5, 0, 0, 0),
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    FontSize = 20
                };

                var deleteBtn = new Button()
                {
                    Content = "Delete",
                    VerticalAlignment = Windows.UI.Xaml.VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Height = 40,
                    Visibility = Visibility.Collapsed,
                    Tag = est.Id
                };
                deleteBtn.Click += deleteBtn_Click;
                deleteBtns.Add(deleteBtn);

                Grid panel = new Grid()
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Tag = est.Id,
                };
                panel.Tapped += Panel_Tapped;
                ColumnDefinition c1 = new ColumnDefinition();
                ColumnDefinition c2 = new ColumnDefinition();
                c1.Width = new GridLength(1, GridUnitType.Star);
                c2.Width = GridLength.Auto;
                panel.ColumnDefinitions.Add(c1);
                panel.ColumnDefinitions.Add(c2);
                panel.Children.Add(estNote);
                panel.Children.Add(deleteBtn);
                Grid.SetColumn(estNote, 0);
                Grid.SetColumn(deleteBtn, 1);

                var border = new Border()
                {
                    BorderThickness = new Thickness(0, 0, 0, 1),
                    BorderBrush = new SolidColorBrush(HelpMethods.ConvertStringToColor("#FFCDCACA")),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Height = 40,
                    Tag = est.Id,
                    Child = panel
                };

                historyPanel.Children.Add(border);
            }
        }

        /// <summary>
        /// Lists "description: value" for each metadata key that matches a custom field's name.
        /// Unmatched keys are dropped. With no match at all, the text falls back to the photo count
        /// or "Empty estimate.".
        /// </summary>
        async private Task<string> CreateEstText(Estimate est)
        {
            string s = "";
            // Fetched again for every estimate, since CreateElement calls this once per row.
            var meta = await ServerDataLogic.GetCustomFields();
            foreach (var item in est.MetaData)
            {
                var m = meta.Find(x => x.name == item.Key);
                if (m != null)
                    s += m.description + ": " + item.Value + ", ";
            }

            if (s.Length == 0)
            {
                if(est.MediaItems.Count > 0)
                    s = "Photos in estimate: " + est.MediaItems.Count + ".";
                else
                    s = "Empty estimate.";
            }
            else
                s = s.Remove(s.Length - 2, 2) + ".";

            return s;
        }

        /// <summary>
        /// Populates the page with content passed during navigation.  Any saved state is also
        /// provided when recreating a page from a prior session.
        /// </summary>
        /// <param name="sender">
        /// The source of the event; typically <see cref="NavigationHelper"/>
        /// </param>
        /// <param name="e">Event data that provides both the navigation parameter passed to
        /// <see cref="Frame.Navigate(Type, Object)"/> when this page was initially requested and
        /// a dictionary of state preserved by this page during an earlier
        /// session.  The state will be null the first time a page is visited.</param>
        private void navigationHelper_LoadState(object sender, LoadStateEventArgs e)
        {
        }

        /// <summary>
        /// Preserves state associated with this page in case the application is suspended or the
        /// page is discarded from the navigation cache.  Values must conform to the serialization
        /// requirements of <see cref="SuspensionManager.SessionState"/>.
        /// </summary>
        /// <param name="sender">The source of the event; typically <see cref="NavigationHelper"/></param>
        /// <param name="e">Event data that provides an empty dictionary to be populated with
        /// serializable state.</param>
        private void navigationHelper_SaveState(object sender, SaveStateEventArgs e)
        {
            
        }

        async private void clearBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageDialog msg = new MessageDialog("Are you sure you want to clear?");
                UICommand okBtn = new UICommand("Yes");
                msg.Commands.Add(okBtn);
                msg.Commands.Add(new UICommand("No"));
                msg.DefaultCommandIndex = 0;
                msg.CancelCommandIndex = 1;
                IUICommand command = await msg.ShowAsync();
                if (command == okBtn)
                {
                    // Ids are collected first because deleteEst removes children, which would
                    // break a foreach over historyPanel.Children.
                    List<int> estIds = new List<int>();
                    foreach (Border panel in historyPanel.Children)
                    {
                        estIds.Add((int)panel.Tag);
                    }
                    foreach (var estid in estIds)
                    {
                        deleteEst(estid);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                await HelpMethods.ShowMessageAsync(ex.Message);
            }
        }

        private void editBtn_Click(object sender, RoutedEventArgs e)
        {
            // Each button flips on its own. They stay in step because all start collapsed and only
            // this handler changes them.
            foreach (var delBtn in deleteBtns)
            {
                if (delBtn.Visibility == Visibility.Collapsed)
                {
                    delBtn.Visibility = Visibility.Visible;
                }
                else
                {
                    delBtn.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Removes the row and the stored estimate. An id with no matching row does nothing,
        /// including in storage.
        /// </summary>
        private void deleteEst(int estId)
        {
            foreach (Border panel in historyPanel.Children)
            {
                if ((int)panel.Tag == estId)
                {
                    historyPanel.Children.Remove(panel);
                    Logic.HistoryX.DeleteEstimate(estId);
                    // Returning right after Remove stops the foreach from moving on over the
                    // modified collection, which would throw.
                    return;
                }
            }
        }

        async protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Forwarded before the try, so the helper's navigation handling runs even if building
            // the list fails.
            navigationHelper.OnNavigatedTo(e);
            try
            {
                // The parameter must be a HistoryType. The title changes only for Unsent and
                // otherwise stays as it is.
                historyType = (HistoryType)e.Parameter;
                if (historyType == HistoryType.Unsent)
                    pageTitle.Text = "Unsent";

                await CreateElement();
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                await HelpMethods.ShowMessageAsync(ex.Message);
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            navigationHelper.OnNavigatedFrom(e);
        }
    }
}
