/*
 * Wraps a native Windows Runtime object in a .NET class. The public constructor activates a new
 * instance through the cached activation factory for "WinRTServer.TestClass", while the internal
 * constructor wraps an existing object reference; both narrow it to the class's default interface
 * and keep it in _inner. The three async methods pass their arguments through that reference to
 * the ABI helper methods. Equality and hashing compare native interface pointers, not managed
 * identity. The interop runtime reads two lazily created caches through IWinRTObject, and COM
 * interface queries are forwarded to the native object, except IInspectable.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;
using WinRT;

#pragma warning disable 0169 // The field 'xxx' is never used
#pragma warning disable 0649 // Field 'xxx' is never assigned to, and will always have its default value 'null'
#pragma warning disable 0067 // The event 'xxx' is never used
#pragma warning disable 8305 // Type is for evaluation purposes only and is subject to change or removal in future updates.
namespace WinRTServer
{
    [global::WinRT.WindowsRuntimeType("WinRTServer")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.WinRTServer.TestClass))]
    [global::ABI.WinRTServer.TestClassRcwFactory]
    [global::WinRT.ProjectedRuntimeClass(typeof(global::WinRTServer.ITestClassClass))]
    public sealed class TestClass : global::System.Runtime.InteropServices.ICustomQueryInterface, WinRT.IWinRTObject, global::System.Runtime.InteropServices.IDynamicInterfaceCastable
    {
        /// <summary>
        /// Reference narrowed to the default interface, which every instance member goes through.
        /// It is assigned only in the internal constructor, which the public constructor chains to.
        /// </summary>
        private global::WinRT.IObjectReference _inner;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> _queryInterfaceCache;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> _additionalTypeData;

        /// <summary>
        /// Falls back to NativeObject when _inner is null, but in this class NativeObject also
        /// returns _inner.
        /// </summary>
        private nint ThisPtr =>
            _inner is not null ? _inner.ThisPtr : ((global::WinRT.IWinRTObject)this).NativeObject.ThisPtr;

        private global::WinRT.IObjectReference _objRef_global__WinRTServer_ITestClassClass => _inner;

        private static global::WinRT.IObjectReference ___objRef_global__WinRTServer_TestClass;
        private static global::WinRT.IObjectReference _objRef_global__WinRTServer_TestClass
        {
            get
            {
                // The static is read once into a local, so the check and the return see the same
                // reference even if another thread replaces the field. A factory cached in another
                // COM context is not reused; a fresh one is fetched and stored over it.
                var localRef = ___objRef_global__WinRTServer_TestClass;
                if (localRef is not null && localRef.IsInCurrentContext)
                {
                    return localRef;
                }
                return ___objRef_global__WinRTServer_TestClass = global::WinRT.ActivationFactory.Get("WinRTServer.TestClass");
            }
        }

        /// <summary>
        /// Activation runs in the chained constructor first, so _inner is already set when ThisPtr
        /// and Init run in the body. Registering maps the native pointer to this managed wrapper.
        /// </summary>
        public TestClass() :
            this(global::ABI.WinRT.Interop.IActivationFactoryMethods.ActivateInstanceUnsafe(_objRef_global__WinRTServer_TestClass, global::ABI.WinRTServer.ITestClassClassMethods.IID))
        {
            global::WinRT.ComWrappersSupport.RegisterObjectForInterface(this, ThisPtr);
            global::WinRT.ComWrappersHelper.Init(_inner, false);
        }

        public static global::WinRTServer.TestClass FromAbi(nint thisPtr)
        {
            // A zero pointer yields null instead of a wrapper.
            if (thisPtr == default)
            {
                return default;
            }
            return global::WinRT.MarshalInspectable<global::WinRTServer.TestClass>.FromAbi(thisPtr);
        }

        internal TestClass(global::WinRT.IObjectReference objRef)
        {
            _inner = objRef.As(global::ABI.WinRTServer.ITestClassClassMethods.IID);
        }

        /// <summary>
        /// Two wrappers are equal when they hold the same native pointer. A null operand counts as
        /// pointer zero, so two nulls compare equal.
        /// </summary>
        public static bool operator ==(global::WinRTServer.TestClass x, global::WinRTServer.TestClass y) => (x?.ThisPtr ?? default(IntPtr)) == (y?.ThisPtr ?? default(IntPtr));
        public static bool operator !=(global::WinRTServer.TestClass x, global::WinRTServer.TestClass y) => !(x == y);
        public bool Equals(global::WinRTServer.TestClass other) => this == other;
        public override bool Equals(object obj) => obj is global::WinRTServer.TestClass other && this == other;
        /// <summary>
        /// Hashes the same pointer that == compares, so equal wrappers get equal hashes.
        /// </summary>
        public override int GetHashCode() => ThisPtr.GetHashCode();
        bool global::WinRT.IWinRTObject.HasUnwrappableNativeObject => true;
        global::WinRT.IObjectReference global::WinRT.IWinRTObject.NativeObject => _inner;
        private System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> MakeQueryInterfaceCache()
        {
            // CompareExchange stores the new dictionary only if the field is still null. Racing
            // callers therefore all return the one stored instance, and a losing thread's
            // dictionary is dropped.
            global::System.Threading.Interlocked.CompareExchange(ref _queryInterfaceCache, new global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference>(), null);
            return _queryInterfaceCache;
        }
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> global::WinRT.IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();

        private System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> MakeAdditionalTypeData()
        {
            // Same one-time publication as the query-interface cache.
            global::System.Threading.Interlocked.CompareExchange(ref _additionalTypeData, new global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object>(), null);
            return _additionalTypeData;
        }
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> global::WinRT.IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();

        public Windows.Foundation.IAsyncOperation<global::WinRTServer.HelloStruct> HelloAsync(global::WinRTServer.BinaryDelegate func, int x, int y)
        {
            // Forwards func, x and y unchanged over the default-interface reference; the returned
            // operation comes from the native side.
            return global::ABI.WinRTServer.ITestClassClassMethods.HelloAsync(_objRef_global__WinRTServer_ITestClassClass, func, x, y);
        }

        public Windows.Foundation.IAsyncAction HelloActionAsync()
        {
            return global::ABI.WinRTServer.ITestClassClassMethods.HelloActionAsync(_objRef_global__WinRTServer_ITestClassClass);
        }

        public Windows.Foundation.IAsyncOperationWithProgress<global::WinRTServer.HelloStruct, int> HelloActionWithProgress(global::WinRTServer.BinaryDelegate func, int x, int y)
        {
            return global::ABI.WinRTServer.ITestClassClassMethods.HelloActionWithProgress(_objRef_global__WinRTServer_ITestClassClass, func, x, y);
        }

        /// <summary>
        /// Returns false for every IID, so in GetInterface only the IInspectable comparison can
        /// short-circuit.
        /// </summary>
        private bool IsOverridableInterface(Guid iid)
        {
            return false;
        }

        global::System.Runtime.InteropServices.CustomQueryInterfaceResult global::System.Runtime.InteropServices.ICustomQueryInterface.GetInterface(ref Guid iid, out IntPtr ppv)
        {
            ppv = default;
            // IInspectable is returned NotHandled so the runtime's own handling answers it rather
            // than the wrapped object.
            if (IsOverridableInterface(iid) ||
                global::WinRT.Interop.IID.IID_IInspectable == iid)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
            }
            // Any other IID is asked of the native object. A non-negative HRESULT from TryAs means
            // success, and ppv carries the interface pointer.
            if (((global::WinRT.IWinRTObject)this).NativeObject.TryAs(iid, out ppv) >= 0)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.Handled;
            }
            // A failed query reports NotHandled, leaving the runtime to continue its default
            // lookup.
            return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
        }
    }
}
#pragma warning restore 0169
#pragma warning restore 0649
#pragma warning restore 0067
#pragma warning restore 8305
