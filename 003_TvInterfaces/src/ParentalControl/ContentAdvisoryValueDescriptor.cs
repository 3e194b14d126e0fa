using System.Linq;

namespace WELTETIX.TV.ParentalControl
{
  /// <summary>
  /// ContentAdvisoryValueDescriptor describes content advisory values.
  /// It indludes a unique value, a name and an abbreviation (like PG, R, V...).
  /// This struct is used in both age-based and graduated-scale content advisory descriptors.
  /// </summary>
  public struct ContentAdvisoryValueDescriptor
  {
    /// <summary>
    /// default(ContentAdvisoryValueDescriptor) has Value 0 with a null Name and null Abreviation.
    /// </summary>
    private int m_Value; // This is unique and should be in a range from 0 to 255.
    private string m_Name; // For example: Violence, Sex
    private string m_Abreviation; // For example: PG, R, ...

    /// <summary>
    /// Initializes a ContentAdvisoryValueDescriptor.
    /// </summary>
    /// <param name="value">A unique value identifying this entry.</param>
    /// <param name="name">A name like "Parents Guidance".</param>
    /// <param name="abreviation">An abbreviation like "PG".</param>
    public ContentAdvisoryValueDescriptor(int value, string name, string abreviation)
    {
      // Stored without checks. Range and uniqueness of value are left to the caller, and the
      // fields cannot change after construction.
      m_Value = value;
      m_Name = name;
      m_Abreviation = abreviation;
    }

    /// <summary>
    /// Gets the value of this ContentAdvisoryValueDescriptor.
    /// This should be unique.
    /// </summary>
    public int Value
    {
      get { return m_Value; }
    }

    /// <summary>
    /// Gets the name of this ContentAdvisoryValueDescriptor.
    /// </summary>
    public string Name
    {
      get { return m_Name; }
    }

    /// <summary>
    /// Gets the abbreviation of this ContentAdvisoryValueDescriptor.
    /// </summary>
    public string Abreviation
    {
      get { return m_Abreviation; }
    }
  }
}
