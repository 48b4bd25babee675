/*
 * Acts as the dialog service by writing text to a console; it is used for argument errors and
 * silent installs. With a console attached, info goes to standard output and warnings and errors
 * go to standard error. Otherwise everything goes through Console.WriteLine. ChangeConsole decides
 * which path applies: it detaches, then attaches to the given process's console or, failing that,
 * the parent's. ShowOptionDialog never waits for input and always answers yes.
 */
using System;
using System.IO;

namespace ZalreRia.EyeAssist.Bootstrapper.Services
{
    public class ConsoleService : IDialogService, IDisposable
    {
        private enum Levels
        {
            Info,
            Warning,
            Error
        }

        /// <summary>
        /// Set only by ChangeConsole; true means each message opens a fresh standard stream instead
        /// of using Console.WriteLine.
        /// </summary>
        private bool _attachedConsole;

        public ConsoleService(int consoleProcessId)
        {
            // Joins the title to the message, and the message to the "OK" suffix in
            // ShowOptionDialog.
            Separator = '|';
            ChangeConsole(consoleProcessId);
        }

        /// <summary>
        /// Passes -1, the same value ChangeConsole falls back to when attaching to a specific
        /// process fails.
        /// </summary>
        public ConsoleService() :this(-1)
        {
            
        }

        ~ConsoleService()
        {
            Dispose();
        }

        public char Separator { get; set; }

        public void ShowMessage(string title, string message)
        {
            var consoleMessage = ConstructMessage(Levels.Info, title, message);
            if (_attachedConsole)
            {
                // A new writer with AutoFlush is opened for each message, so the line is written
                // before the writer is disposed.
                using (var stream = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true })
                {
                    stream.WriteLine(consoleMessage);
                }
            }
            else
            {
                Console.WriteLine(consoleMessage);
            }
        }

        public void ShowWarningMessage(string title, string message)
        {
            var consoleMessage = ConstructMessage(Levels.Warning, title, message);
            if (_attachedConsole)
            {
                using (var stream = new StreamWriter(Console.OpenStandardError()) { AutoFlush = true })
                {
                    stream.WriteLine(consoleMessage);
                }
            }
            else
            {
                Console.WriteLine(consoleMessage);
            }
        }

        public void ShowErrorMessage(string title, string message)
        {
            var consoleMessage = ConstructMessage(Levels.Error, title, message);
            if (_attachedConsole)
            {
                using (var stream = new StreamWriter(Console.OpenStandardError()) { AutoFlush = true })
                {
                    stream.WriteLine(consoleMessage);
                }
            }
            else
            {
                Console.WriteLine(consoleMessage);
            }
        }

        public bool ShowOptionDialog(string title, string message)
        {
            // With the default separator, ShowOptionDialog("Exit", "Quit?") prints
            // "[INFO]Exit|Quit?|OK" and returns true, so a close request in silent mode is always
            // accepted.
            ShowMessage(title, message + Separator + "OK");
            return true;
        }

        public void ChangeConsole(int consoleProcessId)
        {
            // Detaches first, because a process can be attached to only one console at a time.
            NativeMethods.FreeConsole();
            _attachedConsole = NativeMethods.AttachConsole(consoleProcessId);
            if (!_attachedConsole)
            {
                _attachedConsole = NativeMethods.AttachConsole(-1);
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                NativeMethods.FreeConsole();
            }
        }

        private string ConstructMessage(Levels level, string title, string message)
        {
            // ConstructMessage(Levels.Error, "Parsing Error", "x") gives "[ERROR]Parsing Error|x",
            // with no space after the bracket.
            return "[" + level.ToString().ToUpperInvariant() + "]" + title + Separator + message;
        }
    }
}
