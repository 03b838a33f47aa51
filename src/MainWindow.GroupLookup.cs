/*
 * Resolves a Flickr group link to its group id through the flickr.urls.lookupGroup REST method,
 * returning the outcome as one "stat|value" string.
 */
using MahApps.Metro.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;

namespace Get_Flickr
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        private string checkGroup(string link)
        {
            // The link is escaped so its own query characters stay inside the url parameter;
            // nojsoncallback=1 requests bare JSON.
            dynamic data = json_decode(curl("https://www.flickr.com/services/rest/?method=flickr.urls.lookupGroup&format=json&api_key=YOUR_FLICKR_API_KEY&nojsoncallback=1&url=" + System.Uri.EscapeDataString(link)));
            // Success yields "ok|" plus the group id, otherwise the stat and Flickr's error
            // message, e.g. "fail|" plus the message text.
            return (data["stat"] == "ok") ? data["stat"] + "|" + data["group"]["id"] : data["stat"] + "|" + data["message"];
        }
    }
}
