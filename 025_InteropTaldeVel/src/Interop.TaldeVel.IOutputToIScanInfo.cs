/*
 * Declares managed views of COM interfaces so that .NET code can drive a native component's
 * outputs with audio destinations, tunable parameters with ranges, property pages, PVR objects
 * with modes, sources, capturers and timeshift control, and scan progress. None of the interfaces
 * has a managed body. ComImport plus InternalCall make the runtime forward each call to the native
 * object through the slot or DISPID declared here. Strings are marshalled as BSTR, object values
 * as VARIANT, and returned interfaces as runtime callable wrappers. Objects are reached by walking
 * from one interface to the next, for example from IPvr3 to its device enumerator, then to its
 * Sources and to a capturer created for one source.
 */
namespace Interop.TaldeVel
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    
    
    /// <summary>
    /// The Guid is the interface identifier the runtime asks for with QueryInterface when a COM
    /// object is cast to this type. FDual means calls may go through the vtable or through
    /// IDispatch, so member order here must match the native layout and each DispId must match the
    /// type library.
    /// </summary>
    [Guid("5541639C-99FE-4B07-A0CB-B6C63D365A9F")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    public interface IOutput
    {
        /// <summary>
        /// The marshaler converts the BSTR from the native getter into a managed string. A failing
        /// HRESULT surfaces as an exception, because these interfaces do not use PreserveSig.
        /// </summary>
        [DispId(1000)]
        string Name
        {
            [DispId(1000)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Returns a runtime callable wrapper over the native collection object. Each read is a new
        /// COM call rather than a cached field.
        /// </summary>
        [DispId(1001)]
        IAudioDestinations AudioDestinations
        {
            [DispId(1001)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// DispId 1003 comes after 1002, which SetAudioDestination uses, so the numbers follow the
        /// type library rather than declaration order. Late-bound callers depend on the number and
        /// vtable callers on the position.
        /// </summary>
        [DispId(1003)]
        IAudioDestination CurrentAudioDestination
        {
            [DispId(1003)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// The destination crosses as an interface pointer. The bool is the method's own result,
        /// separate from HRESULT failure, so a false return does not throw and callers must check
        /// it rather than rely on exceptions.
        /// </summary>
        [DispId(1002)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool SetAudioDestination([In()] [MarshalAs(UnmanagedType.Interface)] IAudioDestination pAudioDestination);
    }
    
    /// <summary>
    /// Collection of IOutput objects. Inheriting IEnumerable lets foreach call the DISPID_NEWENUM
    /// GetEnumerator declared below.
    /// </summary>
    [Guid("3AD60717-1E6B-477B-9CCB-C5BE81A5EE36")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    public interface IOutputs : System.Collections.IEnumerable
    {
        [DispId(1)]
        int Count
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// DispId 0 is DISPID_VALUE, the default member, which is why it maps to the C# indexer.
        /// The index travels as a VARIANT, so any automation value can be passed, and the native
        /// collection decides how to interpret it.
        /// </summary>
        [DispId(0)]
        IOutput this[[In()] [MarshalAs(UnmanagedType.Struct)] object Index]
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// DispId -4 is DISPID_NEWENUM: the native method returns an IEnumVARIANT, and
        /// EnumeratorToEnumVariantMarshaler wraps it as an IEnumerator whose Current yields each
        /// VARIANT as an object. Every collection in this namespace repeats the same attribute
        /// block, so keep them in step.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalCookie="", MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMars" +
            "haler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f" +
            "7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall)]
        System.Collections.IEnumerator GetEnumerator();
    }
    
    /// <summary>
    /// The parameter's Value can be read and written, its allowed values are exposed through Range,
    /// and IsReadOnly and IsPersistent are flags the caller can inspect.
    /// </summary>
    [Guid("142D2243-2E8D-4E1D-B6E7-2BB6C9791188")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    public interface IParameter
    {
        [DispId(1)]
        string Id
        {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Value crosses as a VARIANT in both directions, so the assigned managed type must be one
        /// the marshaler can convert, such as int, double, string or bool. FBindable marks the
        /// property as one that sends change notifications, and FDefaultBind makes it the object's
        /// default bound property.
        /// </summary>
        [DispId(2)]
        object Value
        {
            [DispId(2)]
            [TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDefaultBind)]
            [return: MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(2)]
            [TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDefaultBind)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
        
        /// <summary>
        /// Range is a separate COM object with its own Count, positional indexer and Stepping.
        /// </summary>
        [DispId(3)]
        IParameterRange Range
        {
            [DispId(3)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Value still has a setter whatever this flag says, so the flag is information the caller
        /// has to honour itself.
        /// </summary>
        [DispId(4)]
        bool IsReadOnly
        {
            [DispId(4)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(5)]
        bool IsPersistent
        {
            [DispId(5)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Getter only, returned as a VARIANT like Value. Comparing the two in managed code
        /// compares boxed objects, so use Equals, because == on object compares references.
        /// </summary>
        [DispId(6)]
        object DefaultValue
        {
            [DispId(6)]
            [return: MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }
    
    /// <summary>
    /// Dispatch interface with two callbacks, each carrying only the Id string of the parameter
    /// involved. To learn anything beyond the Id, a receiver must look the parameter up again.
    /// </summary>
    [Guid("CEE68A13-478E-47FD-BEA9-D3426FBCBA9F")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    public interface IParameterEvents
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnValueChanged([In()] [MarshalAs(UnmanagedType.BStr)] string Id);
        
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnValueChangeRejected([In()] [MarshalAs(UnmanagedType.BStr)] string Id);
    }
    
    /// <summary>
    /// Unlike the other parameter collections, its indexer takes a plain int rather than a VARIANT,
    /// so only positional access is possible.
    /// </summary>
    [Guid("0BC36C59-C6A6-4B34-8B1A-EAE7F9D9F600")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    public interface IParameterRange : System.Collections.IEnumerable
    {
        [DispId(0)]
        object this[[In()] int Index]
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Same enumerator marshalling as the other collections, so foreach over a range yields
        /// each allowed value as a boxed object.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalCookie="", MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMars" +
            "haler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f" +
            "7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall)]
        System.Collections.IEnumerator GetEnumerator();
        
        [DispId(1)]
        int Count
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Returned as a VARIANT with no fixed managed type, so callers must test the boxed type
        /// before converting it.
        /// </summary>
        [DispId(2)]
        object Stepping
        {
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }

    /// <summary>
    /// Same collection shape as IOutputs, with IParameter items and a VARIANT index.
    /// </summary>
    [Guid("7DE037BD-7C69-4AF9-A371-7FF115DF73CA")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    public interface IParameters : System.Collections.IEnumerable
    {
        [DispId(1)]
        int Count
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0)]
        IParameter this[[In()] [MarshalAs(UnmanagedType.Struct)] object Index]
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalCookie="", MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMars" +
            "haler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f" +
            "7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall)]
        System.Collections.IEnumerator GetEnumerator();
    }
    
    /// <summary>
    /// The standard OLE property page interface. InterfaceIsIUnknown means there is no IDispatch
    /// path and every call goes through the vtable, so the methods must stay in exactly this order.
    /// A reordered or removed declaration would call the wrong native function.
    /// </summary>
    [Guid("B196B28D-BAB4-101A-B69C-00AA00341D07")]
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPropertyPage
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetPageSite([In()] [MarshalAs(UnmanagedType.Interface)] IPropertyPageSite pPageSite);
        
        /// <summary>
        /// The window handle is passed as an int under the wireHWND alias. tagRECT goes by
        /// reference, so the native side receives a pointer to the caller's struct.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Activate([In()] [ComAliasName("Interop.TaldeVel.wireHWND")] int hWndParent, [In()] ref tagRECT pRect, [In()] int bModal);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Deactivate();
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetPageInfo([Out()] out tagPROPPAGEINFO pPageInfo);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetObjects([In()] uint cObjects, [MarshalAs(UnmanagedType.IUnknown)] [In()] ref object ppUnk);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Show([In()] uint nCmdShow);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Move([In()] ref tagRECT pRect);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        void IsPageDirty();
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Apply();
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Help([In()] [MarshalAs(UnmanagedType.LPWStr)] string pszHelpDir);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        void TranslateAccelerator([In()] ref tagMSG pMsg);
    }
    
    /// <summary>
    /// The container side of the property page pair. A page receives it through SetPageSite and
    /// calls back on it, and the same vtable ordering rule applies.
    /// </summary>
    [Guid("B196B28C-BAB4-101A-B69C-00AA00341D07")]
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPropertyPageSite
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnStatusChange([In()] uint dwFlags);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetLocaleID([Out()] out uint pLocaleID);
        
        /// <summary>
        /// The container comes back as a bare IUnknown in an object. Casting it to the needed
        /// interface performs a QueryInterface and throws InvalidCastException if the object does
        /// not support that interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetPageContainer([MarshalAs(UnmanagedType.IUnknown)] [Out()] out object ppUnk);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        void TranslateAccelerator([In()] ref tagMSG pMsg);
    }
    
    /// <summary>
    /// Positional int index, like IParameterRange, rather than the VARIANT index of IOutputs and
    /// IParameters.
    /// </summary>
    [Guid("EF3C1F16-2656-4F4F-810F-C8F98A5796F2")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    public interface IPropertyPages : System.Collections.IEnumerable
    {
        [DispId(1)]
        int Count
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(0)]
        IPropertyPage this[[In()] int Index]
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalCookie="", MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMars" +
            "haler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f" +
            "7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall)]
        System.Collections.IEnumerator GetEnumerator();
    }
    
    /// <summary>
    /// GetDeviceEnumerator and GetModeEnumerator hand out helper objects through out parameters.
    /// Run, Pause and Stop take no arguments. Mode, Source, Capturer and TimeshiftControl are
    /// properties on the same object.
    /// </summary>
    [Guid("730C4C8C-C6A8-459A-A4AD-210CCD5D7711")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    public interface IPvr3
    {
        /// <summary>
        /// The result arrives through an out parameter, so the call is written as
        /// GetDeviceEnumerator(out var e). The variable is filled only when the call succeeds;
        /// otherwise the failing HRESULT is thrown.
        /// </summary>
        [DispId(1500)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetDeviceEnumerator([MarshalAs(UnmanagedType.Interface)] out IPvrDeviceEnumerator ppDevEnum);
        
        [DispId(1503)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetModeEnumerator([MarshalAs(UnmanagedType.Interface)] out IPvrModes ppPvrModes);
        
        /// <summary>
        /// Run, Pause and Stop return nothing, so success is signalled only by the absence of an
        /// exception.
        /// </summary>
        [DispId(1504)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Run();
        
        [DispId(1505)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Pause();
        
        [DispId(1506)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Stop();
        /// <summary>
        /// These accessors carry marshalling attributes but no DispId or InternalCall of their own.
        /// The property-level DispId serves late binding, and ComImport already routes the
        /// accessors to native code. Their position after Stop fixes their vtable slots.
        /// </summary>
        [DispId(1507)] IPvrMode Mode { [return: MarshalAs(UnmanagedType.Interface)] get; [param: In, MarshalAs(UnmanagedType.Interface)] set; }
        [DispId(1508)] ISource Source { [return: MarshalAs(UnmanagedType.Interface)] get; [param: In, MarshalAs(UnmanagedType.Interface)] set; }
        /// <summary>
        /// Capturer and TimeshiftControl have getters only.
        /// </summary>
        [DispId(1509)] ICapturer3 Capturer { [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(1510)] ITimeshiftControl3 TimeshiftControl { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
    
    /// <summary>
    /// Holds the Pvrs collection and places video for one PVR, chosen by its string id.
    /// </summary>
    [Guid("900CD234-6EBB-41AD-89F8-CD2117F98284")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    public interface IPvrControl3
    {
        /// <summary>
        /// Going by the parameter names, the four ints are edges rather than a width and height. A
        /// 640 by 480 area at the origin would therefore be passed as 0, 0, 640, 480, together with
        /// an alignment value.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetViewRect([In()] [MarshalAs(UnmanagedType.BStr)] string pvrId, [In()] tagPvr3VideoAlignment align, [In()] int left, [In()] int top, [In()] int right, [In()] int bottom);
        [DispId(3)] IPvrs3 Pvrs { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
    
    /// <summary>
    /// Gives access to the available Sources and creates or releases a capturer per source.
    /// </summary>
    [Guid("193E6A28-75FE-45D9-B8E9-E66D85E63DD9")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    public interface IPvrDeviceEnumerator
    {
        [DispId(1)]
        ISources Sources
        {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// The capturer for the given source is returned through an out parameter and is set only
        /// if the call does not throw.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void CreateCapturer([In()] [MarshalAs(UnmanagedType.Interface)] ISource pSource, [MarshalAs(UnmanagedType.Interface)] out ICapturer3 ppCapturer);
        
        /// <summary>
        /// ReleaseCapturer is keyed by the source, not by the capturer. The caller therefore has to
        /// keep the ISource it passed to CreateCapturer in order to release it.
        /// </summary>
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ReleaseCapturer([In()] [MarshalAs(UnmanagedType.Interface)] ISource pSource);
        
        /// <summary>
        /// Pid is a plain int passed by value. UnregisterClient takes no argument, so it names no
        /// client.
        /// </summary>
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void RegisterClient(int Pid);
        
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void UnregisterClient();
    }
    
    /// <summary>
    /// Read-only: an Id string and two IController objects, Codec and Destination.
    /// </summary>
    [Guid("0E517AC3-EA9B-4EC2-950B-507F75F93013")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    public interface IPvrMode
    {
        [DispId(1400)]
        string Id
        {
            [DispId(1400)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(1401)]
        IController Codec
        {
            [DispId(1401)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(1402)]
        IController Destination
        {
            [DispId(1402)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }
    
    /// <summary>
    /// Here GetEnumerator comes first, then the indexer and Count. Because the interface is dual,
    /// that order must match the native vtable, even though it differs from IOutputs.
    /// </summary>
    [Guid("E33D4511-1A86-4CF4-9E11-F9E310213D1B")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    public interface IPvrModes : System.Collections.IEnumerable
    {
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalCookie="", MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMars" +
            "haler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f" +
            "7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall)]
        System.Collections.IEnumerator GetEnumerator();
        
        [DispId(0)]
        IPvrMode this[[In()] [MarshalAs(UnmanagedType.Struct)] object Index]
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(1)]
        int Count
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }
    
    /// <summary>
    /// The only collection here with mutators: Add inserts a Pvr3 under a string Id passed as a
    /// BSTR, and Remove takes a VARIANT index like the indexer.
    /// </summary>
    [Guid("D0B6BE32-B722-4687-BDB8-DCF44BF07D80")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    public interface IPvrs3 : System.Collections.IEnumerable
    {
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalCookie="", MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMars" +
            "haler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f" +
            "7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall)]
        System.Collections.IEnumerator GetEnumerator();
        
        [DispId(0)]
        Pvr3 this[[In()] [MarshalAs(UnmanagedType.Struct)] object Index]
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(1)]
        int Count
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Add([In()] [MarshalAs(UnmanagedType.BStr)] string Id, [In()] [MarshalAs(UnmanagedType.Interface)] Pvr3 pVal);
        
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Remove([In()] [MarshalAs(UnmanagedType.Struct)] object Index);
    }
    
    /// <summary>
    /// Declares its own Name, audio sources and SetAudioSource with DispIds 100 to 103, in addition
    /// to what it inherits from IInput.
    /// </summary>
    [Guid("671856BD-7AC4-4C8A-A911-0A21BA0A1E01")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    public interface ISVideoInput : IInput
    {
        [DispId(100)]
        string Name
        {
            [DispId(100)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(101)]
        IAudioSources AudioSources
        {
            [DispId(101)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(103)]
        IAudioSource CurrentAudioSource
        {
            [DispId(103)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// As with SetAudioDestination, the bool result must be checked, because a false does not
        /// throw.
        /// </summary>
        [DispId(102)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool SetAudioSource([In()] [MarshalAs(UnmanagedType.Interface)] IAudioSource pAudioSource);
    }
    
    /// <summary>
    /// Read-only progress data: a description, three positions, a state and an error code.
    /// </summary>
    [Guid("9DDE6BED-5892-42CD-8B81-085E729A317C")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    public interface IScanInfo
    {
        [DispId(1)]
        string Description
        {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Each property read is a separate COM call, so values read one after another may not come
        /// from the same moment. Read them close together, or repeat the read, if they must agree.
        /// </summary>
        [DispId(2)]
        int CurrentPos
        {
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(3)]
        int StartPos
        {
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(4)]
        int EndPos
        {
            [DispId(4)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// tagScanState crosses as its integer value, so the managed enum members must carry the
        /// same numbers as the native ones.
        /// </summary>
        [DispId(5)]
        tagScanState State
        {
            [DispId(5)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Error is a raw int returned by the native object. Nothing here turns it into an
        /// exception, so callers must inspect it themselves.
        /// </summary>
        [DispId(6)]
        int Error
        {
            [DispId(6)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }
}
