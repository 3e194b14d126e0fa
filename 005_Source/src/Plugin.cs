/*
 * Describes one plugin entry: a file name, a list of pages, and whether that list is used as a
 * positive or a negative list.
 */
using System.Collections;

namespace WELTETIX.RALRONOR
{
  public class Plugin
  {
    public enum ModeType
    {
      PositiveList,
      NegativeList

    }

    string m_FileName;
    /// <summary>
    /// New entries default to a negative list.
    /// </summary>
    ModeType m_Mode = ModeType.NegativeList;
    /// <summary>
    /// Starts as an empty list, but the setter can replace it with any list, including null.
    /// </summary>
    ArrayList m_Pages = new ArrayList();

    public Plugin()
    {
    }

    public string File
    {
      get
      {
        return m_FileName;
      }
      set
      {
        m_FileName = value;
      }
    }

    public ModeType Mode
    {
      get
      {
        return m_Mode;
      }
      set
      {
        m_Mode = value;
      }
    }

    public ArrayList Pages
    {
      get
      {
        return m_Pages;
      }
      set
      {
        m_Pages = value;
      }
    }
  }
}
