/*
 * A drop-feedback control that draws itself through a DropFeedbackAdorner placed over whichever
 * element is assigned to AdornedUIElement, using the container passed to the constructor. Changing
 * the adorned element detaches the old adorner and creates and attaches a new one. Setting
 * DropFlags through the CLR setter asks the current adorner to redraw. If creating or attaching
 * the adorner throws, the error is only traced and the control keeps the new element.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;

namespace WELTETIX.WPFCore
{
    public class DropFeedbackControl : Control
    {
        #region DropFlagsProperty

        /// <summary>
        /// DropFlags defaults to None, and the default-style override makes the theme style keyed
        /// on this type apply to it.
        /// </summary>
        static DropFeedbackControl()
        {
            DropFlagsProperty = DependencyProperty.Register("DropFlags", typeof(DropFlags), typeof(DropFeedbackControl), new FrameworkPropertyMetadata(DropFlags.None));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropFeedbackControl), new FrameworkPropertyMetadata(typeof(DropFeedbackControl)));
        }

        public static readonly DependencyProperty DropFlagsProperty;

        public DropFlags DropFlags
        {
            get { return (DropFlags)GetValue(DropFlagsProperty); }
            // Only this wrapper calls UpdateAdorner; values set directly by bindings, styles or
            // SetValue bypass it and do not refresh the adorner.
            set
            {
                SetValue(DropFlagsProperty, value);
                if (_Adorner != null)
                {
                    _Adorner.UpdateAdorner();
                }
            }
        }

        #endregion

        public DropFeedbackControl(UIElement adornerContainer)
        {
            // The feedback is made invisible to hit testing so it does not take mouse input from
            // the elements beneath it.
            IsHitTestVisible = false;
            _AdornerContainer = adornerContainer;
        }

        private UIElement _AdornerContainer = null;

        private UIElement _AdornedUIElement = null;
        public UIElement AdornedUIElement
        {
            get { return _AdornedUIElement; }
            set
            {
                // Assigning the same element again does nothing, so the adorner is not rebuilt.
                if (_AdornedUIElement != value)
                {
                    // The previous adorner is detached before the field changes, while it still
                    // belongs to the old element.
                    if (_Adorner != null)
                    {
                        _Adorner.Detach();
                        _Adorner = null;
                    }
                    _AdornedUIElement = value;

                    // Assigning null only removes the feedback and leaves no adorner.
                    if (_AdornedUIElement != null)
                    {
                        try
                        {
                            _Adorner = new DropFeedbackAdorner(this, _AdornedUIElement, _AdornerContainer);
                            _Adorner.Attach();
                        }
                        catch (Exception )
                        {
                            Trace.WriteLine("Cant't create DropFeedbackAdorner. Check if visual tree contains an AdornerDeocrator.");
                        }
                    }
                }
            }
        }

        private DropFeedbackAdorner _Adorner = null;
    }
}
