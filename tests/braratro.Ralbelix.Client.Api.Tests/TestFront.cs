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

        public TestFront(string answers = "", string serverData = null, string marketingSourcerId = "e1000000-0000-0000-0000-000000000001")
        {
            Server = new TestServer(serverData);
            Settings.Default["MarketingSourcerId"] = marketingSourcerId;
            StorageDir = Path.Combine(Path.GetTempPath(), "ralbelix-tests-" + Guid.NewGuid().ToString("N"));
            Host = new FrontHost(TestServer.DataFile("front-data.json"), StorageDir, Path.Combine(StorageDir, "front.log"),
                new StringReader(answers), _output);
            Host.LoadPlugins(typeof(RalbelixPlugin).Assembly);
        }

        public TestServer Server { get; }
        public FrontHost Host { get; }
        public string StorageDir { get; }
        public string Output => _output.ToString();
        public string Log => File.ReadAllText(Host.LogPath);

        public string Run(params string[] commands)
        {
            var before = Output.Length;
            foreach (var command in commands)
                Host.Execute(command);
            return Output.Substring(before);
        }

        public int CountLines(string text) => Server.Lines.Count(l => l.Contains(text));

        public void Dispose()
        {
            Host.Dispose();
            Server.Dispose();
        }
    }
}
