/*
 * Presents one encrypted MessagePack session file as an ISessionFile, decrypted with the user's ID
 * as the key. The constructor opens a MsgPackFileReader, which parses the header at once. Header
 * and Entries delegate to that reader, and the entries are cached after the first read. JSON works
 * independently: it opens a second reader over the same path, reads both header and entries, and
 * converts them with JSONSession.
 */
using System;
using System.Collections.Generic;
using MsgPack;
using MsgPack.Serialization;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.Utils.IO.Session.Crypyo;
using Tobii.Statistics.Client.Utils.JSON;

namespace Tobii.Statistics.Client.Utils.IO.Session.MessagePack
{
    public class MsgPackSessionReader : ISessionFile
    {
        private readonly IUserInformation _userInformation;
        private readonly string _file;
        private MsgPackFileReader _msgpackFile;

        public MsgPackSessionReader(string file, IUserInformation userInformation)
        {
            _file = file;
            _userInformation = userInformation;
            try
            {
                _msgpackFile = new MsgPackFileReader(file, userInformation.UserID);
            }
            catch (Exception)
            {
                // The field is still null when construction fails, so this Dispose call does
                // nothing. The exception is rethrown to the caller.
                Dispose();
                throw;
            }
        }

        public string FileName => _file;

        public ISessionHeader Header => _msgpackFile.Header;

        public IList<Entry> Entries()
        {
            return _msgpackFile.Entries();
        }

        public string JSON
        {
            get
            {
                try
                {
                    // A fresh reader is used here because the long-lived reader's stream may
                    // already have been consumed by Entries.
                    using (var d = new MsgPackFileReader(_file, _userInformation.UserID))
                    {
                        var headerdata = d.Header;
                        var entrydata = d.Entries();
                        return new JSONSession(headerdata, entrydata).ToString();
                    }
                }
                catch (Exception)
                {
                }

                // Any failure, including a wrong key, a corrupt file or a conversion error,
                // returns null instead of throwing.
                return null;
            }
        }

        public void Dispose()
        {
            // Setting the field to null makes repeated Dispose calls harmless. After disposal,
            // Header and Entries have no reader to delegate to.
            if (_msgpackFile != null)
            {
                _msgpackFile.Dispose();
                _msgpackFile = null;
            }
        }
    }
}
