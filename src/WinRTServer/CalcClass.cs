/*
 * Declares the state of the CalcClass projection: the native object each instance wraps, static
 * references for the class and its static interface, and caches keyed by runtime type handle.
 */
#pragma warning disable 0169 // The field 'xxx' is never used
#pragma warning disable 0649 // Field 'xxx' is never assigned to, and will always have its default value 'null'
namespace WinRTServer
{
    public sealed partial class CalcClass
    {
        private global::WinRT.IObjectReference _inner;
        private static global::WinRT.IObjectReference ___objRef_global__WinRTServer_CalcClass;
        private static global::WinRT.IObjectReference ___objRef_global__WinRTServer_ICalcClassStatic;
        /// <summary>
        /// A ConcurrentDictionary lets several threads read and add entries without a separate
        /// lock.
        /// </summary>
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> _queryInterfaceCache;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> _additionalTypeData;
    }
}
#pragma warning restore 0169
#pragma warning restore 0649
