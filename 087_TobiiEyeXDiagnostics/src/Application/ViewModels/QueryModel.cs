/*
 * Copies a query's rectangle into a WPF Rect, with X, Y, width and height unchanged, alongside its
 * query type. The world-model view model passes bounds that are already normalized.
 */
using System.Windows;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Diagnostics.Framework;

namespace Tobii.EyeX.Diagnostics.Application.ViewModels
{
    public class QueryModel
    {
        public QueryModel(Rectangle queryBounds, QueryType queryType)
        {
            Bounds = new Rect(queryBounds.X, queryBounds.Y, queryBounds.Width, queryBounds.Height);
            QueryType = queryType;
        }

        public Rect Bounds { get; private set; }
        public QueryType QueryType { get; private set; }
    }
}
