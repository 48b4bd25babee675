namespace Tobii.EyeX.Client
{
    /// <summary>
    /// Represents a method which is called when a query is received.
    /// </summary>
    /// <param name="query">Query</param>
    public delegate void QueryHandler(Query query);
}
