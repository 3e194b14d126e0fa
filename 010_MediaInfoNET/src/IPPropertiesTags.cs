/*
 * Tag metadata for an item: text fields such as artist and title, index and count pairs for
 * container and subcontainer, creation and play dates, a play count, and the rating and
 * parental-control enums.
 */
using System;


namespace WELTETIX.BaseMedia
{
	public interface IPPropertiesTags
	{
		string Artist {get; set;}
		string AlbumArtist {get; set;}
		string Composer {get; set;}
		string Album {get; set;}
		string Genre {get; set;}
		string Title {get; set;}
		string Comment {get; set;}
		string Description {get; set;}
		string Website {get; set;}
		string Grouping {get; set;}
		int ContainerIndex {get; set;}
		int ContainerCount {get; set;}
		int SubContainerIndex {get; set;}
		int SubContainerCount {get; set;}
		DateTime CreationDate {get; set;}
		int CreationYear {get; set;}
		string SourceType {get; set;}
		string SourceSubtype {get; set;}
		/// <summary>
		/// ParentalControls puts DVD, MPAA and FSK values on the same numbers, so a stored value
		/// alone does not tell which scale was meant.
		/// </summary>
		ParentalControls ParentalControl {get; set;}
		MediaRatings MediaRating {get; set;}
		int PlayCount {get; set;}
		DateTime PlayDate {get; set;}
	}
}
