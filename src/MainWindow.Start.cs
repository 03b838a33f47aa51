/*
 * Starts a Flickr download run from the window and reports its progress back to it. Clicking start
 * turns the selected combo item into a mode string, copies the link text into url, locks the
 * inputs and starts a BackgroundWorker: spec for the "all" mode, getlink for every other mode.
 * spec reports progress as "status|label" strings and re-enables the inputs when done. curl
 * fetches a URL body, json_decode parses it, and checkGallery combines the two to resolve a
 * gallery link.
 */
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Get_Flickr
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Returns "ok|&lt;gallery_id&gt;" on success or "&lt;stat&gt;|&lt;message&gt;" otherwise,
        /// so callers split on '|' and check the first part. The link is escaped so that its own ?
        /// and &amp; characters cannot break the query string.
        /// </summary>
        string checkGallery(string link) /* GalleryURL Decoder */
        {
            var data = json_decode(curl("https://www.flickr.com/services/rest/?method=flickr.urls.lookupGallery&format=json&api_key=YOUR_API_KEY&nojsoncallback=1&url=" + Uri.EscapeDataString(link)));

            if (data["stat"] == "ok")
            {
                return data["stat"] + "|" + data["gallery"]["gallery_id"];
            }
            else
            {
                return data["stat"] + "|" + data["message"];
            }
        }

        dynamic json_decode(string json)
        {
            return JsonConvert.DeserializeObject<dynamic>(json);
        }

        /// <summary>
        /// Does a blocking GET and returns the whole body as a string. For HTTP, an error status
        /// makes GetResponse throw, so callers get an exception, not the error body.
        /// </summary>
        string curl(string url)
        {
            // Create a request for the URL.
            WebRequest request = WebRequest.Create(url);
            // Get the response; it is closed even when reading it fails.
            using (WebResponse response = request.GetResponse())
            {
                // Get the stream containing content returned by the server.
                Stream dataStream = response.GetResponseStream();
                // Open the stream using a StreamReader for easy access.
                StreamReader reader = new StreamReader(dataStream);
                // Read the content.
                string responseFromServer = reader.ReadToEnd();
                // Cleanup the streams.
                reader.Close();
                return responseFromServer;
            }
        }

        /// <summary>
        /// If no item is selected, mode keeps its value from the previous run.
        /// </summary>
        private void start_Click(object sender, RoutedEventArgs e)
        {
            if (pht.IsSelected)
            {
                this.mode = "pht";
            }
            else if (alb.IsSelected)
            {
                this.mode = "alb";
            }
            else if (fav.IsSelected)
            {
                this.mode = "fav";
            }
            else if (gal.IsSelected)
            {
                this.mode = "gal";
            }
            else if (grp.IsSelected)
            {
                this.mode = "grp";
            }
            else if (all.IsSelected)
            {
                this.mode = "all";
            }
            // The link text is copied on the UI thread because the worker threads cannot read WPF
            // controls.
            this.url = this.link.Text;
            // Locking the inputs stops a second run from starting while one is active.
            this.link.IsEnabled = false;
            this.combo.IsEnabled = false;
            this.down.IsEnabled = false;
            this.start.IsEnabled = false;
            this.progress.IsIndeterminate = false;
            if (this.mode == "all")
            {
                // A new worker is made for each run, so each handler is attached to it only once.
                this.spec = new BackgroundWorker();
                this.spec.DoWork += new DoWorkEventHandler(spec_DoWork);
                this.spec.ProgressChanged += new ProgressChangedEventHandler(spec_ProgressChanged);
                this.spec.RunWorkerCompleted += new RunWorkerCompletedEventHandler(spec_RunWorkerCompleted);
                this.spec.WorkerReportsProgress = true;
                this.spec.WorkerSupportsCancellation = true;
                this.spec.RunWorkerAsync();
            }
            else
            {
                this.getlink = new BackgroundWorker();
                this.getlink.DoWork += new DoWorkEventHandler(Getlink_DoWork);
                this.getlink.ProgressChanged += new ProgressChangedEventHandler(Getlink_ProgressChanged);
                this.getlink.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Getlink_RunWorkerCompleted);
                this.getlink.WorkerReportsProgress = true;
                this.getlink.WorkerSupportsCancellation = true;
                this.getlink.RunWorkerAsync();
            }
        }

        private void spec_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.link.IsEnabled = true;
            this.combo.IsEnabled = true;
            this.down.IsEnabled = true;
            this.start.IsEnabled = true;
            this.progress.IsIndeterminate = true;
            // With err at 2 and an exception message "timeout", this shows "2 error: timeout".
            this.stat.Content = this.err + " error" + (e.Error != null ? ": " + e.Error.Message : "");
        }

        private void spec_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState must contain a '|'. For example, "Fetching|3/10" shows "Fetching" here and
            // "3/10" in per; without a '|', the index [1] throws.
            stat.Content = e.UserState.ToString().Split('|')[0];
            this.progress.Value = e.ProgressPercentage;
            this.per.Content = e.UserState.ToString().Split('|')[1];
        }
    }
}
