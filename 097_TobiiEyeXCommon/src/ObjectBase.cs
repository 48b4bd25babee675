/*
 * Turns MEF's imports-satisfied callback into a protected virtual hook, so derived parts override
 * OnCompositionCompleted to run setup once imports are filled.
 */
#region

using System.ComponentModel.Composition;

#endregion

namespace Tobii.EyeX.Common
{
    public class ObjectBase : DisposableObservableBase, IPartImportsSatisfiedNotification
    {
        #region Methods

        protected virtual void OnCompositionCompleted()
        {
        }

        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            OnCompositionCompleted();
        }

        #endregion
    }
}
