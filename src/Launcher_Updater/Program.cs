/*
 * Waits until no process named "ZalreZa Launcher" is running, then checks that the server answers
 * for the launcher EXE and downloads it next to the updater's own assembly, replacing the old
 * file. Progress and errors go to the console, and the program waits for Enter before it exits.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Net;
using System.IO;
using System.Reflection;
namespace ConsoleApplication1
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("Updater wurde gestartet...");
            //------ START Init ------
            string dl_pfad = "http://updates.example/@launcher/"; //Pfad, wo die aktuelle EXE liegt
            string dl_exe = "ZalreZa Launcher.exe";
            string dl_gesamt = null;
            // The download target is the directory of the updater's assembly, not the process's
            // current working directory.
            string cwd = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            dl_gesamt = dl_pfad + dl_exe;
            //------ ENDE Init ------

            //------ START WARTEN ------
            Console.WriteLine("Warte bis ZalreZa Launcher beendet wurde...");
            Boolean cont = true;
            // Polls once per second and leaves the loop only after a check finds no matching
            // process, so a launcher that never exits keeps the updater waiting indefinitely.
            while (cont == true)
            {
                Process[] prozesse = Process.GetProcessesByName("ZalreZa Launcher");
                if (prozesse.Length < 1)
                {
                    cont = false;
                }
                Thread.Sleep(1000);
            }
            //------ ENDE WARTEN ------

            //------ START DOWNLOAD ------
            Console.WriteLine("Verbindung zum Download-Server wird hergestellt...");
            //Existiert die Datei auf dem Server?
            Uri url = new Uri(dl_gesamt);
            HttpWebRequest verbindung = (HttpWebRequest)WebRequest.Create(url);
            // The timeout is in milliseconds, so the server check gives up after 15 seconds.
            verbindung.Timeout = 15000;
            HttpWebResponse antwort;
            try
            { antwort = (HttpWebResponse)verbindung.GetResponse(); }
            catch (Exception) {
                Console.WriteLine("Verbindung zum Download-Server fehlgeschlagen...");
                Console.WriteLine("\r\nBeliebige Taste zum Beenden drücken...");
                Console.ReadLine();
                return;
            }


            //Datei herunterladen
            WebClient dl_client = new WebClient();
            Console.WriteLine("ZalreZa Launcher wird aktualisiert...");
            string dl_ziel = Path.Combine(cwd, dl_exe);
            try
            {   //Erst temporär, damit bei Abbruch der alte Launcher bleibt
                dl_client.DownloadFile(dl_gesamt, dl_ziel + ".tmp");
                // This overwriting move replaces the old launcher only after the download has
                // finished without an exception.
                File.Move(dl_ziel + ".tmp", dl_ziel, true);
                Console.WriteLine("Aktualisierung abgeschlossen...");
            }
            catch (Exception) { Console.WriteLine("Aktualisierung fehlgeschlagen..."); }
            //------ ENDE DOWNLOAD ------

            Console.WriteLine("\r\nBeliebige Taste zum Beenden drücken...");
            Console.ReadLine();
        }
    }
}
