/*
 * Identifies the computer by its machine name, read fresh on every access.
 */
namespace Tobii.Licensing.Logic
{
    using System;

    internal class DefaultComputerIdProvider : IComputerIdProvider
    {
        public string ComputerId
        {
            get { return Environment.MachineName; }
        }
    }
}
