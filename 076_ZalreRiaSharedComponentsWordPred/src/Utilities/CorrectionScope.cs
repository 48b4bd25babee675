/*
 * Marks a nested region with a static flag. Construction sets InTheCorrectionScope, and Dispose
 * restores the value seen at construction, so scopes must be disposed in the reverse order of
 * their creation, for example with using blocks.
 */
namespace ZalreRia.SharedComponents.WordPrediction.Utilities
{
    using System;

    public class CorrectionScope : IDisposable
    {
        private readonly bool _initialAutoCorrectMode;

        static CorrectionScope()
        {
            InTheCorrectionScope = false;
        }

        public CorrectionScope()
        {
            _initialAutoCorrectMode = InTheCorrectionScope;
            InTheCorrectionScope = true;
        }

        public static bool InTheCorrectionScope { get; private set; }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Restores the outer state, so leaving an inner scope keeps the flag true while an
                // outer scope is still open.
                InTheCorrectionScope = this._initialAutoCorrectMode;
            }
        }
    }
}
