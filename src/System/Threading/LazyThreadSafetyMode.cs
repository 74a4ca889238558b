/*
 * Declares lazy-initialization thread-safety modes with fixed values 0, 1 and 2.
 */
namespace System.Threading
{
    public enum LazyThreadSafetyMode
    {
        ExecutionAndPublication = 0,
        None = 1,
        PublicationOnly = 2
    }
}
