/*
 * Collects bytes in a growing array and lets callers search, trim, copy out or decode what has
 * been gathered. The live data is m_Memory[0..m_Index), and m_Index doubles as Length. Capacity is
 * only ever added, never given back, in steps tied to the initial size. Each growth allocates a
 * larger array and copies the old contents with Copy before writing past the old end, and most
 * operations hold m_Lock while they work.
 */
using System;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.Collections
{
  public class MemoryBuilder
  {
    public MemoryBuilder(int initialSize)
    {
      m_InitialSize = initialSize;
      m_Memory = new byte[initialSize];
      m_Index = 0;
    }

    /// <summary>
    /// When the bytes don't fit, the capacity is rounded up to the next multiple of the initial
    /// size above the needed end. With an initial size of 100, 90 bytes held and 30 appended, the
    /// need is 120 and the new array holds (120/100+1)*100 = 200.
    /// </summary>
    public void Append(byte[] bytes)
    {
      lock(m_Lock)
      {
        if(m_Index + bytes.Length > m_Memory.Length)
        {
          Log.Msg(Log.Severity.Warning, GetType().ToString()
            + "::Append(...): Expanding memory due to lack of space");

          byte[] memoryOld = m_Memory;
          m_Memory = new byte[((m_Index + bytes.Length)/m_InitialSize + 1)*m_InitialSize];
          Copy(memoryOld, 0, m_Memory, 0, memoryOld.Length);
        }

        for(int index=0; index<bytes.Length; index++)
          m_Memory[m_Index++] = bytes[index];
      }
    }

    /// <summary>
    /// Only the first min(bytes.Length, length) bytes are appended. Growth here adds whole
    /// initial-size blocks to the current capacity instead of rounding up the needed end. A
    /// capacity of 100, an initial size of 100 and a count of 30 give 100 + (30/100+1)*100 = 200.
    /// </summary>
    public void Append(byte[] bytes, int length)
    {
      int count = Math.Min(bytes.Length, length);

      lock(m_Lock)
      {
        if(m_Index + count > m_Memory.Length)
        {
          Log.Msg(Log.Severity.Warning
            , GetType().ToString()
            + "::Append'2(...): Expanding memory due to lack of space"
            + "\r\nm_Index=" + m_Index.ToString()
            + "\r\ncount=" + count.ToString()
            + "\r\nm_Memory.Length=" + m_Memory.Length.ToString()
            );

          byte[] memoryOld = m_Memory;
          m_Memory = new byte[memoryOld.Length + (count/m_InitialSize + 1)*m_InitialSize];
          Log.Msg(Log.Severity.Warning
            , GetType().ToString()
            + "::Append'2(...): New size"
            + "\r\nm_InitialSize=" + m_InitialSize.ToString()
            + "\r\ncount=" + count.ToString()
            + "\r\nmemoryOld.Length=" + memoryOld.Length.ToString()
            + "\r\nm_Memory.Length=" + m_Memory.Length.ToString()
            );
          
          Copy(memoryOld, 0, m_Memory, 0, memoryOld.Length);
        }

        for(int index=0; index<count; index++)
          m_Memory[m_Index++] = bytes[index];
      }

    }

    /// <summary>
    /// Returns a fresh copy from index, clipped to the stored data. With 10 bytes held, Get(7, 5)
    /// yields 3 bytes, and a start at or past the end yields an empty array.
    /// </summary>
    public byte[] Get(int index, int count)
    {
      int len = Math.Max(0, Math.Min(m_Index - index, count));
      byte[] bytes = new byte[len];

      for(int i=0; i<len; i++)
        bytes[i] = m_Memory[index + i];

      return bytes;
    }

    /// <summary>
    /// A single byte grows the array by exactly one initial-size block.
    /// </summary>
    public void Append(byte value)
    {
      lock(m_Lock)
      {
        if(m_Index + 1 > m_Memory.Length)
        {
          byte[] memoryOld = m_Memory;
          m_Memory = new byte[m_Memory.Length + m_InitialSize];
          Copy(memoryOld, 0, m_Memory, 0, memoryOld.Length);
        }

        m_Memory[m_Index++] = value;
      }
    }

    public void Trunc(int index)
    {
      m_Index = index;
    }


    /// <summary>
    /// Finds the first occurrence of signature and shifts everything from it down to offset 0,
    /// dropping the bytes in front of it. With 2 bytes of noise before the signature, the data
    /// moves left by 2 and Length drops by 2. With no match, or with the signature already at 0,
    /// nothing changes.
    /// </summary>
    public void TruncBeforeSignature(byte[] signature)
    {
      lock(m_Lock)
      {
        for(int counter=0; counter<m_Index - signature.Length + 1; counter++)
        {
          int start=0;
          for(; start<signature.Length; start++)
          {
            if(m_Memory[counter + start] != signature[start])
              break;
          }

          if(start == signature.Length)
          {
            if(counter > 0)
            {
              for(start=counter; start<m_Index; start++)
                m_Memory[start-counter] = m_Memory[start];

              m_Index -= counter;
            }

            return;
          }
        }
      }
    }

    public int Length
    {
      get
      {
        return m_Index;
      }
    }

    /// <summary>
    /// Both ranges are checked before anything is copied. A range that is too short, like any other
    /// exception here, is logged and leaves the destination untouched instead of reaching the
    /// caller.
    /// </summary>
    private static void Copy(byte[] source, int indexSource,
      byte[] destination, int indexDestination, int count)
    {
      try
      {
        int lengthSource = source.Length;
        int lengthDestination = destination.Length;
        if (((lengthSource - indexSource) < count)
          || ((lengthDestination - indexDestination) < count))
        {
          throw new ArgumentException();
        }
        for (int i = 0; i < count; i++)
        {
          destination[indexDestination + i] = source[indexSource + i];
        }
      }
      catch (Exception exc)
      {
        Log.Exception(exc);
      }
    }

    public byte[] Buffer
    {
      get
      {
        byte[] buffer;
        
        lock(m_Lock)
        {
          buffer = new byte[m_Index];
          Copy(m_Memory, 0, buffer, 0, m_Index);
        }

        return buffer;
      }
    }

    /// <summary>
    /// Returns the offset of the first match, or -1 when the signature is absent or longer than the
    /// stored data.
    /// </summary>
    public int IndexOf(byte[] signature)
    {
      lock(m_Lock)
      {
        for(int counter=0; counter<m_Index - signature.Length + 1; counter++)
        {
          int start=0;
          for(; start<signature.Length; start++)
          {
            if(m_Memory[counter + start] != signature[start])
              break;
          }

          if(start == signature.Length)
            return counter;
        }
      }

      return -1;
    }

    public byte this[int index]
    {
      get
      {
        lock(m_Lock)
        {
          if(index < m_Index)
            return m_Memory[index];
        }

        throw new RankException();
      }
    }

    public void Empty()
    {
      m_Index = 0;
    }

    /// <summary>
    /// A count that reaches past the end is clipped. With 10 bytes held, Remove(8, 5) removes only
    /// bytes 8 and 9.
    /// </summary>
    public void Remove(int index, int count)
    {
      lock(m_Lock)
      {
        if(index + count > m_Index)
          count = m_Index - index;

        for(int i=index; i<m_Index - count; i++)
          m_Memory[i] = m_Memory[i+count];

        m_Index -= count;
      }
    }

    public override string ToString()
    {
      string text;

      lock(m_Lock)
      {
        // Code page 1252 maps each stored byte to one character.
        text = System.Text.Encoding.GetEncoding(1252).GetString(m_Memory, 0, m_Index);
      }

      return text;
    }

    #region Members
    private readonly int m_InitialSize;
    private volatile byte[] m_Memory;
    // Growing replaces m_Memory, so the lock is held on an object that stays.
    private readonly object m_Lock = new object();
    private volatile int m_Index;
    #endregion
  }
}
