/*
 * A list cell with a switch, a label and an optional info text, all exposed as bindable
 * properties. Value binds two-way by default, so flipping the switch writes back to the bound
 * source.
 */
using Xamarin.Forms;

namespace DorreLin
{
    public partial class CustomSwitchCell : ViewCell
    {
        #region "Properties"
        public static readonly BindableProperty LabelProperty = BindableProperty.Create("Label", typeof(string), typeof(EntryCell), null);
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public static readonly BindableProperty InfoProperty = BindableProperty.Create("Info", typeof(string), typeof(EntryCell), null);
        public string Info
        {
            get { return (string)GetValue(InfoProperty); }
            set
            {
                /* if it is filled give it the chance to be visible */
                if (!string.IsNullOrWhiteSpace(value)) labelInfo.IsVisible = true;
                // A blank value leaves the label's visibility as it was and does not hide it.
                SetValue(InfoProperty, value);
            }
        }

        public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(bool), typeof(EntryCell), false, BindingMode.TwoWay);
        public bool Value
        {
            get { return (bool)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        #endregion

        public CustomSwitchCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only id 1 maps to a resource string. Any other id leaves the info text empty, but the
        /// label is still shown.
        /// </summary>
        public CustomSwitchCell(int id_infostring) /* ctor with info text parameter */
        {
            string aInformationString = "";
            if (id_infostring == 1) aInformationString = DorreLin.Resources.StringResources.DorreLin_Settings_InfoFirebase;
            // SetValue is used instead of the Info setter because the setter touches labelInfo,
            // which exists only after InitializeComponent runs.
            SetValue(CustomSwitchCell.InfoProperty, aInformationString);

            InitializeComponent();
            /* Because it is filled give it the chance to be visible */
            labelInfo.IsVisible = true;
        }
    }
}
