/*
 * Converts the delegate that takes two ints and returns an int between managed and native form.
 * Outgoing, a managed delegate is wrapped as a native reference under the delegate's interface id;
 * FromManaged detaches that reference so the receiver owns it. Incoming, FromAbi and CreateRcw
 * turn a native pointer into a managed delegate that calls back into native code. Native callers
 * invoking a managed delegate arrive at Do_Abi_Invoke, which finds the managed object and forwards
 * the two ints. The array helpers apply the single-value conversions to each element, and
 * BinaryDelegateWinRTTypeDetails gives ComWrappers the id and vtable for managed instances.
 */
#pragma warning disable 0169 // The field 'xxx' is never used
#pragma warning disable 0649 // Field 'xxx' is never assigned to, and will always have its default value null
#pragma warning disable CA1416 // This platform is unsupported
#pragma warning disable CA1418 // Platform architectures are not expanded

namespace ABI.WinRTServer
{
    [global::System.Runtime.InteropServices.Guid("4ECA15A7-65BF-5C53-AA8F-174400DB0F68")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public static unsafe partial class BinaryDelegate
    {
        public static readonly nint AbiToProjectionVftablePtr;
        /// <summary>
        /// IUnknown's three slots, then Invoke at slot 3.
        /// </summary>
        static BinaryDelegate()
        {
            AbiToProjectionVftablePtr = global::WinRT.ComWrappersSupport.AllocateVtableMemory(typeof(BinaryDelegate), sizeof(nint) * 4);
            *(global::WinRT.Interop.IUnknownVftbl*)AbiToProjectionVftablePtr = global::WinRT.Interop.IUnknownVftbl.AbiToProjectionVftbl;
            ((delegate* unmanaged[Stdcall]<nint, int, int, int*, int>*)AbiToProjectionVftablePtr)[3] = &Do_Abi_Invoke;
        }
        /// <summary>
        /// A null delegate yields a null reference, so callers must handle null before passing the
        /// result to GetAbi.
        /// </summary>
        public static global::WinRT.IObjectReference CreateMarshaler(global::WinRTServer.BinaryDelegate managedDelegate) => managedDelegate is not null ? global::WinRT.MarshalDelegate.CreateMarshaler(managedDelegate, new global::System.Guid(global::BinaryDelegateIidData.GetIidBytes()), true) : null;
        /// <summary>
        /// Returns a value-type reference rather than an object; FromManaged and
        /// CreateMarshalerArray build on this form.
        /// </summary>
        public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::WinRTServer.BinaryDelegate managedDelegate) => global::WinRT.MarshalDelegate.CreateMarshaler2(managedDelegate, new global::System.Guid(global::BinaryDelegateIidData.GetIidBytes()), true);
        public static nint GetAbi(global::WinRT.IObjectReference value) => global::WinRT.MarshalInterfaceHelper<global::WinRTServer.BinaryDelegate>.GetAbi(value);
        public static global::WinRTServer.BinaryDelegate FromAbi(nint nativeDelegate) => global::WinRT.MarshalDelegate.FromAbi<global::WinRTServer.BinaryDelegate>(nativeDelegate);
        /// <summary>
        /// The pointer is wrapped as an object reference for this delegate's interface id, and the
        /// new managed delegate is bound to the wrapper's Invoke, so calling it calls the native
        /// implementation.
        /// </summary>
        public static global::WinRTServer.BinaryDelegate CreateRcw(nint ptr) => new global::WinRTServer.BinaryDelegate(new NativeDelegateWrapper(global::WinRT.ComWrappersSupport.GetObjectReferenceForInterface<global::WinRT.Interop.IUnknownVftbl>(ptr, new global::System.Guid(global::BinaryDelegateIidData.GetIidBytes()))).Invoke);
        /// <summary>
        /// Detach hands the native reference to the caller, who then owns it and must release it,
        /// for example with DisposeAbi.
        /// </summary>
        public static nint FromManaged(global::WinRTServer.BinaryDelegate managedDelegate) => CreateMarshaler2(managedDelegate).Detach();
        public static void DisposeMarshaler(global::WinRT.IObjectReference value) => global::WinRT.MarshalInterfaceHelper<global::WinRTServer.BinaryDelegate>.DisposeMarshaler(value);
        public static void DisposeAbi(nint abi) => global::WinRT.MarshalInterfaceHelper<global::WinRTServer.BinaryDelegate>.DisposeAbi(abi);
        /// <summary>
        /// Each element goes through CreateMarshaler2; release the result with
        /// DisposeMarshalerArray once native code is done with it.
        /// </summary>
        public static global::WinRT.MarshalInterfaceHelper<global::WinRTServer.BinaryDelegate>.MarshalerArray CreateMarshalerArray(global::WinRTServer.BinaryDelegate[] array) => global::WinRT.MarshalInterfaceHelper<global::WinRTServer.BinaryDelegate>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        public static (int length, nint data) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::WinRTServer.BinaryDelegate>.GetAbiArray(box);
        public static global::WinRTServer.BinaryDelegate[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::WinRTServer.BinaryDelegate>.FromAbiArray(box, FromAbi);
        public static void CopyAbiArray(global::WinRTServer.BinaryDelegate[] array, object box) => global::WinRT.MarshalInterfaceHelper<global::WinRTServer.BinaryDelegate>.CopyAbiArray(array, box, FromAbi);
        public static (int length, nint data) FromManagedArray(global::WinRTServer.BinaryDelegate[] array) => global::WinRT.MarshalInterfaceHelper<global::WinRTServer.BinaryDelegate>.FromManagedArray(array, (o) => FromManaged(o));
        public static void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::WinRTServer.BinaryDelegate>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::WinRTServer.BinaryDelegate>.DisposeMarshalerArray(array);
        public static void DisposeAbiArray(object box) => global::WinRT.MarshalInspectable<object>.DisposeAbiArray(box);

        /// <summary>
        /// Reached only from native code with the stdcall convention, so no managed exception may
        /// leave this method.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new global::System.Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int Do_Abi_Invoke(nint thisPtr, int x, int y, int* __return_value__)
        {
            // The output is zeroed first so a call that throws still leaves 0 in the caller's
            // result slot.
            *__return_value__ = default;

            try
            {
                // FindObject maps the native this pointer back to the managed delegate it was
                // created for; the delegate's own return value is written out unchanged.
                *__return_value__ = global::WinRT.ComWrappersSupport.FindObject<global::WinRTServer.BinaryDelegate>(thisPtr).Invoke(x, y);
            }
            catch (global::System.Exception __exception__)
            {
                // Error info is recorded before the HRESULT is returned so the native caller can
                // read the exception's details.
                global::WinRT.ExceptionHelpers.SetErrorInfo(__exception__);
                return global::WinRT.ExceptionHelpers.GetHRForException(__exception__);
            }
            // Zero is the success HRESULT.
            return 0;
        }

        private sealed partial class NativeDelegateWrapper
        {
            private readonly global::WinRT.ObjectReference<global::WinRT.Interop.IUnknownVftbl> _nativeDelegate;
            private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> _queryInterfaceCache;
            private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> _additionalTypeData;

            /// <summary>
            /// Calls the native delegate's Invoke, slot 3 of its vtable.
            /// </summary>
            public int Invoke(int x, int y)
            {
                var ThisPtr = _nativeDelegate.ThisPtr;
                int __retval = default;
                global::WinRT.ExceptionHelpers.ThrowExceptionForHR((*(delegate* unmanaged[Stdcall]<nint, int, int, int*, int>**)ThisPtr)[3](ThisPtr, x, y, &__retval));
                global::System.GC.KeepAlive(_nativeDelegate);
                return __retval;
            }
        }
    }

    /// <summary>
    /// Supplies the interface entry that lets a managed BinaryDelegate be exposed to native code
    /// under its interface id.
    /// </summary>
    internal sealed class BinaryDelegateWinRTTypeDetails : global::WinRT.DelegateTypeDetails<global::WinRTServer.BinaryDelegate>
    {
        public override global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry GetDelegateInterface()
        {
            return new()
            {
                IID = new global::System.Guid(global::BinaryDelegateIidData.GetIidBytes()),
                Vtable = global::ABI.WinRTServer.BinaryDelegate.AbiToProjectionVftablePtr
            };
        }
    }
}
