using System;

namespace DRAVEVIO.Robotics.Paint.Convert
{
	/// <summary>
	/// Convert related methods for strings
	/// </summary>
	public class String
	{
    /// <summary>
    /// Splits on a single character. Empty fields between adjacent separators are kept.
    /// </summary>
    public static string[] Split(string input, char ch)
    {
      return input.Split(new char[] {ch});
    }
  }
}
