/*
 * Declares a contract for objects that initialize in the background: callers can poll Initialized,
 * block until it finishes, or subscribe for success.
 */
namespace DRAVEVIO.Robotics.Paint.Threading
{
    public delegate bool JobEqualsHandler(object state, object userData);

    public delegate void InitializationFinishedEventHandler(object sender, bool succeeded);

    public interface IBackgroundInitialization
    {
        bool Initialized { get; }
        event InitializationFinishedEventHandler InitializationFinished;
        void WaitInitializationFinished();
    }
}
