// Stand-in for FFImageLoading.Svg.Forms (an SVG image view drawn by a platform renderer): the app's XAML
// sets the same attributes on it as on CachedImage (Source as a resource:// URI, sizes, Aspect). Nothing is drawn.
using FFImageLoading.Forms;

namespace FFImageLoading.Svg.Forms
{
    /// <summary>
    /// An image view whose Source is an SVG document.
    /// </summary>
    public class SvgCachedImage : CachedImage
    {
    }
}
