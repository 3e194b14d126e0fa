/*
 * Pairs a parental control type with its value in a small mutable value type.
 */
using System;

namespace WELTETIX.Misc.Media
{
  public struct ParentalControlDescriptor
  {
    public ParentalControlType Type;
    public ParentalControlValue Value;
    public ParentalControlDescriptor(ParentalControlType type, ParentalControlValue value)
    {
      Type = type;
      Value = value;
    }
  }
}
