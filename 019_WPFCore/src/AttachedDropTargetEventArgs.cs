/*
 * Carries one drag event, a related target and three DropFlags values through the drop callbacks.
 * The allowed flags are fixed at construction, and every later write to DropFlags or
 * FeedbackDropFlags is masked with them, so those two can only hold bits that AllowDropFlags also
 * has.
 */
using System;
using System.Windows;

namespace WELTETIX.WPFCore
{
	public class DropEventArgs : EventArgs
	{
		private DragEventArgs _DragEventArgs;
		private object _RelatedTarget;
		private DropFlags _AllowDropFlags = DropFlags.OntoRoot;
		private DropFlags _DropFlags;
		private DropFlags _FeedbackDropFlags;
		private bool _Handled = false;

		///<summary>
		///Constructs an DropEventArgs object
		///</summary>
		public DropEventArgs(DragEventArgs dragEventArgs, object relatedTarget, DropFlags allowDropFlags)
		{
			_DragEventArgs = dragEventArgs;
			_RelatedTarget = relatedTarget;
			_AllowDropFlags = allowDropFlags;
			// Starts with only the OntoRoot bits that the caller also allowed.
			_DropFlags = DropFlags.OntoRoot & _AllowDropFlags;
			// Feedback starts equal to the drop flags, so a handler that changes only DropFlags
			// leaves the feedback at this starting value.
			_FeedbackDropFlags = _DropFlags;
		}

		public DragEventArgs DragEventArgs
		{
			get	{ return _DragEventArgs; }
			set	{ _DragEventArgs = value; }
		}

		public object RelatedTarget
		{
			get	{ return _RelatedTarget; }
			set	{ _RelatedTarget = value; }
		}

		public DropFlags AllowDropFlags
		{
			get	{ return _AllowDropFlags; }
		}

		public DropFlags DropFlags
		{
			get	{ return _DropFlags; }
			// Bits outside AllowDropFlags are dropped without error, so asking for a disallowed
			// flag leaves the value as if it had not been asked.
			set	{ _DropFlags	= value & _AllowDropFlags; }
		}

		public DropFlags FeedbackDropFlags
		{
			get	{ return _FeedbackDropFlags; }
			set	{ _FeedbackDropFlags = value & _AllowDropFlags; }
		}

		public bool Handled
		{
			get	{ return _Handled; }
			set	{ _Handled = value; }
		}
	}
}
