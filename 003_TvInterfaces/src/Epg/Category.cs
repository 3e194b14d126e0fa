namespace WELTETIX.TV.Epg
{
  /// <summary>
  /// Category enumeration describing the main genre of a show.
  /// </summary>
  public enum Category
  {
    /// <summary>
    /// No category specified.
    /// </summary>
    None = 0,

    /// <summary>
    /// Adult content.
    /// </summary>
    Adult = 1,

    /// <summary>
    /// Children's content.
    /// </summary>
    Children = 2,

    /// <summary>
    /// Culture content.
    /// </summary>
    Culture = 3,

    /// <summary>
    /// Documentary content.
    /// </summary>
    Documentary = 4,

    /// <summary>
    /// Education content.
    /// </summary>
    Education = 5,

    /// <summary>
    /// Entertainment content.
    /// </summary>
    Entertainment = 6,

    /// <summary>
    /// Leisure content.
    /// </summary>
    Leisure = 7,

    /// <summary>
    /// Movie content.
    /// </summary>
    Movie = 8,

    /// <summary>
    /// Music content.
    /// </summary>
    Music = 9,

    /// <summary>
    /// News content.
    /// </summary>
    News = 10,

    /// <summary>
    /// Series content.
    /// </summary>
    Series = 11,

    /// <summary>
    /// Shopping content.
    /// </summary>
    Shopping = 12,

    /// <summary>
    /// Special interest content.
    /// </summary>
    SpecialInterest = 13,

    /// <summary>
    /// Sports content.
    /// </summary>
    Sports = 14
  }
}
