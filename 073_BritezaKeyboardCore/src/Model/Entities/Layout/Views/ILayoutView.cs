/*
 * One view of a layout. It holds its id and its key elements, both as a single list and split by
 * text, command and prediction key type. It also holds named groups and offers a typed lookup of
 * an element by id.
 */
using System.Collections.Generic;
using Briteza.Keyboard.Core.Model.Entities.Layout.Elements;
using Briteza.Keyboard.Core.Model.Entities.Layout.Keys;
using Briteza.Keyboard.Core.Model.Entities.Layout.Keys.Command;
using Briteza.Keyboard.Core.Model.Entities.Layout.Keys.Prediction;
using Briteza.Keyboard.Core.Model.Entities.Layout.Keys.Text;

namespace Briteza.Keyboard.Core.Model.Entities.Layout.Views
{
    public interface ILayoutView
    {
        string Id { get; set; }

        IList<IKeyElement<IKey>> KeyElements { get; set; }

        IList<IKeyElement<ITextKey>> TextKeyElements { get; set; }

        IList<IKeyElement<ICommandKey>> CommandKeyElements { get; set; }

        IList<IKeyElement<IPredictionKey>> PredictionKeyElements { get; set; }

        /// <summary>
        /// These groups are IGroup&lt;string&gt;, so their key references hold strings rather than
        /// key objects.
        /// </summary>
        IList<IGroup<string>> Groups { get; set; }

        IKeyElement<T> GetKeyElement<T>(string id) where T : IKey;
    }
}
