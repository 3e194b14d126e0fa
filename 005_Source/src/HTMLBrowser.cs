/*
 * Wraps an HtmlBrowserControl as a settings page whose caption and URL are localized. The stored
 * URL has $(lang) replaced by the language name and is then passed through the translation lookup,
 * falling back to the untranslated text when the lookup returns null or empty; Text uses the same
 * fallback.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;


namespace WELTETIX.RALRONOR
{
	/// <summary>
	/// Summary description for HTMLBrowser.
	/// </summary>
  public class HtmlBrowser : SettingsBase
  {
    string m_Url = string.Empty;

    public HtmlBrowser()
    {
      Text = "HtmlBrowser";
    }

    public string Url
    {
      get
      {
        // Example: "docs/$(lang)/start.htm" with language name "en" becomes "docs/en/start.htm"
        // before the lookup.
        string Xml = m_Url.Replace("$(lang)", Language.Name);
        string localized = Translation.TString.Translate(Xml);
        return ((localized == null) || (localized == string.Empty)) ?
          Xml : localized;
      }
      set
      {
        m_Url = value;
        // m_Page stays null until CreatePage has run; the localized getter value, not the raw
        // m_Url, is sent to the control.
        if(m_Page != null)
        {
          ((HtmlBrowserControl) m_Page).Url = Url;
        }
      }
    }

    public override string Text
    {
      get
      {
        string localized = Translation.TString.Translate(base.Text);
        return ((localized == null) || (localized == string.Empty)) ?
          base.Text : localized;
      }

      set
      {
        base.Text = value;
      }
    }

    /// <summary>
    /// Gets the image that is displayed in the listbox
    /// </summary>
    /// <param name="size">The size of the image (48x48)</param>
    /// <returns></returns>
    public override Image GetImage(Size size)
    {
      string AppDir = System.Reflection.Assembly.GetExecutingAssembly().Location;
      string ImageFile = Path.Combine(Path.GetDirectoryName(AppDir), "RALRONORControls.HtmlBrowser.bmp");
      if (!File.Exists(ImageFile))
        return null;

      try
      {
        Image Img = Image.FromFile(ImageFile);
        // The loaded image is scaled to the requested size, and any load failure yields null, just
        // as a missing file does.
        return new Bitmap(Img, size);
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Gives the new control the localized URL, so it navigates as soon as it is created.
    /// </summary>
    protected override Control CreatePage()
    {
      HtmlBrowserControl control = new HtmlBrowserControl();
      control.Url = Url;
      return control;
    }
  }
}
