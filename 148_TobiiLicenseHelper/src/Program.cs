namespace Tobii.License.Helper
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using Tobii.Licensing;

    /// <summary>
    /// Console front end of the licensing library, as PrintHelp describes it: the arguments set up the
    /// product and run actions; then, unless silent, the same words without dashes are read as commands
    /// from the console until exit or quit.
    /// </summary>
    public class Program
    {
        private const string DefaultLogPath = @"C:\Temp\tomte.log";

        private readonly TextReader _input;
        private readonly TextWriter _output;
        private readonly HelperLogger _logger;

        private int _productId;
        private string _productName;
        private string _persistenceKey;
        private string _publicKey;
        private string _encryptionKey;
        private string _version;
        private bool _live;
        private string _blobFilePath;

        public Program(TextReader input, TextWriter output)
        {
            _input = input;
            _output = output;
            _logger = new HelperLogger(output);
        }

        public static int Main(string[] args)
        {
            return new Program(Console.In, Console.Out).Run(args);
        }

        /// <summary>
        /// Runs the arguments, then the command loop unless silent; returns the process exit code.
        /// </summary>
        public int Run(string[] args)
        {
            try
            {
                if (args.Length == 0)
                {
                    PrintHelp.Print();
                }

                if (!Execute(args, true))
                {
                    return 0;
                }

                while (!_logger.Silent)
                {
                    _output.Write("> ");
                    var line = _input.ReadLine();
                    if (line == null || !Execute(Split(line), false))
                    {
                        break;
                    }
                }

                return 0;
            }
            finally
            {
                _logger.Dispose();
            }
        }

        /// <summary>
        /// Applies all settings first, then runs the actions in the order given.
        /// Returns false when the words ask to shut down.
        /// </summary>
        private bool Execute(IList<string> words, bool areArguments)
        {
            var actions = new List<Action>();
            for (var i = 0; i < words.Count; i++)
            {
                var word = words[i];
                var name = areArguments ? word.TrimStart('-') : word;
                if (areArguments && name == word)
                {
                    _logger.Write(string.Format(CultureInfo.InvariantCulture, "Unexpected argument '{0}'.", word));
                    continue;
                }

                try
                {
                    switch (name.ToLowerInvariant())
                    {
                        case "productid":
                            _productId = int.Parse(Next(words, ref i, name), CultureInfo.InvariantCulture);
                            break;
                        case "productname":
                            _productName = Next(words, ref i, name);
                            break;
                        case "persistencekey":
                            _persistenceKey = Next(words, ref i, name);
                            break;
                        case "publickey":
                            _publicKey = Next(words, ref i, name);
                            break;
                        case "encryptionkey":
                            _encryptionKey = Next(words, ref i, name);
                            break;
                        case "version":
                            _version = Next(words, ref i, name);
                            break;
                        case "live":
                            _live = true;
                            break;
                        case "f":
                        case "filepath":
                            _blobFilePath = Next(words, ref i, name);
                            break;
                        case "l":
                        case "log":
                            var logPath = i + 1 < words.Count && !words[i + 1].StartsWith("-", StringComparison.Ordinal) ? words[++i] : DefaultLogPath;
                            actions.Insert(0, () => _logger.OpenLogFile(logPath));
                            break;
                        case "s":
                        case "silent":
                            _logger.Silent = true;
                            break;
                        case "h":
                        case "help":
                            actions.Add(PrintHelp.Print);
                            break;
                        case "a":
                        case "activate":
                            var activationKey = Next(words, ref i, name);
                            actions.Add(() => WithValidator(validator => validator.CheckKey(activationKey)));
                            break;
                        case "p":
                        case "print":
                            actions.Add(() => WithValidator(validator => validator.ReadStoredKeys()));
                            break;
                        case "u":
                        case "uninstall":
                            actions.Add(() => WithValidator(validator =>
                            {
                                validator.ReadStoredKeys();
                                validator.ReleaseLicense();
                            }));
                            break;
                        case "exit":
                        case "q":
                        case "quit":
                            RunAll(actions);
                            return false;
                        default:
                            _logger.Write(string.Format(CultureInfo.InvariantCulture, "Unknown {0} '{1}'. Use -h for help.", areArguments ? "argument" : "command", word));
                            break;
                    }
                }
                catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is OverflowException)
                {
                    _logger.Error(ex.Message);
                }
            }

            RunAll(actions);
            return true;
        }

        private void RunAll(IEnumerable<Action> actions)
        {
            foreach (var action in actions)
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs an operation on a license validator made from the current product settings, reporting
        /// every license status it raises.
        /// </summary>
        private void WithValidator(Action<ILicenseValidator> operation)
        {
            var blob = _blobFilePath != null
                ? new LicenseBlob(_blobFilePath)
                : new LicenseBlob(_productId, _productName, _persistenceKey, _publicKey, _encryptionKey, _version, null, _live, StorageStrategy.QlmRegistry);

            var validator = LicenseFactory.CreateLicenseValidator(_logger, blob);
            try
            {
                validator.RaiseLicenseStatusEvent += OnLicenseStatus;
                operation(validator);
            }
            finally
            {
                validator.RaiseLicenseStatusEvent -= OnLicenseStatus;
                validator.Dispose();
            }
        }

        private void OnLicenseStatus(object sender, LicenseStatusEventArgs e)
        {
            var text = new StringBuilder("License status: " + e.Status);
            if (!string.IsNullOrEmpty(e.ActivationKey))
            {
                text.Append(", activation key: " + e.ActivationKey);
            }

            if (e.ExpireDate != DateTime.MinValue)
            {
                text.AppendFormat(CultureInfo.InvariantCulture, ", expires: {0:yyyy-MM-dd} ({1} days left)", e.ExpireDate, e.DaysLeft);
            }

            if (!string.IsNullOrEmpty(e.Message))
            {
                text.Append(" - " + e.Message);
            }

            _logger.Write(text.ToString());
        }

        private static string Next(IList<string> words, ref int i, string name)
        {
            if (i + 1 >= words.Count)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "'{0}' needs a value.", name));
            }

            return words[++i];
        }

        /// <summary>
        /// Splits a command line at blanks; double quotes keep blanks inside a word.
        /// </summary>
        private static IList<string> Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            var quoted = false;
            foreach (var c in line)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (word.Length > 0)
                    {
                        words.Add(word.ToString());
                        word.Clear();
                    }
                }
                else
                {
                    word.Append(c);
                }
            }

            if (word.Length > 0)
            {
                words.Add(word.ToString());
            }

            return words;
        }
    }
}
