namespace Tobii.Interaction.Model.Debug
{
    /// <summary>
    /// Holds a value for display in the debugger.
    /// </summary>
    internal class DebugBox
    {
        public DebugBox(object value)
        {
            Value = value;
        }
 
        /// <summary>
        /// Only the constructor assigns this, so the held value stays fixed afterward.
        /// </summary>
        public object Value { get; private set; }
    }
}
