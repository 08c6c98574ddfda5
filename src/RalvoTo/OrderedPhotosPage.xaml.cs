/*
 * A camera page that walks the user through a server-supplied list of photo stages for one
 * estimate. On navigation it loads the stages and builds one OrderControl per stage. It then loads
 * the estimate whose id is the navigation parameter and starts a preview on the stored camera
 * index. Tapping the preview captures a JPEG into a new file and shows it, and the user keeps it
 * and advances (next), keeps it and stays on the stage (more), or deletes it (retry). The stage
 * index is saved to and restored from page state, and the camera is released on navigating away or
 * on suspension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.ApplicationModel;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Graphics.Display;
using Windows.Media;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System.Display;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Navigation;
using RalvoTo.UI;
using IxteRex.Common;
using IxteRex.Logic;
using IxteRex.Types;
using System.Threading.Tasks;
using IxteRex.Bridge;
using IxteRex.Helpers;
using RalvoTo.Types;

// The Basic Page item template is documented at http://go.microsoft.com/fwlink/?LinkId=234237

namespace RalvoTo
{
    public sealed partial class OrderedPhotosPage : Page
    {
        private NavigationHelper navigationHelper;
        private ObservableDictionary defaultViewModel = new ObservableDictionary();
        private MediaCapture mediaCapture;


        public ObservableDictionary DefaultViewModel { get { return this.defaultViewModel; } }

        /// <summary>
        /// NavigationHelper is used on each page to aid in navigation and
        /// process lifetime management
        /// </summary>
        public NavigationHelper NavigationHelper { get { return this.navigationHelper; } }
        /// <summary>
        /// Replaced in OnNavigatedTo by the loaded estimate; it chooses the photo path and is
        /// passed to PhotoEncoder for every kept photo.
        /// </summary>
        private Estimate _curEst = new Estimate();

        /// <summary>
        /// Last captured file, set by TakePhotoAsync and consumed by the next, more and retry
        /// handlers.
        /// </summary>
        private StorageFile _photoFile;
        /// <summary>
        /// gettingPhoto blocks a second capture while one is running; lastStage is set by
        /// UpdateStageStatus and makes the next button leave the page.
        /// </summary>
        private bool isPreviewing, gettingPhoto, lastStage;

        /// <summary>
        /// Index shared by stages and orderStages; it starts at 0 and only grows through
        /// nextBtn_Click or restored page state.
        /// </summary>
        private int currentStageNum;
        /// <summary>
        /// Built in the same order as stages, so a control's orderNumber equals its stage index.
        /// </summary>
        private List<OrderControl> orderStages = new List<OrderControl>();

        private List<StageDesc> stages = new List<StageDesc>();

        public OrderedPhotosPage()
        {
            this.InitializeComponent();

            this.navigationHelper = new NavigationHelper(this);
            this.navigationHelper.LoadState += navigationHelper_LoadState;
            this.navigationHelper.SaveState += navigationHelper_SaveState;

            Application.Current.Suspending += Application_Suspending;
            // Workaround: the call StopPreview is async and need to be awaited to properly handle focus-lost-on-suspend. We may need to fix this in the framework.
        }
        private DisplayRequest displayRequest;
        protected async override void OnNavigatedTo(NavigationEventArgs e)
        {
            navigationHelper.OnNavigatedTo(e);
            try
            {
                LoadingRing.Visibility = Visibility.Visible;
                // Stages must be loaded and their controls built before UpdateStageStatus, which
                // returns early while orderStages is empty.
                stages = await ServerDataLogic.GetStages();
                if (stages.Count == 0)
                {
                    // With no stages there is no description to show, so the full-text area is
                    // hidden.
                    fullTextGrid.Visibility = Visibility.Collapsed;
                }
                for (int i = 0; i < stages.Count; i++)
                {
                    var orderControl = new OrderControl(stages[i].shortDesc, i);
                    orderStack.Children.Add(orderControl);
                    orderStages.Add(orderControl);
                }
                UpdateStageStatus();

                // The parameter must be a boxed int; anything else throws here and is reported by
                // the catch below.
                var id = (int)e.Parameter;
                _curEst = await HistoryX.GetEstimate(id, true);
                this.displayRequest = new DisplayRequest();
                if (await this.CheckCameraAsync())
                {
                    // Starts on the last camera index saved by StartPreviewAsync, 0 on first use;
                    // the screen is kept on and rotation fixed only once the preview runs.
                    await this.StartPreviewAsync(SettingTool.GetInt(Consts.CameraId, 0));
                    this.displayRequest.RequestActive();
                    DisplayInformation.AutoRotationPreferences = DisplayOrientations.Landscape;
                }
                else
                {
                    await HelpMethods.ShowMessageAsync("Can't connect to the camera.");
                }
            }
            catch (Exception ex)
            {
                // Clearing the flag stops CleanupCameraAsync from calling StopPreviewAsync on a
                // preview that never started.
                this.isPreviewing = false;
                this.displayRequest = null;// Set to null so we will not need to release it
                ExceptionHandler.LogException(ex);
                await HelpMethods.ShowMessageAsync(ex.Message);
            }
            finally
            {
                LoadingRing.Visibility = Visibility.Collapsed;
            }


        }

        private async Task StartPreviewAsync(int cameraId)
        {
            var cameras = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
            // The modulo wraps the index so switching can keep adding 1, for example with two
            // cameras a request for 2 selects 0.
            var selectedId = (cameraId % cameras.Count);
            var cameraInfo = cameras.ElementAtOrDefault(selectedId);


            mediaCapture = new MediaCapture();
            await mediaCapture.InitializeAsync(new MediaCaptureInitializationSettings { MediaCategory = MediaCategory.Communications, StreamingCaptureMode = StreamingCaptureMode.Video, VideoDeviceId = cameraInfo.Id });
            PreviewControl.Source = mediaCapture;

            await mediaCapture.StartPreviewAsync();
            this.isPreviewing = true;

            // Stores the wrapped index, so the next switch or visit continues from the camera
            // actually in use.
            SettingTool.SetSetting(Consts.CameraId, selectedId);
        }

        private async void Border_Tapped(object sender, TappedRoutedEventArgs e)
        {
            try
            {
                // Ignores taps while a capture is still in progress.
                if (gettingPhoto)
                    return;
                await this.TakePhotoAsync();
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                await HelpMethods.ShowMessageAsync(ex.Message);
            }
        }


        private void Border_Holding(object sender, HoldingRoutedEventArgs e)
        {

        }
        private async void nextBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.LoadingRing.Visibility = Visibility.Visible;
                // The kept photo is processed for the estimate before the preview closes; if this
                // throws, the preview stays open and the stage does not move.
                await PhotoEncoder.ProcessPhotoAsync(_photoFile, _curEst, false);
                imagePreview.Source = null;
                LoadingRing.Visibility = Visibility.Collapsed;
                previewGrid.Visibility = Visibility.Collapsed;
                if (lastStage)
                {
                    // On the last stage, keeping a photo finishes the sequence by leaving the
                    // page, which triggers camera cleanup in OnNavigatedFrom.
                    NavigationHelper.GoBack();
                }
                else
                {
                    // Advancing refreshes the stage controls and description text, and may mark
                    // the new stage as last.
                    currentStageNum++;
                    UpdateStageStatus();
                }

            }
            catch (Exception ex)
            {
                LoadingRing.Visibility = Visibility.Collapsed;
                ExceptionHandler.LogException(ex);
                await HelpMethods.ShowMessageAsync(ex.Message);
            }
        }

        private async void moreBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.LoadingRing.Visibility = Visibility.Visible;
                // Same processing as next, but the stage index is unchanged, so several photos can
                // be kept for one stage.
                await PhotoEncoder.ProcessPhotoAsync(_photoFile, _curEst, false);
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

        private async void retryBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Deletes the unkept capture so it does not stay in the estimate's folder; the
                // stage is not advanced.
                if (_photoFile != null)
                    await _photoFile.DeleteAsync();
                imagePreview.Source = null;
                previewGrid.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                await HelpMethods.ShowMessageAsync(ex.Message);
            }
        }

        /// <summary>
        /// Takes a photo to a StorageFile and shows it in the preview
        /// </summary>
        /// <returns></returns>
        private async Task TakePhotoAsync()
        {
            // Set before the try so the finally clears it even when creating the file or capturing
            // throws.
            this.gettingPhoto = true;
            try
            {
                // A fresh path from the estimate for each capture; its folders are created before
                // the file itself.
                var photoPath = PathHelpers.GetNewPhotoPath(_curEst, null);
                await FileBridge.CreateFoldersToFile(photoPath);
                var photoFile = await FileBridge.PathToFile(photoPath, true);


                ImageEncodingProperties imageProperties = ImageEncodingProperties.CreateJpeg();

                await mediaCapture.CapturePhotoToStorageFileAsync(imageProperties, photoFile);

                _photoFile = photoFile;
                // The preview reads the JPEG back from its file path, so the capture must finish
                // before this.
                BitmapImage src = new BitmapImage(new Uri(photoFile.Path));
                imagePreview.Source = src;
                previewGrid.Visibility = Visibility.Visible;
            }
            finally
            {
                gettingPhoto = false;
            }
        }


        protected override async void OnNavigatedFrom(NavigationEventArgs e)
        {
            navigationHelper.OnNavigatedFrom(e);
            // Unsubscribes so suspension no longer reaches this page once it is left.
            Application.Current.Suspending -= Application_Suspending;
            await CleanupCameraAsync();
        }

        private async void Application_Suspending(object sender, SuspendingEventArgs e)
        {
            // Cleanup runs only when the frame's current page type is IxteRex.MainPage; the
            // deferral holds suspension until the camera is released.
            if (this.Frame.CurrentSourcePageType == typeof(IxteRex.MainPage))
            {
                var deferral = e.SuspendingOperation.GetDeferral();
                await CleanupCameraAsync();
                deferral.Complete();
            }
        }

        private async void navigationHelper_LoadState(object sender, LoadStateEventArgs e)
        {
            try
            {
                // Restores the stage index saved by navigationHelper_SaveState and refreshes the
                // controls to match.
                if (e.PageState != null && e.PageState.ContainsKey(CUR_STAGE_EXT))
                {
                    currentStageNum = (int)e.PageState[CUR_STAGE_EXT];
                    UpdateStageStatus();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                await HelpMethods.ShowMessageAsync(ex.Message);
            }
        }

        private string CUR_STAGE_EXT = "current_stage";
        private void navigationHelper_SaveState(object sender, SaveStateEventArgs e)
        {
            // Only the stage index is persisted; the estimate and camera are rebuilt in
            // OnNavigatedTo.
            e.PageState[CUR_STAGE_EXT] = currentStageNum;
        }


        private async Task CleanupCameraAsync()
        {
            try
            {
                if (mediaCapture != null)
                {
                    // StopPreviewAsync is called only when a preview actually started.
                    if (isPreviewing)
                    {
                        await mediaCapture.StopPreviewAsync();
                    }
                    // Runs on the UI dispatcher because it touches PreviewControl; nulling
                    // mediaCapture makes a repeated cleanup do nothing.
                    await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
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


        private async Task<bool> CheckCameraAsync()
        {
            var cameras = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
            // Returns false when no video capture device exists, and OnNavigatedTo then shows an
            // error instead of starting a preview.
            if (cameras.Count < 1)
                return false;
            // With a single camera, switching would reselect the same device, so the button is
            // hidden.
            if (cameras.Count == 1)
                switchBtn.Visibility = Visibility.Collapsed;
            return true;
        }

        private async void switchBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disabled for the whole switch so repeated taps cannot start overlapping
                // initializations; the finally re-enables it.
                switchBtn.IsEnabled = false;
                if (mediaCapture != null)
                {
                    await mediaCapture.StopPreviewAsync();
                    mediaCapture.Dispose();
                    mediaCapture = null;
                }
                // Stored index plus one, wrapped by the modulo in StartPreviewAsync, selects the
                // next camera in enumeration order.
                await StartPreviewAsync(SettingTool.GetInt(Consts.CameraId, 0) + 1);
            }
            catch (Exception ex)
            {
                // If the new camera fails, the screen-on request is released here because the
                // preview state is reset below.
                if (this.isPreviewing && this.displayRequest != null)
                    this.displayRequest.RequestRelease();
                this.isPreviewing = false;
                this.displayRequest = null;// Released above if it was active; set to null so cleanup will not release it again
                ExceptionHandler.LogException(ex);
                await HelpMethods.ShowMessageAsync(ex.Message);
            }
            finally
            {
                switchBtn.IsEnabled = true;
            }
        }

        private void UpdateStageStatus()
        {
            // Nothing to update until OnNavigatedTo has built the controls.
            if (orderStages.Count == 0)
                return;
            // For example, with three stages and currentStageNum 1, control 0 becomes DONE,
            // control 1 IN_PROGRESS with stage 1's full description, and control 2 IN_ORDER.
            foreach (var control in orderStages)
            {
                if (control.orderNumber > currentStageNum)
                    control.SetState(OrderControl.OrderState.IN_ORDER);
                else if (control.orderNumber == currentStageNum)
                {
                    control.SetState(OrderControl.OrderState.IN_PROGRESS);
                    fullText.Text = stages[currentStageNum].fullDesc;
                }
                else
                    control.SetState(OrderControl.OrderState.DONE);
            }

            // With three stages this is true once currentStageNum reaches 2; lastStage is set here
            // but not cleared, since the index only grows.
            if (currentStageNum >= orderStages.Count - 1)
            {
                lastStage = true;
                nextBtn.Content = "Finish";
            }
        }
    }
}
