/*
 * Lists the two units, m and mm, used by the Convert namespace.
 */
namespace DRAVEVIO.Robotics.Paint.Convert
{
    public enum Unit
    {
        m, mm
    }
        
}
