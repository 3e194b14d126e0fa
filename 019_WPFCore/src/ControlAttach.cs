/*
 * Registers three attached properties (a corner radius, a geometry and a control template) that
 * any DependencyObject can carry, each with a typed static setter and a getter returning object.
 * These values are only stored here; whatever reads them decides their effect.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WELTETIX.WPFCore
{
    public class ControlAttach
    {
        /// <summary>
        /// 各アイテム、角の半径プロパティ
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = 
            DependencyProperty.RegisterAttached("CornerRadius", typeof(CornerRadius), typeof(ControlAttach),
            new FrameworkPropertyMetadata(new CornerRadius(0)));

        public static void SetCornerRadius(DependencyObject dependencyObject, CornerRadius cornerRadius)
        {
            dependencyObject.SetValue(CornerRadiusProperty, cornerRadius);
        }

        /// <summary>
        /// Callers must cast the result; an element never set yields the default radius of 0 on
        /// every corner.
        /// </summary>
        public static object GetCornerRadius(DependencyObject dependencyObject)
        {
            return dependencyObject.GetValue(CornerRadiusProperty);
        }

        /// <summary>
        /// Defaults to null, so reading from an unassigned element gives null.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty =
            DependencyProperty.RegisterAttached("Geometry", typeof(Geometry), typeof(ControlAttach),
            new FrameworkPropertyMetadata(null));

        public static void SetGeometry(DependencyObject dependencyObject, Geometry geometry)
        {
            dependencyObject.SetValue(GeometryProperty, geometry);
        }

        public static object GetGeometry(DependencyObject dependencyObject)
        {
            return dependencyObject.GetValue(GeometryProperty);
        }

        /// <summary>
        /// Stores a ControlTemplate per element, null by default; nothing here assigns it to the
        /// element's Template.
        /// </summary>
        public static readonly DependencyProperty NormalTemplateProperty =
            DependencyProperty.RegisterAttached("NormalTemplate", typeof(ControlTemplate), typeof(ControlAttach),
            new FrameworkPropertyMetadata(null));

        public static void SetNormalTemplate(DependencyObject dependencyObject, ControlTemplate template)
        {
            dependencyObject.SetValue(NormalTemplateProperty, template);
        }

        public static object GetNormalTemplate(DependencyObject dependencyObject)
        {
            return dependencyObject.GetValue(NormalTemplateProperty);
        }
    }
}
