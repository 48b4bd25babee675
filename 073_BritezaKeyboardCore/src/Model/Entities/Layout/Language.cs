namespace Briteza.Keyboard.Core.Model.Entities.Layout
{
    /// <summary>
    /// The language a keyboard types in.
    /// </summary>
    public class Language : ILayoutLanguage
    {
        public string Name { get; set; }

        public string Code { get; set; }
    }
}
