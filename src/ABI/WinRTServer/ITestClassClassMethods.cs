/*
 * Holds the Guid for the ITestClass class-methods interface, built from its 16-byte form, so
 * marshaling code can request that interface by id, and calls the interface's methods through
 * its native vtable.
 */
#pragma warning disable 0169 // The field 'xxx' is never used
#pragma warning disable 0649 // Field 'xxx' is never assigned to, and will always have its default value null
#pragma warning disable CA1416 // This platform is unsupported
#pragma warning disable CA1418 // Platform architectures are not expanded

namespace ABI.WinRTServer
{
    internal static class ITestClassClassMethods
    {
        public static global::System.Guid IID { get; } = new global::System.Guid(new global::System.ReadOnlySpan<byte>(new byte[] { 6, 247, 147, 14, 24, 58, 49, 85, 164, 188, 93, 20, 89, 112, 165, 254 }));

        /// <summary>
        /// Slot 6: the component calls func with (x, y); the operation's result carries that value.
        /// </summary>
        public static global::Windows.Foundation.IAsyncOperation<global::WinRTServer.HelloStruct> HelloAsync(global::WinRT.IObjectReference _obj, global::WinRTServer.BinaryDelegate func, int x, int y)
        {
            global::WinRT.GenericTypeInstantiations.Windows_Foundation_IAsyncOperation_1_WinRTServer_HelloStruct.EnsureInitialized();
            return CallWithDelegate<global::Windows.Foundation.IAsyncOperation<global::WinRTServer.HelloStruct>>(_obj, 6, func, x, y);
        }

        public static global::Windows.Foundation.IAsyncAction HelloActionAsync(global::WinRT.IObjectReference _obj) => global::WinRT.GenericTypeInstantiations.NativeSlots.Get(_obj, 7, global::WinRT.MarshalInterface<global::Windows.Foundation.IAsyncAction>.FromAbi, global::WinRT.MarshalInterface<global::Windows.Foundation.IAsyncAction>.DisposeAbi);

        /// <summary>
        /// Slot 8: like HelloAsync, and the delegate's result is also reported as progress.
        /// </summary>
        public static global::Windows.Foundation.IAsyncOperationWithProgress<global::WinRTServer.HelloStruct, int> HelloActionWithProgress(global::WinRT.IObjectReference _obj, global::WinRTServer.BinaryDelegate func, int x, int y)
        {
            global::WinRT.GenericTypeInstantiations.Windows_Foundation_IAsyncOperationWithProgress_2_WinRTServer_HelloStruct__Int32.EnsureInitialized();
            return CallWithDelegate<global::Windows.Foundation.IAsyncOperationWithProgress<global::WinRTServer.HelloStruct, int>>(_obj, 8, func, x, y);
        }

        private static unsafe T CallWithDelegate<T>(global::WinRT.IObjectReference _obj, int slot, global::WinRTServer.BinaryDelegate func, int x, int y)
        {
            var ThisPtr = _obj.ThisPtr;
            global::WinRT.ObjectReferenceValue __func = default;
            nint __retval = default;
            try
            {
                __func = global::ABI.WinRTServer.BinaryDelegate.CreateMarshaler2(func);
                global::WinRT.ExceptionHelpers.ThrowExceptionForHR((*(delegate* unmanaged[Stdcall]<nint, nint, int, int, nint*, int>**)ThisPtr)[slot](ThisPtr, __func.GetAbi(), x, y, &__retval));
                global::System.GC.KeepAlive(_obj);
                return global::WinRT.MarshalInterface<T>.FromAbi(__retval);
            }
            finally
            {
                __func.Dispose();
                global::WinRT.MarshalInterface<T>.DisposeAbi(__retval);
            }
        }
    }

    /// <summary>
    /// Helper type that WinRTServer.ITestClassClass names; the calls go through ITestClassClassMethods.
    /// </summary>
    internal interface ITestClassClass
    {
    }
}
