using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;

namespace Tobii.QuavaRia.Common.ServiceBase
{
    /// <summary>
    /// Generic duplex service base. Provides access to the client callback channel.
    /// </summary>
    /// <typeparam name="TCallbackContract">Type of callback contract.</typeparam>
    [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
    public abstract class DuplexServiceBase<TCallbackContract>
    {   
        /// <summary>
        /// Gets the callback channel.
        /// </summary>
        protected virtual TCallbackContract GetCallbackChannel()
        {
            // Works only inside a service operation; outside one OperationContext.Current is null
            // and this call throws.
            return OperationContext.Current.GetCallbackChannel<TCallbackContract>();
        }
    }
}
