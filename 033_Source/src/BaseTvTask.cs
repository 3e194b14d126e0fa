using System;
using System.Xml;

namespace WELTETIX.TV.Tasks
{
  /// <summary>
  /// Abstract base class for TV tasks.
  /// </summary>
  public abstract class BaseTvTask : BaseTask, ITvTask
  {
    #region attributes

    /// <summary>
    /// The start offset.
    /// </summary>
    protected TimeSpan m_StartOffset = TimeSpan.Zero;

    /// <summary>
    /// The end offset.
    /// </summary>
    protected TimeSpan m_EndOffset = TimeSpan.Zero;

    #endregion

    #region properties

    /// <summary>
    /// Gets or sets the start time.
    /// </summary>
    /// <value>The start time.</value>
    public override DateTime StartTime
    {
      get
      {
        return base.StartTime;
      }
      set
      {
        if (base.StartTime == value) return;
        base.StartTime = value;
        OnPropertyChanged("RealStartTime");
        OnPropertyChanged("RealEndTime");
      }
    }

    /// <summary>
    /// Gets or sets the end time.
    /// </summary>
    /// <value>The end time.</value>
    public override DateTime EndTime
    {
      get
      {
        return base.EndTime;
      }
      set
      {
        if (base.EndTime == value) return;
        base.EndTime = value;
        OnPropertyChanged("RealEndTime");
        OnPropertyChanged("RealDuration");
      }
    }

    /// <summary>
    /// Gets or sets the duration.
    /// </summary>
    /// <value>The duration.</value>
    public override TimeSpan Duration
    {
      get
      {
        return base.Duration;
      }
      set
      {
        if (base.Duration == value) return;
        base.Duration = value;
        OnPropertyChanged("RealDuration");
        OnPropertyChanged("RealEndTime");
      }
    }

    /// <summary>
    /// Gets or sets the real start time.
    /// </summary>
    /// <value>The real start time.</value>
    public virtual DateTime RealStartTime
    {
      get
      {
        // The stored start includes the padding, so the real start lies after it: a start of 20:00
        // with a 5 minute offset gives 20:05.
        return m_StartTime + m_StartOffset;
      }
      set
      {
        if (RealStartTime == value) return;
        base.StartTime = value - m_StartOffset;
        OnPropertyChanged("RealStartTime");
        OnPropertyChanged("RealEndTime");
      }
    }

    /// <summary>
    /// Gets or sets the real end time.
    /// </summary>
    /// <value>The real end time.</value>
    public virtual DateTime RealEndTime
    {
      get
      {
        // The end padding is subtracted, so the real window sits inside the stored one: an end of
        // 22:00 with a 10 minute offset gives 21:50.
        return m_EndTime - m_EndOffset;
      }
      set
      {
        if (RealEndTime == value) return;
        base.EndTime = value + m_EndOffset;
        OnPropertyChanged("RealEndTime");
        OnPropertyChanged("RealDuration");
      }
    }

    /// <summary>
    /// Gets or sets the real duration.
    /// </summary>
    /// <value>The real duration.</value>
    public virtual TimeSpan RealDuration
    {
      get
      {
        return RealEndTime - RealStartTime;
      }
      set
      {
        if (RealDuration == value) return;
        // Both paddings are added back, so 90 minutes real with offsets of 5 and 10 minutes stores
        // 105 minutes.
        base.Duration = value + m_StartOffset + m_EndOffset;
        OnPropertyChanged("RealDuration");
        OnPropertyChanged("RealEndTime");
      }
    }

    /// <summary>
    /// Gets or sets the start offset.
    /// </summary>
    /// <value>The start offset.</value>
    public virtual TimeSpan StartOffset
    {
      get
      {
        return m_StartOffset;
      }
      set
      {
        if (m_StartOffset == value) return;
        // This must run before the new offset is stored, so RealStartTime still uses the old
        // offset. The real start stays fixed and the stored start moves: real 20:05 with a new
        // offset of 10 minutes gives a stored start of 19:55.
        m_StartTime = RealStartTime - value;
        m_StartOffset = value;
        OnPropertyChanged("StartOffset");
        OnPropertyChanged("StartTime");
        OnPropertyChanged("Duration");
      }
    }

    /// <summary>
    /// Gets or sets the end offset.
    /// </summary>
    /// <value>The end offset.</value>
    public virtual TimeSpan EndOffset
    {
      get
      {
        return m_EndOffset;
      }
      set
      {
        if (m_EndOffset == value) return;
        // As with the start offset, compute before storing the new value so the real end is kept
        // and only the stored end moves.
        m_EndTime = RealEndTime + value;
        m_EndOffset = value;
        OnPropertyChanged("EndOffset");
        OnPropertyChanged("EndTime");
        OnPropertyChanged("Duration");
      }
    }

    #endregion

    #region public methods

    #region serialization

    /// <summary>
    /// Writes the object to a XmlWriter.
    /// </summary>
    /// <param name="writer">The writer to write this object to.</param>
    public override void Serialize(XmlWriter writer)
    {
      base.Serialize(writer);

      writer.WriteAttributeString("StartOffset", StartOffset.ToString());
      writer.WriteAttributeString("EndOffset", EndOffset.ToString());
    }

    /// <summary>
    /// Reads the object from an XmlReader.
    /// </summary>
    /// <param name="reader">The reader from which to read.</param>
    public override void Deserialize(XmlReader reader)
    {
      base.Deserialize(reader);

      var s = reader.GetAttribute("StartOffset");
      // A missing attribute leaves the current offset unchanged. Fields are set directly, so no
      // change notifications are raised.
      if (s != null)
        m_StartOffset = TimeSpan.Parse(s);

      s = reader.GetAttribute("EndOffset");
      if (s != null)
        m_EndOffset = TimeSpan.Parse(s);
    }

    #endregion serialization

    /// <summary>
    /// Copies the data from another task.
    /// </summary>
    /// <param name="other">The other task.</param>
    /// <param name="bStayInSync">if set to <c>true</c> keep all properties of the two tasks in sync.</param>
    public override void CopyFrom(ITask other, bool bStayInSync)
    {
      base.CopyFrom(other, bStayInSync);

      var tvSource = other as ITvTask;
      // Offsets are copied as raw fields, without notifications and without adjusting the stored
      // times.
      m_StartOffset = tvSource.StartOffset;
      m_EndOffset = tvSource.EndOffset;
    }

    #endregion
  }
}
