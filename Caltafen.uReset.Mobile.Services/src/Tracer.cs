/*
 * Keeps an in-memory trace log, reached through a lazily created shared instance. LogMessage
 * stamps each message with the local time, appends it to a list and echoes it to the debug output.
 * PrintLogMessages joins all entries, one per line, for display. The list lasts for the life of
 * the process and grows by one entry on each call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Caltafen.uReset.Mobile.Services
{
    public class Tracer
    {
        static List<string> _logMessages;
        static Tracer _instance;

        Tracer()
        {
            _logMessages = new List<string>();
        }

        public static Tracer Instance => _instance ?? (_instance = new Tracer());

        public string PrintLogMessages
        {
            get
            {
                if (_logMessages.Count == 0)
                {
                    // An empty log returns a fixed placeholder text instead of an empty string.
                    return "No messages has been logged";
                }
                else
                {
                    var sb = new StringBuilder();
                    foreach (var msg in _logMessages)
                    {
                        sb.AppendLine(msg);
                    }

                    return sb.ToString();
                }
            }
        }

        public void LogMessage(String message)
        {
            var tracerDate = DateTime.Now;
            // Each entry carries local time to milliseconds, e.g. "14:05:09.123: CaltafenLog -
            // message".
            var logMessage = $"{tracerDate:HH:mm:ss.fff}: CaltafenLog - {message}";

            _logMessages.Add(logMessage);
            Debug.WriteLine(logMessage);
        }
    }
}
