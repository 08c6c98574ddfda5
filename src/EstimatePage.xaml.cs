/*
 * Edits a working copy of a saved estimate. On first navigation it clones the estimate named by
 * the navigation parameter, with its photos, builds one input control per server-defined custom
 * field and fills them from the copy's metadata. SetEstFromUi copies field text back into the copy
 * and saves it before photo actions, upload, back navigation and suspension. Suspension stores the
 * copy's id, the original id and the photo-clearing flag so LoadState can reload the copy instead
 * of cloning again. Leaving keeps, replaces or deletes the copy depending on whether it differs
 * from the original and on the user's answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Windows.Media.Capture;
using Windows.Storage.Pickers;
using Windows.Storage;
using Windows.Graphics.Imaging;
using Windows.Media.FaceAnalysis;
using Windows.Storage.Streams;

using IxteRex.Common;
using IxteRex.Logic;
using IxteRex.Helpers;
using IxteRex.Types;
using IxteRex.UI;
using Windows.UI;


// The Basic Page item template is documented at http://go.microsoft.com/fwlink/?LinkID=390556

namespace IxteRex
{
    /// <summary>
    /// A basic page that provides characteristics common to most applications.
    /// </summary>
    public sealed partial class EstimatePage : Page
    {
        private NavigationHelper navigationHelper;
        private ObservableDictionary defaultViewModel = new ObservableDictionary();
        /// <summary>
        /// The working copy the page edits; it stays an empty Estimate until LoadState or
        /// OnNavigatedTo replaces it.
        /// </summary>
        private Estimate _curEst = new Estimate();
        /// <summary>
        /// Id of the estimate that was opened, or -1 until it is set from the navigation parameter
        /// or from restored page state; back navigation and saving reload the original by this id.
        /// </summary>
        private int _originalId = -1;

        /// <summary>
        /// Holds one control per custom field, in server order; SetUiFromEst, SetEstFromUi and
        /// CheckFields all walk this list.
        /// </summary>
        private List<EstimateControl> _estControls = new List<EstimateControl>();

        /// <summary>
        /// Set by LoadState when saved page state is found, so OnNavigatedTo does not overwrite the
        /// restored copy with a fresh clone.
        /// </summary>
        private bool _restoreEst = false;
        /// <summary>
        /// Set only after a successful upload, just before navigating to MainPage, so SaveState
        /// skips its own save call; SetEstFromUi still saves in SaveState.
        /// </summary>
        private bool _leavePage = false;
        /// <summary>
        /// True when the original's SendType is 1; the first photo action then deletes the copy's
        /// cloned photos via CheckCleanEst, and the flag is cleared so this happens only once.
        /// </summary>
        private bool _cleanPhotos = false;

        /// <summary>
        /// Page state keys; SaveState writes all three together because LoadState checks only
        /// EST_ID_EXT and then casts all three.
        /// </summary>
        private string EST_ID_EXT = "est_id";
        private string ORIGINAL_ID_EXT = "original_id";
        private string CLEAN_PHOTOS_EXT = "clean_photos";


       
        public EstimatePage()
        {
            this.InitializeComponent();

            this.navigationHelper = new NavigationHelper(this);
            this.navigationHelper.LoadState += navigationHelper_LoadState;
            this.navigationHelper.SaveState += navigationHelper_SaveState;

            
        }

        /// <summary>
        /// This can be changed to a strongly typed view model.
        /// </summary>
        public ObservableDictionary DefaultViewModel
        {
            get { return this.defaultViewModel; }
        }

        /// <summary>
        /// Gets the <see cref="NavigationHelper"/> associated with this <see cref="Page"/>.
        /// </summary>
        public NavigationHelper NavigationHelper
        {
            get { return this.navigationHelper; }
        }

        /// <summary>
        /// Populates the page with content passed during navigation. Any saved state is also
        /// provided when recreating a page from a prior session.
        /// </summary>
        /// <param name="sender">
        /// The source of the event; typically <see cref="NavigationHelper"/>
        /// </param>
        /// <param name="e">Event data that provides both the navigation parameter passed to
        /// <see cref="Frame.Navigate(Type, Object)"/> when this page was initially requested and
        /// a dictionary of state preserved by this page during an earlier
        /// session. The state will be null the first time a page is visited.</param>

        private async void navigationHelper_LoadState(object sender, LoadStateEventArgs e)
        {
            try
            {
                // Restoring happens only when page state exists and holds a copy id; on a first
                // visit nothing is done here and OnNavigatedTo creates the copy.
                if (e.PageState != null)
                    if (e.PageState.ContainsKey(EST_ID_EXT))
                    {
                        // The casts assume the types SaveState wrote; a missing key or a different
                        // type throws and lands in the catch below.
                        var est_id = (int)e.PageState[EST_ID_EXT];
                        _originalId = (int)e.PageState[ORIGINAL_ID_EXT];
                        _cleanPhotos = (bool)e.PageState[CLEAN_PHOTOS_EXT];
                        // Set before the first await, so the flag is already true when this
                        // handler yields.
                        _restoreEst = true;
                        // The copy saved at suspension is reloaded by its own id, not by the
                        // original's id.
                        _curEst = await HistoryX.GetEstimate(est_id, true);

                        // The controls must exist before SetUiFromEst can fill them from the
                        // reloaded metadata.
                        await CreateMetaFields();
                        SetUiFromEst();
                    }

            }
            catch (Exception ex) 
            {
                _restoreEst = false;
                ExceptionHandler.LogException(ex);

                await HelpMethods.ShowMessageAsync(ex.Message);

            }

        }

        /// <summary>
        /// Preserves state associated with this page in case the application is suspended or the
        /// page is discarded from the navigation cache.  Values must conform to the serialization
        /// requirements of <see cref="SuspensionManager.SessionState"/>.
        /// </summary>
        /// <param name="sender">The source of the event; typically <see cref="NavigationHelper"/></param>
        /// <param name="e">Event data that provides an empty dictionary to be populated with
        /// serializable state.</param>
        private async void navigationHelper_SaveState(object sender, SaveStateEventArgs e)
        {
            // Copies field text into the copy and saves it; the next line saves a second time
            // unless the page is being left after an upload.
            await SetEstFromUi();

            if (!_leavePage) await HistoryX.SaveEstimate(_curEst);

            // These are the three values LoadState reads back after the app is resumed.
            e.PageState[EST_ID_EXT] = _curEst.Id;
            e.PageState[ORIGINAL_ID_EXT] = _originalId;
            e.PageState[CLEAN_PHOTOS_EXT] = _cleanPhotos;
        }

        #region NavigationHelper registration

        /// The methods provided in this section are simply used to allow
        /// NavigationHelper to respond to the page's navigation methods.
        /// 
        /// Page specific logic should be placed in event handlers for the  
        /// <see cref="NavigationHelper.LoadState"/>
        /// and <see cref="NavigationHelper.SaveState"/>.
        /// The navigation parameter is available in the LoadState method 
        /// in addition to page state preserved during an earlier session.

        protected async override void OnNavigatedTo(NavigationEventArgs e)
        {
            navigationHelper.OnNavigatedTo(e);

            try
            {
                if (!_restoreEst)
                {
                    // The parameter must be an int estimate id; any other type throws into the
                    // catch.
                    _originalId = (int)e.Parameter;

                    Estimate estimate = await HistoryX.GetEstimate(_originalId, false);
                    // Edits go to a clone with its own photos, so the original stays as it was
                    // until SaveEstimate saves or replaces it.
                    _curEst = await HistoryHelpers.CloneEstimateWithPhotos(estimate);
                    // The photo-clearing decision is based on the original's SendType, not the
                    // clone's.
                    _cleanPhotos = estimate.SendType == 1;
                    await CreateMetaFields();
                    SetUiFromEst();

                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.LogException(ex);
               
                await HelpMethods.ShowMessageAsync(ex.Message);
               
              }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            navigationHelper.OnNavigatedFrom(e);
        }

        #endregion

        /// <summary>
        /// Fetches the custom field templates, creates one EstimateControl for each and adds it to
        /// both _estControls and fieldsPanel in the same order.
        /// </summary>
        private async Task CreateMetaFields()
        {

            var fields = await ServerDataLogic.GetCustomFields();
            foreach (var metaTemplate in fields)
            {
                var control = new EstimateControl(metaTemplate);
                _estControls.Add(control);
                fieldsPanel.Children.Add(control);
                // Barcode fields get a side button that opens BarcodePage with the copy's id and
                // this field's name; each lambda captures its own loop template.
                if (metaTemplate.inputType.Equals(MetaInputType.BARCODE) || metaTemplate.inputType.Equals(MetaInputType.BARCODE_REGN))
                {
                    control.SideBtnAction = () =>
                    {
                        this.Frame.Navigate(typeof(BarcodePage), new BarcodePage.BarcodeParams(_curEst.Id, metaTemplate.name));
                    };
                }
            }
        }

        /// <summary>
        /// A control whose field has no metadata entry keeps its current text.
        /// </summary>
        private void SetUiFromEst()
        {
            foreach (var c in _estControls)
            {
                var name = c.MetaField.name;
                if (_curEst.MetaData.ContainsKey(name)) {
                    c.Text = _curEst.MetaData[name];
                }
            }
        }

        private async Task SetEstFromUi()
        {
            foreach (var c in _estControls)
            {
                var text = c.Text;
                // Empty text is skipped, so a field emptied by the user leaves any earlier value
                // in MetaData unchanged.
                if (text.Length != 0)
                {
                    var field = c.MetaField.name;
                    _curEst.MetaData[field] = text;
                }
            }

            await HistoryX.SaveEstimate(_curEst);
        }

        private async void TakePhotoBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Fields are saved before leaving, and old photos are cleared if required, before
                // the capture page opens with the copy's id.
                await SetEstFromUi();
                await CheckCleanEst();
                // AppSettings.IsStages chooses the ordered photo page; otherwise the plain camera
                // page is used.
                if (AppSettings.IsStages)
                {
                    this.Frame.Navigate(typeof(RalvoTo.OrderedPhotosPage), _curEst.Id);
                }
                else
                {
                    this.Frame.Navigate(typeof(CameraPage), _curEst.Id);
                }
                
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
               
                await HelpMethods.ShowMessageAsync(ex.Message);
               
             }
        }

        private async void SelectPhoto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await CheckCleanEst();

                var picker = new FileOpenPicker();
                picker.ViewMode = PickerViewMode.Thumbnail;
                picker.SuggestedStartLocation = PickerLocationId.PicturesLibrary;
                picker.FileTypeFilter.Add(".jpg");
                picker.FileTypeFilter.Add(".jpeg");
                picker.FileTypeFilter.Add(".png");
                
                // The spinner appears only after the picker closes; the chosen files are processed
                // one at a time with the third argument true, and an empty selection does nothing.
                var photosfiles = await picker.PickMultipleFilesAsync();
                LoadingRing.Visibility = Windows.UI.Xaml.Visibility.Visible;
                if (photosfiles.Count > 0)
                {
                    foreach (var item in photosfiles)
                    {
                       await PhotoEncoder.ProcessPhotoAsync(item, _curEst, true);
                    }
                    
                }
                LoadingRing.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                LoadingRing.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                ExceptionHandler.LogException(ex);
               
                await HelpMethods.ShowMessageAsync(ex.Message);
               
            }
        }

        private async void ViewPhotoBtn_Click(object sender, RoutedEventArgs e)
        {
            // Gallery navigation requires at least one media item on the copy.
            if (_curEst.MediaItems.Count <= 0)
            {
                await HelpMethods.ShowMessageAsync("Please take photos and try again.");
                return;
            }
            this.Frame.Navigate(typeof(GalleryPage), _curEst.Id);
        }

        private async void SendPhotoBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // Validation runs before the network check, so missing fields are reported even
                // when offline.
                var filled = await CheckFields();
                if (!filled) return;
                // Send only if network is available.
                if (!HelpMethods.isNetworkAvailable(true)) return;

                LoadingRing.Visibility = Windows.UI.Xaml.Visibility.Visible;

                await SetEstFromUi();
                await HistoryX.SaveEstimate(_curEst);
                // If the upload throws, SendType is left unchanged and the catch shows the error
                // while the page stays open.
                await Uploader.UploadEstimate(_curEst);

                LoadingRing.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                // Marks the copy as sent only after the upload succeeds; SaveEstimate then saves
                // it, replacing the original if that one was sent manually.
                _curEst.SendType = 1;
                await SaveEstimate();

                await HelpMethods.ShowMessageAsync("Upload complete!");

                _leavePage = true;
                this.Frame.Navigate(typeof(MainPage));
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                LoadingRing.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                await HelpMethods.ShowMessageAsync(ex.Message);

             }
        }

        /// <summary>
        /// Checks three things in order: that no compulsory field is empty, that some field has
        /// text, and that there is at least one photo. The loop stops at the first empty compulsory
        /// control, so textFilled reflects only the controls before it. For example, with A
        /// optional holding "x" and B compulsory and empty, the message names B's description.
        /// </summary>
        private async Task<bool> CheckFields()
        {
            EstimateControl compulsoryEmptyControl = null;
            bool textFilled = false;
            foreach (var c in _estControls)
            {
                if (c.MetaField.compulsory == 1 && c.Text.Length == 0)
                {
                    compulsoryEmptyControl = c;
                    break;
                }
                if (c.Text.Length != 0) textFilled = true;
            }

            if (compulsoryEmptyControl != null)
            {
                await HelpMethods.ShowMessageAsync("Please fill " + compulsoryEmptyControl.MetaField.description + " field!");
                return false;
            }

            if (!textFilled)
            {
                await HelpMethods.ShowMessageAsync("Please fill at least one field!");
                return false;
            }

            if (_curEst.MediaItems.Count == 0)
            {
                await HelpMethods.ShowMessageAsync("Please add photo!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the system camera UI for a JPEG, processes the photo into the copy, then calls
        /// itself for the next shot; it stops when the user cancels and the capture returns null.
        /// </summary>
        private async void RunCamera()
        {
            CameraCaptureUI captureUI = new CameraCaptureUI();
            captureUI.PhotoSettings.Format = CameraCaptureUIPhotoFormat.Jpeg;


            StorageFile photo = await captureUI.CaptureFileAsync(CameraCaptureUIMode.Photo);
            if (photo != null)
            {
                LoadingRing.Visibility = Windows.UI.Xaml.Visibility.Visible;
                await PhotoEncoder.ProcessPhotoAsync(photo, _curEst, false);
                LoadingRing.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                RunCamera(); //Take next photo
            }
        }

        /// <summary>
        /// Compares the current copy with a freshly loaded original; if CompareEst reports a match,
        /// the copy and its photos are deleted before going back, otherwise the user is asked
        /// whether to save.
        /// </summary>
        private async void backButton_Click(object sender, RoutedEventArgs e)
        {
            await SetEstFromUi();
            var savedEst = await HistoryX.GetEstimate(_originalId, false);
            if (HelpMethods.CompareEst(savedEst, _curEst))
            {
                await HistoryHelpers.DeleteEstWithPhotos(_curEst);
                NavigationHelper.GoBack();
            }
            else
            {
                await ShowSaveDialog();
            }
        }

        /// <summary>
        /// Yes saves and goes back, and No deletes the copy with its photos and goes back. Cancel
        /// is the last command and is set as the cancel index, so it returns without navigating and
        /// the copy remains stored.
        /// </summary>
        private async Task ShowSaveDialog()
        {
            var title = "Save";
            var messageText = "Save changes?";

            UICommand yesCommand = new UICommand("Yes");
            UICommand noCommand = new UICommand("No");

            MessageDialog messageDialog = new MessageDialog(messageText, title);
            messageDialog.Options = MessageDialogOptions.None;
            messageDialog.Commands.Add(yesCommand);
            messageDialog.Commands.Add(noCommand);
            messageDialog.Commands.Add(new UICommand("Cancel"));
            messageDialog.DefaultCommandIndex = 0;
            messageDialog.CancelCommandIndex = (uint)(messageDialog.Commands.Count - 1);

            IUICommand command = await messageDialog.ShowAsync();
            if (command == yesCommand)
            {
                await SaveEstimate();
                NavigationHelper.GoBack();
            }
            else if (command == noCommand)
            {
                await HistoryHelpers.DeleteEstWithPhotos(_curEst);
                NavigationHelper.GoBack();
            }
        }

        /// <summary>
        /// If the original's SendType is Manual, the copy takes over the original's id; otherwise
        /// the copy is saved under its own id and the original is kept.
        /// </summary>
        private async Task SaveEstimate()
        {
            var savedEst = await HistoryX.GetEstimate(_originalId, false);
            if (savedEst.SendType == SendType.Manual)
            {
                await ReplaceEstimate();
                return;
            }
            await HistoryX.SaveEstimate(_curEst);
        }

        /// <summary>
        /// Deletes the copy's record under its own id, then assigns it the original's id and saves
        /// it there, overwriting the original.
        /// </summary>
        private async Task ReplaceEstimate()
        {
            var estimate = await HistoryX.GetEstimate(_originalId, false);
            await HistoryX.DeleteEstimate(_curEst.Id);
            _curEst.Id = estimate.Id;
            
            await HistoryX.SaveEstimate(_curEst);
        }

        /// <summary>
        /// Runs before adding photos: when _cleanPhotos is set, the copy's stored photos are
        /// deleted and its MediaItems list is replaced with an empty one.
        /// </summary>
        private async Task CheckCleanEst()
        {
            if (_cleanPhotos)
            {
                await HistoryHelpers.DeleteEstPhotos(_curEst);
                _curEst.MediaItems = new List<MediaItem>();
                _cleanPhotos = false;
            }
        }
    }
}
