/*
 * Holds a highlight rectangle, margin and focus type under a generated string id, either given
 * directly or copied from another highlightable interactor. Only FocusType can be changed after
 * construction.
 */
using System;
using System.Windows;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors
{
    public class SimpleInteractor : ISimpleInteractor
    {
        /// <summary>
        /// Shared by both constructors and incremented after each use, so plain ids run "0", "1",
        /// "2" across all instances. Copying an interactor with id "5" when the counter is 3 yields
        /// "5_3".
        /// </summary>
        private static int _idCounter = 0;
        public SimpleInteractor(Rectangle highlightBounds, Thickness highlightMargin, FocusType focusType)
        {
            this.Id = _idCounter.ToString(System.Globalization.CultureInfo.InvariantCulture);
            this.HighlightBounds = highlightBounds;
            this.HighlightMargin = highlightMargin;
            this.FocusType = focusType;
            _idCounter++;
        }

        public SimpleInteractor(IHighlightableInteractor interactor)
        {
            this.Id = interactor.Id + "_" + _idCounter.ToString(System.Globalization.CultureInfo.InvariantCulture);
            this.HighlightBounds = interactor.HighlightBounds;
            this.HighlightMargin = interactor.HighlightMargin;
            this.FocusType = interactor.FocusType;
            _idCounter++;
        }

        public String Id { get; private set; }

        public Rectangle HighlightBounds { get; private set; }

        public Thickness HighlightMargin { get; private set; }

        public FocusType FocusType { get; set; }
    }
}
