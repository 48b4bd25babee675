namespace Frontend.Services
{
    /// <summary>
    /// Records the licence acceptance; an acceptance made before the product is installed is
    /// postponed until the install is done.
    /// </summary>
    public interface IEulaRegistrator
    {
        bool HasEulaAlreadyBeenAccepted();

        void SetEulaAcceptedFlag();

        void HandlePostponedEulaAcceptedFlag();
    }
}
