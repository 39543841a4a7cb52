// STAND-IN for the POS front (host), not the real program: the front's terminal. One input pump reads
// the host's TextReader on its own thread, one line at a time and only when something wants one: a
// popup or the command loop waiting, or a new scanner subscription (BeOpen KeyboardListener). While a
// listener is subscribed the line goes to it as one scan (scanner first); otherwise to whoever waits.
// The plug-in blocks in CollectData waiting for the scan, so the line must be read on another thread.
// Popups (IViewManager) print to the output and read their answers from the pump.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using BeOpen.Devices.KeyboardListener;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;

namespace FrontRunner
{
    public sealed class InputPump : IDisposable
    {
        private readonly TextReader _input;
        private readonly TextWriter _output;
        private readonly object _gate = new object();
        private readonly Queue<string> _lines = new Queue<string>();
        private readonly Thread _thread;
        private int _waiting;
        private bool _scanWanted;
        private bool _eof;
        private bool _stopped;

        public InputPump(TextReader input, TextWriter output, bool echo)
        {
            _input = input;
            _output = output;
            Echo = echo;
            KeyboardListener.Subscribed += Wake;
            _thread = new Thread(ReadLoop) { IsBackground = true, Name = "front input pump" };
            _thread.Start();
        }

        /// <summary>Print each line read after its prompt (the input is not a terminal that shows it).</summary>
        public bool Echo { get; set; }

        public bool EndOfInput { get { lock (_gate) return _eof && _lines.Count == 0; } }

        /// <summary>A new subscription wants one scanned line.</summary>
        private void Wake()
        {
            lock (_gate)
            {
                _scanWanted = true;
                Monitor.PulseAll(_gate);
            }
        }

        private void ReadLoop()
        {
            while (true)
            {
                lock (_gate)
                {
                    // Read only on demand: a waiter without a queued line, or a new scanner
                    // subscription (one line per subscription: the listener that got its scan
                    // unsubscribes on its own thread, and the next line must not race that).
                    while (!_stopped && _waiting <= _lines.Count && !(_scanWanted && KeyboardListener.HasSubscribers))
                        Monitor.Wait(_gate, 100);
                    if (_stopped) return;
                }

                string line;
                try { line = _input.ReadLine(); }
                catch (Exception) { line = null; }

                if (line == null)
                {
                    lock (_gate) { _eof = true; Monitor.PulseAll(_gate); }
                    return;
                }

                if (KeyboardListener.HasSubscribers)
                {
                    lock (_gate) _scanWanted = false;
                    Write(Echo ? "[scanner] " + line + Environment.NewLine : "[scanner] line scanned" + Environment.NewLine);
                    try { KeyboardListener.Scan(line); }
                    catch (Exception ex) { Write("[scanner] listener failed: " + ex.Message + Environment.NewLine); }
                    continue;
                }

                lock (_gate)
                {
                    _lines.Enqueue(line);
                    Monitor.PulseAll(_gate);
                }
            }
        }

        /// <summary>Prints the prompt and waits for the next line; null at the end of the input.</summary>
        public string ReadLine(string prompt)
        {
            if (!string.IsNullOrEmpty(prompt))
                Write(prompt);
            string line;
            lock (_gate)
            {
                _waiting++;
                Monitor.PulseAll(_gate);
                try
                {
                    while (_lines.Count == 0 && !_eof && !_stopped)
                        Monitor.Wait(_gate);
                    line = _lines.Count > 0 ? _lines.Dequeue() : null;
                }
                finally
                {
                    _waiting--;
                }
            }
            if (Echo || line == null)
                Write((line ?? "<end of input>") + Environment.NewLine);
            return line;
        }

        private void Write(string text)
        {
            _output.Write(text);
            _output.Flush();
        }

        public void Dispose()
        {
            KeyboardListener.Subscribed -= Wake;
            lock (_gate)
            {
                _stopped = true;
                Monitor.PulseAll(_gate);
            }
        }
    }

    public sealed class ReceiptPrinter : IReceiptPrinter
    {
    }

    /// <summary>The front's popups, asked on the terminal.</summary>
    public sealed class TerminalViewManager : IViewManager
    {
        private readonly InputPump _pump;
        private readonly TextWriter _output;

        public TerminalViewManager(InputPump pump, TextWriter output)
        {
            _pump = pump;
            _output = output;
        }

        private void Print(string text)
        {
            _output.WriteLine(text);
            _output.Flush();
        }

        private static string Indent(string text) => "  " + (text ?? string.Empty).Replace("\n", "\n  ");

        /// <returns>The 0-based number typed, or -1 (empty, not a number, out of range, end of input).</returns>
        public int ShowChooserPopup(string title, IReadOnlyList<string> items)
        {
            Print($"[chooser] {title}");
            for (var i = 0; i < items.Count; i++)
                Print($"  {i}. {items[i]}");
            var line = _pump.ReadLine("choose a number (empty: cancel)> ");
            return int.TryParse(line?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) && n >= 0 && n < items.Count ? n : -1;
        }

        public bool ShowYesNoPopup(string title, string message)
        {
            Print($"[yes/no] {title}");
            Print(Indent(message));
            var answer = _pump.ReadLine("y/n> ")?.Trim().ToLowerInvariant();
            return answer == "y" || answer == "yes" || answer == "д" || answer == "да";
        }

        public void ShowOkPopup(string title, string message)
        {
            Print($"[ok] {title}");
            Print(Indent(message));
        }

        /// <returns>A NumberInputDialogResult, or null when nothing (or not a number) is typed.</returns>
        public IInputDialogResult ShowInputDialog(string title, InputDialogTypes type)
        {
            Print($"[input {type}] {title}");
            var line = _pump.ReadLine("number (empty: cancel)> ");
            return TryNumber(line, out var number) ? new NumberInputDialogResult(number) : null;
        }

        /// <returns>
        /// A PhoneInputDialogResult for a line starting with "+" or of 10 or more digits, a
        /// NumberInputDialogResult for another number, null for an empty line or other text.
        /// </returns>
        public IInputDialogResult ShowExtendedInputDialog(string title, string subtitle, ExtendedInputDialogSettings settings)
        {
            Print($"[input] {title}");
            if (!string.IsNullOrEmpty(subtitle)) Print(Indent(subtitle));
            if (settings != null && settings.EnablePhone) Print($"  phone: {settings.TabTitlePhone} (type +7... or 10+ digits)");
            if (settings != null && settings.EnableNumericString) Print($"  number: {settings.TabTitleNumericString}");
            var line = _pump.ReadLine("phone or number (empty: cancel)> ")?.Trim();
            if (string.IsNullOrEmpty(line))
                return null;
            if (line.StartsWith("+") || (line.Length >= 10 && IsDigits(line)))
                return new PhoneInputDialogResult(line);
            return TryNumber(line, out var number) ? new NumberInputDialogResult(number) : null;
        }

        private static bool IsDigits(string s)
        {
            foreach (var c in s)
                if (!char.IsDigit(c)) return false;
            return true;
        }

        private static bool TryNumber(string line, out decimal number)
        {
            number = 0m;
            var text = line?.Trim().Replace(',', '.');
            return !string.IsNullOrEmpty(text) && decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out number);
        }
    }
}
