/*
 * Picture settings, audio input selection and audio level for an analog source. The available
 * audio input names come as a string array.
 */
using System;

namespace WELTETIX.TV.PvrManager
{
  public interface IAnalogInput
  {
    Int32    Brightness    { get; set;  }
    Int32    Contrast      { get; set; }
    Int32    Saturation    { get; set; }
    Int32    Hue           { get; set; }
    String[] AudioInputs   { get; }
    String   AudioInput    { get; set; }
    Int32    AudioLevel    { get; set; }
  }
}
