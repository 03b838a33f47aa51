// Stand-in for the MahApps.Metro package, which the NuGet registry here does not serve.
// It holds only what Get_Flickr uses: a plain Window under the package's own XAML namespace.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
