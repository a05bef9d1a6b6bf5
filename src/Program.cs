/*
 * Fetches an update manifest over HTTP, compares its version number with a local version file, and
 * when the server's number is higher downloads a zip, extracts it over the working directory and
 * deletes it. Main runs the whole sequence in one pass, with ConsoleWrite printing each status
 * line. Any exception in the sequence lands in the single outer catch, which prints one generic
 * message.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Ionic.Zip;

namespace Updater {
    class Program {
        static void Main(string[] args) {
            bool selfupdate = false;
            string url = "http://updates.example/dev/autoupdater/pwhexgen/nrgupdate";
            WebClient wc = new WebClient();
            try{
            string updateinfo = wc.DownloadString(url);
            ConsoleWrite("Update info found");
            // The manifest is split on '='. In split[0] the text from the fourth character on is
            // the server version, and split[1] is the download URL; for example "xyz7=URL" gives
            // version 7.
            string[] split = updateinfo.Split('=');
            string currentversion;
            if (File.Exists("./nrgupdate.ver")) {
                currentversion = File.ReadAllText("./nrgupdate.ver");
            } else {
                currentversion = "";
            }
            // cuver stays 0 when the version file is missing, empty or not an integer, so any
            // server version above 0 starts a download.
            int cuver = 0;
            if (currentversion != "") {
                try {
                    cuver = Convert.ToInt32(currentversion);
                    ConsoleWrite("Your current version is " + cuver);
                } catch {
                    ConsoleWrite("Version file is invalid");
                }
            } else {
                ConsoleWrite("Version file is invalid");
            }
            ConsoleWrite("Server current version is " + split[0].Substring(3));

            if (Convert.ToInt32(split[0].Substring(3)) < cuver)
            {
                ConsoleWrite("Version is newer than expected");
            } else if (Convert.ToInt32(split[0].Substring(3)) > cuver)
            {
      		    ConsoleWrite("Grabbing new version");
                var remote = wc.DownloadData(split[1]);
                // The archive is named after the server version, e.g. VUF7.zip, in the working
                // directory.
                using (Stream file = new FileStream("./VUF" + split[0].Substring(3) + ".zip", FileMode.Create)) {
                    file.Write(remote, 0, remote.Length);
                    file.Close();
                }
                ConsoleWrite("Finished grabbing new version");

                Thread.Sleep(1);

                // Spins until the zip exists; it was just written, so this normally passes on the
                // first check.
                while (selfupdate == false) {
                    try {
                        if (File.Exists("./VUF" + split[0].Substring(3) + ".zip")) {
                            selfupdate = true;
                        }
                    } catch {
                    }
                }

                Thread.Sleep(1);

                using (ZipFile zip = ZipFile.Read("VUF" + split[0].Substring(3) + ".zip")) {
                    // Existing files are overwritten without prompting; a file that is in use
                    // fails here and reaches the outer catch.
                    zip.ExtractAll("./", ExtractExistingFileAction.OverwriteSilently);
                }
                ConsoleWrite("Files updating");
                File.Delete("./VUF" + split[0].Substring(3) + ".zip");
                ConsoleWrite("Files cleaned up");
      		    ConsoleWrite("Update Completed");

            }else{
          		ConsoleWrite("Version is the same");
          		ConsoleWrite("Updating cancelled");
      		}
            }catch{
                ConsoleWrite("Update info unreachable, something is misconfigured, or a file that's trying to be overwritten is in use");
            }
      		// Waits for input so the console stays open after the messages.
      		Console.Read();
   	    }
		static void ConsoleWrite(string text){
			Console.Write(text + Environment.NewLine);
			Console.Out.Flush();
		}
    }
}
