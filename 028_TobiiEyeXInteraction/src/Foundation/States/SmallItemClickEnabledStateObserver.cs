/*
 * Binds the base boolean engine state observer to one fixed state key and adds no members beyond
 * this constructor.
 */
namespace Tobii.EyeX.Interaction.Foundation.States
{
    using Tobii.Interaction;
    using Tobii.Interaction.Model;

    /// <summary>
    /// Tracks the boolean engine state "smallitemsselect.enabled".
    /// </summary>
    public class SmallItemClickEnabledStateObserver : EngineStateObserver<bool>
    {
        /// <summary>
        /// The key is fixed here, so callers supply only the context.
        /// </summary>
        public SmallItemClickEnabledStateObserver(IContext context)
                : base(context, "smallitemsselect.enabled")
        {
        }
    }
}
