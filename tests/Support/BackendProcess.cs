/*
 * Runs the backend as a separate dotnet process on a loopback port, feeding it a JSON data file
 * written from the given object and collecting its output into Log. The constructor returns only
 * once the backend answers an HTTP request, so callers can hand Registry or Backend to the app at
 * once. Dispose kills the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace dNav.Tests.Support
{
    /// <summary>
    /// The server stand-in, started as the README does on a free loopback port with a data file
    /// of the test's own; its log is what the app sent.
    /// </summary>
    public sealed class BackendProcess : IDisposable
    {
        private readonly Process process;
        /// <summary>
        /// Output arrives on the process's reader threads, so every access to the builder takes its
        /// lock.
        /// </summary>
        private readonly StringBuilder log = new StringBuilder();

        public string Url { get; }
        public string Registry => Url + "registry/";
        public string Backend => Url + "backend/";
        public string Log { get { lock (log) return log.ToString(); } }

        public BackendProcess(object data)
        {
            string file = Path.Combine(Installed.NewHome(), "data.json");
            File.WriteAllText(file, JsonConvert.SerializeObject(data));
            // Port 0 asks the system for a free port. The listener is then stopped so the backend
            // can bind that number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{port}/";
            var start = new ProcessStartInfo("dotnet", $"\"{PhoneProcess.StandIn("Backend")}\" --urls {Url} --data \"{file}\"")
            {
                RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
            };
            process = Process.Start(start);
            // Handlers are attached before BeginOutputReadLine starts the asynchronous reads.
            process.OutputDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            using var client = new HttpClient();
            // Polls up to 100 times, 100 ms apart, about 10 seconds in all. A refused connection
            // surfaces through Result as an AggregateException and is retried.
            for (int tries = 0; tries < 100; tries++)
            {
                try
                {
                    if (client.GetAsync(Backend + "scenarios/level/0").Result.IsSuccessStatusCode) return;
                }
                catch (AggregateException)
                {
                }
                Thread.Sleep(100);
            }
            throw new InvalidOperationException("the server stand-in did not start: " + Log);
        }

        /// <summary>The stand-in's stock configuration, with its own URLs.</summary>
        public static object[] Configurations => JsonConvert.DeserializeObject<dynamic>(File.ReadAllText(Path.Combine(Path.GetDirectoryName(PhoneProcess.StandIn("Backend")), "data.json"))).Configurations.ToObject<object[]>();

        public void Dispose()
        {
            // Kill(true) stops child processes as well.
            if (!process.HasExited) process.Kill(true);
            process.Dispose();
        }
    }
}
