/*
 * Sets up one test: starts a replacement server, writes the plug-in settings, makes a fresh
 * temporary storage directory and optionally seeds the offline queue file there, then builds the
 * front host over scripted answers and captured output and loads the plug-in into it. Run sends
 * commands to that host and returns only the output they produced. Dispose stops the host and then
 * the server.
 */
using System;
using System.IO;
using System.Linq;
using braratro.Ralbelix.Client.Api.Properties;
using FrontRunner;

namespace braratro.Ralbelix.Client.Api.Tests
{
    /// <summary>
    /// The in-memory front with the plug-in loaded as the front runner loads it, beside a fresh
    /// replacement server. Answers are the lines typed at the front's popups, in order.
    /// </summary>
    public sealed class TestFront : IDisposable
    {
        private readonly StringWriter _output = new StringWriter();

        public TestFront(string answers = "", string serverData = null, string marketingSourcerId = "e1000000-0000-0000-0000-000000000001",
            string offlineQueue = null)
        {
            // The server is created first because its constructor points the RalbelixHost setting
            // at its own loopback URL.
            Server = new TestServer(serverData);
            Settings.Default["MarketingSourcerId"] = marketingSourcerId;
            Settings.Default["LimitBonusPay"] = 50;
            // A GUID in "N" format is 32 hex digits without hyphens, so each fixture gets its own
            // directory.
            StorageDir = Path.Combine(Path.GetTempPath(), "ralbelix-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(StorageDir);
            // A null queue writes no file, and OfflineQueue then reads as an empty string.
            if (offlineQueue != null)
                File.WriteAllText(OfflineQueueFile, offlineQueue);
            Host = new FrontHost(TestServer.DataFile("front-data.json"), StorageDir, Path.Combine(StorageDir, "front.log"),
                new StringReader(answers), _output);
            Host.LoadPlugins(typeof(RalbelixPlugin).Assembly);
        }

        public TestServer Server { get; }
        public FrontHost Host { get; }
        public string StorageDir { get; }
        public string Output => _output.ToString();
        public string Log => File.ReadAllText(Host.LogPath);
        public string OfflineQueueFile => Path.Combine(StorageDir, "RalbelixAddCoinsOffline.json");
        public string OfflineQueue => File.Exists(OfflineQueueFile) ? File.ReadAllText(OfflineQueueFile) : "";

        public string Run(params string[] commands)
        {
            // Output keeps growing across calls, so if it held 120 characters before, only the
            // text from index 120 onward is returned.
            var before = Output.Length;
            foreach (var command in commands)
                Host.Execute(command);
            return Output.Substring(before);
        }

        /// <summary>
        /// Counts matching server lines, not occurrences, so a line containing the text twice adds
        /// one.
        /// </summary>
        public int CountLines(string text) => Server.Lines.Count(l => l.Contains(text));

        public void Dispose()
        {
            Host.Dispose();
            Server.Dispose();
        }
    }
}
