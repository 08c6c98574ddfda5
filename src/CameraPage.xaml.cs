/*
 * Shows a live camera preview for one estimate and saves photos taken from it. On arrival the page
 * loads the estimate by the navigation id, checks for a video device, starts preview on the stored
 * camera index and keeps the display awake in landscape. A tap captures a JPEG into a path built
 * from the estimate and shows it over the preview. From there, Next or Finish pass the file to
 * PhotoEncoder (Finish then navigates back) and Retry deletes it. The handlers share mediaCapture,
 * isPreviewing, gettingPhoto and _photoFile, and CleanupCameraAsync tears the camera down when the
 * page is left or the app suspends.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Graphics.Display;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;
using Windows.Storage;
using Windows.System.Display;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using IxteRex.Bridge;
using IxteRex.Common;
using IxteRex.Helpers;
using IxteRex.Logic;
using IxteRex.Types;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Navigation;

namespace IxteRex
{
    /// <summary>
    /// Page that previews the camera and takes photos for the current estimate.
    /// </summary>
    public sealed partial class CameraPage : Page
    {
        private NavigationHelper navigationHelper;
        private ObservableDictionary defaultViewModel = new ObservableDictionary();
        /// <summary>
        /// Created in StartPreviewAsync and set back to null by cleanup or camera switching, so
        /// null means no camera is open.
        /// </summary>
        private MediaCapture mediaCapture;
        /// <summary>
        /// Replaced in OnNavigatedTo by the estimate whose id arrived as the navigation parameter.
        /// </summary>
        private Estimate _curEst = new Estimate();
        /// <summary>
        /// The most recent successful capture, used by Next, Finish and Retry.
        /// </summary>
        private StorageFile _photoFile;
        /// <summary>
        /// Set once preview starts; cleanup checks it before calling StopPreviewAsync.
        /// </summary>
        private bool isPreviewing;
        /// <summary>
        /// Set for the duration of TakePhotoAsync so repeated taps do not start overlapping
        /// captures.
        /// </summary>
        private bool gettingPhoto;
        /// <summary>
        /// Keeps the screen on while previewing; released during cleanup or after a failed switch.
        /// </summary>
        private DisplayRequest displayRequest;

        /// <summary>
        /// NavigationHelper is used on each page to aid in navigation and 
        /// process lifetime management
        /// </summary>
        public NavigationHelper NavigationHelper
        {
            get { return navigationHelper; }
        }

        /// <summary>
        /// This can be changed to a strongly typed view model.
        /// </summary>
        public ObservableDictionary DefaultViewModel
        {
            get { return defaultViewModel; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraPage"/> class.
        /// </summary>
        public CameraPage()
        {
            InitializeComponent();

            navigationHelper = new NavigationHelper(this);
            navigationHelper.LoadState += navigationHelper_LoadState;
            navigationHelper.SaveState += navigationHelper_SaveState;
            
            // The handler is detached again in OnNavigatedFrom, so a page that is no longer shown
            // does not react to suspension.
            Application.Current.Suspending += Application_Suspending;
        }

        #region Navigation Helpers

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            LoadingRing.Visibility = Visibility.Visible;
            try
            {
                // A parameter that is not a boxed int throws here, and the catch below reports it.
                int id = (int)e.Parameter;
                _curEst = await HistoryX.GetEstimate(id,true);
                displayRequest = new DisplayRequest();

                bool hasCamera = await this.CheckCameraAsync();
                if (hasCamera)
                {
                    // The stored index defaults to 0 and is wrapped by the device count inside
                    // StartPreviewAsync.
                    await this.StartPreviewAsync(SettingTool.GetInt(Consts.CameraId, 0));
                    displayRequest.RequestActive();
                    DisplayInformation.AutoRotationPreferences = DisplayOrientations.Landscape;
                }
                else
                {
                    await HelpMethods.ShowMessageAsync("Can't connect to the camera.");
                }
            }
            catch (Exception ex)
            {
                // Clearing these makes a later cleanup skip StopPreviewAsync and RequestRelease
                // for a preview that never started.
                isPreviewing = false;
                displayRequest = null;
                ExceptionHandler.LogException(ex);
                await HelpMethods.ShowMessageAsync(ex.Message);
            }
            finally
            {
                LoadingRing.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Preview the stream from the camera on the CaptureElement control.
        /// </summary>
        private async Task StartPreviewAsync(int cameraId)
        {
            DeviceInformationCollection cameraDevices = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
            // The stored index wraps around the device count. For example, with two cameras a
            // requested 2 becomes 0. With no devices this throws DivideByZeroException, which
            // OnNavigatedTo avoids by checking CheckCameraAsync first.
            var selectedId = cameraId % cameraDevices.Count;
            // A negative requested index leaves a negative remainder, so ElementAtOrDefault
            // returns null and the first device is used.
            DeviceInformation cameraDevice =cameraDevices.ElementAtOrDefault(selectedId) ?? cameraDevices.ElementAt(0);
            
            mediaCapture = new MediaCapture();
            var settings = new MediaCaptureInitializationSettings
            {
                MediaCategory = MediaCategory.Communications,
                StreamingCaptureMode = StreamingCaptureMode.Video,
                VideoDeviceId = cameraDevice.Id
            };
            await mediaCapture.InitializeAsync(settings);
            PreviewControl.Source = mediaCapture;
            await mediaCapture.StartPreviewAsync();
            isPreviewing = true;
            // The wrapped index is saved, so the next switch adds 1 to a value that is already in
            // range.
            SettingTool.SetSetting(Consts.CameraId, selectedId);
        }

        private async void Border_Tapped(object sender, TappedRoutedEventArgs e)
        {
            try
            {
                // Taps that arrive while a capture is running are ignored rather than queued.
                if (!gettingPhoto)
                {
                    await TakePhotoAsync();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                await HelpMethods.ShowMessageAsync(ex.Message);
            }
        }

        private async void Border_Holding(object sender, HoldingRoutedEventArgs e)
        {
        }

        private async void nextBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadingRing.Visibility = Visibility.Visible;
                // After processing, the preview overlay is hidden so the user can shoot again with
                // the live preview.
                await PhotoEncoder.ProcessPhotoAsync(_photoFile,_curEst, false);
                
                imagePreview.Source = null;
                LoadingRing.Visibility = Visibility.Collapsed;
                previewGrid.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                LoadingRing.Visibility = Visibility.Collapsed;
                ExceptionHandler.LogException(ex);
                await HelpMethods.ShowMessageAsync(ex.Message);
            }
        }
        
        private async void finishBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadingRing.Visibility = Visibility.Visible;

                // On success the loading ring is left visible because the page is being left;
                // OnNavigatedFrom then releases the camera.
                await PhotoEncoder.ProcessPhotoAsync(_photoFile, _curEst, false);
                
                NavigationHelper.GoBack();
            }
            catch (Exception ex)
            {
                LoadingRing.Visibility = Visibility.Collapsed;
                ExceptionHandler.LogException(ex);
                await HelpMethods.ShowMessageAsync(ex.Message);
            }
        }

        private async void retryBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_photoFile != null)
                {
                    // The discarded capture is removed from storage before the live preview is
                    // shown again.
                    await _photoFile.DeleteAsync();
                }

                // The image source is cleared before the grid is hidden so the overlay does not
                // keep showing the old bitmap.
                imagePreview.Source = null;
                previewGrid.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                await HelpMethods.ShowMessageAsync(ex.Message);
            }
        }

        private async Task TakePhotoAsync()
        {
            gettingPhoto = true;
            try
            {
                // The photo path comes from the current estimate, and its folders are created
                // first so the file can be made there.
                string photoPath = PathHelpers.GetNewPhotoPath(_curEst, null);
                await FileBridge.CreateFoldersToFile(photoPath);

                var photoFile = await FileBridge.PathToFile(photoPath, true);
                ImageEncodingProperties jpgProperties = ImageEncodingProperties.CreateJpeg();
                
                // The still is written as JPEG straight into the prepared file.
                await mediaCapture.CapturePhotoToStorageFileAsync(jpgProperties, photoFile);

                // This is assigned only after a successful capture, so a failed capture leaves the
                // earlier file reference in place.
                _photoFile = photoFile;

                // The preview bitmap is loaded from the saved file's path rather than from the
                // capture stream.
                var bitmap = new BitmapImage(new Uri(photoFile.Path));
                imagePreview.Source = bitmap;
                previewGrid.Visibility = Visibility.Visible;
            }
            finally
            {
                gettingPhoto = false;
            }
        }
        #endregion

        #region NavigationHelper registration

        protected async override void OnNavigatedFrom(NavigationEventArgs e)
        {
            Application.Current.Suspending -= Application_Suspending;
            // Navigating away always releases the camera, whichever button or back action caused
            // it.
            await CleanupCameraAsync();
        }

        private async void Application_Suspending(object sender, Windows.ApplicationModel.SuspendingEventArgs e)
        {
            // Cleanup runs here only when the frame reports MainPage as its current page type.
            if (Frame.CurrentSourcePageType == typeof(MainPage))
            {
                // The deferral holds off suspension until the asynchronous cleanup below has
                // finished.
                var deferral = e.SuspendingOperation.GetDeferral();
                await CleanupCameraAsync();
                deferral.Complete();
            }
        }

        /// <summary>
        /// The methods provided in this section are simply used to allow
        /// NavigationHelper to respond to the page's navigation methods.
        /// <para>
        /// Page specific logic should be placed in event handlers for the  
        /// <see cref="NavigationHelper.LoadState"/>
        /// and <see cref="NavigationHelper.SaveState"/>.
        /// The navigation parameter is available in the LoadState method 
        /// in addition to page state preserved during an earlier session.
        /// </para>
        /// </summary>
        /// <param name="e">Provides data for navigation methods and event
        /// handlers that cannot cancel the navigation request.</param>
        private void navigationHelper_LoadState(object sender, LoadStateEventArgs e)
        {
        }
        private void navigationHelper_SaveState(object sender, SaveStateEventArgs e)
        {
        }

        /// <summary>
        /// Stops the preview if it was running, then detaches the preview, releases the display
        /// request and disposes the capture on the UI dispatcher. Because mediaCapture is set to
        /// null there, a second call does nothing. Errors are logged and shown rather than
        /// rethrown.
        /// </summary>
        private async Task CleanupCameraAsync()
        {
            try
            {
                if (mediaCapture != null)
                {
                    if (isPreviewing)
                    {
                        await mediaCapture.StopPreviewAsync();
                    }
                    // The preview control and display request are touched on the UI thread through
                    // the page's dispatcher.
                    await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                    {
                        PreviewControl.Source = null;
                        if (displayRequest != null)
                        {
                            displayRequest.RequestRelease();
                        }

                        mediaCapture.Dispose();
                        mediaCapture = null;
                    });
                    
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                await HelpMethods.ShowMessageAsync(ex.Message);
            }
        }

        /// <summary>
        /// Returns false when no video capture device exists. With exactly one device the switch
        /// button is hidden, because cycling would reopen the same camera.
        /// </summary>
        private async Task<bool> CheckCameraAsync()
        {
            DeviceInformationCollection cameraDevices = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
            if (cameraDevices.Count < 1)
            {
                return false;
            }
            if (cameraDevices.Count == 1)
            {
                switchBtn.Visibility = Visibility.Collapsed;
            }
            return true;
        }
        #endregion

        private async void switchBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disabling the button stops a second click from starting another teardown and
                // restart before this one finishes.
                switchBtn.IsEnabled = false;

                if (mediaCapture != null)
                {
                    await mediaCapture.StopPreviewAsync();
                    mediaCapture.Dispose();
                    mediaCapture = null;
                }

                // Adds 1 to the stored index. For example, with three cameras and stored index 2,
                // this requests 3, which StartPreviewAsync wraps to 0.
                await StartPreviewAsync(SettingTool.GetInt(Consts.CameraId, 0)+1);
            }
            catch (Exception ex)
            {
                // After a failed switch the display request is released if preview was on, and
                // both flags are cleared so cleanup does not act on the broken capture.
                if (isPreviewing && displayRequest != null)
                {
                    displayRequest.RequestRelease();
                }
                isPreviewing = false;
                displayRequest = null;
                ExceptionHandler.LogException(ex);
                await HelpMethods.ShowMessageAsync(ex.Message);
            }
            finally
            {
                // The button is re-enabled whether or not the switch succeeded.
                switchBtn.IsEnabled = true;
            }

        }
    }
}
