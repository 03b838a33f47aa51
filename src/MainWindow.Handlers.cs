/*
 * Handles the main window's events for two background jobs and the source picker. The link
 * worker's progress and completion handlers update the status label, percent label and progress
 * bar, and report the shared err count. Dropping text files starts a new dow worker that reads
 * each file's lines as addresses, downloads them into a folder derived from the file name and
 * appends failures to error.txt. The picker handlers set the prompt text, and only the "all"
 * choice enables the download checkbox.
 */
using MahApps.Metro.Controls;
using System.Net;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace Get_Flickr
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Runs on the UI thread once the link worker ends, normally or by exception, and
        /// re-enables the input controls. e.Error is shown only when the work threw.
        /// </summary>
        private void Getlink_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            link.IsEnabled = true;
            combo.IsEnabled = true;
            down.IsEnabled = true;
            start.IsEnabled = true;
            progress.IsIndeterminate = true;
            stat.Content = err + " error" + (e.Error != null ? ": " + e.Error.Message : "");
        }   

        /// <summary>
        /// UserState must be "status|percent text". "Page 2|40%" sets stat to "Page 2" and per to
        /// "40%". A string without '|' throws on index 1.
        /// </summary>
        private void Getlink_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            stat.Content = e.UserState.ToString().Split('|')[0];
            progress.Value = e.ProgressPercentage;
            per.Content = e.UserState.ToString().Split('|')[1];
        }

        /// <summary>
        /// The download field follows the checkbox through this handler and the next one.
        /// </summary>
        private void down_Checked(object sender, RoutedEventArgs e)
        {
            download = true;
        }

        private void down_Unchecked(object sender, RoutedEventArgs e)
        {
            download = false;
        }



        /// <summary>
        /// Each of these picker handlers only changes the prompt and disables the download
        /// checkbox.
        /// </summary>
        private void pht_Selected(object sender, RoutedEventArgs e)
        {
            stat.Content = "Paste link of the user";
            down.IsEnabled = false;
        }

        private void alb_Selected(object sender, RoutedEventArgs e)
        {
            stat.Content = "Paste link of the album";
            down.IsEnabled = false;
        }

        private void fav_Selected(object sender, RoutedEventArgs e)
        {
            stat.Content = "Paste link of the user";
            down.IsEnabled = false;
        }

        private void gal_Selected(object sender, RoutedEventArgs e)
        {
            stat.Content = "Paste link of the gallery";
            down.IsEnabled = false;
        }

        private void grp_Selected(object sender, RoutedEventArgs e)
        {
            stat.Content = "Paste link of the group";
            down.IsEnabled = false;
        }


        /// <summary>
        /// Takes the source of the last entry in sizes.size. An empty list makes the index -1 and
        /// throws.
        /// </summary>
        private string getpic(string id)
        {
            dynamic json = json_decode(curl("https://www.flickr.com/services/rest/?method=flickr.photos.getSizes&format=json&api_key=YOUR_API_KEY&nojsoncallback=1&photo_id=" + id));
            return json["sizes"]["size"][json["sizes"]["size"].Count - 1]["source"].ToString();
        }

        /// <summary>
        /// Only file drops start work, and each drop builds a fresh worker in dow. The drop area
        /// stays disabled until Dow_RunWorkerCompleted runs.
        /// </summary>
        private void dro_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                files = (string[])e.Data.GetData(DataFormats.FileDrop);
                dow = new BackgroundWorker();
                dow.DoWork += Dow_DoWork;
                dow.WorkerReportsProgress = true;
                dow.WorkerSupportsCancellation = true;
                dow.ProgressChanged += Dow_ProgressChanged;
                dow.RunWorkerCompleted += Dow_RunWorkerCompleted;
                dro.IsEnabled = false;
                dropProgress.IsIndeterminate = false;
                dro.Content = "Downloading...";
                dow.RunWorkerAsync();
            }
        }

        private void Dow_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            dro.IsEnabled = true;
            dropProgress.IsIndeterminate = true;
            // error is the count kept by Dow_DoWork. The exception message is added only when the
            // work threw.
            dro.Content = "Drag file here" + Environment.NewLine + error + " error" + (e.Error != null ? Environment.NewLine + e.Error.Message : "");
        }

        private void Dow_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            dropProgress.Value = e.ProgressPercentage;
            dro.Content = e.UserState.ToString();
        }

        /// <summary>
        /// Processes the dropped files in order and downloads each line of each file in turn. An
        /// exception outside the per-address try ends the whole run.
        /// </summary>
        private void Dow_DoWork(object sender, DoWorkEventArgs e)
        {
            // Reset on every run, so the count covers only this drop.
            error = 0;
            int filesDone = 0;
            foreach (string file in files)
            {
                filesDone++;
                string folder = "";
                // The test checks the whole path. A dropped error.txt goes to the "error" folder
                // under the working directory.
                if (!file.Contains("error"))
                {
                    // A name like "a-b.txt" gives folder "a/b" beside the list; a name without '-'
                    // throws.
                    folder = Path.GetDirectoryName(file) + "/" + Path.GetFileNameWithoutExtension(file).Split('-')[0] + "/" + Path.GetFileNameWithoutExtension(file).Split('-')[1];
                }
                else
                {
                    folder = "error";
                }
                dow.ReportProgress(0, "Reading file(s)...");
                Directory.CreateDirectory(folder);
                string[] links = File.ReadAllLines(file);
                dow.ReportProgress(0, "Repairing to download...");
                using (WebClient wc = new WebClient())
                {
                    int linksDone = 0;
                    foreach (string address in links)
                    {
                        try
                        {
                            // Saves under the text after the last '/'. A line ending in
                            // "/x/photo_1.jpg" is saved as folder/photo_1.jpg.
                            wc.DownloadFile(address, folder + "/" + address.Split('/')[address.Split('/').Length - 1]);
                        }
                        catch
                        {
                            // Counts the failure and appends the address to error.txt in the
                            // working directory, then moves on to the next address.
                            error++;
                            StreamWriter sw = new StreamWriter("error.txt", true);
                            sw.WriteLine(address);
                            sw.Close();
                        }
                        linksDone++;
                        // The percentage covers the current file only. For example, 3 of 12 links
                        // gives 25.
                        dow.ReportProgress((int)((double)linksDone / links.Length * 100), "File: " + filesDone + "/" + files.Length + Environment.NewLine + linksDone + "/" + links.Length + Environment.NewLine + "Error " + error);
                    }
                }
                // Strips the extension and adds "-done.txt", so "a-b.txt" becomes "a-b-done.txt",
                // which still splits to folder a/b.
                File.Move(file, Path.ChangeExtension(file, null) + "-done.txt");
            }
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The empty catch swallows any exception CancelAsync throws, including one from a
                // null getlink.
                getlink.CancelAsync();
            }
            catch { }
        }

        /// <summary>
        /// This is the one picker choice that enables the download checkbox.
        /// </summary>
        private void all_Selected(object sender, RoutedEventArgs e)
        {
            stat.Content = "Paste link of the user";
            down.IsEnabled = true;
        }
    }
}
