/*
 * Checks that DynamicDLL loads a native library by file name and releases it on Dispose, reading
 * the protected Library handle through Module.
 */
using System;
using Xunit;
using DRAVEVIO.Robotics.Paint.Interop;

namespace DRAVEVIO.Robotics.Paint.Tests
{
    public class InteropTests
    {
        class Module : DynamicDLL
        {
            public Module(string fileName) : base(fileName)
            {
            }

            public IntPtr Handle
            {
                get { return Library; }
            }
        }

        [Fact]
        public void DynamicDLLHoldsTheModuleUntilDisposed()
        {
            Module module = new Module("libm.so.6");
            Assert.NotEqual(IntPtr.Zero, module.Handle);
            module.Dispose();
            Assert.Equal(IntPtr.Zero, module.Handle);
            // A second Dispose on a released handle must not throw.
            module.Dispose();

            // A library that fails to load leaves a zero handle instead of throwing.
            Assert.Equal(IntPtr.Zero, new Module("no-such-library.so").Handle);
        }
    }
}
