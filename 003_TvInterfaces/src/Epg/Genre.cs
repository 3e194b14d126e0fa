namespace WELTETIX.TV.Epg
{
  /// <summary>
  /// Genre describes the category and sub-category of a show.
  /// </summary>
  public struct Genre
  {
    /// <summary>
    /// Both properties are private, so only code inside this struct can read or set them.
    /// </summary>
    private Category Category { get; set; }
    private SubCategory SubCategory { get; set; }
  }
}
