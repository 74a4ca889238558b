/*
 * Gives derived classes a native library handle. The constructor takes the handle from
 * coredll.dll's LoadLibrary, and Dispose or the finalizer releases it through FreeLibrary.
 */
using System;
using System.Runtime.InteropServices;

namespace DRAVEVIO.Robotics.Paint.Interop
{
  public abstract class DynamicDLL : IDisposable
  {
    [DllImport("coredll.dll", EntryPoint="LoadLibrary")]
    private static extern IntPtr LoadLibrary(string fileName);
    [DllImport("coredll.dll", EntryPoint="FreeLibrary")]
    private static extern bool FreeLibrary(IntPtr lib);

    protected IntPtr m_Library = IntPtr.Zero;

    // **************************************************
    protected DynamicDLL(string fileName)
    {
      m_Library = LoadLibrary(fileName);
    }

    // **************************************************
    ~DynamicDLL()
    {
      Dispose();
    }

    // **************************************************
    public void Dispose()
    {
      // The handle is cleared after FreeLibrary, so repeated calls, including the finalizer's, do
      // nothing. A library that failed to load leaves the handle at zero and is skipped.
      if(m_Library == IntPtr.Zero)
        return;

      FreeLibrary(m_Library);
      m_Library = IntPtr.Zero;
    }

    // **************************************************
    protected IntPtr Library
    {
      get
      {
        return m_Library;
      }
    }
  }
}
