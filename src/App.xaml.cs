using System.Windows;

namespace Get_Flickr
{
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application
    {
    }
}
