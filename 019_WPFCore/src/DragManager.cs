/*
 * Turns left-button presses and moves on one attached element into drag-and-drop operations, with
 * events to veto, start, finish or report a drag that never started. A press records start data
 * once CanDrag agrees. Movement past the system drag threshold raises BeginDrag, and where the
 * handler supplies data and effects, DragDrop.DoDragDrop runs and EndDrag reports the result. The
 * mouse handlers share the pending DraggingEventArgs and the _IsDragging flag; a release without
 * enough movement discards them and may raise NoDrag. An optional DragFeedback visual follows the
 * pointer through GiveFeedback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;


namespace WELTETIX.WPFCore
{
	public class DragManager : DependencyObject
	{
		// static variable
		private static double _sDefaultDragFeedbackOpacity = 0.6;
		
		#region spublic static property
		/// <summary>
		/// Static, so the value is shared by every manager in the process.
		/// </summary>
		public static double DefaultDragFeedbackOpacity
		{
			get { return _sDefaultDragFeedbackOpacity; }
			set { _sDefaultDragFeedbackOpacity = value; }
		}
		#endregion spublic static property
		
		

		#region public event member
		public event CanDragEventHandler CanDrag;
		public event DraggingEventHandler BeginDrag;
		public event DraggingEventHandler EndDrag;
		public event DraggingEventHandler NoDrag;
		#endregion public event member

		#region private member
		private UIElement _UIElement;
		private bool _IsDragging = false;
		/// <summary>
		/// Copied from WantNoDragEvent on each accepted press; decides whether a release without a
		/// drag raises NoDrag.
		/// </summary>
		private bool _CallNoDrag;
		private DraggingEventArgs _DraggingArgs;
		private DragFeedback _DragFeedback;
		/// <summary>
		/// Pointer position when the drag starts; the feedback position is measured relative to it.
		/// </summary>
		private Point _Start;
		private Matrix _TransformFromDevice = Matrix.Identity;		
		#endregion private member
		
		#region constructor
		public DragManager() {}

		public DragManager(UIElement attachedUIElement)
		{
			AttachedUIElement = attachedUIElement;
		}
		#endregion constructor

		#region public properties
		/// <summary>
		/// A new element has the five preview handlers removed from the old element before they are
		/// added to the new one, so one manager never listens to two elements. Assigning null only
		/// detaches.
		/// </summary>
		public UIElement AttachedUIElement
		{
			get { return _UIElement; }
			set {
				if(_UIElement != value)
				{
					if(_UIElement != null)
					{
						_UIElement.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
						_UIElement.PreviewMouseLeftButtonUp -= OnPreviewMouseLeftButtonUp;
						_UIElement.PreviewMouseMove -= OnPreviewMouseMove;
						_UIElement.PreviewGiveFeedback -= OnPreviewGiveFeedback;
						_UIElement.PreviewQueryContinueDrag -= OnPreviewQueryContinueDrag;
					}
					_UIElement = value;
					if(_UIElement != null)
					{
						_UIElement.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
						_UIElement.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
						_UIElement.PreviewMouseMove += OnPreviewMouseMove;
						_UIElement.PreviewGiveFeedback += OnPreviewGiveFeedback;
						_UIElement.PreviewQueryContinueDrag += OnPreviewQueryContinueDrag;
					}
				}
			}
		}
		#endregion public properties

		#region private get content methods
		private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Cleared first so that a press CanDrag refuses leaves no pending drag from an earlier
			// press.
			_DraggingArgs = null;
            CanDragEventArgs args = new CanDragEventArgs(e);
            args.RelatedSource = e.Source;
            // With no CanDrag subscriber, every press is accepted and the mouse event is marked
            // handled.
            if(CanDrag == null)
            {
            	args.MouseButtonEventArgs.Handled = true; // prevent CaptureMouse exception
            	args.CanDrag = true; // allow to drag
                args.Handled = true;
            }
            else
            {
            	OnCanDrag(this, args);
            }
			// The start point is taken relative to the attached element, the same frame
			// OnPreviewMouseMove measures against.
			if(args.CanDrag)
			{
				_CallNoDrag = args.WantNoDragEvent;
				_DraggingArgs = new DraggingEventArgs(
					_UIElement,
					e.GetPosition(_UIElement),
					e.OriginalSource,
					args.RelatedSource);
			}
		}
		#endregion private get content methods

		private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Non-null here means no DoDragDrop ran for this press, because a completed drag
			// clears the args itself.
			if(_DraggingArgs != null)
			{
				if(_CallNoDrag)
				{
					OnNoDrag(this, _DraggingArgs);
				}
				_DraggingArgs = null;
			}
		}
		
		private void OnPreviewMouseMove(object sender, MouseEventArgs e)
		{
			if(e.LeftButton == MouseButtonState.Pressed)
			{
				Point position = e.GetPosition(_UIElement);
				if(!_IsDragging && _DraggingArgs != null)
				{
					Point ds = _DraggingArgs.StartPoint;
					// A drag starts only once the pointer moves past the system minimum drag
					// distance on either axis. Example: with a limit of 4, moving from x=10 to
					// x=15 starts it and moving to x=14 does not.
					if(Math.Abs(ds.X - position.X) > SystemParameters.MinimumHorizontalDragDistance	||
						Math.Abs(_DraggingArgs.StartPoint.Y - position.Y) > SystemParameters.MinimumVerticalDragDistance)
					{
						_IsDragging = true;
						OnBeginDrag(AttachedUIElement, _DraggingArgs);
						// BeginDrag handlers must fill in DataObject and AllowedEffects. Otherwise
						// no drag runs, the args stay pending, and the next move past the
						// threshold raises BeginDrag again.
						if(_DraggingArgs.AllowedEffects != DragDropEffects.None && _DraggingArgs.DataObject != null)
						{
							_Start = e.GetPosition(_UIElement);
							_UIElement.CaptureMouse();
							if(_DraggingArgs.DragFeedback != null)
							{
								_DragFeedback = new DragFeedback(_DraggingArgs);
								_DragFeedback.Attach();
								PresentationSource presentationSource = PresentationSource.FromVisual(_UIElement);
								if(presentationSource != null)
								{
									_TransformFromDevice = presentationSource.CompositionTarget.TransformFromDevice;
								}
							}
							// DoDragDrop blocks until the drop or cancellation. EndDrag and the
							// cleanup below run only after that, with the resulting effect in
							// Result.
							_DraggingArgs.Result = DragDrop.DoDragDrop(_UIElement, _DraggingArgs.DataObject, _DraggingArgs.AllowedEffects);
							OnEndDrag(AttachedUIElement, _DraggingArgs);
							if(_DragFeedback != null)
							{
								_DragFeedback.Detach();
								_DragFeedback = null;
							}
							_DraggingArgs = null;
							Mouse.Capture(null);
						}
						// Reset on both paths so the next press can start a new drag.
						_IsDragging = false;
					}
				}
			}

		}
					
		private void OnPreviewGiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			// Default cursors are turned off for every drag from this element, not only for drags
			// with feedback.
			e.UseDefaultCursors = false;
			if(_IsDragging && _DragFeedback != null)
			{
				// The feedback moves by the pointer's offset from the drag start. Example: start
				// (10,20) and pointer (50,60) put its top-left corner at (40,40).
				Point position = MouseUtil.GetPosition(_UIElement);
				position.Offset(-_Start.X, -_Start.Y);
				_DragFeedback.TopLeft = new Point(position.X, position.Y);
			}
		}
		
		private void OnPreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			// Only records the cancel on the args for EndDrag handlers; this handler does not set
			// e.Action.
			if(e.EscapePressed)
			{
				_DraggingArgs.Canceled = true;
			}
		}
		
		/// <summary>
		/// These virtual raise methods let a subclass intercept each event, and each one checks for
		/// subscribers before invoking.
		/// </summary>
		protected virtual void OnCanDrag(object sender, CanDragEventArgs e)
		{
			if(CanDrag != null)
			{
				CanDrag(sender, e);
			}
		}
		
		protected virtual void OnBeginDrag(object sender, DraggingEventArgs e)
		{
			if(BeginDrag != null)
			{
				BeginDrag(sender, e);
			}
		}
					
		protected virtual void OnEndDrag(object sender, DraggingEventArgs e)
		{
			if(EndDrag != null)
			{
				EndDrag(sender, e);
			}
		}
		
		protected virtual void OnNoDrag(object sender, DraggingEventArgs e)
		{
			if(NoDrag != null)
			{
				NoDrag(sender, e);
			}
		}
		
	}
}
