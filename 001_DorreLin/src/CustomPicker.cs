/*
 * Extends Picker with a bindable Image string, empty by default, so it can be set in XAML or
 * bound.
 */
using Xamarin.Forms;

namespace DorreLin {
	public class CustomPicker: Picker
	{
        public static readonly BindableProperty ImageProperty =
			BindableProperty.Create(nameof(Image), typeof(string), typeof(CustomPicker), string.Empty);

		public string Image
		{
			get { return (string)GetValue(ImageProperty); }
			set { SetValue(ImageProperty, value); }
		}
	}
}
