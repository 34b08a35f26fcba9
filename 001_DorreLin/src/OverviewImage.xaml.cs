/*
 * A content view that combines an image, a name label and a frame, with setter-only properties
 * that pass values straight to those child controls. Init measures the image and the whole view at
 * unlimited size. It reports the image's aspect ratio and the extra width and height the rest of
 * the view adds around it, then switches both from centered to fill layout.
 */
using System;
using System.IO;
using Xamarin.Forms;

namespace DorreLin
{
	public partial class OverviewImage : ContentView
	{
		public OverviewImage()
		{
			InitializeComponent();
		}

		// Returnvalue: false, if not initialized properly (No image). True otherwise.
		public bool Init(out double overviewImageAspect, out double overviewImageWidthConst, out double overviewImageHeightConst)
		{
			this.HorizontalOptions = LayoutOptions.Center;
			this.VerticalOptions = LayoutOptions.Center;
			this.image.HorizontalOptions = LayoutOptions.Center;
			this.image.VerticalOptions = LayoutOptions.Center;

			SizeRequest sizeRequest = image.Measure(Double.PositiveInfinity, Double.PositiveInfinity);
			// A zero measured width is read as no image; the outputs are zeroed and the view keeps
			// its centered options.
			if (sizeRequest.Request.Width == 0)
			{
				overviewImageAspect = 0;
				overviewImageWidthConst = 0;
				overviewImageHeightConst = 0;
				return false;
			}

			SizeRequest sizeRequestComplete = Measure(Double.PositiveInfinity, Double.PositiveInfinity);

			// Example: an image measuring 200x100 inside a view measuring 220x140 gives aspect 2,
			// width constant 20 and height constant 40.
			overviewImageAspect = sizeRequest.Request.Width / sizeRequest.Request.Height;
			overviewImageWidthConst = sizeRequestComplete.Request.Width - sizeRequest.Request.Width;
			overviewImageHeightConst = sizeRequestComplete.Request.Height - sizeRequest.Request.Height;

			this.HorizontalOptions = LayoutOptions.Fill;
			this.VerticalOptions = LayoutOptions.Fill;
			this.image.HorizontalOptions = LayoutOptions.Fill;
			this.image.VerticalOptions = LayoutOptions.Fill;

			return true;
		}

		public string ImageBindingPath
		{
			set
			{
				Binding imageBinding = new Binding();
				imageBinding.Path = value;
				image.SetBinding(Image.SourceProperty, imageBinding);
			}
		}

		public double ImageWidth
		{
			set
			{
				this.image.WidthRequest = value;
			}
		}

		public double ImageHeight
		{
			set
			{
				this.image.HeightRequest = value;
			}
		}

		public string Text
		{
			set
			{
				this.name.Text = value;
			}
		}

		public Color FrameColor
		{
			set
			{
				this.frame.BackgroundColor = value;
			}
		}

		public Byte[] ImageByteSource
		{
			set
			{
				// The factory wraps the same array in a new MemoryStream each time the source is
				// opened.
				image.Source = ImageSource.FromStream(() => {
					return new MemoryStream(value);
				});
			}
		}

		// Workaround to forward the TapGesture to the frame and the label.
		public void AddGestureRecognizer (TapGestureRecognizer tapGesture)
		{
			// The same recognizer instance goes on both the frame and the label, so a tap on
			// either one fires it.
			this.frame.GestureRecognizers.Add (tapGesture);
			this.name.GestureRecognizers.Add (tapGesture);
		}

		public string FrameStyleId {
			set {
				this.frame.StyleId = value;
				this.name.StyleId = value;
			}
		}
	}
}
