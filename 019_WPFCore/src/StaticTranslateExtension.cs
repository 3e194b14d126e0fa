/*
 * A markup extension that localizes its key once, at load time, through the global Translator and
 * returns a plain string. It asks for the original text on failure. When no global translator
 * exists it returns the key unchanged, so the value never follows later language changes.
 */
using System;
using System.Windows.Markup;
using WELTETIX.Translation;

namespace WELTETIX.WPFCore
{
    [MarkupExtensionReturnType(typeof(string))]
    [ContentProperty("Key")]
    public class StaticTranslateExtension : MarkupExtension
    {
        #region ctor
        public StaticTranslateExtension()
        {

        }

        /// <summary>
        /// Null is rejected here and in the Key setter.
        /// </summary>
        public StaticTranslateExtension(string key)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            m_Key = key;
        }
        #endregion

        #region Member fields
        private string m_Key;
        #endregion

        #region Public properties

        #region Key
        [ConstructorArgument("key")]
        public string Key
        {
            get
            {
                return m_Key;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                m_Key = value;
            }
        }
        #endregion

        #endregion

        #region MarkupExtension implementations
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The service provider is ignored, because the result depends only on the key and the
            // global translator.
            if (Translator.Global != null)
                return Translator.Global.Localize(m_Key, LocalizeFailedMode.OriginalText);
            else
                return m_Key;
        }
        #endregion
    }
}
