/*
 * Scans barcodes from a camera and stores the decoded text in one metadata entry of an estimate.
 * Navigating here checks for cameras and starts a preview on the camera index saved in settings.
 * It then starts a background loop that takes a JPEG photo to a temp file, decodes it with ZXing
 * and deletes the file, until a code is found or the shared stopScanning flag is set. A dialog
 * then offers save, rescan or exit. Leaving the page, suspending the app or switching cameras sets
 * stopScanning and releases the MediaCapture.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Graphics.Display;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System.Display;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Navigation;
using Windows.ApplicationModel;
using ZXing;
using ZXing.Common;
using IxteRex.Helpers;
using IxteRex.Types;
using IxteRex.Logic;
using IxteRex.Bridge;
using IxteRex.Common;

namespace IxteRex
{
    public sealed partial class BarcodePage : Page
    {
        private NavigationHelper navigationHelper;
        private ObservableDictionary defaultViewModel = new ObservableDictionary();

        /// <summary>
        /// Navigation parameter that names the estimate to update (EstId) and the metadata key
        /// (MetaName) under which the scanned text is stored.
        /// </summary>
        public class BarcodeParams
        {
            public int EstId { get; set; }
            public string MetaName { get; set; }

            public BarcodeParams(int estId, string metaName)
            {
                EstId = estId;
                MetaName = metaName;
            }
        }

        private MediaCapture mediaCapture;
        private bool isPreviewing;
        private DisplayRequest displayRequest;
        /// <summary>
        /// The -1 and empty defaults are replaced in OnNavigatedTo by casting the navigation
        /// parameter; a parameter of another type throws there and lands in its catch.
        /// </summary>
        private BarcodeParams barcodeParams = new BarcodeParams(-1, "");
        /// <summary>
        /// Set by cleanup, the back button and the camera switch, and reset by StartScan. The loop
        /// reads it only at the start of each pass, so a capture already under way still runs to
        /// the end.
        /// </summary>
        private bool stopScanning;

        /// <summary>
        /// This can be changed to a strongly typed view model.
        /// </summary>
        public ObservableDictionary DefaultViewModel
        {
            get { return this.defaultViewModel; }
        }

        /// <summary>
        /// NavigationHelper is used on each page to aid in navigation and 
        /// process lifetime management
        /// </summary>
        public NavigationHelper NavigationHelper
        {
            get { return this.navigationHelper; }
        }

        public BarcodePage()
        {
            this.InitializeComponent();
            this.navigationHelper = new NavigationHelper(this);
            this.navigationHelper.LoadState += this.navigationHelper_LoadState;
            this.navigationHelper.SaveState += this.navigationHelper_SaveState;
            // The handler is attached per page instance and detached in OnNavigatedFrom.
            Application.Current.Suspending += new SuspendingEventHandler(this.Application_Suspending);
        }

        private void navigationHelper_LoadState(object sender, LoadStateEventArgs e)
        {
        }

        private void navigationHelper_SaveState(object sender, SaveStateEventArgs e)
        {
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            LoadingRing.Visibility = Visibility.Visible;

            try
            {
                this.displayRequest = new DisplayRequest();
                this.barcodeParams = (BarcodeParams)e.Parameter;

                // Besides returning whether any camera exists, this hides the switch button when
                // there is exactly one.
                bool can = await CheckCameraAsync();
                if (can)
                {
                    // The saved index defaults to 0; StartPreviewAsync wraps it into range.
                    await StartPreviewAsync(SettingTool.GetInt(Consts.CameraId, 0));
                    displayRequest.RequestActive();
                    DisplayInformation.AutoRotationPreferences = DisplayOrientations.Landscape;
                }
                else
                    await HelpMethods.ShowMessageAsync("Can't connect to the camera.");
            }
            catch (Exception ex)
            {
                // These are reset so a later CleanupCameraAsync does not try to stop a preview
                // that never started.
                this.isPreviewing = false;
                this.displayRequest = null;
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
            // Wraps the index around the camera list: with 2 cameras, a saved 1 plus 1 from the
            // switch button gives 2 % 2 = 0, the first camera again.
            cameraId %= cameras.Count;
            var cameraDevice = cameras.ElementAtOrDefault(cameraId);

            this.mediaCapture = new MediaCapture();

            // Only video is captured, so no audio device is opened.
            var settings = new MediaCaptureInitializationSettings
            {
                MediaCategory = MediaCategory.Communications,
                StreamingCaptureMode = StreamingCaptureMode.Video,
                VideoDeviceId = cameraDevice.Id
            };
            await this.mediaCapture.InitializeAsync(settings);
            PreviewControl.Source = this.mediaCapture;
            await this.mediaCapture.StartPreviewAsync();

            this.isPreviewing = true;

            // Saves the wrapped index, so the next switch adds 1 to an in-range value.
            SettingTool.SetSetting(Consts.CameraId, cameraId);

            // StartScan is async void and is not awaited. It returns at its first await, so
            // preview startup ends while scanning keeps running.
            StartScan();
        }

        protected override async void OnNavigatedFrom(NavigationEventArgs e)
        {
            Application.Current.Suspending -= this.Application_Suspending;
            await CleanupCameraAsync();
        }

        private async void Application_Suspending(object sender, SuspendingEventArgs e)
        {
            // Cleanup runs only when the frame's current page type is MainPage. The deferral holds
            // off suspension until the camera is released.
            if (this.Frame.CurrentSourcePageType == typeof(MainPage))
            {
                var deferral = e.SuspendingOperation.GetDeferral();

                await CleanupCameraAsync();

                deferral.Complete();
            }
        }

        private async Task CleanupCameraAsync()
        {
            try
            {
                // Setting the flag first lets a running scan loop exit at its next check.
                this.stopScanning = true;

                if (this.mediaCapture != null)
                {
                    if (this.isPreviewing) await this.mediaCapture.StopPreviewAsync();
                    // Runs on the UI dispatcher because it clears the PreviewControl. The source
                    // is detached before the MediaCapture it shows is disposed.
                    await this.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
                    {
                        PreviewControl.Source = null;
                        if (this.displayRequest != null) this.displayRequest.RequestRelease();
                        this.mediaCapture.Dispose();
                        this.mediaCapture = null;
                    });
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                await HelpMethods.ShowMessageAsync(ex.Message);
            }
        }

        private async void StartScan()
        {
            Result result = null;
            this.stopScanning = false;

            try
            {
                // The loop ends when Decode returns a result or when stopScanning triggers the
                // break.
                while (result == null)
                {
                    if (this.stopScanning)
                        break;

                    // Every pass reuses this one temp path; the file is deleted at the end of each
                    // pass.
                    string path = "temp/barcode.jpg";
                    await FileBridge.CreateFoldersToFile(path);
                    StorageFile file = await FileBridge.PathToFile(path, true);
                    await this.mediaCapture.CapturePhotoToStorageFileAsync(ImageEncodingProperties.CreateJpeg(), file);
                    // Waits after each capture, so the loop runs about once per second plus decode
                    // time.
                    await Task.Delay(1000);

                    IRandomAccessStreamWithContentType stream = await file.OpenReadAsync();
                    // Loads the photo twice. The first load into a 1x1 bitmap only supplies
                    // PixelWidth and PixelHeight. A bitmap of that size is then created and the
                    // stream is rewound to 0 so the same data can be read again.
                    WriteableBitmap bitmap = new WriteableBitmap(1, 1);
                    bitmap.SetSource(stream);
                    bitmap = new WriteableBitmap(bitmap.PixelWidth, bitmap.PixelHeight);
                    stream.Seek(0);
                    bitmap.SetSource(stream);

                    result = ScanBitmap(bitmap);
                    stream.Dispose();
                    await file.DeleteAsync(StorageDeleteOption.PermanentDelete);
                }

                // Null here means the loop was stopped by the flag, so no dialog is shown.
                if (result != null)
                    await ProcessResult(result);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                await HelpMethods.ShowMessageAsync(ex.Message);
            }
        }

        private async Task ProcessResult(Result result)
        {
            var message = "Recognized barcode: " + result.Text;
            var btnSave = new UICommand("Save");
            var btnRescan = new UICommand("Rescan");

            var md = new MessageDialog(message);
            md.Options = MessageDialogOptions.None;
            md.Commands.Add(btnSave);
            md.Commands.Add(btnRescan);
            md.Commands.Add(new UICommand("Exit"));
            md.DefaultCommandIndex = 0;
            // Enter picks Save (index 0). Cancelling picks the last command, Exit, which is
            // handled like any other non-Save, non-Rescan choice.
            md.CancelCommandIndex = (uint)md.Commands.Count - 1;

            IUICommand command = await md.ShowAsync();
            if (command == btnSave)
            {
                // Loads the estimate, writes the text under MetaName through the indexer (adding
                // the key or overwriting it), saves the estimate and goes back.
                Estimate estimate = await HistoryX.GetEstimate(barcodeParams.EstId, true);
                estimate.MetaData[barcodeParams.MetaName] = result.Text;
                await HistoryX.SaveEstimate(estimate);
                NavigationHelper.GoBack();
            }
            else if (command == btnRescan)
                StartScan();
            else
                NavigationHelper.GoBack();
        }

        private Result ScanBitmap(WriteableBitmap writeableBmp)
        {
            // Each bitmap's pixel buffer is read as BGRA32 bytes, 4 per pixel, to build the
            // luminance source ZXing decodes.
            var barcodeReader = new BarcodeReader<WriteableBitmap>(bitmap => new RGBLuminanceSource(
                bitmap.PixelBuffer.ToArray(), bitmap.PixelWidth, bitmap.PixelHeight, RGBLuminanceSource.BitmapFormat.BGRA32));
            // Both settings trade speed for finding codes that are rotated or hard to read.
            barcodeReader.AutoRotate = true; // more complete read (but less performance)
            barcodeReader.Options.TryHarder = true; // more complete read (but less performance)
            return barcodeReader.Decode(writeableBmp);
        }

        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            this.stopScanning = true;
            NavigationHelper.GoBack();
        }

        private async Task<bool> CheckCameraAsync()
        {
            var cameras = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);

            // With zero cameras the button stays visible, but OnNavigatedTo shows a message
            // instead of starting a preview.
            if (cameras.Count == 1)
                switchBtn.Visibility = Visibility.Collapsed;

            return cameras.Count > 0;
        }

        private async void switchBtn_Click(object sender, RoutedEventArgs e)
        {
            LoadingRing.Visibility = Visibility.Visible;
            switchBtn.IsEnabled = false;

            try
            {
                this.stopScanning = true;
                // The loop checks stopScanning only between passes, and each pass includes a 1
                // second delay. This wait gives a pass in progress time to finish before its
                // MediaCapture is disposed.
                await Task.Delay(1500);

                if (this.mediaCapture != null)
                {
                    await this.mediaCapture.StopPreviewAsync();
                    this.mediaCapture.Dispose();
                    this.mediaCapture = null;
                }

                // Moves to the next camera; StartPreviewAsync wraps the index past the last camera
                // back to 0.
                await StartPreviewAsync(SettingTool.GetInt(Consts.CameraId, 0) + 1);
            }
            catch (Exception ex)
            {
                // Releases the display request only if a preview had been running, then resets the
                // state as OnNavigatedTo's catch does.
                if (this.isPreviewing && this.displayRequest != null) this.displayRequest.RequestRelease();
                this.isPreviewing = false;
                this.displayRequest = null;
                ExceptionHandler.LogException(ex);
                await HelpMethods.ShowMessageAsync(ex.Message);
            }
            finally
            {
                switchBtn.IsEnabled = true;
                LoadingRing.Visibility = Visibility.Collapsed;
            }
        }
    }
}
