/*
 * Builds a PredefinedShortcut from an action, copying the flags through and substituting a marker
 * title when none is given.
 */
namespace ZalreRia.SharedComponents.Shortcuts.Utilities.Extensions
{
    using Predefined;

    public static class PredefinedActionExtensions
    {
        #region Constants & Statics

        private const string MissingTitle = "MISSING_TITLE";

        #endregion

        #region Methods

        public static PredefinedShortcut CreatePredefinedShortcut(this IPredefinedAction action, string title, bool isEnabled, bool isStatic, bool isSticky)
        {
            // Null, empty or whitespace-only titles, e.g. "  ", are replaced by MISSING_TITLE.
            if (string.IsNullOrWhiteSpace(title))
            {
                title = MissingTitle;
            }

            // DisplayMode is always General, whatever the arguments.
            return new PredefinedShortcut
            {
                Title = title,
                Action = action,
                IsEnabled = isEnabled,
                IsSticky = isSticky,
                IsStatic = isStatic,
                DisplayMode = DisplayMode.General
            };
        }
        #endregion
    }
}
