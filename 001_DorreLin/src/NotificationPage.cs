/*
 * Shows the view model's notifications as a bindable stack of cards inside a scroll view, with an
 * empty-list label and a delete-all button below. On appearing it binds the stack to the view
 * model's current collection, follows its changes to show or hide the empty label, and zeroes the
 * badge both in the model and on the platform. On disappearing it stops following the collection
 * and saves the model.
 */
using System;
using System.Globalization;
using DorreLin.Resources;
using Xamarin.Forms;

namespace DorreLin
{
    /// <summary>
    /// The received push notifications, newest first, with delete for one or all. Opening it
    /// clears the badge.
    /// </summary>
    public class NotificationPage : ContentPage
    {
        readonly NotificationViewModel notificationViewModel = ((App)Application.Current).AppData.NotificationViewModel;
        readonly Label emptyLabel = new Label { Text = StringResources.DorreLin_NotificationPage_Empty, HorizontalOptions = LayoutOptions.Center };
        /// <summary>
        /// Filled by BindableLayout from the items source, one ItemView per notification.
        /// </summary>
        readonly StackLayout list = new StackLayout { Spacing = 1 };

        public NotificationPage()
        {
            Title = StringResources.DorreLin_NotificationPage_Title;
            BackgroundColor = (Color)Application.Current.Resources["darkPrimaryBGColor"];

            // Each created item gets its Notification as BindingContext, which the bindings and
            // the delete button rely on.
            BindableLayout.SetItemTemplate(list, new DataTemplate(ItemView));

            var deleteAll = new Button
            {
                Text = StringResources.DorreLin_NotificationPage_Delete,
                BackgroundColor = (Color)Application.Current.Resources["secondaryAccentColor"],
                TextColor = (Color)Application.Current.Resources["lightPrimaryText"]
            };
            deleteAll.Clicked += OnDeleteAllClicked;

            Content = new StackLayout
            {
                Padding = new Thickness(5),
                Children = { new ScrollView { Content = list, VerticalOptions = LayoutOptions.FillAndExpand }, emptyLabel, deleteAll }
            };
        }

        View ItemView()
        {
            var title = new Label { FontAttributes = FontAttributes.Bold };
            title.SetBinding(Label.TextProperty, "Title");
            var message = new Label { LineBreakMode = LineBreakMode.WordWrap };
            message.SetBinding(Label.TextProperty, "Message");
            var date = new Label { Style = (Style)Application.Current.Resources["labelSmallFont"] };
            // The stored date string goes through the converter, which renders it in the device's
            // local format.
            date.SetBinding(Label.TextProperty, new Binding("Date", converter: new DeviceDateTimeConverter()));
            var delete = new Button { Text = StringResources.DorreLin_Item_Delete, HorizontalOptions = LayoutOptions.End };
            // The button's BindingContext is the item's Notification; removing it from the
            // collection drops its card and, through CollectionChanged, updates the empty label.
            delete.Clicked += (sender, e) => notificationViewModel.NotificationItems.Remove((Notification)((Button)sender).BindingContext);

            return new StackLayout
            {
                BackgroundColor = (Color)Application.Current.Resources["darkSecondaryBGColor"],
                Padding = new Thickness(10, 5),
                Children = { title, message, date, delete }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set here rather than once in the constructor, so a collection swapped in by the view
            // model's RestoreState is picked up.
            BindableLayout.SetItemsSource(list, notificationViewModel.NotificationItems);
            notificationViewModel.NotificationItems.CollectionChanged += OnItemsChanged;
            // Called once by hand so that the empty label matches the list before any change
            // arrives; the handler ignores its arguments.
            OnItemsChanged(null, null);

            notificationViewModel.BadgeCount = 0;
            DependencyService.Get<IFirebase>().ResetBadge();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            notificationViewModel.NotificationItems.CollectionChanged -= OnItemsChanged;
            // Persists the edited list and the zeroed badge.
            notificationViewModel.SaveState();
        }

        void OnItemsChanged(object sender, EventArgs e)
        {
            emptyLabel.IsVisible = notificationViewModel.NotificationItems.Count == 0;
        }

        async void OnDeleteAllClicked(object sender, EventArgs e)
        {
            // An empty list skips the confirmation dialog.
            if (notificationViewModel.NotificationItems.Count == 0)
                return;
            if (await DisplayAlert(StringResources.DorreLin_Message_DeleteNotifications_Title, StringResources.DorreLin_Message_DeleteNotifications_Text, StringResources.DorreLin_Message_Yes, StringResources.DorreLin_Message_No))
                notificationViewModel.NotificationItems.Clear();
        }

        /// <summary>
        /// Shows a stored round-trip date in the device's date and time format.
        /// </summary>
        class DeviceDateTimeConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Parsed with RoundtripKind so a UTC round-trip string keeps its kind and
                // ToLocalTime converts it; text that won't parse is shown as stored.
                if (!DateTime.TryParse(value as string, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime date))
                    return value;
                return DependencyService.Get<IHelpers>().ConvertToDeviceDateTimeFormat(date.ToLocalTime());
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Used for one-way display only.
                throw new NotSupportedException();
            }
        }
    }
}
