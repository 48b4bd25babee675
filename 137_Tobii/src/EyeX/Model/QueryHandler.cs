namespace Tobii.EyeX.Model
{
    /// <summary>
    /// Prototype of the query receiver function.
    /// </summary>
    /// <returns>void</returns>
    public delegate void QueryHandler(Query query);
}
