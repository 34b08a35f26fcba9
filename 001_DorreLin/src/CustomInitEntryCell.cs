/*
 * A table cell with a fixed-width label beside a stretching entry, with each bindable property
 * pushed into the inner views by its change callback. Typing flows back through the two-way Text
 * property, so bindings see what the entry holds.
 */
using Xamarin.Forms;

namespace DorreLin
{
    /// <summary>
    /// A labelled entry in a table; InputTransparent makes the entry read-only.
    /// </summary>
    public class CustomInitEntryCell : ViewCell
    {
        /// <summary>
        /// The change callbacks copy each new value into the inner label or entry; BindableObject
        /// calls them only when the stored value actually differs.
        /// </summary>
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(
            "Label", typeof(string), typeof(CustomInitEntryCell), null, propertyChanged: (b, o, n) => ((CustomInitEntryCell)b).label.Text = (string)n);
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            "Text", typeof(string), typeof(CustomInitEntryCell), null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((CustomInitEntryCell)b).entry.Text = (string)n);
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(
            "Placeholder", typeof(string), typeof(CustomInitEntryCell), null, propertyChanged: (b, o, n) => ((CustomInitEntryCell)b).entry.Placeholder = (string)n);
        /// <summary>
        /// Maps to the entry's IsReadOnly rather than blocking touches, so the text still shows but
        /// can't be edited.
        /// </summary>
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(
            "InputTransparent", typeof(bool), typeof(CustomInitEntryCell), false, propertyChanged: (b, o, n) => ((CustomInitEntryCell)b).entry.IsReadOnly = (bool)n);

        readonly Label label = new Label { VerticalOptions = LayoutOptions.Center, WidthRequest = 120 };
        readonly Entry entry = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand };

        public CustomInitEntryCell()
        {
            // Feeds typing into Text, whose callback writes the same string back into the entry;
            // the round trip ends there because an equal value raises no further change.
            entry.TextChanged += (sender, e) => Text = e.NewTextValue;
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(16, 4, 10, 4),
                Children = { label, entry }
            };
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        public bool InputTransparent
        {
            get { return (bool)GetValue(InputTransparentProperty); }
            set { SetValue(InputTransparentProperty, value); }
        }
    }
}
