/*
 * Shows one numbered stage with a mark and colours for its state. The constructor sets the
 * description and starts in IN_ORDER. SetState picks a mark and two colours, and Show applies
 * them.
 */
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using IxteRex.Helpers;

namespace RalvoTo.UI
{
    /// <summary>
    /// One photo stage of OrderedPhotosPage: its short description and whether it is still to come,
    /// being photographed or done.
    /// </summary>
    public sealed partial class OrderControl : UserControl
    {
        public enum OrderState { IN_ORDER, IN_PROGRESS, DONE }

        public int orderNumber;

        public OrderControl(string shortDesc, int orderNumber)
        {
            this.InitializeComponent();
            this.orderNumber = orderNumber;
            descText.Text = shortDesc;
            // Because this goes through SetState, a new control already shows the IN_ORDER look,
            // with an empty mark.
            SetState(OrderState.IN_ORDER);
        }

        public void SetState(OrderState state)
        {
            switch (state)
            {
                case OrderState.IN_PROGRESS:
                    Show("▶", "#FF1E90FF", "#FF000000");
                    break;
                case OrderState.DONE:
                    Show("✓", "#FF2E8B57", "#FF2E8B57");
                    break;
                // Any value other than IN_PROGRESS or DONE, IN_ORDER included, gets the empty
                // mark, which also clears a mark left by an earlier state.
                default:
                    Show("", "#FFCDCACA", "#FF808080");
                    break;
            }
        }

        private void Show(string mark, string borderColor, string textColor)
        {
            stateText.Text = mark;
            stateBorder.BorderBrush = new SolidColorBrush(HelpMethods.ConvertStringToColor(borderColor));
            var foreground = new SolidColorBrush(HelpMethods.ConvertStringToColor(textColor));
            stateText.Foreground = foreground;
            // The description and the mark share one brush, so they always have the same colour.
            descText.Foreground = foreground;
        }
    }
}
