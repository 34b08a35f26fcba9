/*
 * Shows an icon with a count badge. Setting BadgeCount, whether by binding or directly, calls
 * OnBadgeCountChanged, and UpdateBadge shows the circle and the number only for counts above zero.
 */
using System;

using Xamarin.Forms;

namespace DorreLin
{
	public partial class BadgeIcon : ContentView
	{
		public static readonly BindableProperty BadgeCountProperty =
			BindableProperty.Create("BadgeCount", typeof(int), typeof(BadgeIcon), 0, BindingMode.TwoWay, propertyChanged: OnBadgeCountChanged);
		public int BadgeCount
		{
			get { return (int)GetValue(BadgeCountProperty); }
			set { SetValue(BadgeCountProperty, value); }
		}

		public Color BadgeColor { set{badgeCircle.BackgroundColor = value;}}
		public string ImagePath { set{icon.Source = ImageSource.FromResource(value);}}
		/// <summary>
		/// Sizes the badge circle to half the icon and the number's font to a third of it, rounded
		/// down: a value of 40 gives a circle of 20 and a font size of 13.
		/// </summary>
		public double SetHeightRequest
		{
			set
			{
				grid.HeightRequest = value;
				icon.HeightRequest = value;
				badgeCircle.HeightRequest = value / 2;
				badgeLabel.FontSize = Math.Floor(value / 3);
			}
		}
		public double SetWidthRequest
		{
			set
			{
				grid.WidthRequest = value;
				icon.WidthRequest = value;
				badgeCircle.WidthRequest = value / 2;
			}
		}

		public BadgeIcon()
		{
			InitializeComponent();
		}

		static void OnBadgeCountChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var badge = (BadgeIcon)bindable;
			badge.UpdateBadge((int)newValue);
		}

   		void UpdateBadge(int value)
		{
    		// Check if the badge should be visible
    		if (value > 0) {
       			badgeLabel.Text = value.ToString();
       			badgeCircle.IsVisible = true;
       			badgeLabel.IsVisible = true;
    		}
    		// No Badge, no label, no circle
    		else {
       			// The old Text stays, but it is always replaced before the badge shows again.
       			badgeCircle.IsVisible = false;
       			badgeLabel.IsVisible = false;
			}
		}
	}
}
