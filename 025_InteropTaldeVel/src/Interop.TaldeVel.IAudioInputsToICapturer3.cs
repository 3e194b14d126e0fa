#pragma warning disable CS1591

namespace Interop.TaldeVel
{
    using System;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Supports a collection of GalroZaIAudioInput objects
    /// </summary>
    [ComImport()]
    [Guid("15FA6AE7-832D-4AD1-8A6B-0462A9ACA806")]
    [TypeLibType(((short)(4288)))]
    public interface IAudioInputs : System.Collections.IEnumerable
    {
        
        /// <summary>
        /// Retrieves an GalroZaIAudioInput object from the collection by Item Ordinal or Item Name.
        /// </summary>
        [DispId(0)]
        IAudioInput this[[In()] [MarshalAs(UnmanagedType.Struct)] object Index] { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// DispId -4 is the standard COM enumerator slot, and the custom marshaler turns the
        /// IEnumVARIANT that the object returns into a .NET IEnumerator. Because this method also
        /// satisfies IEnumerable.GetEnumerator, foreach works on the collection directly, and each
        /// element arrives as object, to be cast to IAudioInput.
        /// </summary>
        [DispId(-4)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, Cu" +
            "stomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a" +
            "")]
        System.Collections.IEnumerator GetEnumerator();
        
