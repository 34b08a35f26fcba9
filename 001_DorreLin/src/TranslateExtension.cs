using System;
using DorreLin.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorreLin
{
    /// <summary>
    /// {local:Translate Text=Name} gives the StringResources string of that name in the
    /// resources' culture.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";
            return StringResources.ResourceManager.GetString(Text, StringResources.Culture) ?? Text;
        }
    }

    /// <summary>
    /// {local:ImageResource Source=DorreLin.Resources.Name.png} gives the image embedded in this
    /// assembly under that id.
    /// </summary>
    [ContentProperty("Source")]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
                return null;
            return ImageSource.FromResource(Source, typeof(ImageResourceExtension).Assembly);
        }
    }
}
