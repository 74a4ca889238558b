/*
 * A single object whose reference identity alone serves as a marker.
 */
namespace System
{
    internal static class LazyHelpers
    {
        internal static readonly object PUBLICATION_ONLY_SENTINEL = new object();
    }
}