        /// <summary>
        /// Number of IAudioInput objects in the collection.
        /// </summary>
        [DispId(1)]
        int Count { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(1)] get; }
    }
    
    /// <summary>
    /// Supports a collection of IAudioDestinations objects
    /// </summary>
    [ComImport()]
    [Guid("9869E0E6-E273-469A-9156-0AA3674F3133")]
    [TypeLibType(((short)(4288)))]
    public interface IAudioDestinations : System.Collections.IEnumerable
    {
        
        /// <summary>
        /// Retrieves an IAudioDestination object from the collection by Item Ordinal or Item Name.
        /// </summary>
        [DispId(0)]
        IAudioDestination this[[In()] [MarshalAs(UnmanagedType.Struct)] object Index] { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Same enumerator wiring as the other collections: the -4 slot plus the marshaler lets
        /// foreach walk the destinations, yielding objects to cast to IAudioDestination.
        /// </summary>
        [DispId(-4)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, Cu" +
            "stomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a" +
            "")]
        System.Collections.IEnumerator GetEnumerator();
        
        /// <summary>
        /// Number of IAudioDestination objects in the collection.
        /// </summary>
        [DispId(1)]
        int Count { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(1)] get; }
    }
    
    /// <summary>
    /// Supports a collection of IBand objects
    /// </summary>
    [ComImport()]
    [Guid("D64E2968-7DF6-4004-B3D8-65A40BAE276D")]
    [TypeLibType(((short)(4288)))]
    public interface IBands : System.Collections.IEnumerable
    {

        /// <summary>
        /// In this interface the enumerator is declared before the indexer, unlike the sibling
        /// collections. For an imported dual interface the declaration order fixes the vtable slot
        /// of each member, so members here must stay in this order.
        /// </summary>
        [DispId(-4)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, Cu" +
            "stomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a" +
            "")]
        System.Collections.IEnumerator GetEnumerator();
        
        /// <summary>
        /// Retrieves an IBand object from the collection by Item Ordinal.
        /// </summary>
        [DispId(0)]
        IBand this[[In()] int Index] { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        
        /// <summary>
        /// Number of IBand objects in the collection.
        /// </summary>
        [DispId(1)]
        int Count { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(1)] get; }
        
        /// <summary>
        /// Retrieves an IBand object from the collection by Band Frequency.
        /// </summary>
        [DispId(2)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        [return: MarshalAs(UnmanagedType.Interface)]
        IBand get_ItemByFrequency([In()] int freq);
    }
    
    /// <summary>
    /// Supports a collection of IAudioSource objects
    /// </summary>
    [ComImport()]
    [Guid("D8D3EFDA-09CC-496E-833C-77143E5DA832")]
    [TypeLibType(((short)(4288)))]
    public interface IAudioSources : System.Collections.IEnumerable
    {
        
        /// <summary>
        /// Retrieves an IAudioSource object from the collection by Item Ordinal or Item Name.
        /// </summary>
        [DispId(0)]
        IAudioSource this[[In()] [MarshalAs(UnmanagedType.Struct)] object Index] { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Enumerates the sources through the standard -4 dispatch slot; elements come back as
        /// object and need a cast to IAudioSource.
        /// </summary>
        [DispId(-4)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, Cu" +
            "stomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a" +
            "")]
        System.Collections.IEnumerator GetEnumerator();
        
        /// <summary>
        /// Number of IAudioSource objects in the collection.
        /// </summary>
        [DispId(1)]
        int Count { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(1)] get; }
    }
    
    /// <summary>
    /// Supports a collection of IAudioOutput objects
    /// </summary>
    [ComImport()]
    [Guid("3C91917D-6C01-4B73-A0EF-9E64CFE8AC40")]
    [TypeLibType(((short)(4288)))]
    public interface IAudioOutputs : System.Collections.IEnumerable
    {
        
        /// <summary>
        /// Retrieves an IAudioOutput object from the collection by Item Ordinal or Item Name.
        /// </summary>
        [DispId(0)]
        IAudioOutput this[[In()] [MarshalAs(UnmanagedType.Struct)] object Index] { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Enumerates outputs the same way. The enumerator, indexer and Count are separate calls
        /// into the COM object, so the managed side caches neither the items nor the count.
        /// </summary>
        [DispId(-4)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, Cu" +
            "stomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a" +
            "")]
        System.Collections.IEnumerator GetEnumerator();
        
        /// <summary>
        /// Number of IAudioOutput objects in the collection.
        /// </summary>
        [DispId(1)]
        int Count { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(1)] get; }
    }
    
    /// <summary>
    /// Antenna control in which every call returns void and hands its results through out
    /// parameters. No method uses PreserveSig, so a failing HRESULT from the object surfaces as an
    /// exception rather than as a value.
    /// </summary>
    [ComImport()]
    [Guid("F64204A7-A31E-412B-99BD-8BA2B4394DD2")]
    [TypeLibType(((short)(4288)))]
    public interface IAntennaConfig3
    {
        /// <summary>
        /// The count comes back through the out parameter, and the interface places no limits on
        /// antenna numbers passed to the other methods.
        /// </summary>
        [DispId(260)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetAntennaCount(out int pcount);

        /// <summary>
        /// Answers through the int out parameter named pAntenna rather than through a bool, so
        /// callers have to read the int themselves.
        /// </summary>
        [DispId(261)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void HasAntennaPower([In()] int antenna, out int pAntenna);

        /// <summary>
        /// Both the antenna and the power value are plain ints; any check of their range happens
        /// inside the COM object, not here.
        /// </summary>
        [DispId(262)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetAntennaPower([In()] int antenna, [In()] int power);

        /// <summary>
        /// Reports status as an int in pStatus, separately from HasAntennaPower, so the two queries
        /// are distinct calls with distinct DispIds.
        /// </summary>
        [DispId(263)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void IsAntennaPowered([In()] int antenna, out int pStatus);

        /// <summary>
        /// Reads the selected antenna through an out int; it is the read side of SetCurrentAntenna
        /// below.
        /// </summary>
        [DispId(264)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetCurrentAntenna(out int pAntenna);

        /// <summary>
        /// Selection is a method rather than a settable property, so GetCurrentAntenna is the way
        /// to read the result back.
        /// </summary>
        [DispId(265)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetCurrentAntenna([In()] int antenna);
    }
    
    /// <summary>
    /// Connector selection keyed by string names, as opposed to the integer antenna numbers of
    /// IAntennaConfig3.
    /// </summary>
    [ComImport()]
    [Guid("C6ABEBE4-4828-47B8-A90A-CC87D606E9C2")]
    [TypeLibType(((short)(4288)))]
    public interface IAntennaConfig4
    {
        
        /// <summary>
        /// Returns the connectors as an IStrObjMap interface from the COM object; the managed side
        /// makes no copy of it.
        /// </summary>
        [DispId(270)]
        IStrObjMap AntennaConnectors { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(270)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        
        /// <summary>
        /// A read-only BSTR that the runtime turns into a managed string.
        /// </summary>
        [DispId(271)]
        string DefaultConnector { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(271)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        
        /// <summary>
        /// Read-only here, so changing the connector has to go through SetCurrentConnector.
        /// </summary>
        [DispId(272)]
        string CurrentConnector { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(272)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        /// <summary>
        /// The managed string is marshaled as a BSTR for the call, and a failing HRESULT raises an
        /// exception.
        /// </summary>
        [DispId(273)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetCurrentConnector([In()] [MarshalAs(UnmanagedType.BStr)] string connector);
    }
    
    /// <summary>
    /// Audio Destination Object
    /// </summary>
    [ComImport()]
    [Guid("6B4B589C-090A-4E43-8422-2DCCA38B1814")]
    [TypeLibType(((short)(4288)))]
    public interface IAudioDestination
    {

        /// <summary>
        /// The Name getter of each interface uses its own DispId range (900 here, 600, 700, 800 and
        /// 100 elsewhere), so late-bound callers reach different members even though the names
        /// match.
        /// </summary>
        [DispId(900)]
        string Name { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(900)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        
        /// <summary>
        /// Leads from a destination to its output collection, which can be indexed or enumerated as
        /// shown for IAudioOutputs.
        /// </summary>
        [DispId(901)]
        IAudioOutputs Outputs { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(901)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Takes an IAudioOutput, normally one obtained from Outputs, passed as a COM interface
        /// pointer. The bool is the method's return value, so false is a result and not an
        /// exception.
        /// </summary>
        [DispId(902)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool SetOutput([In()] [MarshalAs(UnmanagedType.Interface)] IAudioOutput pOutput);
        
        /// <summary>
        /// Read-only view of the selected output; SetOutput is the way to change it.
        /// </summary>
        [DispId(903)]
        IAudioOutput CurrentOutput { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(903)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        
        /// <summary>
        /// Get and set share DispId 904, as a COM property get/put pair does. Each access is a
        /// fresh call, so a read after a write shows whatever the object holds.
        /// </summary>
        [DispId(904)]
        bool Mute { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(904)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(904)] [param: In()] set; }
        
        /// <summary>
        /// An int whose scale and bounds the declaration does not fix; values pass straight to the
        /// COM object.
        /// </summary>
        [DispId(905)]
        int Volume { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(905)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(905)] [param: In()] set; }
        
        /// <summary>
        /// Pan uses the same get/put pair on one DispId, with an int value passed through
        /// unchanged.
        /// </summary>
        [DispId(906)]
        int Pan { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(906)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(906)] [param: In()] set; }
    }
    
    /// <summary>
    /// Audio Input Object
    /// </summary>
    [ComImport()]
    [Guid("14CEF640-48EE-4439-AE6B-FAF968B318C6")]
    [TypeLibType(((short)(4288)))]
    public interface IAudioInput
    {
        
        /// <summary>
        /// The name of the Input.
        /// </summary>
        [DispId(600)]
        string Name { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(600)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
    
    /// <summary>
    /// Audio Output Object
    /// </summary>
    [ComImport()]
    [Guid("8008BA14-065D-48A4-B4B6-549FDD36FA29")]
    [TypeLibType(((short)(4288)))]
    public interface IAudioOutput
    {
        
        /// <summary>
        /// The output's only member. It returns a BSTR that the runtime frees after copying it into
        /// a managed string.
        /// </summary>
        [DispId(800)]
        string Name { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(800)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
    
    /// <summary>
    /// Audio Source Object
    /// </summary>
    [ComImport()]
    [Guid("BB0897B3-BDF4-4112-A871-CA93017AC260")]
    [TypeLibType(((short)(4288)))]
    public interface IAudioSource
    {
        
        /// <summary>
        /// The name of the Source.
        /// </summary>
        [DispId(700)]
        string Name { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(700)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        /// <summary>
        /// Source-side counterpart of a destination's Outputs: it yields an IAudioInputs collection
        /// to index or enumerate.
        /// </summary>
        [DispId(701)]
        IAudioInputs Inputs { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(701)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Expects an IAudioInput, typically one taken from Inputs, and reports its outcome through
        /// the bool return value.
        /// </summary>
        [DispId(702)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool SetInput([In()] [MarshalAs(UnmanagedType.Interface)] IAudioInput pInput);
        
        /// <summary>
        /// Read-only. The selected input changes only through SetInput.
        /// </summary>
        [DispId(703)]
        IAudioInput CurrentInput { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(703)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        
        /// <summary>
        /// Get/put pair on DispId 704, with int values forwarded to the object as they are.
        /// </summary>
        [DispId(704)]
        int RecordLevel { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(704)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(704)] [param: In()] set; }
        
        /// <summary>
        /// Same pattern as RecordLevel, on DispId 705.
        /// </summary>
        [DispId(705)]
        int RecordPan { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(705)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(705)] [param: In()] set; }
    }
    
    /// <summary>
    /// Band item as returned by the IBands indexer or by get_ItemByFrequency; it is read-only from
    /// this side.
    /// </summary>
    [ComImport()]
    [Guid("87407A9F-9903-4759-BD23-322DF9CD67AC")]
    [TypeLibType(((short)(4288)))]
    public interface IBand
    {
        
        /// <summary>
        /// Shares DispId 100 with IChannel.Name, which causes no clash because dispatch IDs are
        /// scoped to each interface.
        /// </summary>
        [DispId(100)]
        string Name { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(100)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        
        /// <summary>
        /// A read-only int identifier, separate from the ordinal used to index IBands.
        /// </summary>
        [DispId(101)]
        int Id { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(101)] get; }
    }
    
    /// <summary>
    /// Channel item whose Name can be written, unlike IBand.Name.
    /// </summary>
    [ComImport()]
    [Guid("BFC40809-638D-4461-B9E6-64597DAA0B61")]
    [TypeLibType(((short)(4288)))]
    public interface IChannel
    {
        
        /// <summary>
        /// The setter marshals the managed string into a BSTR, and the getter turns the returned
        /// BSTR back into a string.
        /// </summary>
        [DispId(100)]
        string Name { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(100)] [return: MarshalAs(UnmanagedType.BStr)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(100)] [param: In()] [param: MarshalAs(UnmanagedType.BStr)] set; }
        
        /// <summary>
        /// Read-only identifier; only Name on this interface can be changed.
        /// </summary>
        [DispId(101)]
        int Id { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(101)] get; }
    }
    
    /// <summary>
    /// Declares IController as its base interface and adds members for a seekable buffer with
    /// positions.
    /// </summary>
    [ComImport()]
    [Guid("5998FB9E-9FDA-416C-A1EA-36454CCBA50F")]
    [TypeLibType(((short)(4288)))]
    public interface IBuffer : IController
    {
        
        /// <summary>
        /// Returns the buffer's parameters as a COM interface pointer.
        /// </summary>
        [DispId(100)]
        IParameters Parameters { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(100)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        
        /// <summary>
        /// A plain getter. It is a separate call from Name and the position getters, so its value
        /// can change between them.
        /// </summary>
        [DispId(101)]
        bool IsAvailable { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(101)] get; }
        
        /// <summary>
        /// Read-only BSTR name on DispId 102.
        /// </summary>
        [DispId(102)]
        string Name { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(102)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        
        /// <summary>
        /// Returns an IExtensions interface from the object.
        /// </summary>
        [DispId(103)]
        IExtensions Extensions { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(103)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        
        /// <summary>
        /// Returns an IPropertyPages interface for the buffer.
        /// </summary>
        [DispId(104)]
        IPropertyPages PropertyPages { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(104)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        
        /// <summary>
        /// Moves to an int position. A false return is a value, and only a failing HRESULT throws.
        /// </summary>
        [DispId(302)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool Seek([In()] int NewPos);
        
        /// <summary>
        /// Takes no arguments, so nothing here names a target for the save; it returns success as a
        /// bool.
        /// </summary>
        [DispId(303)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool SaveToFile();
        
        /// <summary>
        /// CurrentPos, MinPos and LivePos are three separate getter calls. A caller comparing them
        /// reads values taken at different moments.
        /// </summary>
        [DispId(304)]
        int CurrentPos { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(304)] get; }
        
        /// <summary>
        /// Read-only int position on DispId 305.
        /// </summary>
        [DispId(305)]
        int MinPos { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(305)] get; }
        
        /// <summary>
        /// Read-only int position on DispId 306.
        /// </summary>
        [DispId(306)]
        int LivePos { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(306)] get; }
    }
    
    /// <summary>
    /// Capturer interface that hands out the source, compressor and buffer objects and exposes a
    /// state value.
    /// </summary>
    [ComImport()]
    [Guid("FDAFEF38-2156-45C5-8FE2-8290C3390389")]
    [TypeLibType(((short)(4288)))]
    public interface ICapturer3
    {
        
        /// <summary>
        /// Delivers the compressor collection through an out parameter rather than a return value;
        /// a failing HRESULT throws before the parameter is set.
        /// </summary>
        [DispId(1600)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetCompressorEnumerator([MarshalAs(UnmanagedType.Interface)] out ICompressors ppCompressors);
        
        /// <summary>
        /// Read-only interface pointer to the capturer's source.
        /// </summary>
        [DispId(1601)]
        ISource Source { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(1601)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        
        /// <summary>
        /// Get/put pair. The setter passes an ICompressor interface pointer to the object.
        /// </summary>
        [DispId(1602)]
        ICompressor Compressor { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(1602)] [return: MarshalAs(UnmanagedType.Interface)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(1602)] [param: In()] [param: MarshalAs(UnmanagedType.Interface)] set; }
        
        /// <summary>
        /// Returns the IBuffer declared above, giving access to Seek and the position getters.
        /// </summary>
        [DispId(1603)]
        IBuffer Buffer { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(1603)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        
        /// <summary>
        /// Lock and Unlock are separate calls with no arguments, and nothing in this declaration
        /// links them, so any pairing rests with the caller.
        /// </summary>
        [DispId(1604)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Lock();
        
        /// <summary>
        /// Counterpart call to Lock, on its own DispId.
        /// </summary>
        [DispId(1605)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Unlock();
        
        /// <summary>
        /// Returns a tagCapturerState value read from the object on each access.
        /// </summary>
        [DispId(1606)]
        tagCapturerState State { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [DispId(1606)] get; }
    }
}
