/*
 * A parsed keyboard layout: its id, version, language, grid size, full key list and views. Keys
 * can be looked up by id and type, and views by id.
 */
using System.Collections.Generic;
using Briteza.Keyboard.Core.Model.Entities.Layout.Keys;
using Briteza.Keyboard.Core.Model.Entities.Layout.Views;

namespace Briteza.Keyboard.Core.Model.Entities.Layout
{
    public interface ILayout
    {
        string Id { get; set; }

        ILayoutVersion Version { get; set; }

        ILayoutLanguage Language { get; set; }

        int Rows { get; set; }

        int Columns { get; set; }

        IList<IKey> Keys { get; set; }

        IList<ILayoutView> Views { get; set; }

        T GetKey<T>(string id) where T : IKey;

        IEnumerable<T> GetKeys<T>() where T : IKey;

        ILayoutView GetView(string id);
    }
}
