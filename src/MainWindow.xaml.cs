/*
 * Resolves a Flickr profile link to its user ID through the flickr.urls.lookupUser REST method,
 * and returns the status and the value joined by a pipe.
 */
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Get_Flickr
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow : MetroWindow
    {
        const string api = "https://www.flickr.com/services/rest/?format=json&api_key=YOUR_API_KEY&nojsoncallback=1";
        string mode = "", url = "";
        bool download = false;
        BackgroundWorker getlink, dow, spec;
        int err = 0;
        string[] files;

        int error;

        public MainWindow()
        {
            InitializeComponent();
        }

        private string checkUser(string link)
        {
            // EscapeDataString keeps characters such as ':' and '/' from the link inside the
            // single url query parameter.
            dynamic data = json_decode(curl("https://www.flickr.com/services/rest/?method=flickr.urls.lookupUser&format=json&api_key=YOUR_API_KEY&nojsoncallback=1&url=" + System.Uri.EscapeDataString(link)));
            if (data["stat"] == "ok")
                return data["stat"] + "|" + data["user"]["id"];

            // On failure the API's message takes the place of the ID, so in both cases the text
            // before the first pipe is the status.
            return data["stat"] + "|" + data["message"];
        }
    }
}
