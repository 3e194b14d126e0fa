/*
 * A markup extension that turns a localized key into a FlowDocument. It wraps the translated text
 * in a FlowDocument root element that declares the WPF XAML namespaces, then parses the result
 * with XamlReader. Any failure produces a document holding one paragraph with the exception text
 * instead of throwing, for example a missing global translator or text that is not valid flow
 * content.
 */
using System.Windows.Documents;
using System.Windows.Markup;
using WELTETIX.Translation;
using System;

namespace WELTETIX.WPFCore
{
    [MarkupExtensionReturnType(typeof(FlowDocument))]
    [ContentProperty("Key")]
    public class TranslatedFlowDocumentExtension : MarkupExtension
    {
        #region ctors
        public TranslatedFlowDocumentExtension()
        {

        }

        public TranslatedFlowDocumentExtension(string key)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            m_Key = key;
        }
        #endregion

        #region Constant declarations
        /// <summary>
        /// The translation fills {0} and must therefore be block content, e.g.
        /// "&lt;Paragraph&gt;Hello&lt;/Paragraph&gt;"; plain text or unbalanced tags make the parse
        /// fail.
        /// </summary>
        private const string c_FlowDocumentFormatString = "<FlowDocument xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"> {0} </FlowDocument>";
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
        /// <summary>
        /// A new document is built on every call, and the service provider is not used.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            FlowDocument flowDocument = null;
            try
            {
                // If Translator.Global is null this throws, and the catch below turns the
                // exception into the document's content.
                string documentContent = Translator.Global.Localize(Key);
                string flowDocText = string.Format(c_FlowDocumentFormatString, documentContent);
                flowDocument = (FlowDocument)System.Windows.Markup.XamlReader.Parse(flowDocText);
            }
            catch (Exception e)
            {
                flowDocument = new FlowDocument();
                // The full exception text, including the stack trace, is shown to the reader in
                // place of the translation.
                flowDocument.Blocks.Add(new Paragraph(new Run(e.ToString())));
            }
            return flowDocument;
        }
        #endregion
    }
}
