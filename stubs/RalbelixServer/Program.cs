// Replacement of the Ralbelix loyalty service for local runs and tests, written from the project's calls.
// Usage: RalbelixServer.exe [port=8765] [dataFile=ralbelix-data.json beside the exe]
// Runs until a line "quit" on stdin, stdin closing after it was read from, or the process being killed.
// When stdin is at end from the start (for example /dev/null in a background job) it waits until killed.
using System;
using System.IO;
using System.Threading;

namespace RalbelixServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            var dataFile = args.Length > 1 ? args[1]
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ralbelix-data.json");
            Console.OutputEncoding = new System.Text.UTF8Encoding(false);

            using (var service = new RalbelixService(dataFile, port, Console.Out))
            {
                service.Start();
                Console.WriteLine($"Ralbelix replacement listening on http://127.0.0.1:{port}");
                Console.Out.Flush();

                var readAny = false;
                while (true)
                {
                    var line = Console.In.ReadLine();
                    if (line == null)
                    {
                        if (!readAny) Thread.Sleep(Timeout.Infinite);
                        break;
                    }
                    readAny = true;
                    if (line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase)) break;
                }
                Console.WriteLine("Ralbelix replacement stopped");
            }
            return 0;
        }
    }
}
