// Stand-in for SharpVectors' SvgViewbox (not served by the registry): a plain, empty Viewbox under
// the same XAML namespace. It renders no SVG.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://sharpvectors.codeplex.com/svgc/", "SharpVectors.Converters")]

namespace SharpVectors.Converters
{
    public class SvgViewbox : Viewbox
    {
    }
}
