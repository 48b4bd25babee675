/*
 * Plain value read from XAML resource files; element content sets Text, and loading keeps only
 * Text.
 */
using System.Windows.Markup;

namespace Briteza.Bundle.Models.Localization
{
    [ContentProperty("Text")]
    public class LocalizedString
    {
        public string Context { get; set; }

        public bool DoNotTranslate { get; set; }

        public bool ProperlyTranslated { get; set; }

        public string Text { get; set; }
    }
}
