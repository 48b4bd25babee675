/*
 * Exposes the TEC client's current user name as an IUserNameProvider, re-raising the client's
 * change event with the name read from the client at the moment the event fires.
 */
using System;
using Tobii.GazeViewer.Common;
using ZalreRia.SharedComponents.Extensions;

namespace Tobii.GazeViewer.TecSuiteInteraction
{
    public sealed class TecUserNameProvider : IUserNameProvider
    {
        private readonly ITecSuiteClient _client;

        public TecUserNameProvider(ITecSuiteClient client)
        {
            _client = client;
            _client.CurrentUserNameChanged +=
                (sender, args) =>
                    CurrentUserNameChanged.Raise(sender, new CurrentUserNameChangedEventArgs(_client.CurrentUserName));
        }

        public event EventHandler<CurrentUserNameChangedEventArgs> CurrentUserNameChanged;

        public string CurrentUserName => _client.CurrentUserName;
    }
}
