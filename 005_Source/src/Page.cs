/*
 * Holds a single string identifier, exposed through Id.
 */
namespace WELTETIX.RALRONOR
{
  public class Page
  {
    string m_Id;

    public Page()
    {
    }

    public string Id
    {
      get
      {
        return m_Id;
      }
      set
      {
        m_Id = value;
      }
    }

  }
}
