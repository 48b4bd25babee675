/*
 * Navigates between layout views by string id; Navigate raises the target id as its value.
 */
using System;
using Briteza.Keyboard.Core.Utilities.EventArgs;

namespace Briteza.Keyboard.Core.Model.Business.Navigation
{
    internal interface INavigator
    {
        event EventHandler<ValueEventArgs<string>> Navigate;

        void NavigateToView(string viewId);

        void NavigateBack();
    }
}
