namespace Get_Flickr {
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime;
    using System.IO;
    using MahApps.Metro.Controls;
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow, System.Windows.Markup.IComponentConnector {

        /// <summary>
        /// Walks every album of the user in the link. It writes one "alb-&lt;album id&gt;.txt" per
        /// album, with one image address per line, into a folder named after the user id.
        /// </summary>
        private void spec_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {
            string request = "";
            dynamic lookup;
            string userid;
            spec.ReportProgress(0, "checking link| ");
            lookup = checkUser(url);
            // checkUser answers "ok|<user id>"; otherwise the second part holds the error text
            // shown below.
            if (lookup.Split('|')[0] == "ok") {
                userid = lookup.Split('|')[1];
                request = "https://www.flickr.com/services/rest/?format=json&api_key=YOUR_FLICKR_API_KEY&nojsoncallback=1&method=flickr.photosets.getList&per_page=500&user_id=" + userid;

                var page = 1;
                // This first fetch only supplies the page count. It has no retry, and page 1 is
                // fetched again inside the loop.
                dynamic albums = json_decode(curl(request));
                var count = 0;
                // tries is shared by album pages and photo pages and reset after each success.
                // Five failures in a row rethrow, which ends the run.
                var tries = 0;

                System.IO.Directory.CreateDirectory(userid);

                // albums is replaced on every pass, so the page count is reread from the latest
                // response.
                while (page <= (int)albums.photosets.pages) {
                    try {
                        albums = json_decode(curl(request + "&page=" + page));
                    }
                    catch  {
                        if (++tries >= 5) {
                            throw;
                        }
                        spec.ReportProgress(0, "retry| ");
                        System.Threading.Thread.Sleep(1000);
                        // page is not advanced, so the same page is requested again.
                        continue;
                    }
                    tries = 0;
                    
                    foreach (var item in albums.photosets.photoset) {
                        count += 1;
                        var p = 1;

                        List<string> links = new List<string>();
                        var current = 0;
                        // This first fetch per album has no retry, and its reply is fetched again
                        // as page 1 below.
                        var photos = json_decode(curl("https://www.flickr.com/services/rest/?format=json&api_key=YOUR_FLICKR_API_KEY&nojsoncallback=1&method=flickr.photosets.getPhotos&photoset_id=" 
                                        + item.id));
                        while (p <= (int)photos.photoset.pages) {
                            try {
                                photos = json_decode(curl("https://www.flickr.com/services/rest/?format=json&api_key=YOUR_FLICKR_API_KEY&nojsoncallback=1&method=flickr.photosets.getPhotos&photoset_id=" 
                                            + item.id + "&page=" + p));
                            }
                            catch  {
                                if (++tries >= 5) {
                                    throw;
                                }
                                spec.ReportProgress(0, "retry| ");
                                System.Threading.Thread.Sleep(1000);
                                continue;
                            }
                            tries = 0;
                            
                            foreach (var itemPhoto in photos.photoset.photo) {
                                links.Add(getpic((string)itemPhoto.id));
                                current += 1;
                                // The percentage is albums done over the user's album total. For
                                // example, 3 of 12 gives 25. The same value repeats for every
                                // photo of an album.
                                spec.ReportProgress((int)(count * 100.0 / (double)albums.photosets.total), count + "/" + albums.photosets.total + " " + current + "/" + photos.photoset.total + "|");
                            }
                            p += 1;
                        }
                        spec.ReportProgress(0, "Writting to file ...| ");
                        // An existing list for the same album id is overwritten.
                        System.IO.File.WriteAllLines(userid + "/alb-" + item.id + ".txt", links);
                        spec.ReportProgress(0, "Write to file completed !!!| ");
                    }

                    page += 1;
                }
                spec.ReportProgress(0, "Done !!!| ");
            }
            else {
                spec.ReportProgress(0, "Error: " + lookup.Split('|')[1] + "| ");
                return;
            }
        }
    }
}
