/*
 * A horizontal row for entering a server address, where a two-item picker switches between an IP
 * entry and a DNS entry, followed by a numeric port entry. The picker and the UseDNS property keep
 * each other in step: a pick sets UseDNS, and a UseDNS change, from code or a bound model,
 * reselects the picker and swaps which address entry is visible. The binding-path setters attach
 * each entry to a path of the binding context.
 */
using System.Collections.Generic;
using DorreLin.Resources;
using Xamarin.Forms;

namespace DorreLin
{
    /// <summary>
    /// The port entry of IPEntry; its Completed connects.
    /// </summary>
    public class CustomEntry : Entry
    {
    }

    /// <summary>
    /// Server address entry: an icon, a picker for IP address or DNS name, the address entry for
    /// the picked kind and the port entry, each bound two-way to a path of the binding context.
    /// </summary>
    public class IPEntry : ContentView
    {
        /// <summary>
        /// Two-way, so a pick made in the picker flows back to the bound model's flag.
        /// </summary>
        public static readonly BindableProperty UseDNSProperty = BindableProperty.Create(
            "UseDNS", typeof(bool), typeof(IPEntry), false, BindingMode.TwoWay, propertyChanged: OnUseDNSChanged);

        readonly Image icon = new Image { WidthRequest = 32, HeightRequest = 32, VerticalOptions = LayoutOptions.Center };
        readonly CustomPicker picker = new CustomPicker { WidthRequest = 70, Title = StringResources.DorreLin_IPEntry_PickerTitle };
        readonly Entry entryIP = new Entry { Keyboard = Keyboard.Url, HorizontalOptions = LayoutOptions.FillAndExpand };
        /// <summary>
        /// Hidden at start to match UseDNS's default of false, since the change callback runs only
        /// when the value changes.
        /// </summary>
        readonly Entry entryDNS = new Entry { Keyboard = Keyboard.Url, HorizontalOptions = LayoutOptions.FillAndExpand, IsVisible = false };
        readonly CustomEntry entryPort = new CustomEntry { Keyboard = Keyboard.Numeric, WidthRequest = 80, Placeholder = "Port" };

        public IPEntry()
        {
            // Item order fixes the meaning of the index: 0 is IP address, 1 is DNS name.
            picker.ItemsSource = new List<string> { StringResources.DorreLin_IPEntry_PickerIP, StringResources.DorreLin_IPEntry_PickerDNS };
            picker.SelectedIndex = 0;
            // OnUseDNSChanged then writes the same index back to the picker, which changes
            // nothing, so no loop follows.
            picker.SelectedIndexChanged += (sender, e) => UseDNS = picker.SelectedIndex == 1;

            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Children = { icon, picker, entryIP, entryDNS, entryPort }
            };
        }

        public bool UseDNS
        {
            get { return (bool)GetValue(UseDNSProperty); }
            set { SetValue(UseDNSProperty, value); }
        }

        static void OnUseDNSChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ipEntry = (IPEntry)bindable;
            bool useDNS = (bool)newValue;
            ipEntry.picker.SelectedIndex = useDNS ? 1 : 0;
            ipEntry.entryIP.IsVisible = !useDNS;
            ipEntry.entryDNS.IsVisible = useDNS;
        }

        public string ImagePath
        {
            set
            {
                // Loads the icon as an embedded resource of this assembly, so the value is a
                // resource name, not a file path.
                icon.Source = ImageSource.FromResource(value, typeof(IPEntry).Assembly);
                picker.Image = value;
            }
        }

        public string Placeholder
        {
            set { entryIP.Placeholder = value; }
        }

        public string PlaceholderDNS
        {
            set { entryDNS.Placeholder = value; }
        }

        public string TextBindingPath
        {
            // Each path setter binds when it is assigned; the path is resolved against the
            // BindingContext the entries inherit from this view.
            set { entryIP.SetBinding(Entry.TextProperty, new Binding(value, BindingMode.TwoWay)); }
        }

        public string PortBindingPath
        {
            set { entryPort.SetBinding(Entry.TextProperty, new Binding(value, BindingMode.TwoWay)); }
        }

        public string DNSBindingPath
        {
            set { entryDNS.SetBinding(Entry.TextProperty, new Binding(value, BindingMode.TwoWay)); }
        }

        public string UseDNSBindingPath
        {
            set { SetBinding(UseDNSProperty, new Binding(value, BindingMode.TwoWay)); }
        }

        /// <summary>
        /// The last entry of the row, the port.
        /// </summary>
        public Entry GetLastEntry()
        {
            return entryPort;
        }
    }
}
