/*
 * Writes timestamped, level-tagged log lines to the console and, on Windows, to the main window's
 * log text box. Both public methods share the LogLevel filter and header choice. WriteLineMultiple
 * also emits one output line per line break, and WriteToLogTextBox moves text-box updates onto the
 * UI thread.
 */
using System;

namespace Peripheral_FX
{
    public static class Logger
    {
        /// <summary>
        /// Shared threshold: a message is written only when its level is at or below this value.
        /// </summary>
        public static int LogLevel = LoggingLevel.Debug;

        public static void WriteLine(int level, string message)
        {
            if (level > LogLevel)
                return;

            string lineHeader = "";

            // A level matching no case keeps the empty header, so the line still prints with only
            // the timestamp and message.
            switch (level)
            {
                case LoggingLevel.Error: lineHeader = "Error   :"; break;
                case LoggingLevel.Warning: lineHeader = "Warning :"; break;
                case LoggingLevel.Info: lineHeader = "Info    :"; break;
                case LoggingLevel.Debug: lineHeader = "Debug   :"; break;
            }

            // The log box is a WPF control, and WPF runs on Windows only. It is written in a
            // method of its own, so this one compiles where WPF can't be loaded.
            if (OperatingSystem.IsWindows())
                WriteToLogTextBox(DateTime.Now.ToString("HH:mm:ss") + " " + lineHeader + " " + message + "\r\n");
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + lineHeader + " " + message);
        }

        public static void WriteLineMultiple(int level, string message)
        {
            if (level > LogLevel)
                return;

            string lineHeader = "";

            switch (level)
            {
                case LoggingLevel.Error: lineHeader = "Error   :"; break;
                case LoggingLevel.Warning: lineHeader = "Warning :"; break;
                case LoggingLevel.Info: lineHeader = "Info    :"; break;
                case LoggingLevel.Debug: lineHeader = "Debug   :"; break;
            }


            // CRLF is folded to CR before splitting on CR, so no stray LF is left behind, though a
            // lone LF stays inside its piece. Example: "a\r\nb\r" becomes "a\rb\r" and splits into
            // "a", "b" and "", giving three lines, the last with an empty message.
            message = message.Replace("\r\n", "\r");
            string[] MultipleMessages = message.Split('\r');

            foreach (string msg in MultipleMessages)
            {
                if (OperatingSystem.IsWindows())
                    WriteToLogTextBox(DateTime.Now.ToString("HH:mm:ss") + " " + lineHeader + " " + msg + "\r\n");
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + lineHeader + " " + msg);
            }
        }
    

        private static void WriteToLogTextBox(string line)
        {
            if (Engine.Properties.AppMainWindow != null)
            {
                if (Engine.Properties.AppMainWindow.LogTextBox != null)
                {
                    // Invoke runs the update on the window's UI thread and blocks the caller until
                    // it finishes, while the null checks above run on the calling thread.
                    Engine.Properties.AppMainWindow.Dispatcher.Invoke(() =>
                    {
                        Engine.Properties.AppMainWindow.LogTextBox.AppendText(line);
                        // Moving the caret to the end and scrolling keep the newest line in view.
                        Engine.Properties.AppMainWindow.LogTextBox.Focus();
                        Engine.Properties.AppMainWindow.LogTextBox.CaretIndex = Engine.Properties.AppMainWindow.LogTextBox.Text.Length;
                        Engine.Properties.AppMainWindow.LogTextBox.ScrollToEnd();
                    });
                }
            }
        }
    }
}
