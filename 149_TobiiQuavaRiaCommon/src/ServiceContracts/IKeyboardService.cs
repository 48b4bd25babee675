/*
 * Lets a client show or hide the on-screen keyboard remotely. There is no callback contract, and
 * both calls may fail with a typed fault.
 */
namespace Tobii.QuavaRia.Common.ServiceContracts
{
    using System.ServiceModel;
    using Data;
    using ServiceBase;

    [ServiceContract]
    public interface IKeyboardService
    {
        /// <summary>
        /// dock is nullable, so a caller may leave the dock side unset.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFaultDescriptor))]
        void ShowKeyboard(WindowsControlKeyboardDockSide? dock, bool enterCloses);

        [OperationContract]
        [FaultContract(typeof(ServiceFaultDescriptor))]
        void HideKeyboard();
    }
}
