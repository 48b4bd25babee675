/*
 * Name and code of the language a layout is written for.
 */
namespace Briteza.Keyboard.Core.Model.Entities.Layout
{
    public interface ILayoutLanguage
    {
        string Name { get; set; }

        string Code { get; set; }
    }
}
