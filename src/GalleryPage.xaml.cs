/*
 * Shows one estimate's photos side by side. On arrival it loads the estimate by the int id it was
 * navigated with, finds each photo's file through FileBridge and adds it to photosPanel as a
 * uniformly stretched Image with a right margin. Photos whose file is gone are left out, and any
 * other failure is logged and shown to the user. The back button only goes back when the frame has
 * a page to return to.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using IxteRex.Bridge;
using IxteRex.Helpers;
using IxteRex.Logic;

namespace IxteRex
{
    /// <summary>
    /// Shows the photos of the estimate whose id it is given.
    /// </summary>
    public sealed partial class GalleryPage : Page
    {
        public GalleryPage()
        {
            this.InitializeComponent();
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            try
            {
                var estimate = await HistoryX.GetEstimate((int)e.Parameter, false);
                foreach (var item in estimate.MediaItems)
                {
                    var file = await FileBridge.PathToFile(item.RelativePath);
                    if (file == null)
                        continue;
                    photosPanel.Children.Add(new Image()
                    {
                        Source = await FileBridge.StorageFileToBitmapImage(file),
                        Stretch = Stretch.Uniform,
                        Margin = new Thickness(0, 0, 20, 0)
                    });
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                // Images added before the failure stay on the panel.
                await HelpMethods.ShowMessageAsync(ex.Message);
            }
        }

        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            if (Frame.CanGoBack)
                Frame.GoBack();
        }
    }
}
