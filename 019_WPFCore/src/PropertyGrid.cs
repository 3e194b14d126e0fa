/*
 * Builds a simple editor for the properties of an object. PropertyGrid reads the object's property
 * descriptors, wraps each one in a PropertyData, binds its Value to the source property, and adds
 * a PropertyGridItem, or a separator, to the template's stack panel. Setting DataSource or
 * DataMembers rebuilds the list, and so does applying the template, but no rows appear until both
 * a data source and PART_StackPanel exist. Each value control's style comes from a resource key
 * that PropertyAdd handlers may replace.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections;
using System.ComponentModel;

namespace WELTETIX.WPFCore
{
    /// <summary>
    /// Per-property view model used as the DataContext of a PropertyGridItem; only Value is a
    /// dependency property, so it alone can be a binding target.
    /// </summary>
    public class PropertyData : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(PropertyData), new UIPropertyMetadata(null));

        public PropertyData(PropertyDescriptor desc)
        {
            Category = desc.Category;
            DisplayName = desc.DisplayName;
            IsEditable = !desc.IsReadOnly;

            ValueType = desc.PropertyType;
            // Gives enum properties their list of choices from NamedObjectList; for any other type
            // Values is null.
            Values = GetValues(desc.PropertyType);
        }

        public string Category
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }

        public bool IsEditable
        {
            get;
            set;
        }

        public Type ValueType
        {
            get;
            private set;
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public ICollection Values
        {
            get;
            set;
        }

        private ICollection GetValues(Type type)
        {
            if(type.IsEnum)
            {
                return new WELTETIX.Misc.Util.NamedObjectList(type);
            }

            return null;
        }
    }

    [TemplatePart(Name = "PART_StackPanel", Type = typeof(StackPanel))]
    public class PropertyGrid : Control
    {
        /// <summary>
        /// Handlers receive the new item's data and may replace the style key by reference before
        /// the item is created.
        /// </summary>
        public delegate void PropertyAddEventHandler(PropertyData data, ref object style);

        static PropertyGrid()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyGrid), new FrameworkPropertyMetadata(typeof(PropertyGrid)));
            // The grid, its items and its separators are not tab stops, so keyboard focus skips
            // them.
            IsTabStopProperty.OverrideMetadata(typeof(PropertyGrid), new FrameworkPropertyMetadata(false));
        }

        private PropertyAddEventHandler m_AddEvent;
        private StackPanel m_StackPanel;
        private object m_DataSource;
        private string[] m_DataMembers;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_StackPanel = this.GetTemplateChild("PART_StackPanel") as StackPanel;

            // Rebuilds here because DataSource may have been set before the stack panel existed,
            // when UpdateChildren returned early.
            UpdateChildren();
        }

        public object DataSource
        {
            get { return m_DataSource;}
            set { m_DataSource = value; UpdateChildren(); }
        }

        public string[] DataMembers
        {
            get { return m_DataMembers; }
            set { m_DataMembers = value; UpdateChildren(); }
        }

        public event PropertyAddEventHandler PropertyAdd
        {
            add { m_AddEvent += value; }
            remove { m_AddEvent -= value; }
        }

        public void UpdateChildren()
        {
            if(DataSource == null) { return; }
            if(m_StackPanel == null) { return; }

            // Clearing first makes each call a full rebuild, so repeated setter calls do not
            // duplicate rows.
            m_StackPanel.Children.Clear();

            var properties = TypeDescriptor.GetProperties(DataSource.GetType());
            if(m_DataMembers != null)
            {
                // Entries are used in the given order: "#" inserts a separator, names match
                // ignoring case, unknown names are skipped and IsBrowsable is not checked. For
                // example, {"Name", "#", "Size"} yields a Name row, a separator and a Size row.
                foreach(var item in m_DataMembers)
                {
                    if(item == "#")
                    {
                        m_StackPanel.Children.Add(new PropertyGridItemSeparator());
                        continue;
                    }

                    var property = properties.Find(item, true);

                    if(property != null)
                    {
                        AddChild(property);
                    }
                }
            }
            else
            {
                // Without DataMembers, every browsable property is shown, sorted by name.
                foreach(PropertyDescriptor prop in properties.Sort())
                {
                    if(prop.IsBrowsable)
                    {
                        AddChild(prop);
                    }
                }
            }
        }

        private void AddChild(PropertyDescriptor desc)
        {
            var data = new PropertyData(desc);
            data.Value = desc.GetValue(DataSource);

            // The default key is computed before the event is raised so that handlers can see it
            // and override it.
            object key = GetStyleKey(desc);

            if(m_AddEvent != null)
            {
                m_AddEvent(data, ref key);
            }

            // Read-only properties get a OneWay binding, so edits never flow back to the source.
            ControlHelper.SetBinding(DataSource, desc.Name, data, PropertyData.ValueProperty, data.IsEditable ? BindingMode.TwoWay : BindingMode.OneWay);

            m_StackPanel.Children.Add(new PropertyGridItem(data, key));
        }

        private object GetStyleKey(PropertyDescriptor desc)
        {
            string value = "PropertyGridTextBox";

            // Read-only takes precedence over enum, so a read-only enum property gets the label
            // style.
            if(desc.IsReadOnly)
            {
                value = "PropertyGridLabel";
            }
            else if(desc.PropertyType.IsEnum)
            {
                value = "PropertyGridComboBox";
            }

            // PropertyGridItem later resolves this key with TryFindResource; if no resource
            // matches, the value control gets a null style.
            return new ComponentResourceKey(typeof(PropertyGrid), value);
        }
    }

    public class PropertyGridItemSeparator : Control 
    {
        static PropertyGridItemSeparator()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyGridItemSeparator), new FrameworkPropertyMetadata(typeof(PropertyGridItemSeparator)));            
            IsTabStopProperty.OverrideMetadata(typeof(PropertyGridItemSeparator), new FrameworkPropertyMetadata(false));
        }
    }

    [TemplatePart(Name = "PART_ValueControl", Type = typeof(Control))]
    public class PropertyGridItem : Control
    {
        private Control m_ValueControl;
        private object m_StyleKey;

        static PropertyGridItem()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyGridItem), new FrameworkPropertyMetadata(typeof(PropertyGridItem)));
            IsTabStopProperty.OverrideMetadata(typeof(PropertyGridItem), new FrameworkPropertyMetadata(false));
        }

        public PropertyGridItem(PropertyData data, object styleKey)
        {
            // Makes the PropertyData members, such as DisplayName and Value, available for
            // bindings in the item template.
            DataContext = data;
            m_StyleKey = styleKey;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_ValueControl = this.GetTemplateChild("PART_ValueControl") as Control;
            if(m_ValueControl != null)
            {
                m_ValueControl.Style = TryFindResource(m_StyleKey) as Style;
            }
        }
    }
}
