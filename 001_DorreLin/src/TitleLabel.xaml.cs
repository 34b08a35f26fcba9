/*
 * Content view whose write-only properties forward text and a named font size to its inner label.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorreLin
{
	public partial class TitleLabel : ContentView
	{
		public TitleLabel()
		{
			InitializeComponent();
		}

		public string Text
		{
			set
			{
				label.Text = value;
			}
		}
		public NamedSize TextFontSize
		{
			set
			{
				// Resolves the named size to a numeric size for a Label.
				label.FontSize = Device.GetNamedSize(value, typeof(Label));
			}
		}
	}
}
