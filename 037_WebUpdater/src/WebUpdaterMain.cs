using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using WELTETIX.Misc.Util;
using WELTETIX.Translation;

namespace WebUpdater
{
	public class WebUpdaterMain
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static public void Main(string[] args)
		{

			CommandLineParser parser = new CommandLineParser(args);
			// Response files are expanded first so that options stored inside them are included in
			// the names read below.
			parser.ExpandResponseFiles();
			string[] options = parser.GetOptionNames();
			foreach (string option in options)
			{
				string[] values = parser.GetOptionValues(option);
				// Every value of a repeated option is stored, not just the last one.
				foreach (string val in values)
					Global.AddValue(option, val);
			}
		
			WebUpdaterController controller = new WebUpdaterController();

			// If the language setup fails, the program exits without showing any message.
			if (!InitializeLanguageManager(controller))
				return;

			// Any state other than ST_INTRO ends the program here.
			WebUpdaterState Result = Global.IsConnectedToInternet;
			if (Result != WebUpdaterState.ST_INTRO)
				return;

			System.IO.Directory.SetCurrentDirectory(Application.StartupPath);
			if (controller.NeedToCheckForUpdates())
				controller.Run();
		}
		/// <summary>
		/// Translates the control to the current UI cultural information
		/// </summary>
		/// <param name="control">The control which has to be translated</param>
		/// <param name="deep">Translate also all childs?</param>
		static public void LocalizeControl(Control control, bool deep)
		{
			// ReturnNull on this call means a missing key leaves the designer text as it is,
			// instead of showing the key name.
			string text = Translator.Global.Localize(control.Name + ".Text", LocalizeFailedMode.ReturnNull);
			if (text != null)
				control.Text = text;
			if (deep)
			{
				foreach (Control child in control.Controls)
					LocalizeControl(child, deep);
			}
		}
		/// <summary>
		/// Initializes the translator object in the WELTETIX.Translation namespace.
		/// The UI culture is set from the command line or the controller
		/// and the translator object will be attempted to load its strings
		/// from a XML file in the Application directory.
		/// </summary>
		/// <returns>
		/// Successfuly initialized
		/// </returns>
		static private bool InitializeLanguageManager(WebUpdaterController controller)
		{
			try
			{
				string culture = Global.GetValue(Global.Language);
				if (String.IsNullOrEmpty(culture))
					culture = controller.Language;
				// A null or unknown culture name throws. The catch below turns that into a false
				// result.
				System.Globalization.CultureInfo cultInfo =
					new System.Globalization.CultureInfo(culture);
				Thread.CurrentThread.CurrentUICulture = cultInfo;

				ITranslator translator = Translator.Global;
				translator.LocalizeFailedMode = LocalizeFailedMode.ReturnNameOnly;
				translator.CurrentCulture = cultInfo;
				translator.Add(new XmlTranslatorProvider(Application.StartupPath, "WebUpdaterStringTable"), true);
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
