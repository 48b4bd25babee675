/*
 * Describes what highlighting needs from an interactor: its id, owning window id, bounds, margin
 * and focus type.
 */
using System.Windows;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core
{
    public interface IHighlightableInteractor
    {
        string Id { get; }
        string WindowId { get; }
        Rectangle HighlightBounds { get; }
        Thickness HighlightMargin { get; }
        FocusType FocusType { get; }
    }
}
