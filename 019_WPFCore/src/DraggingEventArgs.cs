/*
 * Event data for one drag operation. The source element, start point and original and related
 * sources are fixed by the constructor; handlers set the data object, allowed effects and the
 * feedback visual with its opacity, placement target and layout type, while Result and Canceled
 * carry the outcome. DragFeedback reads the start point, source element, placement target, visual
 * and opacity when it builds its popup.
 */
using System;
using System.Windows;

namespace WELTETIX.WPFCore
{
    public class DraggingEventArgs : EventArgs
    {
        private UIElement _UIElement;

        private object _OriginalSource;
        private object _RelatedSource;

        private Point _StartPoint;
        private DragDropEffects _AllowedEffects;

        private IDataObject _DataObject;

        private UIElement _DragFeedback;
        private LayoutType _DragFeedbackLayoutType;
        private double _DragFeedbackOpacity;
        private UIElement _DragFeedbackPlacementTarget;

        private DragDropEffects _Result;
        private Boolean _Canceled;


        public DraggingEventArgs(UIElement uiElement, Point startPoint, object originalSource, object relatedSource)
        {
            _UIElement = uiElement;
            _StartPoint = startPoint;
            _OriginalSource = originalSource;
            _RelatedSource = relatedSource;
            // Opacity starts at DragManager's default; AllowedEffects and Result start as
            // DragDropEffects.None, Canceled as false, and DataObject, DragFeedback and the
            // placement target as null.
            _DragFeedbackOpacity = DragManager.DefaultDragFeedbackOpacity;
        }

        public DragDropEffects AllowedEffects
        {
            get { return _AllowedEffects; }
            set { _AllowedEffects = value; }
        }
        public UIElement UIElement
        {
            get { return _UIElement; }
        }

        public object OriginalSource
        {
            get { return _OriginalSource; }
        }

        public object RelatedSource
        {
            get { return _RelatedSource; }
        }
        /// <summary>
        /// Taken relative to UIElement: DragFeedback converts it to screen coordinates with
        /// UIElement.PointToScreen.
        /// </summary>
        public Point StartPoint
        {
            get { return _StartPoint; }
        }
        public IDataObject DataObject
        {
            get { return _DataObject; }
            set { _DataObject = value; }
        }

        public UIElement DragFeedback
        {
            get { return _DragFeedback; }
            set { _DragFeedback = value; }
        }
        public Double DragFeedbackOpacity
        {
            get { return _DragFeedbackOpacity; }
            set { _DragFeedbackOpacity = value; }
        }
        /// <summary>
        /// When left null, DragFeedback positions the popup relative to OriginalSource if that is a
        /// UIElement.
        /// </summary>
        public UIElement DragFeedbackPlacementTarget
        {
            get { return _DragFeedbackPlacementTarget; }
            set { _DragFeedbackPlacementTarget = value; }
        }
        public LayoutType DragFeedbackLayoutType
        {
            get { return _DragFeedbackLayoutType; }
            set { _DragFeedbackLayoutType = value; }
        }


        public DragDropEffects Result
        {
            get { return _Result; }
            set { _Result = value; }
        }
        public Boolean Canceled
        {
            get { return _Canceled; }
            set { _Canceled = value; }
        }
    }
}
