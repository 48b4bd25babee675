namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    /// <summary>
    /// Fillable interface.
    /// </summary>
    public interface IFillable
    {
        /// <summary>
        /// Fill.
        /// </summary>
        IBrush Fill { get; set; }
    }
}
