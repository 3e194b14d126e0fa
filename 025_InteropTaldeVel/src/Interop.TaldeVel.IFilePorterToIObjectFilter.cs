/*
 * Declares managed views of existing COM interfaces so .NET code can call a COM server's objects
 * through runtime callable wrappers. The interfaces cover file import and export, typed parameters
 * addressed by integer id, read-only and editable collections of ints and objects, audio inputs
 * and monitor outputs, media stream lists, an event sink and an object filter. Collections that
 * extend IEnumerable expose the COM enumerator at dispatch id -4 as an IEnumerator, so they work
 * with foreach. Each editable interface repeats its base members before adding its own, because
 * COM interop does not merge inherited interface members into one vtable.
 */
namespace Interop.TaldeVel
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Both methods take a path marshaled as a BSTR. The signatures are not PreserveSig, so a
    /// failure HRESULT from the COM object surfaces as a .NET exception.
    /// </summary>
    [ComImport, Guid("09194f04-a252-4765-b71b-fb5a5a9c4177"), TypeLibType(0x10c0)]
    public interface IFilePorter
    {
        [DispId(10)]
        void Import([In, MarshalAs(UnmanagedType.BStr)] string strFile);
        [DispId(11)]
        void Export([In, MarshalAs(UnmanagedType.BStr)] string strFile);
    }

    /// <summary>
    /// Each value type has its own setter and getter, and values are addressed by an integer id.
    /// Getters write into a ref argument instead of returning a value. Because of [In, Out], the
    /// caller's variable must be initialized, and its value is also sent in.
    /// </summary>
    [ComImport, Guid("43a3f45c-1930-43fa-8499-41620b75d8ff"), TypeLibType(0x10c0)]
    public interface IGetSetParamDisp
    {
        [DispId(1)]
        void SetLongParam([In] int Id, [In] int val);
        [DispId(2)]
        void GetLongParam([In] int Id, [In, Out] ref int val);
        [DispId(3)]
        void SetDoubleParam([In] int Id, [In] double val);
        [DispId(4)]
        void GetDoubleParam([In] int Id, [In, Out] ref double val);
        /// <summary>
        /// The GUID is passed by reference, so the COM side receives a pointer to it. With [In]
        /// alone, any changes the callee makes are not copied back.
        /// </summary>
        [DispId(5)]
        void SetGuidParam([In] int Id, [In] ref Guid val);
        [DispId(6)]
        void GetGuidParam([In] int Id, [In, Out] ref Guid val);
        [DispId(7)]
        void SetStringParam([In] int Id, [In, MarshalAs(UnmanagedType.BStr)] string val);
        [DispId(8)]
        void GetStringParam([In] int Id, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string val);
        /// <summary>
        /// The value is marshaled as IDispatch, so it must be a COM object or a .NET object that
        /// can be exposed through IDispatch.
        /// </summary>
        [DispId(9)]
        void SetObjectParam([In] int Id, [In, MarshalAs(UnmanagedType.IDispatch)] object val);
        [DispId(10)]
        void GetObjectParam([In] int Id, [In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object val);
    }

    /// <summary>
    /// Unlike the IEnumerable-based collections here, this type offers enumeration only as the raw
    /// IUnknown from _NewEnum. The caller must query that for an enumerator interface itself, and
    /// foreach does not work on this type.
    /// </summary>
    [ComImport, Guid("155c3394-c48e-47b6-93b8-74b626ecb796"), TypeLibType(0x10c0)]
    public interface IIdCollection
    {
        [DispId(1)]
        int Count { [DispId(1)] get; }
        [DispId(2)]
        int this[[In] int idx] { [DispId(2)] get; }
        [DispId(3)]
        object _NewEnum { [DispId(3)] [return: MarshalAs(UnmanagedType.IUnknown)] get; }
    }

    /// <summary>
    /// The ids 0x65 to 0x67 are 101 to 103. SetAudioSource is 0x66, placed between the two getters,
    /// so declaration order does not follow dispatch id order.
    /// </summary>
    [ComImport, Guid("8de8e26c-8bce-490b-a533-9ad51d17a629"), TypeLibType(0x10c0)]
    public interface IInput
    {
        [DispId(100)]
        string Name { [DispId(100)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(0x65)]
        IAudioSources AudioSources { [DispId(0x65)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0x67)]
        IAudioSource CurrentAudioSource { [DispId(0x67)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0x66)]
        bool SetAudioSource([In, MarshalAs(UnmanagedType.Interface)] IAudioSource pAudioSource);
    }

    [ComImport, Guid("61c2fa66-7a17-441f-91f2-76d7e7d24398"), TypeLibType(0x10c0)]
    public interface IInputs : IEnumerable
    {
        [DispId(1)]
        int Count { [DispId(1)] get; }
        /// <summary>
        /// Dispatch id 0 makes this the COM default member. The index is marshaled as a VARIANT, so
        /// which types it accepts is decided by the COM object, not checked by C#.
        /// </summary>
        [DispId(0)]
        IInput this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// Dispatch id -4 is the standard COM enumerator member. The custom marshaler wraps the
        /// returned IEnumVARIANT as an IEnumerator, which is why this method hides
        /// IEnumerable.GetEnumerator with new.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    [ComImport, Guid("478e1ad9-2045-41ce-8ca1-a0fd644e45a9"), TypeLibType(0x10c0)]
    public interface IIntObjMap : IEnumerable
    {
        [DispId(1)]
        int Count { [DispId(1)] get; }
        [DispId(0)]
        object this[[In] int Id] { [DispId(0)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    /// <summary>
    /// Maps int ids to dispatch objects. The first three members repeat IIntObjMap with the same
    /// dispatch ids, so the inherited slots come first in this interface's layout. Moving or
    /// dropping them would shift Add, Remove and RemoveAll into the wrong slots.
    /// </summary>
    [ComImport, TypeLibType(0x10c0), Guid("6f82b62e-54d7-44c1-b49c-9285ecf02854")]
    public interface IIntObjMapEdit : IIntObjMap, IEnumerable
    {
        [DispId(1)]
        new int Count { [DispId(1)] get; }
        [DispId(0)]
        new object this[[In] int Id] { [DispId(0)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
        [DispId(4)]
        void Add([In] int Id, [In, MarshalAs(UnmanagedType.IDispatch)] object pVal);
        [DispId(5)]
        void Remove([In] int Id);
        [DispId(6)]
        void RemoveAll();
    }

    /// <summary>
    /// A read-only, position-indexed list of ints; foreach works through the -4 enumerator.
    /// </summary>
    [ComImport, Guid("035b2b52-fd06-449c-b587-0c5bf6845e3d"), TypeLibType(0x10c0)]
    public interface IIntVector : IEnumerable
    {
        [DispId(1)]
        int Count { [DispId(1)] get; }
        [DispId(0)]
        int this[[In] int idx] { [DispId(0)] get; }
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    /// <summary>
    /// Follows the same layout rule as IIntObjMapEdit: the inherited members are redeclared in base
    /// order ahead of Add and RemoveAll.
    /// </summary>
    [ComImport, TypeLibType(0x10c0), Guid("d89bbd18-afc1-42a3-ac9e-b927c0aa8236")]
    public interface IIntVectorEdit : IIntVector, IEnumerable
    {
        [DispId(1)]
        new int Count { [DispId(1)] get; }
        [DispId(0)]
        new int this[[In] int idx] { [DispId(0)] get; }
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
        [DispId(4)]
        void Add([In] int val);
        [DispId(6)]
        void RemoveAll();
    }

    /// <summary>
    /// Redeclares all seven IObjCollection members with their base dispatch ids before Create,
    /// keeping the base layout intact. Create takes a stream type and hands the new object back
    /// through the ref argument.
    /// </summary>
    [ComImport, Guid("a2e11b67-0305-439e-bcbb-55eb439d3c9b"), TypeLibType(0x10c0)]
    public interface IMediaStreams3 : IObjCollection
    {
        [DispId(1)]
        new int Count { [DispId(1)] get; }
        [DispId(2)]
        new object this[[In] int idx] { [DispId(2)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(3)]
        new object _NewEnum { [DispId(3)] [return: MarshalAs(UnmanagedType.IUnknown)] get; }
        [DispId(4)]
        new void FindItem([In] int Id, [In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object Item);
        [DispId(5)]
        new void Add([In, MarshalAs(UnmanagedType.IDispatch)] object Item);
        [DispId(6)]
        new void Remove([In] int Id);
        [DispId(7)]
        new void RemoveAll();
        [DispId(8)]
        void Create([In] _MediaStreamType type, [In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object Item);
    }

    /// <summary>
    /// Derives from IUnknown only, so the COM object calls these methods by slot position, with no
    /// dispatch ids. A managed implementation must keep this method order. An exception thrown by a
    /// managed handler reaches the COM caller as a failure HRESULT.
    /// </summary>
    [ComImport, Guid("1bbee043-8ba3-4d40-8415-ba08553f1ee5"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaStreamsEventSink
    {
        void OnMediaStreamAdded([In, MarshalAs(UnmanagedType.IDispatch)] object p);
        void OnMediaStreamRemoved([In, MarshalAs(UnmanagedType.IDispatch)] object p);
        void OnAllMediaStreamsRemoved();
    }

    /// <summary>
    /// Declares only its own members, with dispatch ids 0x3e8 (1000) to 0x3eb. As in IInput, the
    /// setter's id falls between the two getters' ids.
    /// </summary>
    [ComImport, TypeLibType(0x10c0), Guid("94C22443-12fd-4cb9-88d8-fa27f1b99c9f")]
    public interface IMonitorOutput : IOutput
    {
        [DispId(0x3e8)]
        string Name { [DispId(0x3e8)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(0x3e9)]
        IAudioDestinations AudioDestinations { [DispId(0x3e9)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0x3eb)]
        IAudioDestination CurrentAudioDestination { [DispId(0x3eb)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0x3ea)]
        bool SetAudioDestination([In, MarshalAs(UnmanagedType.Interface)] IAudioDestination pAudioDestination);
    }

    /// <summary>
    /// Unlike IObjVector, items here are addressed both by position, through the indexer, and by an
    /// integer id, through FindItem and Remove. Enumeration comes only as a raw IUnknown from
    /// _NewEnum.
    /// </summary>
    [ComImport, Guid("d2495b18-7e2d-406b-a035-b1ea77303472"), TypeLibType(0x10c0)]
    public interface IObjCollection
    {
        [DispId(1)]
        int Count { [DispId(1)] get; }
        [DispId(2)]
        object this[[In] int idx] { [DispId(2)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(3)]
        object _NewEnum { [DispId(3)] [return: MarshalAs(UnmanagedType.IUnknown)] get; }
        /// <summary>
        /// Looks up an item by id and returns the match through the ref argument instead of a
        /// return value.
        /// </summary>
        [DispId(4)]
        void FindItem([In] int Id, [In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object Item);
        [DispId(5)]
        void Add([In, MarshalAs(UnmanagedType.IDispatch)] object Item);
        [DispId(6)]
        void Remove([In] int Id);
        [DispId(7)]
        void RemoveAll();
    }

    [ComImport, TypeLibType(0x10c0), Guid("8c9ca6a2-41b1-4896-9784-40f06e40e5e5")]
    public interface IObjVector : IEnumerable
    {
        [DispId(1)]
        int Count { [DispId(1)] get; }
        [DispId(0)]
        object this[[In] int idx] { [DispId(0)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    /// <summary>
    /// Follows the same layout rule as the other edit interfaces. Unlike IIntObjMapEdit, it
    /// declares no Remove.
    /// </summary>
    [ComImport, Guid("710818c1-8c1d-4618-ae38-f0a1122fba6c"), TypeLibType(0x10c0)]
    public interface IObjVectorEdit : IObjVector, IEnumerable
    {
        [DispId(1)]
        new int Count { [DispId(1)] get; }
        [DispId(0)]
        new object this[[In] int idx] { [DispId(0)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
        [DispId(4)]
        void Add([In, MarshalAs(UnmanagedType.IDispatch)] object pVal);
        [DispId(6)]
        void RemoveAll();
    }

    /// <summary>
    /// The object to check is passed as IDispatch, and nothing is returned. A failure HRESULT from
    /// the COM object surfaces as an exception.
    /// </summary>
    [ComImport, Guid("ed959f76-1a7f-46a4-a0ad-cf0737189c77"), TypeLibType(0x10c0)]
    public interface IObjectFilter
    {
        [DispId(50)]
        void CheckObject([In, MarshalAs(UnmanagedType.IDispatch)] object pObj);
    }
}
