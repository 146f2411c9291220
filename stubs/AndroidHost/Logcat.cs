// Android sends an app's standard output and error to logcat, not to the screen. The host does the same:
// everything the app writes goes to DATA/logcat.txt; lines of the stand-ins that a user would see
// (a link opened, a share sheet, a notification, another app started…) are also kept for the next screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AndroidHost
{
    internal sealed class Logcat : TextWriter
    {
        static readonly string[] SeenTags = { "[open]", "[share]", "[email]", "[clipboard]", "[media]", "[push]", "[notification", "[android]" };
        readonly StreamWriter file;
        readonly StringBuilder line = new StringBuilder();
        readonly List<string> events = new List<string>();
        readonly object gate = new object();

        public Logcat(string path)
        {
            file = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
        }

        public override Encoding Encoding => Encoding.UTF8;

        public override void Write(char value)
        {
            lock (gate)
            {
                if (value == '\n') { EndLine(); return; }
                line.Append(value);
            }
        }

        public override void Write(string value)
        {
            if (value == null) return;
            lock (gate) foreach (var c in value) { if (c == '\n') EndLine(); else line.Append(c); }
        }

        public override void WriteLine(string value)
        {
            lock (gate)
            {
                // A stand-in's message may span lines: it is one event.
                var text = line + (value ?? "");
                line.Clear();
                file.WriteLine(text);
                foreach (var tag in SeenTags)
                    if (text.StartsWith(tag, StringComparison.Ordinal)) { events.Add(text.TrimEnd()); break; }
            }
        }

        void EndLine()
        {
            var text = line.ToString().TrimEnd('\r');
            line.Clear();
            file.WriteLine(text);
            foreach (var tag in SeenTags)
                if (text.StartsWith(tag, StringComparison.Ordinal)) { events.Add(text); break; }
        }

        /// <summary>The user-visible events written since the last call.</summary>
        public List<string> TakeEvents()
        {
            lock (gate)
            {
                var list = new List<string>(events);
                events.Clear();
                return list;
            }
        }
    }
}
