/*
 * Holds an interactor's highlight bounds, margin and focus type. Each instance takes its id from a
 * static counter shared by all instances.
 */
using System.Globalization;
using System.Windows;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    public class SimpleInteractor : ISimpleInteractor, IHighlightableInteractor
    {
        /// <summary>
        /// Shared by all instances and increased after each construction, by either constructor.
        /// </summary>
        private static int _idCounter;

        public SimpleInteractor(Rectangle highlightBounds, Thickness highlightMargin, FocusType focusType, string originalId = null)
        {
            OriginalId = originalId;
            // Ids run "0", "1" and so on, formatted with invariant culture.
            Id = _idCounter.ToString(CultureInfo.InvariantCulture);
            HighlightBounds = highlightBounds;
            HighlightMargin = highlightMargin;
            FocusType = focusType;
            _idCounter++;
        }

        public SimpleInteractor(IHighlightableInteractor interactor, string originalId)
        {
            OriginalId = originalId;
            // Copies the source interactor's fields and builds the id from the source id plus the
            // counter: source id "5" with counter 3 gives "5_3".
            Id = interactor.Id + "_" + _idCounter.ToString(CultureInfo.InvariantCulture);
            HighlightBounds = interactor.HighlightBounds;
            HighlightMargin = interactor.HighlightMargin;
            FocusType = interactor.FocusType;
            _idCounter++;
        }

        public string Id { get; private set; }
        public string WindowId { get; private set; }
        public Rectangle HighlightBounds { get; private set; }
        public Thickness HighlightMargin { get; private set; }
        public FocusType FocusType { get; set; }
        public string OriginalId { get; private set; }
    }
}
