/*
 * XAML markup extension that resolves its Key through TranslationModule; a null key yields an
 * empty string.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanroRen.Utilites.Translation
{
    [ContentProperty("Key")]
    public class TranslateExtension : IMarkupExtension
    {
        private const string Praefix = "LanroRen.";

        public string Key { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key == null)
            {
                return string.Empty;
            }

            // E.g. Key "LanroRen.OK" passes "OK" as second argument; unprefixed keys pass whole.
            var text = Key.StartsWith(Praefix) ? Key.Substring(Praefix.Length) : Key;
            return TranslationModule.GetInstance().Translate(Key, text);
        }
    }
}
