/*
 * Dialog content that reports the outcome of an internet access check and offers two follow-ups:
 * opening a local help file in the UI language, or opening the router's web page at the default
 * gateway. Result and solution texts are localized once at construction and read through bindings,
 * with the view as its own DataContext. Both actions close the hosting window only after a launch
 * succeeds, and both swallow any error.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using WELTETIX.Misc.IO;
using WELTETIX.Translation;
using WELTETIX.TV.Epg;
using WELTETIX.TV.Channels;
using WELTETIX.Misc.Util;
using System.Diagnostics;

namespace TvApp
{
	/// <summary>
	/// Interaction logic for InternetAccessWizardView.xaml
	/// </summary>
	public partial class InternetAccessWizardView : UserControl
	{
        public static RoutedCommand CmdShowInstructions = new RoutedCommand();
        public static RoutedCommand CmdOpenRouterConfig = new RoutedCommand();

        /// <summary>
        /// Help file prefix; the two-letter language code and .chm are appended to it.
        /// </summary>
        private const string c_HelpName = "DistanTV-Mobile_requirements_";

		public InternetAccessWizardView(InternetAccessCheckResult result)
		{
			// Init runs before InitializeComponent because these auto-properties raise no change
			// notification, so bindings must find the values already set.
			this.Init(result);

			this.DataContext = this;
			this.InitializeComponent();

            this.CommandBindings.Add(new CommandBinding(CmdShowInstructions, this.ExecuteShowInstructions));
            this.CommandBindings.Add(new CommandBinding(CmdOpenRouterConfig, this.ExecuteOpenRouterConfig));
		}

		public InternetAccessCheckResult InternetAccessCheckResult { get; private set; }
		public bool NeedsRouterConfig { get; private set; }
		public string ResultText { get; private set; }
		public string SolutionText { get; private set; }

		private void Init(InternetAccessCheckResult result)
		{
			InternetAccessCheckResult = result;
            // The router button is needed only for NoAccessFromInternet; every other result leaves
            // it false.
            NeedsRouterConfig = (InternetAccessCheckResult == InternetAccessCheckResult.NoAccessFromInternet);
            

            ITranslator translator = Translator.Global;
            // With no translator, or with a result that has no case below, ResultText and
            // SolutionText stay null.
            if (translator!=null)
			{
				switch (InternetAccessCheckResult)
				{
					case InternetAccessCheckResult.InternalError:
						ResultText = translator.Localize("InternetAccessWizard.ResultInternalError");
						SolutionText = translator.Localize("InternetAccessWizard.SolutionInternalError");
						break;
					case InternetAccessCheckResult.NoAccessToInternet:
						ResultText = translator.Localize("InternetAccessWizard.ResultNoAccessToInternet");
						SolutionText = translator.Localize("InternetAccessWizard.SolutionNoAccessToInternet");
						break;
					case InternetAccessCheckResult.NoAccessFromInternet:
                        ResultText = translator.Localize("InternetAccessWizard.ResultNoAccessFromInternet");
                        SolutionText = translator.Localize("InternetAccessWizard.SolutionNoAccessFromInternet");
                        NeedsRouterConfig = true;
						break;
					default:
						break;
				}
			}
		}

        private void ExecuteShowInstructions(object sender, ExecutedRoutedEventArgs e)
        {
            // Open the chm file that matches the current UI language
            // If this file is not available, open the English chm file
            try
            {
                // With a German UI, for example, the prefix plus "de.chm" is tried first, then the
                // "en" file. If neither exists, nothing happens and the window stays open.
                string shortLang = Translator.Global.CurrentCulture.TwoLetterISOLanguageName;
                string filename = Path.Combine(App.StartupPath, String.Format("{0}{1}.chm", c_HelpName, shortLang));
                if (!File.Exists(filename))
                {
                    filename = Path.Combine(App.StartupPath, String.Format("{0}{1}.chm", c_HelpName, "en"));
                }

                if (File.Exists(filename))
                {
                    try
                    {
                        // Close runs only if Process.Start does not throw, so a failed launch
                        // leaves the dialog open.
                        Process.Start(filename);
                        Close();
                    }
                    catch { /* ignore */ }
                }
            }
            catch { /* ignore */ }
        }

        private void ExecuteOpenRouterConfig(object sender, ExecutedRoutedEventArgs e)
        {
            // Try to figure out the gateway-ip.
            // Use this IP to show the routers login site (in the browser)
            try
            {
                string gatewayIP = null;

                // find the gateway IP by going through all active network interfaces, while skipping loopback addresses
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (adapter.OperationalStatus == OperationalStatus.Up)
                    {
                        foreach (GatewayIPAddressInformation gw in adapter.GetIPProperties().GatewayAddresses)
                        {
                            if(!IPAddress.IsLoopback(gw.Address))
                            {
                                // first try this ip as gateway
                                gatewayIP = gw.Address.ToString();
                                Process.Start(String.Format("http://{0}", gatewayIP));
                                Close();
                                return;
                            }
                        }
                    }
                }
            }
            catch { /* ignore */ }
        }

        /// <summary>
        /// Closes whichever Window contains this control; when the control is hosted outside a
        /// Window, it does nothing.
        /// </summary>
        private void Close()
        {
            Window wnd = Window.GetWindow(this);
            if (wnd != null)
            {
                wnd.Close();
            }
        }
	}
}
