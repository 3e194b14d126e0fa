using System;
using System.Windows;

namespace WELTETIX.WPFCore
{
    public delegate void MethodNoParam();
    public delegate void MethodOneParam(object param);

    public delegate void CanDragEventHandler(object sender, CanDragEventArgs e);
    public delegate void DraggingEventHandler(object sender, DraggingEventArgs e);
    public delegate void CanDropEventHandler(object sender, DropEventArgs e);
    public delegate void DroppedEventHandler(object sender, DropEventArgs e);
    public delegate object CloneListBoxDataItemEventHandler(object dataItem);

    [Flags]
    public enum DragFlags
    {
        None = 0,
        Enable = 0x01,
        PresetData = 0x02,
        PresetFeedbackRoot = 0x04,
        PresetFeedbackChild = 0x08,
        AutoMove = 0x10,
        AutoCopy = 0x20,
        AutoMoveInternal = 0x40,
        AutoCopyInternal = 0x80,
        AutoDeleteInternal = 0x100,
    }

    /// <summary>Where a drop lands; the Beside flags together make BesideChild. Into/InsertBefore/InsertAfter/NewList are the tree names.</summary>
    [Flags]
    public enum DropFlags
    {
        None = 0,
        /// <summary>
        /// OntoNothing is 0, so it cannot be tested with &amp;. Compare with == instead.
        /// </summary>
        OntoNothing = None,
        OntoRoot = 0x01,
        OntoChild = 0x02,
        LeftHandChild = 0x04,
        RightHandChild = 0x08,
        AboveChild = 0x10,
        BelowChild = 0x20,
        /// <summary>
        /// A mask of all four side flags. Test it with (flags &amp; BesideChild) != 0.
        /// </summary>
        BesideChild = LeftHandChild | RightHandChild | AboveChild | BelowChild,
        /// <summary>
        /// The tree names are aliases with the same values, so Into == OntoChild and a switch
        /// cannot list both.
        /// </summary>
        NewList = OntoRoot,
        Into = OntoChild,
        InsertBefore = AboveChild,
        InsertAfter = BelowChild,
    }

    public enum LayoutType { Unspecified, Pile, RandomPile }

    public enum HorizontalHideMode { None, LeftToRight, RightToLeft, CenterToEdges }
    public enum VerticalHideMode { None, TopToBottom, BottomToTop, CenterToEdges }

    public enum HwndHostOverlayPanelMode { Off, Automatic, Clipping, Transparency }

    public enum AnimatedWindowAnimationType { None, Fade, Flip }

    public enum FocusAdornerType { Focus, FocusScope, KeyboardFocus }

    [Flags]
    public enum EditTextBlockFlags
    {
        None = 0,
        StartEditOnEnter = 0x01,
        StartEditOnF2 = 0x02,
        StartEditOnClick = 0x04,
        StartEditOnDoubleClick = 0x08,
        SetCursorToClickPosition = 0x10,
        SelectAllOnEditBegin = 0x20,
    }

    public delegate void EditTextChangedEventHandler(object sender, EditTextChangedEventArgs e);

    public class EditTextChangedEventArgs : RoutedEventArgs
    {
        public EditTextChangedEventArgs(RoutedEvent routedEvent, string text) : base(routedEvent) { Text = text; }
        public string Text { get; private set; }
    }

    /// <summary>What of a window's bounds is restored from the settings store.</summary>
    [Flags]
    public enum WindowRestoreMode
    {
        NoRestore = 0,
        Discard = NoRestore,
        Location = 0x01,
        /// <summary>
        /// Position is the same value as Location.
        /// </summary>
        Position = Location,
        Size = 0x02,
        State = 0x04,
        /// <summary>
        /// Restores location, size and state together.
        /// </summary>
        AtLastSettings = Location | Size | State,
    }

    public enum CustomWindowStyle { System, FixedDialog, NoTaskbar }

    public enum TimeSpanPickerMode { HourMinute, HourMinuteSecond, MinuteSecond }

    public enum NavigationDirection
    {
        Unknown,
        Forward,
        Back,
        /// <summary>
        /// Backward and BACKWARD are the same value as Back.
        /// </summary>
        Backward = Back,
        BACKWARD = Back,
    }
}

namespace WELTETIX.WPFCore
{
    /// <summary>The corners CornerRadiusValueConverter keeps.</summary>
    [System.Flags]
    public enum CornerRadiusValueConverterParam
    {
        /// <summary>
        /// Corners combine. All four together give 15.
        /// </summary>
        None = 0,
        TopLeft = 1,
        TopRight = 2,
        BottomLeft = 4,
        BottomRight = 8,
    }
}
