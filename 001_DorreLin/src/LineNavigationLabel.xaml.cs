/*
 * A composite view with three XAML-declared labels; the write-only properties set text directly or
 * bind it by path, and the labels exist only after the constructor's InitializeComponent runs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorreLin
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LineNavigationLabel : ContentView
	{
		public string Text1
		{
			set { label1.Text = value; }
		}
		public string Text2
		{
			set { label2.Text = value; }
		}

        public string Text2BindingPath
        {
            set
            {
                // With only a Path set, the binding resolves against this view's BindingContext,
                // so it replaces any value given through Text2.
                Binding b = new Binding();
                b.Path = value;
                label2.SetBinding(Label.TextProperty, b);
            }
        }
        public string Text3BindingPath
        {
            set
            {
                Binding b = new Binding();
                b.Path = value;
                label3.SetBinding(Label.TextProperty, b);
            }
        }

        public void SetText2Visible(bool vis)
        {
            label2.IsVisible = vis;
        }

        /// <summary>
        /// Visibility is independent of the binding.
        /// </summary>
        public void SetText3Visible(bool vis)
        {
            label3.IsVisible = vis;
        }

        public LineNavigationLabel()
        {
            InitializeComponent();
        }
    }
}
