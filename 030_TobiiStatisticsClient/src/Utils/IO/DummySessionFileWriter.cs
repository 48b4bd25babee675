/*
 * A session writer that accepts a header and entries and discards them. Flush is stored but has no
 * effect.
 */
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Utils.IO
{
    public class DummySessionFileWriter : ISessionFileWriter
    {
        public void Dispose()
        {
        }

        public void Initialize(ISessionHeader header)
        {
        }

        public void Write(Entry entry)
        {
        }

        public bool Flush { get; set; }
    }
}
