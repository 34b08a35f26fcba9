/*
 * Builds a settings table whose cells bind to the login's SettingsViewModel through the page's
 * BindingContext. The push switch is the exception: it binds to the NotificationViewModel. The
 * transmission section uses PickerCell to pair a label with a picker whose selected item is
 * two-way bound to a string property, so the view model gets strings such as "30 %" or "5 Hz" from
 * the fixed lists. The debug-logging switch is not bound: its handler writes the setting and then
 * sets the switch back to what was stored. The whole app state is saved in OnDisappearing and
 * nowhere else on this page.
 */
using System.Collections.Generic;
using DorreLin.Resources;
using Xamarin.Forms;

namespace DorreLin
{
    /// <summary>
    /// The app's settings: compression rates and frame rate of the transmission, push
    /// notifications, debug logging, app ID and name. Saved when the page closes.
    /// </summary>
    public class SettingsPage : ContentPage
    {
        /// <summary>
        /// The pickers show these display strings directly, so a bound string property has to equal
        /// one of them exactly for that item to appear selected.
        /// </summary>
        static readonly List<string> CompressionRates = new List<string> { "10 %", "20 %", "30 %", "40 %", "50 %", "60 %", "70 %", "80 %", "90 %", "100 %" };
        static readonly List<string> FrameRates = new List<string> { "1 Hz", "2 Hz", "5 Hz", "10 Hz", "25 Hz" };

        /// <summary>
        /// Read when the page is constructed, so the page can only be built once
        /// Application.Current is the App and its AppData is in place.
        /// </summary>
        readonly AppData appData = ((App)Application.Current).AppData;

        public SettingsPage()
        {
            SettingsViewModel settings = appData.LoginViewModel.SettingsViewModel;

            Title = StringResources.DorreLin_Settings_Title;
            BackgroundColor = (Color)Application.Current.Resources["darkPrimaryBGColor"];
            // Cells without their own context inherit this one through the TableView, which is why
            // the picker, app ID and app name paths resolve against SettingsViewModel.
            BindingContext = settings;

            // Setting BindingContext on the cell overrides the inherited one, so
            // "SubscribeToPushNotifications" resolves against NotificationViewModel.
            var pushCell = new CustomSwitchCell(1)
            {
                Label = StringResources.DorreLin_Settings_Firebase,
                BindingContext = appData.NotificationViewModel
            };
            pushCell.SetBinding(CustomSwitchCell.ValueProperty, new Binding("SubscribeToPushNotifications", BindingMode.TwoWay));

            // The string resources have no name for this switch.
            var loggingCell = new SwitchCell { Text = "Debug logging", On = settings.DoDebugLogging };
            // Writing loggingCell.On inside the handler raises OnChanged again only if the value
            // changed. For example, switching on with the permission refused stores false and sets
            // On to false. The second call then short-circuits on e.Value being false, so the
            // permission is not asked again.
            loggingCell.OnChanged += (sender, e) =>
            {
                // Logging needs the platform's permission; a refusal leaves it off.
                settings.DoDebugLogging = e.Value && DependencyService.Get<IHelpers>().Logging_GetPermission();
                loggingCell.On = settings.DoDebugLogging;
            };

            var appIDCell = new TextCell { Text = StringResources.DorreLin_Settings_AppID };
            // The app ID is shown read-only as detail text, while the app name below is edited
            // through a two-way entry.
            appIDCell.SetBinding(TextCell.DetailProperty, "AppIDString");
            var appNameCell = new EntryCell { Label = StringResources.DorreLin_Settings_AppName, Placeholder = StringResources.DorreLin_Settings_AppName_Placeholder };
            appNameCell.SetBinding(EntryCell.TextProperty, new Binding("AppName", BindingMode.TwoWay));

            Content = new TableView
            {
                Intent = TableIntent.Settings,
                HasUnevenRows = true,
                Root = new TableRoot
                {
                    new TableSection(StringResources.DorreLin_Settings_Section_Transmission)
                    {
                        PickerCell(StringResources.DorreLin_Settings_CompressionRateImage, CompressionRates, "CompressionRateImageString"),
                        PickerCell(StringResources.DorreLin_Settings_CompressionRateMap, CompressionRates, "CompressionRateMapString"),
                        PickerCell(StringResources.DorreLin_Settings_CompressionRatePanorama, CompressionRates, "CompressionRatePanoramaString"),
                        PickerCell(StringResources.DorreLin_Settings_Bildfrequenz, FrameRates, "BildfrequenzString"),
                    },
                    new TableSection(StringResources.DorreLin_Settings_Firebase)
                    {
                        pushCell,
                        loggingCell,
                    },
                    new TableSection(StringResources.DorreLin_Settings_AppName)
                    {
                        appIDCell,
                        appNameCell,
                    },
                }
            };
        }

        /// <summary>
        /// Each call makes a new Picker, but all three compression pickers share the same static
        /// list instance as ItemsSource.
        /// </summary>
        static ViewCell PickerCell(string title, List<string> items, string path)
        {
            var picker = new Picker { Title = title, ItemsSource = items, HorizontalOptions = LayoutOptions.EndAndExpand, WidthRequest = 100 };
            picker.SetBinding(Picker.SelectedItemProperty, new Binding(path, BindingMode.TwoWay));
            return new ViewCell
            {
                View = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(16, 4, 10, 4),
                    Children = { new Label { Text = title, VerticalOptions = LayoutOptions.Center }, picker }
                }
            };
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Runs every time the page leaves the screen, including when another page is pushed
            // over it, not only when it is closed.
            appData.SaveState();
        }
    }
}
