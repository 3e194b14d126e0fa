namespace WELTETIX.TV.ParentalControl
{
  /// <summary>
  /// ContentAdvisoryDescriptorBase describes attribues shared by both age-based
  /// and graduated-scale content advisory descriptors, that is a name and
  /// if this is a graduated scale.
  /// </summary>
  public class ContentAdvisoryDescriptorBase
  {
    private string m_Name;
    private bool m_IsGraduatedScale;

    /// <summary>
    /// Initializes a ContentAdvisoryDescriptorBase.
    /// </summary>
    /// <param name="name">The name of the ContentAdvisoryDescriptor.</param>
    /// <param name="isGraduatedScale">true if a graduated scale content advisory, else false.</param>
    public ContentAdvisoryDescriptorBase(string name, bool isGraduatedScale)
    {
      // Both values are assigned through protected setters. Only derived classes can change them
      // after construction.
      Name = name;
      IsGraduatedScale = isGraduatedScale;
    }

    /// <summary>
    /// Gests the name of this ContentAdvisoryDescriptor.
    /// </summary>
    public string Name
    {
      get
      {
        return m_Name;
      }
      // Only derived classes may rename the descriptor. Outside code can only read the name.
      protected set
      {
        m_Name = value;
      }
    }

    /// <summary>
    /// Gets if this is a graduated scale ContentAdvisoryDescriptor.
    /// </summary>
    public bool IsGraduatedScale
    {
      get
      {
        return m_IsGraduatedScale;
      }
      protected set
      {
        m_IsGraduatedScale = value;
      }
    }
  }
}
