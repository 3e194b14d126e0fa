/*
 * Declares managed views of COM interfaces for channel lists, a channel manager, a composite input
 * and a compressor, so .NET code can call into a COM object through them. Each interface is
 * ComImport and its members are InternalCall, so the runtime supplies every body and forwards each
 * call to the COM object; no managed logic or state lives here. Declaration order fixes the vtable
 * slot each member uses, and DispIds serve late-bound callers, so both must match the type
 * library. IChannelList4, IChannelList5 and IChannelManager4 redeclare their base's members with
 * new, in the base's order, before adding their own, which keeps the inherited slots where the COM
 * object expects them.
 */
namespace Interop.TaldeVel
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using System.Collections;

    /// <summary>
    /// TypeLibType 4288 is 0x10C0, the TypeLibTypeFlags FDual, FNonExtensible and FDispatchable
    /// combined, which marks a dual interface callable early-bound through the vtable and
    /// late-bound through IDispatch. The Guid is the IID the runtime queries the COM object for, so
    /// a cast to this interface fails if the object does not expose it.
    /// </summary>
    [Guid("CA1B3D16-00DD-4F32-8F0A-4D29AD75AC04")]
    [TypeLibType(4288)]
    [ComImport]
    public interface IChannelList : IEnumerable
    {
        /// <summary>
        /// DispId -4 is DISPID_NEWENUM, and the custom marshaler turns the IEnumVARIANT the object
        /// returns into an IEnumerator, which is what lets a foreach run over an IChannelList. new
        /// hides IEnumerable.GetEnumerator, so this declaration, listed first, is the one bound to
        /// the first slot.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", MarshalCookie="")]
        new IEnumerator GetEnumerator();

        /// <summary>
        /// DispId 0 makes this indexer the default member for late-bound callers; which Index
        /// values are valid is decided by the COM object.
        /// </summary>
        [DispId(0)]
        IChannel this[[In] int Index] { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(1)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)] get; }

        /// <summary>
        /// Since PreserveSig is not set, a failing HRESULT is thrown as an exception and the bool
        /// is the method's retval, marshalled by default as a VARIANT_BOOL. ppChannel is in/out:
        /// the caller passes a variable by reference and reads back the interface pointer the
        /// object writes into it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(2)]
        bool Create([In, Out, MarshalAs(UnmanagedType.Interface)] ref IChannel ppChannel);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(3)]
        bool Add([In, MarshalAs(UnmanagedType.Interface)] IChannel pChannel);

        /// <summary>
        /// Unlike Add, the argument is marshalled as a VARIANT (UnmanagedType.Struct), so any value
        /// the marshaler can place in a VARIANT can be passed; which kinds the object accepts is
        /// not expressed here.
        /// </summary>
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool Remove([In, MarshalAs(UnmanagedType.Struct)] object Channel);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(5)]
        bool RemoveAll();

        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool Commit();

        /// <summary>
        /// Index is passed by value alongside the channel; which positions are valid is decided by
        /// the COM object.
        /// </summary>
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool Insert([In] int Index, [In, MarshalAs(UnmanagedType.Interface)] IChannel pChannel);

        /// <summary>
        /// Declared as a plain method rather than an indexed property, so callers invoke
        /// get_ItemById(id) directly and receive a typed IChannel pointer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(8)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IChannel get_ItemById([In] int Id);
    }

    /// <summary>
    /// Not derived from IChannelList: its members pass channels as IDispatch objects and identify
    /// them by integer Ids, and most return void, so results come back through ref parameters and
    /// failures only as exceptions.
    /// </summary>
    [ComImport]
    [TypeLibType(4288)]
    [Guid("5B51B1CB-B21D-4896-9CE9-C7268328EA65")]
    public interface IChannelList3 : IObjCollection
    {
        [DispId(1)]
        int Count { [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        /// <summary>
        /// Unlike IChannelList, the indexer here has DispId 2 rather than 0, so late-bound callers
        /// do not get it as the default member; the element is returned as an IDispatch object the
        /// caller has to cast.
        /// </summary>
        [DispId(2)]
        object this[[In] int idx] { [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        /// <summary>
        /// The enumerator is a property at DispId 3 returning a raw IUnknown as object, not routed
        /// through DISPID_NEWENUM or the enumerator marshaler, so no IEnumerator conversion happens
        /// here.
        /// </summary>
        [DispId(3)]
        object _NewEnum { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)] [return: MarshalAs(UnmanagedType.IUnknown)] get; }
        /// <summary>
        /// The found item is written into the in/out Item reference rather than returned; callers
        /// pass a variable and read it after the call.
        /// </summary>
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void FindItem([In] int Id, [In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object Item);
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Add([In, MarshalAs(UnmanagedType.IDispatch)] object Item);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(6)]
        void Remove([In] int Id);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(7)]
        void RemoveAll();
        /// <summary>
        /// Merge takes another list as a typed IChannelList3 pointer, while Add takes a single item
        /// as an IDispatch object.
        /// </summary>
        [DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Merge([In, MarshalAs(UnmanagedType.Interface)] IChannelList3 channellist);
        /// <summary>
        /// The new channel comes back through the in/out reference as an IDispatch object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(9)]
        void Create([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object Channel);
    }

    /// <summary>
    /// Redeclares all nine IChannelList3 members with new, the same DispIds and the same order,
    /// then adds three after them; reordering or dropping a redeclared member would shift the slot
    /// of everything below it.
    /// </summary>
    [TypeLibType(4288)]
    [ComImport]
    [Guid("AB08AF89-4434-4C66-BF5C-B7282C10FA7D")]
    public interface IChannelList4 : IChannelList3
    {
        [DispId(1)]
        new int Count { [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        [DispId(2)]
        new object this[[In] int idx] { [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(3)]
        new object _NewEnum { [return: MarshalAs(UnmanagedType.IUnknown)] [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        new void FindItem([In] int Id, [In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object Item);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(5)]
        new void Add([In, MarshalAs(UnmanagedType.IDispatch)] object Item);
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        new void Remove([In] int Id);
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        new void RemoveAll();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(8)]
        new void Merge([In, MarshalAs(UnmanagedType.Interface)] IChannelList3 channellist);
        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        new void Create([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object Channel);
        /// <summary>
        /// Same signature as Merge but with its own DispId and slot.
        /// </summary>
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Append([In, MarshalAs(UnmanagedType.Interface)] IChannelList3 channellist);
        /// <summary>
        /// Same in/out pattern as Create, in the slot after Append.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(11)]
        void CreateTemp([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object Channel);
        /// <summary>
        /// Has no In attribute, but an int passed by value is marshalled as input only anyway.
        /// </summary>
        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void RemoveById(int Id);
    }

    /// <summary>
    /// Repeats the twelve IChannelList4 members in order so the inherited slots stay aligned, and
    /// adds Filter as the thirteenth.
    /// </summary>
    [TypeLibType(4288)]
    [ComImport]
    [Guid("2925D61E-483F-4B3D-A5BC-8095862F1D14")]
    public interface IChannelList5 : IChannelList4
    {
        [DispId(1)]
        new int Count { [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        [DispId(2)]
        new object this[[In] int idx] { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(3)]
        new object _NewEnum { [return: MarshalAs(UnmanagedType.IUnknown)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)] get; }
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        new void FindItem([In] int Id, [In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object Item);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(5)]
        new void Add([In, MarshalAs(UnmanagedType.IDispatch)] object Item);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(6)]
        new void Remove([In] int Id);
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        new void RemoveAll();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(8)]
        new void Merge([In, MarshalAs(UnmanagedType.Interface)] IChannelList3 channellist);
        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        new void Create([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object Channel);
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        new void Append([In, MarshalAs(UnmanagedType.Interface)] IChannelList3 channellist);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(11)]
        new void CreateTemp([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object Channel);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(12)]
        new void RemoveById(int Id);
        /// <summary>
        /// The first parameter shares the method's name, Filter, and is passed as an IDispatch
        /// object; the resulting Ids come back through the in/out ids collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(13)]
        void Filter([MarshalAs(UnmanagedType.IDispatch)] object Filter, [In, Out, MarshalAs(UnmanagedType.Interface)] ref IIdCollection ids);
    }

    /// <summary>
    /// OnChanged at DispId 1 carries no arguments, so a call on it conveys only that a change
    /// happened, not what changed.
    /// </summary>
    [Guid("12F07B1E-713E-466B-8E5D-D62B0D673FF7")]
    [ComImport]
    [TypeLibType(4288)]
    public interface IChannelListEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(1)]
        void OnChanged();
    }

    /// <summary>
    /// Works on lists and channels through integer Ids and a tuner type rather than object
    /// references; exported lists come back as IChannelList3 and channels as IDispatch objects
    /// through in/out references.
    /// </summary>
    [ComImport]
    [Guid("86321815-C64D-4E55-83F6-4FE9D62E3143")]
    [TypeLibType(4288)]
    public interface IChannelManager3
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(1)]
        void ExportList([In] int Id, [In, Out, MarshalAs(UnmanagedType.Interface)] ref IChannelList3 channellist);
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ExportChannel([In] int listid, [In] int Id, [In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object Channel);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(3)]
        void Import([In] int cookie, [In, MarshalAs(UnmanagedType.IDispatch)] object Item);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(4)]
        void QueryLists([In] _TunerType type, [In, Out, MarshalAs(UnmanagedType.Interface)] ref IIdCollection channellists);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(5)]
        void QueryChannels([In] int listid, [In, Out, MarshalAs(UnmanagedType.Interface)] ref IIdCollection Channels);
        /// <summary>
        /// cookie is out, so the caller need not initialise it, whereas channellist is in/out and
        /// is passed in as well as read back.
        /// </summary>
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Create([In] _TunerType type, out int cookie, [In, Out, MarshalAs(UnmanagedType.Interface)] ref IChannelList3 channellist);
        /// <summary>
        /// Create's out value, Import, Edit's return and Unedit all use a plain int, with Import
        /// and Unedit naming theirs cookie; which value belongs with which call is defined by the
        /// COM object.
        /// </summary>
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int Edit([In] int Id);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(8)]
        void Unedit([In] int Id, [In] int cookie);
    }

    /// <summary>
    /// Repeats all eight IChannelManager3 members in order so their slots are kept, then adds
    /// CreateTemp in slot nine.
    /// </summary>
    [TypeLibType(4288)]
    [ComImport]
    [Guid("44A5D85A-5A3C-4E77-BC2E-B5B28C8E3AC3")]
    public interface IChannelManager4 : IChannelManager3
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        new void ExportList([In] int Id, [In, Out, MarshalAs(UnmanagedType.Interface)] ref IChannelList3 channellist);
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        new void ExportChannel([In] int listid, [In] int Id, [In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object Channel);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(3)]
        new void Import([In] int cookie, [In, MarshalAs(UnmanagedType.IDispatch)] object Item);
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        new void QueryLists([In] _TunerType type, [In, Out, MarshalAs(UnmanagedType.Interface)] ref IIdCollection channellists);
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        new void QueryChannels([In] int listid, [In, Out, MarshalAs(UnmanagedType.Interface)] ref IIdCollection Channels);
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        new void Create([In] _TunerType type, out int cookie, [In, Out, MarshalAs(UnmanagedType.Interface)] ref IChannelList3 channellist);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(7)]
        new int Edit([In] int Id);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(8)]
        new void Unedit([In] int Id, [In] int cookie);
        /// <summary>
        /// Unlike Create, this gives back no cookie, only the list through the in/out reference.
        /// </summary>
        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void CreateTemp([In] _TunerType type, [In, Out, MarshalAs(UnmanagedType.Interface)] ref IChannelList3 channellist);
    }

    /// <summary>
    /// Copy takes its argument as an IDispatch object and returns nothing, so its only result is
    /// whatever the COM object does with it.
    /// </summary>
    [ComImport]
    [TypeLibType(4288)]
    [Guid("2337BB93-BEF2-4175-B099-D08430BEADA2")]
    public interface IClonableDisp
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(1)]
        void Copy([In, MarshalAs(UnmanagedType.IDispatch)] object val);
    }

    /// <summary>
    /// Declaration order and DispId order differ here: CurrentAudioSource (103) is listed before
    /// SetAudioSource (102), so the vtable follows the listed order while late-bound calls follow
    /// the numbers, and both must match the type library.
    /// </summary>
    [Guid("BCF4C444-4992-47A8-8D3C-A7F32AD27F35")]
    [TypeLibType(4288)]
    [ComImport]
    public interface ICompositeInput : IInput
    {
        [DispId(100)]
        string Name { [return: MarshalAs(UnmanagedType.BStr)] [DispId(100), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        [DispId(101)]
        IAudioSources AudioSources { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(101)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(103)]
        IAudioSource CurrentAudioSource { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(103)] get; }
        /// <summary>
        /// The bool retval is marshalled as a VARIANT_BOOL; the source is passed as a typed
        /// interface pointer, so it must be an object exposing IAudioSource.
        /// </summary>
        [DispId(102)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool SetAudioSource([In, MarshalAs(UnmanagedType.Interface)] IAudioSource pAudioSource);
    }

    /// <summary>
    /// Read-only properties at DispIds 100 to 104, each getter taking its own slot in the listed
    /// order; Name arrives as a BSTR converted to a managed string, and the other getters return
    /// typed interface pointers.
    /// </summary>
    [Guid("9BF0D02D-CE7C-48BE-888A-15F01E822A07")]
    [TypeLibType(4288)]
    [ComImport]
    public interface ICompressor : IController
    {
        [DispId(100)]
        IParameters Parameters { [DispId(100), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(101)]
        bool IsAvailable { [DispId(101), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        [DispId(102)]
        string Name { [return: MarshalAs(UnmanagedType.BStr)] [DispId(102), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        [DispId(103)]
        IExtensions Extensions { [DispId(103), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// Last slot of the interface; a member declared after it takes the next slot, while
        /// inserting one above it would move this getter's slot.
        /// </summary>
        [DispId(104)]
        IPropertyPages PropertyPages { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(104)] get; }
    }
}
