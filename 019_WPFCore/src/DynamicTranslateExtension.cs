/*
 * A markup extension that returns a binding to the Text property of a new TranslatedText created
 * from the key, so the target reads the translation through a binding rather than as a fixed
 * string. When no service provider is supplied it returns the raw key instead.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using WELTETIX.Translation;

namespace WELTETIX.WPFCore
{
    [MarkupExtensionReturnType(typeof(object))]
    [ContentProperty("Key")]
    public class DynamicTranslateExtension : MarkupExtension
    {
        #region ctors
        /// <summary>
        /// Used by XAML object syntax; the key stays null until Key is assigned.
        /// </summary>
        public DynamicTranslateExtension()
        {
        }

        public DynamicTranslateExtension(string key)
        {
            // Null is rejected here and in the Key setter, so m_Key is null only when Key was
            // never set.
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
        /// <summary>
        /// Gets or sets the token key.
        /// </summary>
        [ConstructorArgument("key")]
        public string Key
        {
            get { return m_Key; }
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
            if (serviceProvider != null)
            {
                // create a new binding
                Binding binding = new Binding("Text");
                binding.Source = new TranslatedText(m_Key);
                // The binding resolves its own target object and property from the service
                // provider.
                return binding.ProvideValue(serviceProvider);
            }
            else
            {
                // Without a provider no binding target exists, so the key string itself becomes
                // the value.
                return m_Key;
            }
        }
        #endregion
    }
}
