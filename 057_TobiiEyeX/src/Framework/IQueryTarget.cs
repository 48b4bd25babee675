namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// An interface for handling queries.
    /// </summary>
    public interface IQueryTarget
    {
        /// <summary>
        /// Handle the supplied query.
        /// </summary>
        /// <param name="query">Query to handle</param>
        void HandleQuery(IQuery query);
    }
}
