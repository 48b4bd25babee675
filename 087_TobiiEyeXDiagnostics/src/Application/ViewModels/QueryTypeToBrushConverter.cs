/*
 * Picks the brush that draws a query of a given type: red for gaze-aware queries, yellow for
 * snapshot queries, and black for any other query type value.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Tobii.EyeX.Common.Presentation.Converters;
using Tobii.EyeX.Diagnostics.Framework;
using Boolean = System.Boolean;

namespace Tobii.EyeX.Diagnostics.Application.ViewModels
{
    public class QueryTypeToBrushConverter : ValueConverterBase<QueryType, Brush>
    {
        protected override Brush Convert(QueryType value)
        {
            switch (value)
            {
                case QueryType.GazeAware:
                    return Brushes.Red;
                case QueryType.Snapshot:
                    return Brushes.Yellow;
                default:
                    return Brushes.Black;
            }
        }
    }
}
