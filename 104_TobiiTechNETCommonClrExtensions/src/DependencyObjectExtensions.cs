namespace Tobii.Tech.NETCommon.ClrExtensions
{
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    ///     Contains WPF extension methods.
    /// </summary>
    public static class DependencyObjectExtensions
    {
        /// <summary>
        ///     Traverses up the parent chain of the DependencyObject instance and determines if the object to check exists in
        ///     the parent chain.
        /// </summary>
        /// <param name="instance"> The instance from which the chain is traversed from towards its root. </param>
        /// <param name="objectToCheck"> The object in the chain that we care about if it exists or not </param>
        /// <returns> True if the object exists in the direct parent chain, otherwise false. </returns>
        public static bool HasParent(this DependencyObject instance, DependencyObject objectToCheck)
        {
            // Starting from the parent means the instance never matches itself. Only the visual
            // tree is walked, so logical-only parents are not found.
            var parent = VisualTreeHelper.GetParent(instance);

            while (parent != null)
            {
                // DependencyObject equality is by reference, so a null objectToCheck never matches
                // and the walk ends at the root with false.
                if (parent.Equals(objectToCheck))
                {
                    return true;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }

            return false;
        }
    }
}
