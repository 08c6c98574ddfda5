/*
 * Shows a text input for one metadata field, set up from its template. Barcode fields show a side
 * button that runs an action set by the owner of the control, owner fields start with the saved
 * creator name, and notes fields become a taller multi-line box. Every edit is passed through the
 * template's capitalisation and written back with the caret kept in place. For the plain barcode
 * kind, the first focus also runs the side action once without a click.
 */
using System;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml;
using IxteRex.Types;
using IxteRex.Helpers;

namespace IxteRex.UI
{
    public sealed partial class EstimateControl : UserControl
    {

        public string Text
        {
            get
            {
                return this.textBox.Text;
            }
            set
            {
                this.textBox.Text = value;
            }
        }
        public const string FREE_TEXT_CONST = "Free Text";
        public MetaTemplate MetaField = new MetaTemplate();
        /// <summary>
        /// Defaults to a no-op so the button and focus handlers can call it before any action is
        /// assigned.
        /// </summary>
        public Action SideBtnAction = () => { };
        private bool _BarcodeField = false;
        private bool _RunByClick = false;

        public EstimateControl(MetaTemplate metaField)
        {
            InitializeComponent();
            this.textBox.PlaceholderText = metaField.description;
            // The template's length becomes a hard input limit, 20 characters unless the template
            // sets another.
            this.textBox.MaxLength = metaField.length;
            MetaField = metaField;
            SetTypeDifferences();
        }
       
        private void SetTypeDifferences()
        {
            if (this.MetaField.inputType.Equals(MetaInputType.BARCODE) || this.MetaField.inputType.Equals(MetaInputType.BARCODE_REGN))
            {
                // Only the plain barcode kind runs the action on first focus; the regn kind waits
                // for the button.
                _RunByClick = this.MetaField.inputType.Equals(MetaInputType.BARCODE);
                _BarcodeField = true;
                this.sideBtn.Visibility = Visibility.Visible;
                this.textBox.TextWrapping = TextWrapping.Wrap;
            }
            else if (this.MetaField.inputType.Equals(MetaInputType.OWNER))
            {
                this.textBox.Text = AppSettings.CreatedBy;
            }
            else if (this.MetaField.inputType.Equals(MetaInputType.NOTES))
            {
                this.textBox.AcceptsReturn = true;
                this.textBox.TextWrapping = TextWrapping.Wrap;
                this.textBoxGrid.Height = 80;
                ScrollViewer.SetVerticalScrollBarVisibility(this.textBox, ScrollBarVisibility.Auto);
            }
        }

        private void sideBtn_Click(object sender, RoutedEventArgs e)
        {
            // The button is visible only for barcode fields, and this check keeps the action from
            // running for any other kind.
            if (_BarcodeField)
            {
                SideBtnAction();
            }
           
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var capped = MetaField.ApplyCapStyle(this.textBox.Text);
            if (capped != this.textBox.Text)
            {
                // Setting Text moves the caret, so its position is saved and restored; capping
                // again yields the same text, so a further change event writes nothing.
                var caret = this.textBox.SelectionStart;
                this.textBox.Text = capped;
                this.textBox.SelectionStart = caret;
            }
        }

        private void textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (_RunByClick && _BarcodeField)
            {
                // Cleared before the call so the automatic action runs on the first focus only,
                // and later runs need the button.
                _RunByClick = false;
                SideBtnAction();
            }
        }
    }
}
