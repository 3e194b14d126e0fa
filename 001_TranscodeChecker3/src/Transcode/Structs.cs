using System;

namespace WELTETIX.Transcode {
  /// <summary>
  /// Struct describing an aspect ratio.
  /// </summary>
  [Serializable]
  public struct AspectRatio {
    /// <summary>
    /// Shared presets. Ratio gives 1.333... for R4_3 and 1.777... for R16_9.
    /// </summary>
    public static AspectRatio R4_3 = new AspectRatio(4, 3);
    public static AspectRatio R16_9 = new AspectRatio(16, 9);
    /// <summary>
    /// Constucts a new instance.
    /// </summary>
    /// <param name="divident">The divident.</param>
    /// <param name="divisor">The divisor.</param>
    public AspectRatio(double divident, double divisor) {
      Divident = divident;
      Divisor = divisor;
    }
    /// <summary>
    /// The divident.
    /// </summary>
    public double Divident;
    /// <summary>
    /// The divisor.
    /// </summary>
    public double Divisor;

    /// <summary>
    /// Gets the ratio.
    /// </summary>
    /// <value>The ratio.</value>
    public double Ratio {
      get {
        // A zero Divisor does not throw: 4 / 0 gives Infinity and 0 / 0 gives NaN.
        return Divident / Divisor;
      }
    }

    /// <summary>
    /// Any non-AspectRatio, including null, gives false. Fields are compared exactly, so 8:6 does
    /// not equal 4:3 even though both have the same Ratio.
    /// </summary>
    public override bool Equals(object obj) {
      if (!(obj is AspectRatio))
        return false;
      return this == (AspectRatio)obj;
    }
    public override int GetHashCode() {
      return base.GetHashCode();
    }
    /// <summary>
    /// Both fields must match exactly as doubles. A NaN field makes two instances unequal.
    /// </summary>
    public static bool operator == (AspectRatio a, AspectRatio b) {
      return (a.Divident == b.Divident) && (a.Divisor == b.Divisor);
    }
    public static bool operator != (AspectRatio a, AspectRatio b) {
      // This is the per-field negation of ==, so for the same pair exactly one of the two
      // operators is true.
      return (a.Divident != b.Divident) || !(a.Divisor == b.Divisor);
    }
  }

  /// <summary>
  /// Struct describing a set of parameters.
  /// </summary>
  [Serializable]
  public struct ParamRange {

    /// <summary>
    /// Describes the mode used, when applying GetNearestMatch
    /// </summary>
    public enum NearestMatchMode : int {
      /// <summary>
      /// Rounds up or down to the next valid value.
      /// </summary>
      Round = 0,
      /// <summary>
      /// Rounds down to the next valid value.
      /// </summary>
      NextLower = 1,
      /// <summary>
      /// Rounds up to the next valid value.
      /// </summary>
      NextUpper = 2,
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ParamRange"/> struct.
    /// </summary>
    /// <param name="min">The min value.</param>
    /// <param name="max">The max value.</param>
    public ParamRange(double min, double max)
      : this(min, max, 0, 0) {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ParamRange"/> struct including a step size.
    /// </summary>
    /// <param name="min">The min value.</param>
    /// <param name="max">The max value.</param>
    /// <param name="step">The step size.</param>
    public ParamRange(double min, double max, double step)
      : this(min, max, step, 0) {
    }

    /// <summary>
    /// A Step of 0 accepts any value between Min and Max. The shorter constructors pass 0 for both
    /// step and flags.
    /// </summary>
    public ParamRange(double min, double max, double step, int flags) {
      Min = min;
      Max = max;
      Step = step;
      Flags = flags;
    }

    /// <summary>
    /// Minimum value.
    /// </summary>
    public double Min;

    /// <summary>
    /// Maximum value.
    /// </summary>
    public double Max;

    /// <summary>
    /// Step size.
    /// </summary>
    public double Step;

    public int Flags;

    /// <summary>
    /// Returns the valid match.
    /// </summary>
    /// <param name="Search">The target setting matched against this range.</param>
    /// <param name="matchMode">The match mode.</param>
    /// <returns>if Search aginst range is valid, Search is returned. Otherwise the nearest valid match is returned.</returns>
    public double GetNearestMatch(double Search, NearestMatchMode matchMode) {
      // Out-of-range values clamp to the nearest bound whatever matchMode is. A value above Max
      // returns Max even when Max is not on the step grid.
      if (Search < Min)
        return Min;
      if (Search > Max)
        return Max;
      // A zero Step means the range is continuous. This check also keeps the division below from
      // dividing by zero.
      if (Step == 0)
        return Search;

      // Example with Min 0 and Step 25, searching 60: 2.4 steps. Round gives 50, NextLower gives
      // 50 and NextUpper gives 75. Math.Round rounds halves to even, so 2.5 steps become 2.
      double tmp = (Search - Min); // above min
      double steps = tmp / Step;
      switch (matchMode) {
        case NearestMatchMode.Round: steps = Math.Round(steps); break;
        case NearestMatchMode.NextLower: steps = Math.Floor(steps); break;
        case NearestMatchMode.NextUpper: steps = Math.Ceiling(steps); break;
      }
      // Search is never below Min here, so steps can only be negative when Step is negative. The
      // result is then Min.
      if (steps < 0)
        return Min; // fix NextLower

      // Rounding up can pass Max when Max is off the grid. With Min 0, Max 60 and Step 25,
      // searching 55 with NextUpper gives 75, which is capped to 60.
      return Math.Min((Min + (steps * Step)), Max);
    }

    /// <summary>
    /// Returns a value indicating whether the specified value is valid or not.
    /// </summary>
    /// <param name="ToCheck">The to check.</param>
    /// <returns>
    /// 	<c>true</c> if [is valid] [the specified to check]; otherwise, <c>false</c>.
    /// </returns>
    public bool IsValid(double ToCheck) {
      // True only for values inside the range that sit on the step grid. With Min 0, Max 100 and
      // Step 25, 50 is valid and 60 is not. The comparison is an exact double test.
      return ToCheck == GetNearestMatch(ToCheck, NearestMatchMode.Round);
    }
  }

  /// <summary>
  /// Describes a framerate/size combination.
  /// </summary>
  [Serializable]
  public struct FramerateSize {
    /// <summary>
    /// The framerate.
    /// </summary>
    public double Framerate;
    /// <summary>
    /// The width.
    /// </summary>
    public double Width;
    /// <summary>
    /// The height.
    /// </summary>
    public double Height;

    /// <summary>
    /// Initializes a new instance of the <see cref="FramerateSize"/> struct.
    /// </summary>
    /// <param name="framerate">The framerate.</param>
    /// <param name="width">The width.</param>
    /// <param name="height">The height.</param>
    public FramerateSize(double framerate, double width, double height) {
      Framerate = framerate;
      Width = width;
      Height = height;
    }
  }
}
