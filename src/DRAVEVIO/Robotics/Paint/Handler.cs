/*
 * Declares void callback delegates that take a sender followed by zero to five typed values, so an
 * event can carry typed arguments without its own delegate type.
 */
namespace DRAVEVIO.Robotics.Paint
{
    public delegate void Handler();
    public delegate void Handler<TSender>(TSender sender);
    /// <summary>
    /// Thread.Finished uses this form, passing true after Main returns normally and false from
    /// Stop.
    /// </summary>
    public delegate void Handler<TSender, TValue>(TSender sender, TValue value);
    public delegate void Handler<TSender, TValue1, TValue2>(TSender sender, TValue1 value1, TValue2 value2);
    public delegate void Handler<TSender, TValue1, TValue2, TValue3>(TSender sender, TValue1 value1, TValue2 value2, TValue3 value3);
    public delegate void Handler<TSender, TValue1, TValue2, TValue3, TValue4>(TSender sender, TValue1 value1, TValue2 value2, TValue3 value3, TValue4 value4);
    public delegate void Handler<TSender, TValue1, TValue2, TValue3, TValue4, TValue5>(TSender sender, TValue1 value1, TValue2 value2, TValue3 value3, TValue4 value4, TValue5 value5);
}
