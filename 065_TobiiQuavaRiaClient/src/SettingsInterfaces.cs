using System;
using System.Collections.ObjectModel;

namespace Tobii.QuavaRia.Client
{
    // What Settings hands out: the settings of this client and of all clients, the current and all user
    // profiles, and the server's own settings.

    public interface ICurrentClientSettings
    {
        event EventHandler<ClientSettingsChangedEventArgs> SettingsChanged;

        ClientSettings GetSettings();

        void UpdateSettings(ClientSettings settings);
    }

    public interface IAllClientsSettings
    {
        event EventHandler<EventArgs> RegisteredClientsChanged;

        event EventHandler<ClientSettingsChangedEventArgs> ClientSettingsChanged;

        ReadOnlyCollection<string> RegisteredClients { get; }

        ReadOnlyCollection<string> PubliclyVisibleClients { get; }

        ClientSettings GetClientSettings(string clientName);
    }

    public interface ICurrentUserSettings
    {
        event EventHandler<UserProfileSwitchedEventArgs> UserProfileSwitched;

        event EventHandler<UserProfileChangedEventArgs> UserProfileChanged;

        event EventHandler<ClientInteractionSettingsChangedEventArgs> ClientInteractionSettingsChanged;

        event EventHandler<ClientPropertyStoreChangedEventArgs> ClientPropertyStoreChanged;

        string Name { get; }

        void SwitchTo(string userProfileName);

        UserProfile GetProfile();

        void UpdateProfile(UserProfile profile);

        InteractionSettings GetClientInteractionSettings(string clientName);

        void UpdateClientInteractionSettings(string clientName, InteractionSettings settings);

        ClientPropertyDictionary GetClientPropertyStore();

        void UpdateClientPropertyStore(ClientPropertyDictionary properties);

        InteractionSettings GetEffectiveInteractionSettings(string clientName);
    }

    public interface IAllUsersSettings
    {
        event EventHandler<UserProfileChangedEventArgs> ProfileAdded;

        event EventHandler<UserProfileChangedEventArgs> ProfileRemoved;

        event EventHandler<UserProfileChangedEventArgs> ProfileModified;

        event EventHandler<ClientInteractionSettingsChangedEventArgs> ClientInteractionSettingsChanged;

        event EventHandler<ClientPropertyStoreChangedEventArgs> ClientPropertyStoreChanged;

        ReadOnlyCollection<string> RegisteredProfiles { get; }

        UserProfile GetProfile(string userProfileName);

        UserProfile AddProfile(string userProfileName, string basedOn);

        void RemoveProfile(string userProfileName);

        void UpdateProfile(string userProfileName, UserProfile settings);

        InteractionSettings GetClientInteractionSettings(string userName, string clientName);

        void UpdateClientInteractionSettings(string userName, string clientName, InteractionSettings settings);

        ClientPropertyDictionary GetClientPropertyStore(string profileName);

        void UpdateClientPropertyStore(string profileName, ClientPropertyDictionary properties);

        InteractionSettings GetEffectiveInteractionSettings(string userName, string clientName);
    }

    public interface IServerSettings
    {
        event EventHandler<ServerSettingsChangedEventArgs> ServerSettingsChanged;

        ServerSettings GetServerSettings();

        void UpdateServerSettings(ServerSettings serverSettings);
    }
}
