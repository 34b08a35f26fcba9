/*
 * Wraps a label inside a frame declared in the XAML, and forwards text, color, font, alignment and
 * tap settings to those two inner views.
 */
using Xamarin.Forms;

namespace DorreLin
{
	public partial class StatusLabel : ContentView
	{
		public StatusLabel()
		{
			// Creates label and frame, so every property here only works after this call.
			InitializeComponent();
		}

		public string Text
		{
			set { label.Text = value; }
			get { return label.Text; }
		}

		public Color FrameColor
		{
			set { frame.BackgroundColor = value; }
		}

		public void SetLabelText(string newText)
		{
			label.Text = newText;
		}

		public void SetFrameColor(Color color)
		{
			frame.BackgroundColor = color;
		}

		public FontAttributes LabelFontAttributes
		{
			set { label.FontAttributes = value; }
		}

		public TextAlignment LabelHorizontalTextAlignment
		{
			set { label.HorizontalTextAlignment = value; }
		}

		public TextAlignment LabelVerticalTextAlignment
		{
			set { label.VerticalTextAlignment = value; }
		}

		public TapGestureRecognizer TapGestureRecognizer
		{
			// Each assignment adds another recognizer without removing earlier ones, so setting it
			// twice makes a tap run both.
			set { frame.GestureRecognizers.Add(value); }
		}
	}
}
