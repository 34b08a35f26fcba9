using System.Threading.Tasks;
using Xamarin.Forms;

namespace DorreLin
{
    /// <summary>
    /// One mark per swipe view, the current one lit; shown on a change, then faded out.
    /// </summary>
    public class SwipeBar : ContentView
    {
        const int ShowMilliseconds = 2000;
        const uint FadeMilliseconds = 500;

        readonly StackLayout stack = new StackLayout { Spacing = 6, VerticalOptions = LayoutOptions.Center, Padding = new Thickness(4) };
        int showCount;

        public SwipeBar()
        {
            Content = stack;
            InputTransparent = true;
            Opacity = 0;
        }

        public void Init(int count)
        {
            stack.Children.Clear();
            for (int i = 0; i < count; i++)
                stack.Children.Add(new BoxView { WidthRequest = 8, HeightRequest = 8, CornerRadius = 4 });
            MoveToPosition(0);
        }

        public void MoveToPosition(int index)
        {
            for (int i = 0; i < stack.Children.Count; i++)
                ((BoxView)stack.Children[i]).Color = (Color)Application.Current.Resources[i == index ? "secondaryAccentColorLight" : "lightDisabledText"];
            Show();
        }

        public async void Show()
        {
            int shown = ++showCount;
            this.AbortAnimation("FadeTo");
            Opacity = 1;
            await Task.Delay(ShowMilliseconds);
            // A later Show keeps the bar up for its own full time.
            if (shown == showCount)
                await this.FadeTo(0, FadeMilliseconds);
        }
    }
}
