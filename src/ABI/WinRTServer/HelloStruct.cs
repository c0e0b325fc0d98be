/*
 * Converts HelloStruct between its managed form and a native layout of a string handle plus a
 * native TimeSpan. CreateMarshaler builds a Marshaler that keeps the string conversion alive while
 * its __abi copy is in use, and Dispose then releases it. FromManaged instead creates a native
 * string that the receiver owns and frees with DisposeAbi. FromAbi reads both fields back into a
 * managed HelloStruct.
 */
#pragma warning disable 0169 // The field 'xxx' is never used
#pragma warning disable 0649 // Field 'xxx' is never assigned to, and will always have its default value null
#pragma warning disable CA1416 // This platform is unsupported
#pragma warning disable CA1418 // Platform architectures are not expanded

namespace ABI.WinRTServer
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public struct HelloStruct
    {
        public nint Message;
        public global::ABI.System.TimeSpan Duration;
        /// <summary>
        /// __abi borrows the pointer held by _Message, so it must not be used after Dispose.
        /// </summary>
        public struct Marshaler
        {
            public global::WinRT.MarshalString _Message;
            public global::ABI.System.TimeSpan.Marshaler _Duration;
            public global::ABI.WinRTServer.HelloStruct __abi;
            /// <summary>
            /// Only the string holds a native resource; the duration needs no release.
            /// </summary>
            public void Dispose() => global::WinRT.MarshalString.DisposeMarshaler(_Message);
        }
        public static unsafe Marshaler CreateMarshaler(global::WinRTServer.HelloStruct arg)
        {
            var __v = default(Marshaler);
            // Stays false if either conversion throws, so the finally block frees the string
            // marshaler already created; on success the caller owns it.
            var __success = false;
            try
            {
                __v._Message = global::WinRT.MarshalString.CreateMarshaler(arg.Message);
                __v._Duration = global::ABI.System.TimeSpan.CreateMarshaler(arg.Duration);
                // Built after both conversions succeed, borrowing their native values.
                __v.__abi = new HelloStruct{ Message = global::WinRT.MarshalString.GetAbi(__v._Message), Duration = global::ABI.System.TimeSpan.GetAbi(__v._Duration) };
                __success = true;
                return __v;
            }
            finally
            {
                if (!__success)
                {
                    __v.Dispose();
                }
            }
        }
        public static HelloStruct GetAbi(Marshaler m) => m.__abi;
        public static global::WinRTServer.HelloStruct FromAbi(global::ABI.WinRTServer.HelloStruct arg) => new global::WinRTServer.HelloStruct { Message = global::WinRT.MarshalString.FromAbi(arg.Message), Duration = global::ABI.System.TimeSpan.FromAbi(arg.Duration) };
        /// <summary>
        /// Unlike CreateMarshaler, the string here is new and owned by the receiver; pair it with
        /// DisposeAbi.
        /// </summary>
        public static HelloStruct FromManaged(global::WinRTServer.HelloStruct arg) => new HelloStruct { Message = global::WinRT.MarshalString.FromManaged(arg.Message), Duration = global::ABI.System.TimeSpan.FromManaged(arg.Duration) };
        /// <summary>
        /// dest must have room for one HelloStruct; the copied string pointer stays owned by the
        /// Marshaler.
        /// </summary>
        public static unsafe void CopyAbi(Marshaler arg, global::System.IntPtr dest) => *(HelloStruct*)dest = GetAbi(arg);
        /// <summary>
        /// dest receives a newly owned string that must later be freed with DisposeAbi.
        /// </summary>
        public static unsafe void CopyManaged(global::WinRTServer.HelloStruct arg, global::System.IntPtr dest) => *(HelloStruct*)dest = FromManaged(arg);
        public static void DisposeMarshaler(Marshaler m) => m.Dispose();
        /// <summary>
        /// Only Message is released, matching the one resource FromManaged allocates.
        /// </summary>
        public static void DisposeAbi(HelloStruct abi) => global::WinRT.MarshalString.DisposeAbi(abi.Message);
    }
}
