/*
 * Provides WPF controls and a collection helper: a picker that keeps a nullable TimeSpan in step
 * with separate Hour, Minute and Second properties and clamps it between optional bounds, a
 * MenuItem that behaves as a button opening a drop-down submenu, an ObservableCollection that can
 * batch changes into one Reset, and an assembly attribute read from the entry assembly. In the
 * picker, a new TimeSpan passes through coercion (clipping), then the change callback rewrites the
 * three parts under a guard flag and raises TimeSpanChanged. A change to one part goes the other
 * way: it rebuilds the TimeSpan from that part and the current other two, and if the result was
 * clipped or could not be built, it queues a resync of the parts on the dispatcher.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Controls.Primitives;

namespace WELTETIX.WPFCore
{
  /// <summary>
  /// The template is expected to supply three DateTimeTextBox parts, but each may be absent:
  /// OnApplyTemplate and every input handler check the part for null before using it.
  /// </summary>
  [ TemplatePart( Name="PART_TextBoxHour", Type=typeof( DateTimeTextBox ) ) ]
  [ TemplatePart( Name="PART_TextBoxMinute", Type=typeof( DateTimeTextBox ) ) ]
  [ TemplatePart( Name="PART_TextBoxSecond", Type=typeof( DateTimeTextBox ) ) ]
  [ DefaultProperty( "TimeSpan" ) ]
  [ DefaultEvent( "TimeSpanChanged" ) ]
  public class TimeSpanPicker : Control
  {
    /// <summary>
    /// Bubbling routed event raised after each effective change of TimeSpan, with the old and new
    /// values; Hour, Minute and Second are already updated when handlers run.
    /// </summary>
    [ Category( "Behavior" ) ]
    public event RoutedPropertyChangedEventHandler<TimeSpan?> TimeSpanChanged { add { AddHandler( TimeSpanChangedEvent, value ); } remove { RemoveHandler( TimeSpanChangedEvent, value ); } }
    /// <summary>
    /// Null means no value; while null, edits to Hour, Minute or Second leave TimeSpan null. Every
    /// non-null value is clipped into [MinTimeSpan, MaxTimeSpan] by coercion.
    /// </summary>
    public TimeSpan? TimeSpan { get { return ( TimeSpan? )GetValue( TimeSpanProperty ); } set { SetValue( TimeSpanProperty, value ); } }
    /// <summary>
    /// A null bound disables that side of the clipping; changing a bound does not re-coerce the
    /// current TimeSpan, which is only clipped when it is next set or edited.
    /// </summary>
    public TimeSpan? MinTimeSpan { get { return ( TimeSpan? )GetValue( MinTimeSpanProperty ); } set { SetValue( MinTimeSpanProperty, value ); } }
    public TimeSpan? MaxTimeSpan { get { return ( TimeSpan? )GetValue( MaxTimeSpanProperty ); } set { SetValue( MaxTimeSpanProperty, value ); } }
    /// <summary>
    /// Only drives HasHour and HasSecond for the template; the Hour and Second values keep working
    /// in every mode.
    /// </summary>
    public TimeSpanPickerMode TimeSpanPickerMode { get { return ( TimeSpanPickerMode )GetValue( TimeSpanPickerModeProperty ); } set { SetValue( TimeSpanPickerModeProperty, value ); } }
    /// <summary>
    /// The hour text box gets no Min or Max, so the range comes from clipping alone: Hour 30 with
    /// default bounds gives 30:00:00, which clips to 23:59:59, and the queued resync sets Hour back
    /// to 23.
    /// </summary>
    public int Hour { get { return ( int )GetValue( HourProperty ); } set { SetValue( HourProperty, value ); } }
    public int Minute { get { return ( int )GetValue( MinuteProperty ); } set { SetValue( MinuteProperty, value ); } }
    public int Second { get { return ( int )GetValue( SecondProperty ); } set { SetValue( SecondProperty, value ); } }
    public bool HasHour { get { return ( bool )GetValue( HasHourProperty ); } set { SetValue( HasHourPropertyKey, value ); } }
    public bool HasSecond { get { return ( bool )GetValue( HasSecondProperty ); } set { SetValue( HasSecondPropertyKey, value ); } }
    /// <summary>
    /// The parts are refreshed before the event is raised, so TimeSpanChanged handlers see Hour,
    /// Minute and Second already matching the new value.
    /// </summary>
    private static void OnTimeSpanChanged( DependencyObject d, DependencyPropertyChangedEventArgs e ) { var tp = ( TimeSpanPicker )d; tp.UpdateTimeSpan(); tp.OnDateTimeChanged( ( TimeSpan? )e.OldValue, ( TimeSpan? )e.NewValue ); }
    protected virtual void OnDateTimeChanged( TimeSpan? oldValue, TimeSpan? newValue ) { RaiseEvent( new RoutedPropertyChangedEventArgs<TimeSpan?>( oldValue, newValue ) { RoutedEvent=TimeSpanChangedEvent } ); }
    /// <summary>
    /// Null passes through unchanged; otherwise, e.g. with MinTimeSpan 00:00:00, a value of
    /// -00:00:05 becomes 00:00:00.
    /// </summary>
    private static object OnCoerceTimeSpan( DependencyObject d, object baseValue ) { return baseValue == null ? null : ( object )( ( TimeSpanPicker )d ).GetClippedTimeSpan( ( TimeSpan )baseValue ); }
    /// <summary>
    /// Returns at once while UpdateTimeSpan is writing the parts, so that write does not loop back
    /// into TimeSpan. The TimeSpan constructor normalises rather than rejects large parts, and only
    /// overflow throws, which is caught. When the result is clipped, the coerced TimeSpan may equal
    /// the old one, so no change callback would refresh Hour; the queued UpdateTimeSpan restores it
    /// after this callback returns.
    /// </summary>
    private static void OnHourChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      var tsp = ( TimeSpanPicker )sender;
      if ( tsp.IsInTimeSpanChange ) return;
      var bFail = false;
      if ( tsp.TimeSpan != null )
      {
        var ts = ( TimeSpan )tsp.TimeSpan;
        try { var tsNew = new TimeSpan( tsp.Hour, ts.Minutes, ts.Seconds ); tsp.TimeSpan = tsp.GetClippedTimeSpan( tsNew, out bFail ); }
        catch { bFail = true; }
      }
      if ( bFail ) tsp.UpdateTimeSpanInvoked();
    }
    /// <summary>
    /// Same flow with Minute; e.g. 10:20:30 with Minute set to 75 gives new TimeSpan(10, 75, 30) =
    /// 11:15:30, not clipped, so the TimeSpan change sets Hour 11 and Minute 15.
    /// </summary>
    private static void OnMinuteChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      var tsp = ( TimeSpanPicker )sender;
      if ( tsp.IsInTimeSpanChange ) return;
      var bFail = false;
      if ( tsp.TimeSpan != null )
      {
        var ts = ( TimeSpan )tsp.TimeSpan;
        try { var tsNew = new TimeSpan( ts.Hours, tsp.Minute, ts.Seconds ); tsp.TimeSpan = tsp.GetClippedTimeSpan( tsNew, out bFail ); }
        catch { bFail = true; }
      }
      if ( bFail ) tsp.UpdateTimeSpanInvoked();
    }
    /// <summary>
    /// Same flow with Second replacing the seconds of the current value.
    /// </summary>
    private static void OnSecondChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      var tsp = ( TimeSpanPicker )sender;
      if ( tsp.IsInTimeSpanChange ) return;
      var bFail = false;
      if ( tsp.TimeSpan != null )
      {
        var ts = ( TimeSpan )tsp.TimeSpan;
        try { var tsNew = new TimeSpan( ts.Hours, ts.Minutes, tsp.Second ); tsp.TimeSpan = tsp.GetClippedTimeSpan( tsNew, out bFail ); }
        catch { bFail = true; }
      }
      if ( bFail ) tsp.UpdateTimeSpanInvoked();
    }
    /// <summary>
    /// HourMinute gives HasHour true and HasSecond false, MinuteSecond gives false and true,
    /// HourMinuteSecond gives true and true.
    /// </summary>
    private static void OnTimeSpanPickerModeChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      var tsp = ( TimeSpanPicker )sender;
      var tspMode = ( TimeSpanPickerMode )e.NewValue;
      tsp.HasHour = tspMode == TimeSpanPickerMode.HourMinute || tspMode == TimeSpanPickerMode.HourMinuteSecond;
      tsp.HasSecond = tspMode == TimeSpanPickerMode.MinuteSecond || tspMode == TimeSpanPickerMode.HourMinuteSecond;
    }
    /// <summary>
    /// Set only for the duration of UpdateTimeSpan; the three part callbacks test it to ignore
    /// their own echo.
    /// </summary>
    private bool IsInTimeSpanChange { get; set; }
    /// <summary>
    /// Runs on each template application, so the part fields are re-fetched and become null when
    /// the new template lacks a part. Minutes and seconds are limited to 0 through 59, and all
    /// parts show two digits.
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      m_TextBoxHour = GetTemplateChild( "PART_TextBoxHour" ) as DateTimeTextBox;
      if ( m_TextBoxHour != null )
      {
        m_TextBoxHour.MaxLength = 2;
        m_TextBoxHour.NumberFormat = "D2";
        m_TextBoxHour.MinWidthDigits = 2;
      }
      m_TextBoxMinute = GetTemplateChild( "PART_TextBoxMinute" ) as DateTimeTextBox;
      if ( m_TextBoxMinute != null )
      {
        m_TextBoxMinute.MinValue = 0;
        m_TextBoxMinute.MaxValue = 59;
        m_TextBoxMinute.MaxLength = 2;
        m_TextBoxMinute.NumberFormat = "D2";
        m_TextBoxMinute.MinWidthDigits = 2;
      }
      m_TextBoxSecond = GetTemplateChild( "PART_TextBoxSecond" ) as DateTimeTextBox;
      if ( m_TextBoxSecond != null )
      {
        m_TextBoxSecond.MinValue = 0;
        m_TextBoxSecond.MaxValue = 59;
        m_TextBoxSecond.MaxLength = 2;
        m_TextBoxSecond.NumberFormat = "D2";
        m_TextBoxSecond.MinWidthDigits = 2;
      }
    }
    /// <summary>
    /// Handled on the tunnelling preview so the focused text box never sees Up or Down; the key is
    /// marked handled even when no part has focus, while every other key takes the base path.
    /// </summary>
    protected override void OnPreviewKeyDown( KeyEventArgs e )
    {
      if ( e.Key == Key.Up || e.Key == Key.Down )
      {
        if ( e.Key == Key.Up ) OnIncrease(); else OnDecrease();
        e.Handled = true;
      }
      else base.OnPreviewKeyDown( e );
    }
    /// <summary>
    /// Only the sign of Delta is used, so a notch of 120 or a larger delta both step by one unit of
    /// the part under the mouse; the event is not marked handled.
    /// </summary>
    protected override void OnMouseWheel( MouseWheelEventArgs e )
    {
      base.OnMouseWheel( e );
      if ( m_TextBoxHour != null && m_TextBoxHour.IsMouseOver )
        HandleIncDec( new TimeSpan( Math.Sign( e.Delta ), 0, 0 ) );
      else if ( m_TextBoxMinute != null && m_TextBoxMinute.IsMouseOver )
        HandleIncDec( new TimeSpan( 0, Math.Sign( e.Delta ), 0 ) );
      else if ( m_TextBoxSecond != null && m_TextBoxSecond.IsMouseOver )
        HandleIncDec( new TimeSpan( 0, 0, Math.Sign( e.Delta ) ) );
    }
    /// <summary>
    /// Checks hour, then minute, then second, and steps only the first part that holds keyboard
    /// focus; no step happens when none does.
    /// </summary>
    private void OnIncrease()
    {
      if ( m_TextBoxHour != null && m_TextBoxHour.IsKeyboardFocusWithin )
        HandleIncDec( new TimeSpan( 1, 0, 0 ) );
      else if ( m_TextBoxMinute != null && m_TextBoxMinute.IsKeyboardFocusWithin )
        HandleIncDec( new TimeSpan( 0, 1, 0 ) );
      else if ( m_TextBoxSecond != null && m_TextBoxSecond.IsKeyboardFocusWithin )
        HandleIncDec( new TimeSpan( 0, 0, 1 ) );
    }
    private void OnDecrease()
    {
      if ( m_TextBoxHour != null && m_TextBoxHour.IsKeyboardFocusWithin )
        HandleIncDec( new TimeSpan( -1, 0, 0 ) );
      else if ( m_TextBoxMinute != null && m_TextBoxMinute.IsKeyboardFocusWithin )
        HandleIncDec( new TimeSpan( 0, -1, 0 ) );
      else if ( m_TextBoxSecond != null && m_TextBoxSecond.IsKeyboardFocusWithin )
        HandleIncDec( new TimeSpan( 0, 0, -1 ) );
    }
    /// <summary>
    /// Nothing happens while TimeSpan is null. There is no wrap-around: 23:59:59 plus one second is
    /// 1.00:00:00, which clips back to 23:59:59. An overflow thrown by Add is swallowed, leaving
    /// the value unchanged.
    /// </summary>
    private void HandleIncDec( TimeSpan delta )
    {
      try { if ( TimeSpan != null ) TimeSpan = GetClippedTimeSpan( TimeSpan.Value.Add( delta ) ); }
      catch {}
    }
    /// <summary>
    /// MinTimeSpan is tested first, so if the bounds cross, the minimum wins. The out flag is true
    /// only when a bound was returned; a value equal to a bound is not counted as clipped.
    /// </summary>
    private TimeSpan GetClippedTimeSpan( TimeSpan timeSpan, out bool clipped )
    {
      clipped = true;
      if ( MinTimeSpan != null && timeSpan < MinTimeSpan.Value ) return MinTimeSpan.Value;
      if ( MaxTimeSpan != null && timeSpan > MaxTimeSpan.Value ) return MaxTimeSpan.Value;
      clipped = false;
      return timeSpan;
    }
    /// <summary>
    /// Used where the caller needs only the clipped value, as in coercion and stepping.
    /// </summary>
    private TimeSpan GetClippedTimeSpan( TimeSpan timeSpan ) { var clipped = false; return GetClippedTimeSpan( timeSpan, out clipped ); }
    /// <summary>
    /// Queues UpdateTimeSpan at Normal priority instead of running it inside the current property
    /// callback.
    /// </summary>
    private void UpdateTimeSpanInvoked() { Dispatcher.BeginInvoke( DispatcherPriority.Normal, new Misc.Util.EventHandlerT( UpdateTimeSpan ) ); }
    /// <summary>
    /// Only the Hours, Minutes and Seconds components are copied, so with MaxTimeSpan cleared a
    /// value of 1.02:00:00 shows Hour 2; a null TimeSpan shows all zeros.
    /// </summary>
    private void UpdateTimeSpan()
    {
      IsInTimeSpanChange = true;
      if ( TimeSpan != null ) { var ts = ( TimeSpan )TimeSpan; Hour = ts.Hours; Minute = ts.Minutes; Second = ts.Seconds; }
      else { Hour = 0; Minute = 0; Second = 0; }
      IsInTimeSpanChange = false;
    }

    private DateTimeTextBox m_TextBoxHour;
    private DateTimeTextBox m_TextBoxMinute;
    private DateTimeTextBox m_TextBoxSecond;

    public static readonly RoutedEvent TimeSpanChangedEvent = EventManager.RegisterRoutedEvent( "TimeSpanChanged", RoutingStrategy.Bubble, typeof( RoutedPropertyChangedEventHandler<TimeSpan?> ), typeof( TimeSpanPicker ) );
    /// <summary>
    /// Two-way binding by default, animation is prohibited, and the source is updated on every
    /// change rather than on focus loss.
    /// </summary>
    public static readonly DependencyProperty TimeSpanProperty = DependencyProperty.Register( "TimeSpan", typeof( TimeSpan? ), typeof( TimeSpanPicker ), new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTimeSpanChanged, OnCoerceTimeSpan, true, UpdateSourceTrigger.PropertyChanged ) );
    public static readonly DependencyProperty MinTimeSpanProperty = DependencyProperty.Register( "MinTimeSpan", typeof( TimeSpan? ), typeof( TimeSpanPicker ), new FrameworkPropertyMetadata( new TimeSpan( 0, 0, 0 ) ) );
    public static readonly DependencyProperty MaxTimeSpanProperty = DependencyProperty.Register( "MaxTimeSpan", typeof( TimeSpan? ), typeof( TimeSpanPicker ), new FrameworkPropertyMetadata( new TimeSpan( 23, 59, 59 ) ) );
    public static readonly DependencyProperty TimeSpanPickerModeProperty = DependencyProperty.Register( "TimeSpanPickerMode", typeof( TimeSpanPickerMode ), typeof( TimeSpanPicker ), new FrameworkPropertyMetadata( TimeSpanPickerMode.HourMinuteSecond, OnTimeSpanPickerModeChanged ) );
    public static readonly DependencyProperty HourProperty = DependencyProperty.Register( "Hour", typeof( int ), typeof( TimeSpanPicker ), new FrameworkPropertyMetadata( 0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnHourChanged ) );
    public static readonly DependencyProperty MinuteProperty = DependencyProperty.Register( "Minute", typeof( int ), typeof( TimeSpanPicker ), new FrameworkPropertyMetadata( 0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnMinuteChanged ) );
    public static readonly DependencyProperty SecondProperty = DependencyProperty.Register( "Second", typeof( int ), typeof( TimeSpanPicker ), new FrameworkPropertyMetadata( 0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSecondChanged ) );
    /// <summary>
    /// Read-only for outside code, written through the key; defaults of true match the default
    /// HourMinuteSecond mode.
    /// </summary>
    private static readonly DependencyPropertyKey HasHourPropertyKey = DependencyProperty.RegisterReadOnly( "HasHour", typeof( bool ), typeof( TimeSpanPicker ), new FrameworkPropertyMetadata( true ) );
    public static readonly DependencyProperty HasHourProperty = HasHourPropertyKey.DependencyProperty;
    private static readonly DependencyPropertyKey HasSecondPropertyKey = DependencyProperty.RegisterReadOnly( "HasSecond", typeof( bool ), typeof( TimeSpanPicker ), new FrameworkPropertyMetadata( true ) );
    public static readonly DependencyProperty HasSecondProperty = HasSecondPropertyKey.DependencyProperty;

    /// <summary>
    /// Makes the theme style keyed by this type supply the template that holds the text box parts.
    /// </summary>
    static TimeSpanPicker() { DefaultStyleKeyProperty.OverrideMetadata( typeof( TimeSpanPicker ), new FrameworkPropertyMetadata( typeof( TimeSpanPicker ) ) ); }
  }

  /// <summary>
  /// Expects a Popup part in its template and manages mouse capture, focus and closing of its
  /// submenu.
  /// </summary>
  [ TemplatePart( Name="PART_Popup", Type=typeof( Popup ) ) ]
  public class DropDownMenuButton : MenuItem
  {
    [ Category( "Appearance" ) ]
    [ Bindable( true ) ]
    public ControlTemplate NormalTemplate { get { return ( ControlTemplate )GetValue( NormalTemplateProperty ); } set { SetValue( NormalTemplateProperty, value ); } }
    [ Category( "Appearance" ) ]
    [ Bindable( true ) ]
    public ControlTemplate AlternateTemplate { get { return ( ControlTemplate )GetValue( AlternateTemplateProperty ); } set { SetValue( AlternateTemplateProperty, value ); } }
    [ Category( "Appearance" ) ]
    [ Bindable( true ) ]
    public CornerRadius CornerRadius { get { return ( CornerRadius )GetValue( CornerRadiusProperty ); } set { SetValue( CornerRadiusProperty, value ); } }
    /// <summary>
    /// Reuses Popup's placement properties so the template can pass them to its popup; defaults are
    /// Bottom with zero offsets.
    /// </summary>
    [ Category( "Layout" ) ]
    [ Bindable( true ) ]
    public PlacementMode PopupPlacement { get { return ( PlacementMode )GetValue( PopupPlacementProperty ); } set { SetValue( PopupPlacementProperty, value ); } }
    [ Category( "Layout" ) ]
    [ Bindable( true ) ]
    public double PopupHorizontalOffset { get { return ( double )GetValue( PopupHorizontalOffsetProperty ); } set { SetValue( PopupHorizontalOffsetProperty, value ); } }
    [ Category( "Layout" ) ]
    [ Bindable( true ) ]
    public double PopupVerticalOffset { get { return ( double )GetValue( PopupVerticalOffsetProperty ); } set { SetValue( PopupVerticalOffsetProperty, value ); } }
    /// <summary>
    /// On opening, captures the mouse for the whole subtree so clicks inside the submenu still
    /// reach its items while clicks elsewhere arrive at the button; on closing, releases the
    /// capture only if this button holds it, then moves focus back to the button.
    /// </summary>
    private static void OnIsSubmenuOpenChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      var dropDownMenuButton = sender as DropDownMenuButton;
      if ( ( bool )e.NewValue ) { if ( Mouse.Captured != dropDownMenuButton ) Mouse.Capture( dropDownMenuButton, CaptureMode.SubTree ); }
      else { if ( Mouse.Captured == dropDownMenuButton ) Mouse.Capture( null ); if ( dropDownMenuButton.IsKeyboardFocused ) dropDownMenuButton.Focus(); }
    }
    /// <summary>
    /// Refuses to open before the button is loaded and instead re-runs coercion once Loaded fires;
    /// after that it opens only when there are items.
    /// </summary>
    private static object CoerceIsSubmenuOpen( DependencyObject element, object value )
    {
      var dropDownMenuButton = element as DropDownMenuButton;
      if ( ( bool )value && !dropDownMenuButton.IsLoaded ) { dropDownMenuButton.Loaded += ( sender, e ) => dropDownMenuButton.CoerceValue( IsSubmenuOpenProperty ); return false; }
      return ( bool )value && dropDownMenuButton.HasItems;
    }
    /// <summary>
    /// Closes only when the clicked item has no children; clicking an item with children keeps the
    /// menu open so its own submenu can open.
    /// </summary>
    private static void OnMenuItemClick( object sender, RoutedEventArgs e ) { var dropDownMenuButton = sender as DropDownMenuButton; var menuItem = e.OriginalSource as MenuItem; if ( menuItem != null && !menuItem.HasItems ) dropDownMenuButton.CloseSubmenu(); }
    /// <summary>
    /// Registered to see mouse-downs even when already handled. The first click gives focus; a
    /// later click whose source is the button itself while it holds capture closes the submenu.
    /// </summary>
    private static void OnMouseButtonDown( object sender, MouseButtonEventArgs e )
    {
      var dropDownMenuButton = sender as DropDownMenuButton;
      if ( !dropDownMenuButton.IsKeyboardFocusWithin ) dropDownMenuButton.Focus(); else if ( Mouse.Captured == dropDownMenuButton && e.OriginalSource == dropDownMenuButton ) dropDownMenuButton.CloseSubmenu();
    }
    /// <summary>
    /// Clearing the local value first lets the property fall back to a style or binding value; only
    /// if that still reads open is false set explicitly.
    /// </summary>
    private void CloseSubmenu()
    {
      if ( IsSubmenuOpen )
      {
        ClearValue( IsSubmenuOpenProperty );
        if ( IsSubmenuOpen ) IsSubmenuOpen = false;
      }
    }

    /// <summary>
    /// Shares the property identity of TemplateButton's template properties, so one style setter or
    /// binding key serves both types.
    /// </summary>
    public static readonly DependencyProperty NormalTemplateProperty = TemplateButton.NormalTemplateProperty.AddOwner( typeof( DropDownMenuButton ) );
    public static readonly DependencyProperty AlternateTemplateProperty = TemplateButton.AlternateTemplateProperty.AddOwner( typeof( DropDownMenuButton ) );
    public static readonly DependencyProperty CornerRadiusProperty = Border.CornerRadiusProperty.AddOwner( typeof( DropDownMenuButton ), new UIPropertyMetadata( new CornerRadius( 0 ) ) );
    public static readonly DependencyProperty PopupPlacementProperty = Popup.PlacementProperty.AddOwner( typeof( DropDownMenuButton ), new UIPropertyMetadata( PlacementMode.Bottom ) );
    public static readonly DependencyProperty PopupHorizontalOffsetProperty = Popup.HorizontalOffsetProperty.AddOwner( typeof( DropDownMenuButton ), new UIPropertyMetadata( ( double )0 ) );
    public static readonly DependencyProperty PopupVerticalOffsetProperty = Popup.VerticalOffsetProperty.AddOwner( typeof( DropDownMenuButton ), new UIPropertyMetadata( ( double )0 ) );

    static DropDownMenuButton()
    {
      DefaultStyleKeyProperty.OverrideMetadata( typeof( DropDownMenuButton ), new FrameworkPropertyMetadata( typeof( DropDownMenuButton ) ) );
      // Hooks opening and closing into the capture and focus handling and into the load and item
      // checks above.
      IsSubmenuOpenProperty.OverrideMetadata( typeof( DropDownMenuButton ), new FrameworkPropertyMetadata( false, OnIsSubmenuOpenChanged, CoerceIsSubmenuOpen ) );
      // Tab moves among the button's own descendants before leaving it, while Ctrl+Tab and
      // arrow-key navigation are turned off inside it.
      KeyboardNavigation.TabNavigationProperty.OverrideMetadata( typeof( DropDownMenuButton ), new FrameworkPropertyMetadata( KeyboardNavigationMode.Local ) );
      KeyboardNavigation.ControlTabNavigationProperty.OverrideMetadata( typeof( DropDownMenuButton ), new FrameworkPropertyMetadata( KeyboardNavigationMode.None ) );
      KeyboardNavigation.DirectionalNavigationProperty.OverrideMetadata( typeof( DropDownMenuButton ), new FrameworkPropertyMetadata( KeyboardNavigationMode.None ) );
      EventManager.RegisterClassHandler( typeof( DropDownMenuButton ), ClickEvent, new RoutedEventHandler( OnMenuItemClick ) );
      EventManager.RegisterClassHandler( typeof( DropDownMenuButton ), MouseDownEvent, new MouseButtonEventHandler( OnMouseButtonDown ), true );
    }
  }

  /// <summary>
  /// Lets callers make many changes between BeginUpdate and EndUpdate and send one Reset at the end
  /// instead of a notification per change.
  /// </summary>
  public class ExtendedObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>
  {
    /// <summary>
    /// Nesting depth of BeginUpdate calls; notifications are held back while it is above zero.
    /// </summary>
    private int m_InsideUpdate;

    public ExtendedObservableCollection() {}
    public ExtendedObservableCollection( IEnumerable<T> collection ) : base( collection ) {}
    public ExtendedObservableCollection( List<T> list ) : base( list ) {}

    /// <summary>
    /// During an update only Count and Item[] are suppressed; notifications for any other property
    /// name still pass.
    /// </summary>
    protected override void OnPropertyChanged( PropertyChangedEventArgs e )
    {
      if ( m_InsideUpdate > 0 )
      {
        switch ( e.PropertyName )
        {
          case "Count":
          case "Item[]":
            return;
        }
      }
      base.OnPropertyChanged( e );
    }
    /// <summary>
    /// All collection-changed notifications are dropped during an update, not queued; EndUpdate's
    /// single Reset stands in for them.
    /// </summary>
    protected override void OnCollectionChanged( System.Collections.Specialized.NotifyCollectionChangedEventArgs e )
    {
      if ( m_InsideUpdate > 0 ) return;
      base.OnCollectionChanged( e );
    }

    /// <summary>
    /// Calls nest and must each be paired with EndUpdate, or notifications stay suppressed.
    /// </summary>
    public void BeginUpdate() { ++m_InsideUpdate; }
    /// <summary>
    /// Only the outermost EndUpdate notifies: Begin, Begin, three Adds, End leaves depth 1 and
    /// sends nothing, and the second End sends Count, Item[] and Reset. An End at depth 0 does
    /// nothing, and the Reset is sent even if nothing changed.
    /// </summary>
    public void EndUpdate()
    {
      if ( m_InsideUpdate > 0 )
      {
        if ( --m_InsideUpdate == 0 )
        {
          OnPropertyChanged( new PropertyChangedEventArgs( "Count" ) );
          OnPropertyChanged( new PropertyChangedEventArgs( "Item[]" ) );
          OnCollectionChanged( new System.Collections.Specialized.NotifyCollectionChangedEventArgs( System.Collections.Specialized.NotifyCollectionChangedAction.Reset ) );
        }
      }
    }
  }

  /// <summary>
  /// Marks the entry assembly with a single path string, read at run time through Get.
  /// </summary>
  [ AttributeUsage( AttributeTargets.Assembly, AllowMultiple=false ) ]
  public class SettingsRootPathAttribute : Attribute
  {
    public SettingsRootPathAttribute( string path ) { Path = path; }
    public string Path { get; set; }

    /// <summary>
    /// Returns null when there is no entry assembly or when it does not carry exactly one such
    /// attribute; inherited attributes are not considered.
    /// </summary>
    public static SettingsRootPathAttribute Get()
    {
      var asm = Assembly.GetEntryAssembly();
      if ( asm == null ) return null;
      var attribs = asm.GetCustomAttributes( typeof( SettingsRootPathAttribute ), false );
      return attribs.Length == 1 ? attribs[ 0 ] as SettingsRootPathAttribute : null;
    }
  }
}
