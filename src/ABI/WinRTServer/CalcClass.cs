/*
 * Converts CalcClass runtime class instances between their projected managed form and native
 * inspectable pointers. Two interface ids are kept as Guids built from 16-byte arrays; outgoing
 * conversions all request the class-methods id. Managed to native goes through MarshalInspectable,
 * with FromManaged detaching a reference the receiver then owns; native to managed defers to the
 * projected CalcClass.FromAbi. Array helpers repeat the single-value conversions per element, and
 * release goes through the untyped inspectable helpers. CalcClassRcwFactoryAttribute builds the
 * projected class around an inspectable already obtained from native code.
 */
#pragma warning disable 0169 // The field 'xxx' is never used
#pragma warning disable 0649 // Field 'xxx' is never assigned to, and will always have its default value null
#pragma warning disable CA1416 // This platform is unsupported
#pragma warning disable CA1418 // Platform architectures are not expanded

namespace ABI.WinRTServer
{
    internal static class ICalcClassClassMethods
    {
        /// <summary>
        /// Used by every outgoing conversion below to ask the object for this interface.
        /// </summary>
        public static global::System.Guid IID { get; } = new global::System.Guid(new global::System.ReadOnlySpan<byte>(new byte[] { 117, 204, 22, 45, 79, 227, 126, 85, 176, 93, 156, 255, 2, 175, 216, 29 }));
    }
    internal static class ICalcClassStaticMethods
    {
        public static global::System.Guid IID { get; } = new global::System.Guid(new global::System.ReadOnlySpan<byte>(new byte[] { 236, 101, 132, 59, 226, 144, 235, 84, 151, 133, 88, 188, 67, 73, 35, 252 }));

        public static unsafe int Add(global::WinRT.IObjectReference _obj, int x, int y)
        {
            var ThisPtr = _obj.ThisPtr;
            int __retval = default;
            global::WinRT.ExceptionHelpers.ThrowExceptionForHR((*(delegate* unmanaged[Stdcall]<nint, int, int, int*, int>**)ThisPtr)[6](ThisPtr, x, y, &__retval));
            global::System.GC.KeepAlive(_obj);
            return __retval;
        }

        public static unsafe global::Windows.Foundation.IAsyncOperation<int> AddAsync(global::WinRT.IObjectReference _obj, int x, int y)
        {
            global::WinRT.GenericTypeInstantiations.Windows_Foundation_IAsyncOperation_1_Int32.EnsureInitialized();
            var ThisPtr = _obj.ThisPtr;
            nint __retval = default;
            try
            {
                global::WinRT.ExceptionHelpers.ThrowExceptionForHR((*(delegate* unmanaged[Stdcall]<nint, int, int, nint*, int>**)ThisPtr)[7](ThisPtr, x, y, &__retval));
                global::System.GC.KeepAlive(_obj);
                return global::WinRT.MarshalInterface<global::Windows.Foundation.IAsyncOperation<int>>.FromAbi(__retval);
            }
            finally
            {
                global::WinRT.MarshalInterface<global::Windows.Foundation.IAsyncOperation<int>>.DisposeAbi(__retval);
            }
        }
    }

    /// <summary>
    /// Helper type that WinRTServer.ICalcClassStatic names; the calls go through ICalcClassStaticMethods.
    /// </summary>
    internal interface ICalcClassStatic
    {
    }

    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public struct CalcClass
    {
        /// <summary>
        /// A null instance yields a null reference instead of a marshaler.
        /// </summary>
        public static global::WinRT.IObjectReference CreateMarshaler(global::WinRTServer.CalcClass obj) => obj is not null ? global::WinRT.MarshalInspectable<global::WinRTServer.CalcClass>.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(obj, global::ABI.WinRTServer.ICalcClassClassMethods.IID, true) : null;
        /// <summary>
        /// No null check here; FromManaged guards before calling it.
        /// </summary>
        public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::WinRTServer.CalcClass obj) => global::WinRT.MarshalInspectable<object>.CreateMarshaler2(obj, global::ABI.WinRTServer.ICalcClassClassMethods.IID, true);
        /// <summary>
        /// A null reference gives a zero pointer rather than an exception.
        /// </summary>
        public static nint GetAbi(global::WinRT.IObjectReference value) => value is not null ? global::WinRT.MarshalInterfaceHelper<object>.GetAbi(value) : default;
        /// <summary>
        /// Forwards to the projected class's FromAbi, a different type with the same method name,
        /// so this does not recurse.
        /// </summary>
        public static global::WinRTServer.CalcClass FromAbi(nint thisPtr) => global::WinRTServer.CalcClass.FromAbi(thisPtr);
        /// <summary>
        /// Null becomes a zero pointer; otherwise the detached reference belongs to the receiver
        /// and is released with DisposeAbi.
        /// </summary>
        public static nint FromManaged(global::WinRTServer.CalcClass obj) => obj is not null ? CreateMarshaler2(obj).Detach() : default;
        public static global::WinRT.MarshalInterfaceHelper<global::WinRTServer.CalcClass>.MarshalerArray CreateMarshalerArray(global::WinRTServer.CalcClass[] array) => global::WinRT.MarshalInterfaceHelper<global::WinRTServer.CalcClass>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        public static (int length, nint data) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::WinRTServer.CalcClass>.GetAbiArray(box);
        public static global::WinRTServer.CalcClass[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::WinRTServer.CalcClass>.FromAbiArray(box, FromAbi);
        public static void CopyAbiArray(global::WinRTServer.CalcClass[] array, object box) => global::WinRT.MarshalInterfaceHelper<global::WinRTServer.CalcClass>.CopyAbiArray(array, box, FromAbi);
        public static (int length, nint data) FromManagedArray(global::WinRTServer.CalcClass[] array) => global::WinRT.MarshalInterfaceHelper<global::WinRTServer.CalcClass>.FromManagedArray(array, (o) => FromManaged(o));
        public static void DisposeMarshaler(global::WinRT.IObjectReference value) => global::WinRT.MarshalInspectable<object>.DisposeMarshaler(value);
        public static void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::WinRTServer.CalcClass>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::WinRTServer.CalcClass>.DisposeMarshalerArray(array);
        public static void DisposeAbi(nint abi) => global::WinRT.MarshalInspectable<object>.DisposeAbi(abi);
        public static void DisposeAbiArray(object box) => global::WinRT.MarshalInspectable<object>.DisposeAbiArray(box);
    }

    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class CalcClassRcwFactoryAttribute : global::WinRT.WinRTImplementationTypeRcwFactoryAttribute
    {
        /// <summary>
        /// Reuses the inspectable's existing object reference, so the projected instance wraps the
        /// same native object rather than creating one.
        /// </summary>
        public override object CreateInstance(global::WinRT.IInspectable inspectable) => new global::WinRTServer.CalcClass(inspectable.ObjRef);
    }
}
