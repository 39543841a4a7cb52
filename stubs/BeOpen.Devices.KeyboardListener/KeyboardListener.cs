// STAND-IN: the barcode-scanner keyboard hook (a device) cannot be had here. This plain stand-in
// keeps the members the plug-in calls (Clear, NewText) and lets the host hand a typed line to the
// listeners that are subscribed, as one scanned line.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BeOpen.Devices.KeyboardListener
{
    public class NewStringEventArgs : EventArgs
    {
        public NewStringEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public class KeyboardListener
    {
        private static readonly List<KeyboardListener> Listeners = new List<KeyboardListener>();
        private EventHandler<NewStringEventArgs> _newText;

        /// <summary>Raised (host side) each time a handler subscribes to any listener.</summary>
        public static event Action Subscribed;

        public KeyboardListener()
        {
            lock (Listeners) Listeners.Add(this);
        }

        public event EventHandler<NewStringEventArgs> NewText
        {
            add
            {
                lock (Listeners) _newText += value;
                Subscribed?.Invoke();
            }
            remove
            {
                lock (Listeners) _newText -= value;
            }
        }

        /// <summary>Drops keystrokes typed before now; the stand-in keeps none, so nothing is left.</summary>
        public void Clear()
        {
        }

        /// <summary>Host side: true while some listener has a subscriber.</summary>
        public static bool HasSubscribers
        {
            get { lock (Listeners) return Listeners.Any(l => l._newText != null); }
        }

        /// <summary>Host side: hands one scanned line to every subscribed listener.</summary>
        public static void Scan(string text)
        {
            List<EventHandler<NewStringEventArgs>> handlers;
            lock (Listeners) handlers = Listeners.Where(l => l._newText != null).Select(l => l._newText).ToList();
            foreach (var handler in handlers) handler(null, new NewStringEventArgs(text));
        }
    }
}
