/*
 * Writes the plain-text report of one package run to a StreamWriter owned by the caller. LogHeader
 * and LogFooter frame the run with local begin and end times, and Log adds a timestamped line
 * between them.
 */
using System;
using System.Globalization;
using System.IO;

namespace Tobii.EyeX.Diagnostics.Logging
{
    public class DataCollectorReporter
    {
        private StreamWriter _output;

        public DataCollectorReporter(StreamWriter output)
        {
            _output = output;
        }

        public void LogHeader()
        {
            _output.WriteLine("CREATING DIAGNOSTIC SUPPORT PACKAGE");
            _output.WriteLine("----------------------------------------");
            _output.WriteLine("FORMAT: 1");
            _output.WriteLine(string.Format(CultureInfo.InvariantCulture, "BEGIN : {0}", DateTime.Now));
            _output.WriteLine("----------------------------------------");
        }

        public void LogFooter(){
            _output.WriteLine("----------------------------------------");
            _output.WriteLine("DONE CREATING DIAGNOSTIC SUPPORT PACKAGE");
            _output.WriteLine("----------------------------------------");
            _output.WriteLine(string.Format(CultureInfo.InvariantCulture,"END : {0}",DateTime.Now));
            _output.WriteLine("----------------------------------------");
        }

        /// <summary>
        /// Any exception from the write is swallowed, so a failing report stream cannot interrupt a
        /// collector. LogHeader and LogFooter have no such guard and can throw.
        /// </summary>
        public void Log(string text)
        {
            try
            {
                _output.WriteLine("{0} : {1}",DateTime.Now,text);
            }
            catch (Exception)
            {
            }
        }
    }
}
