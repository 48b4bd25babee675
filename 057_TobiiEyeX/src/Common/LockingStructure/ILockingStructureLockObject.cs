namespace Tobii.EyeX.Common.LockingStructure
{
    public enum LockingStructureLockMode
    {
        Read,
        Write
    }

    /// <summary>
    /// What a <see cref="LockingStructure{T}"/> locks: objects that are equal conflict. While held, a lock
    /// object carries its mode and a key that is unique among the held locks (0 while it waits).
    /// </summary>
    public interface ILockingStructureLockObject
    {
        LockingStructureLockMode LockMode { get; set; }

        long Key { get; set; }
    }
}
