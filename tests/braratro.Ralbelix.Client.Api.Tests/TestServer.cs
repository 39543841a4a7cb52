using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using braratro.Ralbelix.Client.Api.Properties;
using RalbelixServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace braratro.Ralbelix.Client.Api.Tests
{
    /// <summary>
    /// The Ralbelix replacement server on a free loopback port, with a fresh copy of its seeded
    /// data, and the plug-in's RalbelixHost pointed at it. Lines holds what the server printed.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        private readonly StringWriter _output = new StringWriter();
        private readonly string _dataFile;
        private RalbelixService _service;

        public TestServer(string dataFile = null)
        {
            Port = FreePort();
            Url = "http://127.0.0.1:" + Port;
            _dataFile = dataFile ?? DataFile("ralbelix-data.json");
            Start();
            Settings.Default["RalbelixHost"] = Url;
        }

        /// <summary>Starts the server again on the same port, with its seeded state.</summary>
        public void Start()
        {
            _service = new RalbelixService(_dataFile, Port, TextWriter.Synchronized(_output));
            _service.Start();
        }

        public int Port { get; }
        public string Url { get; }
        public void AddIncomingOrder(string json) => _service.AddIncomingOrder(json);

        public List<string> Lines => _output.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).ToList();

        public static string DataFile(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose() => _service.Dispose();
    }
}
