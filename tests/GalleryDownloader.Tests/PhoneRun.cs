/*
 * Gives each test an isolated phone: a temporary data folder, a local HTTP site that serves
 * whatever bytes are put into Files, and Run, which starts Phone.dll with dotnet as a child
 * process pointed at that folder. Open and Png supply the site's content. Run may be called many
 * times on one instance, and each run sees what earlier runs stored. Dispose stops the site and
 * deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SkiaSharp;

namespace GalleryDownloader.Tests
{
    /// <summary>
    /// One phone: its own data folder, the start program run on it as a process, and a web site
    /// served on 127.0.0.1 for its browser.
    /// </summary>
    public class PhoneRun : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public PhoneRun()
        {
            // Binding to port 0 makes the system pick a free loopback port. The probe then
            // releases that port so the HttpListener can take it for Site.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Site = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _listener.Prefixes.Add(Site);
            _listener.Start();
            // The serving loop is started without being awaited and runs until the listener is
            // closed.
            Task.Run(Serve);
        }

        public string Home { get; } = Directory.CreateTempSubdirectory().FullName;
        public string Site { get; }
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

        /// <summary>
        /// Runs the start program with the input lines; its output and exit code.
        /// </summary>
        public (string Output, int Code) Run(string input, string page = "")
        {
            // An empty page leaves only a trailing space on the command line.
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Phone.dll") + " " + page)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            // The program keeps its data under XDG_DATA_HOME, so pointing it at Home keeps each
            // phone's storage apart and lets later runs on the same phone reuse it.
            start.Environment["XDG_DATA_HOME"] = Home;
            using (Process phone = Process.Start(start))
            {
                phone.StandardInput.Write(input);
                // Closing the input marks the end of the script, after which the program is
                // expected to finish. Its output is read to the end before waiting for exit.
                phone.StandardInput.Close();
                string output = phone.StandardOutput.ReadToEnd();
                phone.WaitForExit();
                return (output, phone.ExitCode);
            }
        }

        /// <summary>
        /// Serves the page; the commands that open it in the app's browser.
        /// </summary>
        public string Open(string page, string html)
        {
            Files[page] = Encoding.UTF8.GetBytes(html);
            return "type WebUrl " + Site + page + "\ntap go\n";
        }

        public static byte[] Png(int width, int height)
        {
            using (var bitmap = new SKBitmap(width, height))
            {
                return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
            }
        }

        public void Dispose()
        {
            _listener.Close();
            Directory.Delete(Home, true);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context = await _listener.GetContextAsync();
                // The key is the request path without its leading slash, so Open("a.html", ...) is
                // served at /a.html. Any other path gets an empty 404 response.
                if (!Files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out byte[] body))
                {
                    context.Response.StatusCode = 404;
                    body = new byte[0];
                }
                context.Response.OutputStream.Write(body);
                context.Response.Close();
            }
        }
    }
}
