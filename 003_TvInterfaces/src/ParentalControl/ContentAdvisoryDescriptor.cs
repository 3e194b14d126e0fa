using System.Collections.Generic;
using System.Linq;

namespace WELTETIX.TV.ParentalControl
{
  /// <summary>
  /// ContentAdvisoryDescriptor describes an age-based content advisory descriptor.
  /// Each object holds a list of all ContentAdvisoryValueDescriptors supported by this descriptor.
  /// </summary>
  public class ContentAdvisoryDescriptor : ContentAdvisoryDescriptorBase
  {
    /// <summary>
    /// The base is always called with false, so IsGraduatedScale is false for every instance of
    /// this class.
    /// </summary>
    private List<ContentAdvisoryValueDescriptor> m_descriptorValues = new List<ContentAdvisoryValueDescriptor>(); // A list of all acceptable value descriptions.

    /// <summary>
    /// Initializes an age-based ContentAdvisoryDescriptor.
    /// </summary>
    /// <param name="name">The name of the ContentAdvisoryDescriptor.</param>
    public ContentAdvisoryDescriptor(string name)
      : base(name, false)
    {
    }

    /// <summary>
    /// Adds an ContentAdvisoryValueDescriptor struct. Note that the struct's Value
    /// must be unique.
    /// </summary>
    /// <param name="value"></param>
    public void AddValue(ContentAdvisoryValueDescriptor value)
    {
      // Values keep insertion order. A duplicate Value is stored like any other, so callers must
      // keep Value unique.
      m_descriptorValues.Add(value);
    }

    /// <summary>
    /// Returns all ContentAdvisoryValueDescriptors currently residing in
    /// this ContentAdvisoryDescriptor.
    /// </summary>
    /// <returns></returns>
    public ContentAdvisoryValueDescriptor[] Values
    {
      // Returns a new array on each call. Changing that array leaves this descriptor unchanged.
      get { return m_descriptorValues.ToArray(); }
    }
  }
}
