using Tobii.Interaction.Client;

namespace Tobii.Interaction
{
    /// <summary>
    /// Defines a set of extension methods for the VirtualInteractor class which create for more readable code with some common operations.
    /// </summary>
    public static class VirtualInteractorExtensions
    {
        /// <summary>
        /// Moves the specified interactor given by a screen coordinate vector.
        /// </summary>
        public static VirtualInteractor Move(this VirtualInteractor interactor, Vector2 by)
        {
            // Only the position changes. Width and height are kept.
            interactor.CachedBounds = new Rectangle
            {
                X = interactor.CachedBounds.X + by.X,
                Y = interactor.CachedBounds.Y + by.Y,
                Width = interactor.CachedBounds.Width,
                Height = interactor.CachedBounds.Height
            };

            return interactor;
        }

        /// <summary>
        /// Moves the specified interactor to the new location given by the screen coordinate vector.
        /// </summary>
        public static VirtualInteractor MoveTo(this VirtualInteractor interactor, Vector2 to)
        {
            // Places the upper left corner at the target. The size is kept.
            interactor.CachedBounds = new Rectangle
                {
                    X = to.X,
                    Y = to.Y,
                    Width = interactor.CachedBounds.Width,
                    Height = interactor.CachedBounds.Height
                };

            return interactor;
        }

        /// <summary>
        /// Moves the specified interactor's center to the new location given by the screen coordinate vector.
        /// </summary>
        public static VirtualInteractor MoveCenterTo(this VirtualInteractor interactor, Vector2 to)
        {
            // Half the size is subtracted so the center lands on the target. For example, width
            // 100 and to.X 500 give X = 450.
            interactor.CachedBounds = new Rectangle
            {
                X = to.X - interactor.CachedBounds.Width / 2,
                Y = to.Y - interactor.CachedBounds.Height / 2,
                Width = interactor.CachedBounds.Width,
                Height = interactor.CachedBounds.Height
            };

            return interactor;
        }

        /// <summary>
        /// Resizes the interactor to the new bounds, keeping the upper left corner fixed.
        /// </summary>
        public static VirtualInteractor Resize(this VirtualInteractor interactor, Size toSize)
        {
            interactor.CachedBounds = new Rectangle
            {
                X = interactor.CachedBounds.X,
                Y = interactor.CachedBounds.Y,
                Width = toSize.Width,
                Height = toSize.Height
            };

            return interactor;
        }

        /// <summary>
        /// Resizes the interactor to the new bounds, keeping the center fixed.
        /// </summary>
        public static VirtualInteractor ResizeAroundCenter(this VirtualInteractor interactor, Size toSize)
        {
            // Moves the corner by half the size difference. For example, a 100 wide interactor at
            // X 200 resized to 140 gets X = 180.
            interactor.CachedBounds = new Rectangle
            {
                X = interactor.CachedBounds.X - (toSize.Width - interactor.CachedBounds.Width) / 2,
                Y = interactor.CachedBounds.Y - (toSize.Height - interactor.CachedBounds.Height) / 2,
                Width = toSize.Width,
                Height = toSize.Height
            };

            return interactor;
        }
    }
}
