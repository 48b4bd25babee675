namespace Tobii.EyeX.Framework.States.Components
{
    /// <summary>
    /// Type describing if the machine is generic or known, such as a predefined set of laptops or desktops.
    /// </summary>
    public enum MachineType
    {
        /// <summary>
        /// Generic, which is 0, is the default.
        /// </summary>
        Generic = 0,
        Known = 1,
        PersonalComputer = 2,
        Laptop = 3,
    }
}
