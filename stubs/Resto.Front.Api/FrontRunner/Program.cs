// STAND-IN for the POS front (host), not the real program: the front runner.
//   FrontRunner.exe <plug-in assembly> [front data file] [storage dir] [log file]
// A plug-in reads its settings from its own <plug-in>.dll.config, so the runner starts itself again in
// a new AppDomain whose configuration file is that file, loads the plug-in there, creates its
// IFrontPlugin types and takes typed commands on stdin.
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace FrontRunner
{
    public static class Program
    {
        private const string DomainName = "front-plugins";

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: FrontRunner.exe <plug-in assembly> [front data file] [storage dir] [log file]");
                return 2;
            }

            var runnerPath = typeof(Program).Assembly.Location;
            var runnerDir = Path.GetDirectoryName(runnerPath);
            var pluginPath = Path.GetFullPath(args[0]);
            var dataPath = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(runnerDir, "front-data.json"));
            var storageDir = Path.GetFullPath(args.Length > 2 ? args[2] : Path.Combine(Environment.CurrentDirectory, "front-data-storage"));
            var logPath = Path.GetFullPath(args.Length > 3 ? args[3] : Path.Combine(Environment.CurrentDirectory, "front-runner.log"));

            if (AppDomain.CurrentDomain.IsDefaultAppDomain())
            {
                if (!File.Exists(pluginPath))
                {
                    Console.Error.WriteLine($"plug-in assembly not found: {pluginPath}");
                    return 2;
                }

                var configFile = pluginPath + ".config";
                var setup = new AppDomainSetup
                {
                    ApplicationBase = runnerDir,
                    ConfigurationFile = configFile
                };

                // Mono's settings provider reads "<entry assembly>.config", not the domain's
                // ConfigurationFile: there the runner enters the new domain from a copy of itself that
                // sits beside a copy of the plug-in's config.
                var entryPath = runnerPath;
                string shadowDir = null;
                if (Type.GetType("Mono.Runtime") != null && File.Exists(configFile))
                {
                    RemoveStaleCopies();
                    shadowDir = Path.Combine(Path.GetTempPath(), "front-runner-" + System.Diagnostics.Process.GetCurrentProcess().Id);
                    Directory.CreateDirectory(shadowDir);
                    entryPath = Path.Combine(shadowDir, Path.GetFileName(runnerPath));
                    File.Copy(runnerPath, entryPath, true);
                    File.Copy(configFile, entryPath + ".config", true);
                }

                int code;
                try
                {
                    var domain = AppDomain.CreateDomain(DomainName, null, setup);
                    code = domain.ExecuteAssembly(entryPath, new[] { pluginPath, dataPath, storageDir, logPath });
                }
                finally
                {
                    if (shadowDir != null)
                        try { Directory.Delete(shadowDir, true); } catch (Exception) { /* a temp copy */ }
                }
                // Plug-in timers and threads may outlive the unload; the front process ends here.
                Environment.Exit(code);
                return code;
            }

            return RunFront(pluginPath, dataPath, storageDir, logPath);
        }

        /// <summary>Temp copies left by runners that were killed (their process is gone).</summary>
        private static void RemoveStaleCopies()
        {
            foreach (var dir in Directory.GetDirectories(Path.GetTempPath(), "front-runner-*"))
            {
                if (!int.TryParse(Path.GetFileName(dir).Substring("front-runner-".Length), out var pid))
                    continue;
                try
                {
                    System.Diagnostics.Process.GetProcessById(pid).Dispose();
                }
                catch (ArgumentException)
                {
                    try { Directory.Delete(dir, true); } catch (Exception) { /* someone else's */ }
                }
            }
        }

        private static int RunFront(string pluginPath, string dataPath, string storageDir, string logPath)
        {
            var utf8 = new UTF8Encoding(false);
            var stdout = new StreamWriter(Console.OpenStandardOutput(), utf8) { AutoFlush = true };
            Console.SetOut(stdout);
            var stdin = new StreamReader(Console.OpenStandardInput(), utf8);

            var pluginDir = Path.GetDirectoryName(pluginPath);
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                var candidate = Path.Combine(pluginDir, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(candidate) ? Assembly.LoadFrom(candidate) : null;
            };

            var config = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            stdout.WriteLine($"plug-in:     {pluginPath}");
            stdout.WriteLine($"config:      {config}{(File.Exists(config) ? "" : " (missing: the plug-in's defaults apply)")}");
            stdout.WriteLine($"front data:  {dataPath}");
            stdout.WriteLine($"log:         {logPath}");
            stdout.WriteLine($"storage dir: {storageDir}");

            using (var host = new FrontHost(dataPath, storageDir, logPath, stdin, stdout))
            {
                host.EchoInput = Console.IsInputRedirected;
                host.Log.Info($"Front runner started: plug-in {pluginPath}, front data {dataPath}, storage {storageDir}");
                var assembly = Assembly.LoadFrom(pluginPath);
                host.LoadPlugins(assembly);
                host.Run();
            }
            return 0;
        }
    }
}
