namespace WELTETIX.TV.Epg
{
  /// <summary>
  /// Genre describes the category and sub-category of a show.
  /// </summary>
  public struct Genre
  {
    public Category Category { get; set; }
    public SubCategory SubCategory { get; set; }
  }
}
