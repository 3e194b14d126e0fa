namespace WELTETIX.TV.Teletext
{
	/// <summary>
	/// TeletextTOP item.
	/// </summary>
	public class TeletextMenuItem : TeletextMenu
	{
		#region private fields
		/// <summary>
		/// Derives from TeletextMenu so that each item carries its own child Items; TOP hangs level
		/// 1 entries below level 0 ones.
		/// </summary>
		int _level;
		int _page;
		string _name;
		#endregion

		#region ctor
		/// <summary>
		/// Initializes a new instance of the <see cref="TeletextMenuItem"/> class.
		/// </summary>
		public TeletextMenuItem(int nLevel, int nPage, string strName)
		{
			// Fields are set once. Page is stored exactly as passed, and callers here supply BCD.
			_level = (int)nLevel;
			_page = (int)nPage;
			_name = (string)strName;
		}
		#endregion

		#region overrides
		/// <summary>
		/// ToString
		/// </summary>
		public override string ToString()
		{
			return _name;
		}

		/// <summary>
		/// Name
		/// </summary>
		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Page
		/// </summary>
		public int Page
		{
			get { return _page; }
		}

		/// <summary>
		/// Level
		/// </summary>
		public int Level
		{
			get { return _level; }
		}
		#endregion
	}
}
