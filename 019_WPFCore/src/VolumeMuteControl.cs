/*
 * A templated volume control with a mute flag. Its template part PART_Popup opens when the mouse
 * enters the control and closes when it leaves. Volume and IsMuted bind two-way by default and
 * push to their sources on every change. Any change of Volume clears IsMuted, while muting leaves
 * Volume untouched. Orientation, StyleButton and the two popup offsets have no callbacks and are
 * never read by this class, so they matter only as far as the template uses them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace WELTETIX.WPFCore
{
    public class VolumeMuteControl : Control
    {
        /// <summary>
        /// Every identifier field is assigned here, before any instance exists, and the
        /// DefaultStyleKey override makes the theme style for this type supply the template.
        /// </summary>
        static VolumeMuteControl()
        {
            // The default volume is 0.5. The arguments are: two-way binding by default, the
            // OnVolumeChanged callback, no coercion, animation prohibited, and source updates on
            // every property change.
            VolumeProperty = DependencyProperty.Register("Volume",
                typeof(double), typeof(VolumeMuteControl), new FrameworkPropertyMetadata(0.5,
                                                                                         FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                                         OnVolumeChanged, null, true,
                                                                                         System.Windows.Data.UpdateSourceTrigger.PropertyChanged));
            // IsMuted has the same binding setup but no change callback, so muting never alters
            // Volume.
            IsMutedProperty = DependencyProperty.Register("IsMuted",
                typeof (bool), typeof (VolumeMuteControl), new FrameworkPropertyMetadata(false,
                                                                                          FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                                          null, null, true,
                                                                                          System.Windows.Data.UpdateSourceTrigger.PropertyChanged));
            // The orientation defaults to Vertical.
            OrientationProperty = DependencyProperty.Register("Orientation",
                typeof(Orientation), typeof(VolumeMuteControl), new UIPropertyMetadata(Orientation.Vertical));
            StyleButtonProperty =DependencyProperty.Register("StyleButton",
                typeof(Style), typeof(VolumeMuteControl), new UIPropertyMetadata(null));
            HorizontalPopupOffsetProperty =DependencyProperty.Register("HorizontalPopupOffset",
                typeof(double), typeof(VolumeMuteControl), new UIPropertyMetadata(0.0));
            VerticalPopupOffsetProperty = DependencyProperty.Register("VerticalPopupOffset",
                typeof (double), typeof (VolumeMuteControl), new UIPropertyMetadata(0.0));
            
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VolumeMuteControl), new FrameworkPropertyMetadata(typeof(VolumeMuteControl)));
        }

        public static readonly DependencyProperty VolumeProperty;
        public double Volume
        {
            get { return (double)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }

        public static readonly DependencyProperty IsMutedProperty;
        public bool IsMuted
        {
            get { return (bool) GetValue(IsMutedProperty); }
            set { SetValue(IsMutedProperty, value); }
        }

        public static readonly DependencyProperty OrientationProperty;
        public Orientation Orientation
        {
            get { return (Orientation) GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public static readonly DependencyProperty StyleButtonProperty;
        public Style StyleButton
        {
            get { return (Style)GetValue(StyleButtonProperty); }
            set { SetValue(StyleButtonProperty, value); }
        }

        public static readonly DependencyProperty HorizontalPopupOffsetProperty;
        public double HorizontalPopupOffset
        {
            get { return (double) GetValue(HorizontalPopupOffsetProperty); }
            set { SetValue(HorizontalPopupOffsetProperty, value); }
        }

        public static readonly DependencyProperty VerticalPopupOffsetProperty;
        public double VerticalPopupOffset
        {
            get { return (double)GetValue(VerticalPopupOffsetProperty); }
            set { SetValue(VerticalPopupOffsetProperty, value); }
        }

        /// <summary>
        /// The popup is looked up again each time a template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template has no PART_Popup, or that part is not a Popup, m_Popup is null and
            // the hover open/close below does nothing.
            m_Popup = GetTemplateChild("PART_Popup") as Popup;
        }

        /// <summary>
        /// The base handler runs first; the popup then opens whenever the pointer is over the
        /// control.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (m_Popup != null)
            {
                m_Popup.IsOpen = true;
            }
        }

        /// <summary>
        /// Leaving the control closes the popup, so the popup is open only while the mouse is over
        /// the control.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (m_Popup != null)
            {
                m_Popup.IsOpen = false; 
            }

        }

        /// <summary>
        /// The callback runs only when Volume actually changes. For example, with IsMuted true,
        /// moving Volume from 0.5 to 0.3 sets IsMuted to false, and the two-way binding pushes
        /// false to its source. Setting Volume to its current value keeps the mute.
        /// </summary>
        private static void OnVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VolumeMuteControl c = (VolumeMuteControl)d;
            
            if (c.IsMuted)
                c.IsMuted = false;
        }
        
        /// <summary>
        /// The popup stays null until OnApplyTemplate finds it.
        /// </summary>
        private Popup m_Popup = null;
    }
}
