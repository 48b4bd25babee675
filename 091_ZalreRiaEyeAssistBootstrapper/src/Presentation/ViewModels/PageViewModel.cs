/*
 * Base for wizard pages. RaiseMoveNext tells the owner to advance and does nothing when no handler
 * is attached.
 */
using System;

namespace ZalreRia.EyeAssist.Bootstrapper.Presentation.ViewModels
{
    public abstract class PageViewModel : ViewModelBase
    {
        public event EventHandler MoveNext;

        protected void RaiseMoveNext()
        {
            if (MoveNext != null)
            {
                MoveNext(this, EventArgs.Empty);
            }
        }
    }
}
