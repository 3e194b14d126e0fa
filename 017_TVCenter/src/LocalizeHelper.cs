/*
 * Turns stream descriptions into single display strings. The video and audio overloads join
 * whichever parts are present with " | " and skip unavailable values. Language names come first
 * from the translator and fall back to CountryHelper's native name.
 */
using System;
using System.Drawing;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.Media;
using WELTETIX.Translation;
using WELTETIX.TV.Helper;

namespace TvApp
{
  public class LocalizeHelper
  {
    public static string Localize(IVideoInformation vi)
    {
      if (vi == null)
      {
        return String.Empty;
      }
      string text = String.Empty;
      if (vi.Format != PreviewFormat.NotAvailable)
      {
        if (text.Length > 0)
        {
          text += " | ";
        }
        text += Translator.Global.Localize("PreviewFormat." + vi.Format.ToString());
      }
      // Size is shown only when both width and height are nonzero. For example, a known format,
      // 720x576 and 16:9 give "<localized format> | 720x576 | 16:9".
      if (vi.Size.Width != 0 && vi.Size.Height != 0)
      {
        if (text.Length > 0)
        {
          text += " | ";
        }
        text += String.Format("{0}x{1}", vi.Size.Width, vi.Size.Height);
      }
      // The aspect ratio is printed from its raw nominator and denominator without reduction.
      if (vi.AspectRatio != Fraction.Empty)
      {
        if (text.Length > 0)
        {
          text += " | ";
        }
        text += String.Format("{0}:{1}", vi.AspectRatio.Nominator, vi.AspectRatio.Denominator);
      }
      return text;
    }

    public static string Localize(IAudioInformation ai)
    {
      if (ai == null)
      {
        return String.Empty;
      }
      string text = String.Empty;
      if (!String.IsNullOrEmpty(ai.Language))
      {
        // Spaces and NUL characters are trimmed from both ends before the key is built, so "deu\0"
        // becomes the key "AudioLanguage.deu".
        string key = "AudioLanguage." + ai.Language.Trim(new char[] { ' ', '\0' });
        // ReturnNull makes a missing translation detectable; the fallback then receives the
        // untrimmed ai.Language.
        string language = Translator.Global.Localize(key, LocalizeFailedMode.ReturnNull);
        if (String.IsNullOrEmpty(language))
        {
          language = CountryHelper.Global.GetStreamLanguageNameNative(ai.Language);
        }
        // If both lookups give nothing, the language is left out and the other parts still appear.
        if (!String.IsNullOrEmpty(language))
        {
          if (text.Length > 0)
          {
            text += " | ";
          }
          text += language;
        }
      }
      if (ai.Format != AudioFormat.NotAvailable)
      {
        if (text.Length > 0)
        {
          text += " | ";
        }
        text += Translator.Global.Localize("AudioFormat." + ai.Format.ToString());
      }
      // Undefined is skipped as well as NotAvailable.
      if (ai.Type != AudioType.NotAvailable && ai.Type != AudioType.Undefined)
      {
        if (text.Length > 0)
        {
          text += " | ";
        }
        text += Translator.Global.Localize("AudioType." + ai.Type.ToString());
      }
      return text;
    }

    public static string Localize(ITextInformation ti)
    {
      if (ti == null || String.IsNullOrEmpty(ti.Language))
      {
        return String.Empty;
      }
      // Uses the "Language." key prefix, not the "AudioLanguage." prefix used for audio.
      string key = "Language." + ti.Language.Trim(new char[] { ' ', '\0' });
      string language = Translator.Global.Localize(key, LocalizeFailedMode.ReturnNull);
      if (String.IsNullOrEmpty(language))
      {
        language = CountryHelper.Global.GetStreamLanguageNameNative(ti.Language);
      }
      // The fallback result is returned as is, even when it is null or empty.
      return language;
    }
  }
}
