namespace Tobii.License.Helper
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// Class for printing the help text.
    /// </summary>
    public class PrintHelp
    {
        /// <summary>
        /// Print the help to console.
        /// </summary>
        public static void Print()
        {
            // Lines are gathered first and joined once, so the whole text goes out in a single
            // write.
            var msg = new List<string>();

            var mans = new List<string>
                    {
                        "If no arguments are supplied, this text is printed.",
                        "=============================================================================",
                        string.Empty,
                        "Arguments",
                        "Info: arguments are sent to the application on startup.",
                        "-----------------------------------------------------------------------------",
                        "  -productId\t\tSets the product id. Example: -productId 1",
                        "  -productName\t\tSets the product name. Example: -productName \"A product name\"",
                        "  -persistenceKey\tSets the persistence key.",
                        "  -publicKey\t\tSets the public key.",
                        "  -encryptionKey\tSets the encryption key.",
                        "  -version\t\tSets the version.",
                        "  -live\t\tSets whether or not the live server is used.",
                        "  -f, --filepath\tSets the path to the license blob xml-file. Example: -t c:\\temp\\license.blob",
                        "  -h, --help\t\tPrints the help text",
                        "  -l, --log\t\tLog all commands and events to a file, if no file path is provided the default is used (C:\\Temp\\tomte.log). Example: -l C:\\SOME_FOLDER\\LOG_FILE",
                        "  -s, --silent\t\tRun in silent mode. Produces no console window.",
                        "  -a, --activate\tActivate a provided activation key. Example: -a ACTIVATION_KEY",
                        "  -p, --print\t\tShow the current licenseinformation stored on this computer.",
                        "  -u, --uninstall\tUninstall the license currently installed on the computer.",
                        "=============================================================================",
                        string.Empty
                    };

            var comms = new List<string>
                    {
                        "Commands",
                        "Info: commands are used when the application is run in console mode.",
                        "      All arguments can be used as commands if the dashes (-) are omitted.",
                        "-----------------------------------------------------------------------------",
                        "     exit\tShut down the application.",
                        "  q, quit\tShut down the application.",
                        "=============================================================================",
                        string.Empty
                    };

            msg.AddRange(mans);
            msg.AddRange(comms);

            // The join puts no newline after the last entry, so the trailing empty entry of each
            // list yields the blank line between sections.
            PrintCommon(string.Join(Environment.NewLine, msg));
        }

        /// <summary>
        /// Checks if a string is longer than a provided buffer.
        /// </summary>
        /// <param name="tm"> The string to check.         </param>
        /// <param name="buf"> The buffer, in characters.         </param>
        /// <returns> A list of strings that are all shorter than the provided buffer.         </returns>
        private static IEnumerable<string> CheckIfLongerThanBuffer(string tm, int buf)
        {
            var temp = tm;
            var retval = new List<string>();
            while (true)
            {
                // Loop ends only here: text that fits in the buffer, including an empty string, is
                // added whole as the last piece.
                if (temp.Length <= buf)
                {
                    retval.Add(temp);
                    return retval;
                }

                // Scans back from position buf for the nearest whitespace, so each piece is at
                // most buf characters and the break comes right after a blank. Example: for "aaa
                // bbb ccc" with buf 5, the blank at index 3 gives 4, so "aaa " is taken and "bbb
                // ccc" carries on.
                var blankPos = GetClosestBlank(temp.ToCharArray(), buf);
                retval.Add(string.Format("{0}", temp.Substring(0, blankPos)));

                // The blank stays at the end of the piece just added, so the remaining text starts
                // after it.
                temp = temp.Remove(0, blankPos);
            }
        }

        /// <summary>
        /// Scan a list for blanks from the provided position to the beginning of the list.
        /// </summary>
        /// <param name="tm"> The list to scan. </param>
        /// <param name="buf"> The start position. </param>
        /// <returns> The position right after the closest blank space. </returns>
        private static int GetClosestBlank(IList<char> tm, int buf)
        {
            while (true)
            {
                // Looks at the character before buf, so the returned value is the length of a
                // prefix ending in whitespace. The caller only gets here when the text is longer
                // than buf, so tm[buf - 1] is in range on the first pass.
                if (string.IsNullOrWhiteSpace(tm[buf - 1].ToString(CultureInfo.InvariantCulture)))
                {
                    return buf;
                }

                // If no whitespace lies in the first buf characters, buf falls to zero and tm[-1]
                // throws.
                buf--;
            }
        }

        /// <summary>
        /// Print a string to console.
        /// </summary>
        /// <param name="message"> The string to print. </param>
        private static void PrintCommon(string message)
        {
            // The banner always comes before the text, framed by blank lines so it stands apart
            // from other console output.
            System.Console.Out.WriteLine();
            System.Console.Out.WriteLine("======================");
            System.Console.Out.WriteLine(" Tobii.License.Helper");
            System.Console.Out.WriteLine("======================");
            System.Console.Out.WriteLine();
            System.Console.Out.WriteLine(message);
            System.Console.Out.WriteLine();
        }
    }
}
