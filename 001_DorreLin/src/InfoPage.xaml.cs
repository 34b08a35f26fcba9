/*
 * Sets up an info page that stays inside the iOS safe area, shows a formatted version string, and
 * opens a privacy link from its tap handler.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace DorreLin
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class InfoPage : ContentPage
    {
        public InfoPage()
        {
            InitializeComponent ();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            // Must run after InitializeComponent, which assigns versionLabel; the number comes
            // from the IHelpers implementation registered with DependencyService.
            versionLabel.Text = string.Format(DorreLin.Resources.StringResources.DorreLin_InfoPage_Version, DependencyService.Get<IHelpers>().GetVersionNumber());
        }

        private void OnPrivacyTapped(object sender, EventArgs args)
        {
            Device.OpenUri(new System.Uri(DorreLin.Resources.StringResources.DorreLin_InfoPage_PrivacyLink));
        }
    }
}
