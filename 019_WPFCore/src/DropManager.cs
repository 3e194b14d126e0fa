/*
 * Connects drag-and-drop on one UIElement to the CanDrop, CanDropRepeated, Dropped and DropEnd
 * events. Setting AttachedUIElement moves the four preview drag handlers from the old element to
 * the new one. On drag enter a DropEventArgs is built and passed to CanDrop; its effect is stored,
 * and its feedback flags decide whether a DropFeedbackControl is shown. Drag over either asks
 * CanDropRepeated again with new args or, with no subscriber, repeats the stored effect. Leave and
 * drop both clear the feedback and the shared args; leave raises DropEnd and drop raises Dropped.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace WELTETIX.WPFCore
{
    /// <summary>
    /// Helperclass for DragAndDrop in WPF
    /// </summary>
    public class DropManager : DependencyObject
    {
        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the DropManager type
        /// </summary>
        public DropManager()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DropManager type
        /// </summary>
        /// <param name="attachedUIElement">UIElement for drag actions</param>
        public DropManager(UIElement attachedUIElement)
        {
            AttachedUIElement = attachedUIElement;
        }

        #endregion //Construction and Destruction

        #region Members

        #region Constants
        /// <summary>
        /// Used as a mask: the effect is narrowed only when both bits are offered.
        /// </summary>
        const DragDropEffects c_EffectMoveCopy = DragDropEffects.Move | DragDropEffects.Copy;
        #endregion //Constants

        #region Events

        // CanDrop
        public event CanDropEventHandler CanDrop;
        // CanDropRepeated
        public event CanDropEventHandler CanDropRepeated;
        // Dropped
        public event DroppedEventHandler Dropped;
        // DropEnd
        public event EventHandler DropEnd;

        #endregion

        private UIElement _UIElement;

        private DropFeedbackControl _DropFeedback;

        /// <summary>
        /// The effect decided at drag enter, reused on every drag over when CanDropRepeated has no
        /// subscriber.
        /// </summary>
        private DragDropEffects _CanDropEffect;

        /// <summary>
        /// Copied into each new DropEventArgs, where it limits the flags handlers can set.
        /// </summary>
        private DropFlags _AllowDropFlags = DropFlags.OntoRoot;

        ///<summary>
        ///Holds a valid DropEventArgs, when Droppping, otherwise null
        ///</summary>
        private DropEventArgs _dropEventArgs;

        #endregion //Members

        #region Methods

        /// <summary>
        /// When the source offers both Move and Copy: no modifier gives Move, Ctrl (with or without
        /// other keys) gives Copy, and any other modifier, such as Shift alone, gives None. When
        /// only one of the two is offered, Effects is left as it is.
        /// </summary>
        static public void SetupDragDropEffects(DragEventArgs e)
        {
            if ((e.Effects & c_EffectMoveCopy) == c_EffectMoveCopy)
            {
                if (Keyboard.Modifiers == 0)
                {
                    e.Effects = DragDropEffects.Move;
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }       
            }
        }
        #endregion //Methods

        #region Properties

        public UIElement AttachedUIElement
        {
            get { return _UIElement; }
            set
            {
                // Assigning the same element again is ignored, so its handlers are never
                // subscribed twice.
                if (_UIElement != value)
                {
                    if (_UIElement != null)
                    {
                        // Removing with a new delegate works because delegates compare equal by
                        // target and method.
                        _UIElement.PreviewDragEnter -= new DragEventHandler(OnPreviewDragEnter);
                        _UIElement.PreviewDragOver -= new DragEventHandler(OnPreviewDragOver);
                        _UIElement.PreviewDragLeave -= new DragEventHandler(OnPreviewDragLeave);
                        _UIElement.PreviewDrop -= new DragEventHandler(OnPreviewDrop);
                    }

                    _UIElement = value;

                    if (_UIElement != null)
                    {
                        // Without AllowDrop the element would receive no drag events. It is not
                        // reset when the element is detached.
                        _UIElement.AllowDrop = true;
                        _UIElement.PreviewDragEnter += new DragEventHandler(OnPreviewDragEnter);
                        _UIElement.PreviewDragOver += new DragEventHandler(OnPreviewDragOver);
                        _UIElement.PreviewDragLeave += new DragEventHandler(OnPreviewDragLeave);
                        _UIElement.PreviewDrop += new DragEventHandler(OnPreviewDrop);
                    }
                }
            }
        }

        public DropFlags AllowDropFlags
        {
            get { return _AllowDropFlags; }
            set { _AllowDropFlags = value; }
        }
 
        #endregion //Properties

        #region EventHandler

        private void OnPreviewDragEnter(object sender, DragEventArgs e)
        {
            // e.Source becomes the related target that handlers and the feedback can use.
            _dropEventArgs = new DropEventArgs(e, e.Source, _AllowDropFlags);

            OnCanDrop(this, _dropEventArgs);

            // Feedback is shown only when the CanDrop handlers left some effect and asked for
            // feedback flags other than OntoNothing.
            if (_dropEventArgs.DragEventArgs.Effects != DragDropEffects.None && _dropEventArgs.FeedbackDropFlags != DropFlags.OntoNothing)
            {
                if (_DropFeedback == null)
                {
                    _DropFeedback = new DropFeedbackControl(_UIElement);
                }

                _DropFeedback.AdornedUIElement =
                    (_dropEventArgs.FeedbackDropFlags != DropFlags.OntoNothing) ? _UIElement : null;
                _DropFeedback.DropFlags = _dropEventArgs.FeedbackDropFlags;
            }

            // Stored after CanDrop has run, so any changes the handlers made to Effects are kept
            // for drag over.
            _CanDropEffect = e.Effects;
            // Marking the preview event handled keeps later handlers of this drag, unless
            // registered for handled events, from running.
            e.Handled = true;
        }

        private void OnPreviewDragLeave(object sender, DragEventArgs e)
        {
            // Clears the args from enter or over, so a new drag starts fresh.
            _dropEventArgs = null;

            if (_DropFeedback != null)
            {
                _DropFeedback.AdornedUIElement = null;
                // The next drag enter builds a new feedback control.
                _DropFeedback = null;
            }

            if (DropEnd != null)
            {
                DropEnd(this, EventArgs.Empty);
            }
        }

        private void OnPreviewDragOver(object sender, DragEventArgs e)
        {
            if (CanDropRepeated != null)
            {
                // A new args object replaces the one from enter, so Dropped later sees the args
                // from the last drag over.
                _dropEventArgs = new DropEventArgs(e, e.Source, _AllowDropFlags);
                
                CanDropRepeated(this, _dropEventArgs);

                if (_DropFeedback != null)
                {
                    // Here the feedback follows the related target instead of the attached
                    // element. A target that is not a UIElement gives null.
                    _DropFeedback.AdornedUIElement =
                        (_dropEventArgs.FeedbackDropFlags != DropFlags.OntoNothing) ? _dropEventArgs.RelatedTarget as UIElement : null;
                    _DropFeedback.DropFlags = _dropEventArgs.FeedbackDropFlags;
                }
            }

            else
            {
                // With no CanDropRepeated subscriber, the effect chosen at drag enter holds for
                // the whole drag.
                e.Effects = _CanDropEffect;
                e.Handled = true;
            }
        }

        private void OnPreviewDrop(object sender, DragEventArgs e)
        {
            if (_DropFeedback != null)
            {
                _DropFeedback.AdornedUIElement = null;
                _DropFeedback = null;
            }

            // Dropped handlers always start with Handled false, even if a CanDrop handler set it.
            _dropEventArgs.Handled = false;

            // Uses the args from the last drag enter or drag over.
            OnDropped(this, _dropEventArgs);

            _dropEventArgs = null;

            e.Handled = true;
        }

        #endregion //EventHandler

        #region Overrides

        /// <summary>
        /// Derived classes can override this to act before raising CanDrop or instead of raising
        /// it.
        /// </summary>
        protected virtual void OnCanDrop(object sender, DropEventArgs e)
        {
            if (CanDrop != null)
            {
                CanDrop(sender, e);
            }
        }

        protected virtual void OnDropped(object sender, DropEventArgs e)
        {
            if (Dropped != null)
            {
                Dropped(sender, e);
            }
        }

        #endregion //Overrides
    }
}
