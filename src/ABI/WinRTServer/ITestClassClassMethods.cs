/*
 * Holds the Guid for the ITestClass class-methods interface, built from its 16-byte form, so
 * marshaling code can request that interface by id.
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
    }
}
