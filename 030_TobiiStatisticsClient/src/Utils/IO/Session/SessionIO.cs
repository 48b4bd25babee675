/*
 * Creates encrypted MessagePack session writers and readers for a given file. Both use the current
 * user's ID as the key, so only a session written under the same user ID can be read back.
 */
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Utils.IO.Session.MessagePack;

namespace Tobii.Statistics.Client.Utils.IO.Session
{
    public class SessionIO : ISessionIO
    {
        private readonly IUserInformation _userInformation;

        public SessionIO(IUserInformation userInformation)
        {
            _userInformation = userInformation;
        }

        public ISessionFileWriter CreateWriter(IFile file)
        {
            return new MsgPackFileWriter(file.FullName, _userInformation.UserID);
        }

        public ISessionFile ReadSession(IFile file)
        {
            return new MsgPackSessionReader(file.FullName, _userInformation);
        }
    }
}
