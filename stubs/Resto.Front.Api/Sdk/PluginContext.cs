// STAND-IN for the POS front SDK (Resto.Front.Api): only what the plug-in calls, written from its callers.
// PluginContext (the plug-in's entry to the front), the log interface and the default file log.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Resto.Front.Api
{
    /// <summary>
    /// The front's services as the plug-in sees them. The host sets them with <see cref="Initialize"/>
    /// before it creates any plug-in. <see cref="Log"/> is never null: until a host replaces it, it is a
    /// <see cref="FileLog"/> writing to "ralbelix-plugin.log" in the current directory.
    /// </summary>
    public static class PluginContext
    {
        public const string DefaultLogFileName = "ralbelix-plugin.log";

        private static ILog _log;
        private static readonly object LogLock = new object();

        public static IOperationService Operations { get; private set; }

        public static INotificationService Notifications { get; private set; }

        public static IIntegrationService Integration { get; private set; }

        public static ILog Log
        {
            get
            {
                if (_log != null)
                    return _log;
                lock (LogLock)
                {
                    return _log ?? (_log = new FileLog(Path.Combine(Environment.CurrentDirectory, DefaultLogFileName)));
                }
            }
        }

        /// <summary>
        /// Host side: hands the front's services to the plug-ins. A null <paramref name="log"/> keeps the
        /// current (by default the file) log.
        /// </summary>
        public static void Initialize(IOperationService operations, INotificationService notifications, ILog log, IIntegrationService integration)
        {
            Operations = operations;
            Notifications = notifications;
            Integration = integration;
            if (log != null)
            {
                lock (LogLock)
                {
                    _log = log;
                }
            }
        }
    }

    public interface ILog
    {
        void Info(string message);
        void InfoFormat(string format, params object[] args);
        void Warn(string message);
        void WarnFormat(string format, params object[] args);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    /// <summary>
    /// Appends timestamped lines to a file. Writes are serialized; a failing write is dropped so the
    /// log never breaks its caller.
    /// </summary>
    public sealed class FileLog : ILog
    {
        private static readonly object WriteLock = new object();
        private static readonly Encoding Utf8NoBom = new UTF8Encoding(false);

        public FileLog(string path)
        {
            Path = path ?? throw new ArgumentNullException(nameof(path));
        }

        public string Path { get; }

        public void Info(string message) => Write("INFO", message, null);

        public void InfoFormat(string format, params object[] args) => Write("INFO", SafeFormat(format, args), null);

        public void Warn(string message) => Write("WARN", message, null);

        public void WarnFormat(string format, params object[] args) => Write("WARN", SafeFormat(format, args), null);

        public void Error(string message) => Write("ERROR", message, null);

        public void Error(string message, Exception exception) => Write("ERROR", message, exception);

        private static string SafeFormat(string format, object[] args)
        {
            try
            {
                return string.Format(CultureInfo.InvariantCulture, format ?? string.Empty, args ?? new object[0]);
            }
            catch (FormatException)
            {
                return format + " [" + string.Join(", ", args ?? new object[0]) + "]";
            }
        }

        private void Write(string level, string message, Exception exception)
        {
            var line = new StringBuilder()
                .Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture))
                .Append(" [").Append(level).Append("] ")
                .Append(message);
            if (exception != null)
                line.Append(Environment.NewLine).Append(exception);
            line.Append(Environment.NewLine);

            try
            {
                lock (WriteLock)
                {
                    File.AppendAllText(Path, line.ToString(), Utf8NoBom);
                }
            }
            catch (Exception)
            {
                // The log must never throw into the plug-in.
            }
        }
    }
}
