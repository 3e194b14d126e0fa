/*
 * Looks keys up in the global translator, once through Translate or live through TranslatedText.
 * TranslatedText raises PropertyChanged for Text on every culture change, so a binding re-reads
 * the current translation.
 */
using System.ComponentModel;

namespace WELTETIX.Translation
{
    public static class TString
    {
        public static string Translate(string key)
        {
            return Translator.Global.Localize(key);
        }
    }

    /// <summary>A binding source whose Text follows the global translator's culture.</summary>
    public class TranslatedText : INotifyPropertyChanged
    {
        readonly string m_Key;

        public TranslatedText(string key)
        {
            m_Key = key;
            Translator.Global.CultureChanged += c => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Text"));
        }

        public string Text { get { return Translator.Global.Localize(m_Key); } }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
