/*
 * Runs as a background worker's job that turns a pasted link into a list of photo addresses, then
 * either downloads every address or writes them to a text file. The mode field chooses which check
 * helper resolves the link to an id and which paged REST method is read; for each photo, getpic
 * turns its id into the address that is kept. The fields mode, url and download are read, and err
 * counts failures. Every status goes out through getlink.ReportProgress as a string with a status
 * part and a detail part joined by '|'.
 */
using MahApps.Metro.Controls;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace Get_Flickr
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Returns early on cancel; otherwise it falls through to the end, whether or not the link
        /// check succeeded.
        /// </summary>
        private void Getlink_DoWork(object sender, DoWorkEventArgs e)
        {
            // err is reset on every run, so it counts only the photos skipped and the downloads
            // failed in this run.
            err = 0;
            // request, keys and id stay empty unless the chosen check succeeds; the later steps
            // depend on all three.
            string request = "";
            // lookup is dynamic because the check helpers return a "status|value" string, while
            // album mode stores a parsed JSON object in it.
            dynamic lookup = "";
            string keys = "";
            string id = "";
            getlink.ReportProgress(0, "checking link| ");
            var links = new List<string>();
            // Only the five mode codes pht, alb, gal, grp and fav set a request; any other value
            // leaves request empty, and the run then ends without reporting anything.
            if (mode == "pht")
            {
                // The helper's answer is split on '|': element 0 must be "ok" and element 1 is the
                // id, so "ok|123" gives id "123". On failure, element 1 is reported as the
                // message.
                lookup = checkUser(url);
                if (lookup.Split(new char[]
                {
                    '|'
                })[0] == "ok")
                {
                    id = lookup.Split(new char[]
                    {
                        '|'
                    })[1];
                    // per_page=500 sets the page size; the loop below requests every page in turn.
                    request = "https://www.flickr.com/services/rest/?format=json&api_key=YOUR_API_KEY&nojsoncallback=1&method=flickr.people.getPhotos&per_page=500&user_id=" + id;
                    // id names the folder and the list file later, together with mode.
                    keys = "photos|photo";
                }
                else
                {
                    getlink.ReportProgress(0, "Error: " + lookup.Split(new char[]
                    {
                        '|'
                    })[1] + "| ");
                }
            }
            else
            {
                if (mode == "alb")
                {
                    try
                    {
                        lookup = json_decode(curl("https://www.flickr.com/services/rest/?method=flickr.photosets.getPhotos&format=json&api_key=YOUR_API_KEY&nojsoncallback=1&photoset_id=" + url.Split(new char[]
                        {
                            '/'
                        })[6]));
                        // stat is checked before photoset is read, so a refused request reports
                        // the service's message field instead.
                        if (lookup["stat"] == "ok")
                        {
                            id = lookup["photoset"]["id"];
                            request = "https://www.flickr.com/services/rest/?format=json&api_key=YOUR_API_KEY&nojsoncallback=1&method=flickr.photosets.getPhotos&per_page=500&photoset_id=" + id;
                            // keys holds "wrapper|list" as the two JSON keys for the photo array.
                            // Albums answer under "photoset" and every other method under
                            // "photos", which is why this one differs.
                            keys = "photoset|photo";
                        }
                        else
                        {
                            getlink.ReportProgress(0, "Error: " + lookup["message"] + "| ");
                        }
                    }
                    catch
                    {
                        // The catch covers a link with fewer than seven segments and also a failed
                        // request or parse.
                        getlink.ReportProgress(0, "Error: Album not found| ");
                    }
                }
                else
                {
                    if (mode == "gal")
                    {
                        lookup = checkGallery(url);
                        if (lookup.Split(new char[]
                        {
                            '|'
                        })[0] == "ok")
                        {
                            id = lookup.Split(new char[]
                            {
                                '|'
                            })[1];
                            request = "https://www.flickr.com/services/rest/?format=json&api_key=YOUR_API_KEY&nojsoncallback=1&method=flickr.galleries.getPhotos&per_page=500&gallery_id=" + id;
                            keys = "photos|photo";
                        }
                        else
                        {
                            getlink.ReportProgress(0, "Error: " + lookup.Split(new char[]
                            {
                                '|'
                            })[1] + "| ");
                        }
                    }
                    else
                    {
                        if (mode == "grp")
                        {
                            lookup = checkGroup(url);
                            if (lookup.Split(new char[]
                            {
                                '|'
                            })[0] == "ok")
                            {
                                id = lookup.Split(new char[]
                                {
                                    '|'
                                })[1];
                                request = "https://www.flickr.com/services/rest/?format=json&api_key=YOUR_API_KEY&nojsoncallback=1&method=flickr.groups.pools.getPhotos&per_page=500&group_id=" + id;
                                keys = "photos|photo";
                            }
                            else
                            {
                                getlink.ReportProgress(0, "Error: " + lookup.Split(new char[]
                                {
                                    '|'
                                })[1] + "| ");
                            }
                        }
                        else
                        {
                            if (mode == "fav")
                            {
                                // Favorites reuse the user check, so id here is the user's id, the
                                // same one pht mode uses.
                                lookup = checkUser(url);
                                if (lookup.Split(new char[]
                                {
                                    '|'
                                })[0] == "ok")
                                {
                                    id = lookup.Split(new char[]
                                    {
                                        '|'
                                    })[1];
                                    request = "https://www.flickr.com/services/rest/?format=json&api_key=YOUR_API_KEY&nojsoncallback=1&method=flickr.favorites.getList&per_page=500&user_id=" + id;
                                    keys = "photos|photo";
                                }
                                else
                                {
                                    getlink.ReportProgress(0, "Error: " + lookup.Split(new char[]
                                    {
                                        '|'
                                    })[1] + "| ");
                                }
                            }
                        }
                    }
                }
            }
            // This works as the success flag: request stays empty whenever the link check fails or
            // throws, so an error message already sent is the last report.
            if (request != "")
            {
                getlink.ReportProgress(0, "parsing ...| ");
                dynamic response = "";
                int count = 0;
                int page = 1;
                while (true)
                {
                    // Each pass requests one page by adding "&page=" plus the number, starting at
                    // 1.
                    response = json_decode(curl(request + "&page=" + page));
                    for (int i = 0; i < response[keys.Split(new char[]
                    {
                        '|'
                    })[0]][keys.Split(new char[]
                    {
                        '|'
                    })[1]].Count; i++)
                    {
                        // Cancellation is checked once per photo, before its lookup. The links
                        // gathered so far are then discarded without being written.
                        if (getlink.CancellationPending)
                        {
                            e.Cancel = true;
                            getlink.ReportProgress(0, "Cancelled|");
                            return;
                        }
                        // The same photo is requested up to five times, a second apart; after that,
                        // or once a cancel is pending, it is skipped and counted in err.
                        int tries = 0;
                        while (true)
                        {
                            try
                            {
                                // The photo id is passed to getpic as text. If it throws, nothing
                                // is added for that attempt.
                                links.Add(getpic(response[keys.Split(new char[]
                                {
                                    '|'
                                })[0]][keys.Split(new char[]
                                {
                                    '|'
                                })[1]][i]["id"].ToString()));
                            }
                            catch (Exception ex)
                            {
                                // Failures still update the bar. For example, count 250 of total
                                // 1000 gives (int)(0.25 * 100) = 25. The detail part carries the
                                // exception text and the count.
                                getlink.ReportProgress((int)(count / (double)response[keys.Split(new char[]
                                {
                                    '|'
                                })[0]]["total"] * 100.0), ex.ToString() + "|" + count + "/" + response[keys.Split(new char[]
                                {
                                    '|'
                                })[0]]["total"]);
                                // tries reaches 1 to 5 over the failures, so a photo gets at most
                                // five attempts in all before err is raised.
                                if (++tries < 5 && !getlink.CancellationPending)
                                {
                                    System.Threading.Thread.Sleep(1000);
                                    continue;
                                }
                                err++;
                            }
                            // Reached after a success or after giving up, so each photo leaves the
                            // retry loop exactly once.
                            break;
                        }
                        // count runs over the photos of all pages, unlike i, which restarts on every
                        // page.
                        count++;
                        // Progress is measured against the service's total, which the response
                        // repeats on every page.
                        getlink.ReportProgress((int)(count / (double)response[keys.Split(new char[]
                        {
                            '|'
                        })[0]]["total"] * 100.0), "Parsing...|" + count + "/" + response[keys.Split(new char[]
                        {
                            '|'
                        })[0]]["total"]);
                    }
                    page++;
                    // pages is read from the latest response. With an empty result reporting 0
                    // pages, page becomes 2 and the loop ends after one request.
                    if (page > (int)response[keys.Split(new char[]
                    {
                        '|'
                    })[0]]["pages"])
                    {
                        break;
                    }
                }
                if (download)
                {
                    getlink.ReportProgress(0, "Downloading ...|");
                    // The folder is relative to the working directory, for example "grp/555".
                    // CreateDirectory also succeeds when the folder already exists.
                    string folder = mode + "/" + id;
                    Directory.CreateDirectory(folder);
                    int downloaded = 0;
                    // One WebClient serves all downloads and is disposed when the loop ends or on
                    // cancel.
                    using (WebClient webClient = new WebClient())
                    {
                        foreach (string address in links)
                        {
                            if (getlink.CancellationPending)
                            {
                                e.Cancel = true;
                                // Unlike the parsing loop, a cancel here returns without a
                                // "Cancelled" report.
                                return;
                            }
                            try
                            {
                                // The file is named after the last '/' segment of the address, so
                                // ".../a_b.jpg" is saved as "a_b.jpg" in the folder.
                                webClient.DownloadFile(address, folder + "/" + address.Split(new char[]
                                {
                                    '/'
                                })[address.Split(new char[]
                                {
                                    '/'
                                }).Length - 1]);
                            }
                            catch
                            {
                                err++;
                                // The writer is opened in append mode and closed at once, so
                                // error.txt collects one failed address per line across runs.
                                StreamWriter streamWriter = new StreamWriter("error.txt", true);
                                streamWriter.WriteLine(address);
                                streamWriter.Close();
                            }
                            // Failed downloads are counted too, so the bar still reaches 100% when
                            // some fail.
                            downloaded++;
                            // Download progress is measured against links.Count, the addresses
                            // actually collected, and not the service total.
                            getlink.ReportProgress((int)((double)downloaded / links.Count * 100.0), "Downloading...|" + downloaded + "/" + links.Count);
                        }
                    }
                }
                else
                {
                    // Without the append flag an existing file of the same name is overwritten.
                    // The name is mode-id, for example "alb-777.txt", in the working directory.
                    StreamWriter streamWriter = new StreamWriter(mode + "-" + id + ".txt");
                    getlink.ReportProgress(100, "Writting to file..." + mode + "-" + id + ".txt| ");
                    foreach (string value in links)
                    {
                        streamWriter.WriteLine(value);
                    }
                    streamWriter.Close();
                }
                // Both the download and file branches end here; err is not part of this message.
                getlink.ReportProgress(100, "Done !!!|");
            }
        }
    }
}
