using System.IO;
using Xamarin.Forms;

namespace DorreLin
{
    /// <summary>
    /// The map image of the whole system, fetched by the app connection.
    /// </summary>
    public class SystemData
    {
        const string placeholder_imagepath = "DorreLin.Resources.no_image.png";

        public byte[] MapBuffer;

        public bool MapDataValid { get; set; }

        public ImageSource MapSourceProperty
        {
            get
            {
                // Same rules as LineData's images: null when valid without a buffer, the
                // placeholder when invalid.
                if (MapDataValid)
                {
                    if (MapBuffer != null)
                        return ImageSource.FromStream(() => new MemoryStream(MapBuffer));
                    else
                        return null;
                }
                else
                {
                    return ImageSource.FromResource(placeholder_imagepath);
                }
            }
        }
    }
}
