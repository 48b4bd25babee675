/*
 * Base class for collectors that gather WMI data into a category folder. Subclasses implement the
 * two-argument Harvest and format each WMI property with PropertyToString. They report progress
 * through Log, which does nothing while Logger is unset. The one-argument Harvest passes a null
 * reporter.
 */
using System.Globalization;
using System.Management;
using System.Text;

namespace Tobii.EyeX.Diagnostics.Logging
{
    public abstract class AbstractWmiCollector : IDataCollector
    {
        protected AbstractWmiCollector(string category)
        {
            Category = category;
        }

        protected DataCollectorReporter Logger { get; set; }

        public string Category { get; private set; }

        public void Harvest(string outputFolder)
        {
            Harvest(outputFolder, null);
        }

        public abstract void Harvest(string outputFolder, DataCollectorReporter logger);

        /// <summary>
        /// Formats one property as "Name: value" followed by a line break. A missing name becomes
        /// UNNAMED and a null value leaves the value empty. An array lists each element followed by
        /// a space, so {1, 2} gives "Name: 1 2 " and a newline.
        /// </summary>
        protected string PropertyToString(PropertyData thing)
        {
            var builder = new StringBuilder();
            builder.Append(string.Format(CultureInfo.InvariantCulture, "{0}: ", thing.Name ?? "UNNAMED"));
            if (thing.Value != null)
            {
                if (thing.IsArray)
                {
                    foreach (var s in (System.Collections.IEnumerable)thing.Value)
                    {
                        builder.Append(string.Format(CultureInfo.InvariantCulture, "{0} ", s));
                    }
                    builder.AppendLine("");
                }
                else
                {
                    builder.AppendLine(thing.Value.ToString());
                }
            }
            else
            {
                builder.AppendLine("");
            }
            return builder.ToString();
        }

        protected void Log(string text)
        {
            if (Logger != null)
            {
                Logger.Log(text);
            }
        }
    }
}
