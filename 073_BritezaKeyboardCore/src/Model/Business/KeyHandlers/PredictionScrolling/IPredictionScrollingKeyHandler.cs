/*
 * Command key handler that raises PreviousPredictions or NextPredictions, with no event data
 * beyond the sender.
 */
using System;
using Briteza.Keyboard.Core.Model.Entities.Layout.Keys.Command;

namespace Briteza.Keyboard.Core.Model.Business.KeyHandlers.PredictionScrolling
{
    internal interface IPredictionScrollingKeyHandler : IKeyHandler<ICommandKey>, IDisposable
    {
        event EventHandler PreviousPredictions;

        event EventHandler NextPredictions;
    }
}
