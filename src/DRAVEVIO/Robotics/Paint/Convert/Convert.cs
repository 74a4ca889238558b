/*
 * Formats and parses numbers with a fixed '.' decimal separator whatever the current culture is,
 * and turns lengths, hex colour strings and large counts into display text. The number routines
 * reach Construct before using the shared NumberFormatInfo, which Construct builds once on first
 * use.
 */
using System;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Globalization;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.Convert
{
  public class Convert
  {
    #region Methods
    private static void Construct()
    {
      if(m_NumberFormatInfo == null)
      {
        m_NumberFormatInfo = new System.Globalization.NumberFormatInfo();
        m_NumberFormatInfo.NumberDecimalSeparator = ".";
        m_NumberStyle = NumberStyles.Float;
      }
    }

    /// <summary>
    /// Null or empty input yields 0.0. Otherwise NumberStyles.Float accepts surrounding white
    /// space, a leading sign, the '.' point and an exponent, but not thousands separators, and text
    /// it can't read throws from double.Parse.
    /// </summary>
    public static double ToDouble(string value)
    {
      Construct();

      if (string.IsNullOrEmpty(value))
      {
        return 0.0;
      }

      return double.Parse(value, m_NumberStyle, m_NumberFormatInfo);
    }

    public static string ToString(double value)
    {
      Construct();
      return value.ToString(m_NumberFormatInfo);
    }

    public static string ToString(double value, string format)
    {
      Construct();
      return value.ToString(format, m_NumberFormatInfo);
    }

    public static string ToString(double value, int digits)
    {
      Construct();
      return Math.Round(value, digits).ToString("G", m_NumberFormatInfo);
    }

    /// <summary>
    /// Converts the value to metres first (mm divides by 1000), then picks a scale by magnitude.
    /// Values below 1 m print as millimetres with one decimal, values from 1000 m as kilometres,
    /// and the rest as metres with fewer decimals as they grow. For example 2500 in mm prints
    /// "2.500 m", and 150000 m prints "150 km".
    /// </summary>
    public static string ToString(double value, Unit unit)
    {
      double numberValue = value;

      switch (unit)
      {
        case Unit.mm:
          numberValue /= 1000.0;
          break;
        case Unit.m:
        default:
          break;
      }

      if (Math.Abs(numberValue) < 0.1)
        return ToString(numberValue*1000.0, 1, "F01") + " mm";
      else if (Math.Abs(numberValue) < 1.0)
        return ToString(numberValue*1000.0, 1, "F01") + " mm";
      else if (Math.Abs(numberValue) >= 100000.0)
        return ToString(numberValue/1000.0, 0, "G") + " km";
      else if (Math.Abs(numberValue) >= 1000.0)
        return ToString(numberValue/1000.0, 2, "F02") + " km";
      else if (Math.Abs(numberValue) >= 100.0)
        return ToString(numberValue, 1, "F01") + " m";
      else if (Math.Abs(numberValue) >= 10.0)
        return ToString(numberValue, 2, "F02") + " m";

      return ToString(numberValue, 3, "F03") + " m";
    }

    /// <summary>
    /// Math.Round uses banker's rounding by default, so 0.125 rounded to two digits gives 0.12
    /// before formatting.
    /// </summary>
    public static string ToString(double value, int digits, string format)
    {
      Construct();
      return Math.Round(value, digits).ToString(format, m_NumberFormatInfo);
    }

    /// <summary>
    /// The pattern is anchored only at the start, so any text after the six hex digits is ignored,
    /// and the resulting colour is fully opaque. A mismatch is logged and then thrown.
    /// </summary>
    public static Color ToColor(string value)
    {
      if (!Regex.IsMatch(value, @"^\#[0-9a-fA-F]{6}"))
      {
        Exception exc = new Exception("Convert.ToColor(value='"
          + value + "') not a color definition of type '#rrggbb' as hex");

        Log.Exception(exc);
        throw exc;
      }

      return Color.FromArgb(int.Parse(value.Substring(1, 2), NumberStyles.HexNumber),
                        int.Parse(value.Substring(3, 2), NumberStyles.HexNumber),
                        int.Parse(value.Substring(5, 2), NumberStyles.HexNumber));
    }

    /// <summary>
    /// Convert number into unitised string format e.g. 1 k 
    /// </summary>
    public static string ToUnitString(long value)
    {
      // The thresholds are strict and the division truncates toward zero. 1000 stays "1000", 1500
      // gives "1 k" and -2500000 gives "-2 M".
      if (Math.Abs(value) > 1000000000)
      {
        long G = value/1000000000;
        return G.ToString() + " G";
      }
      if (Math.Abs(value) > 1000000)
      {
        long M = value/1000000;
        return M.ToString() + " M";
      }
            
      if(Math.Abs(value) > 1000)
        return (value/1000).ToString() + " k";
      
      return value.ToString();
    }
    #endregion

    #region Members
    private static NumberFormatInfo m_NumberFormatInfo;
    private static NumberStyles m_NumberStyle;
    #endregion
  }
}
