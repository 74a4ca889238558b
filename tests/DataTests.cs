/*
 * Checks that DataManager creates objects by full type name, either from loaded assemblies or from
 * a given file. It keeps one object per name, answers null when it cannot create one and disposes
 * what it holds; CachedThing records its disposal so that last step can be checked.
 */
using System;
using Xunit;
using DRAVEVIO.Robotics.Paint.Data;

namespace DRAVEVIO.Robotics.Paint.Tests
{
    public class CachedThing : IDisposable
    {
        public bool Disposed;

        public void Dispose()
        {
            Disposed = true;
        }
    }

    public class OtherThing
    {
    }

    public class DataTests
    {
        const string CachedName = "DRAVEVIO.Robotics.Paint.Tests.CachedThing";
        const string OtherName = "DRAVEVIO.Robotics.Paint.Tests.OtherThing";

        [Fact]
        public void DataManagerCachesOneObjectPerTypeName()
        {
            DataManager manager = new DataManager();
            CachedThing cached = manager.GetObject<CachedThing>(CachedName);
            Assert.NotNull(cached);
            Assert.Same(cached, manager.GetObject(CachedName));

            // The test assembly's own file is passed as the path that Assembly.LoadFrom loads.
            string file = typeof(OtherThing).Assembly.Location;
            OtherThing other = manager.GetObject<OtherThing>(OtherName, file);
            Assert.NotNull(other);
            // Lookup is by name alone, so the assembly given does not matter once cached.
            Assert.Same(cached, manager.GetObject(CachedName, "no-such-file.dll"));

            manager.Dispose();
            // Disposing the manager disposes the cached CachedThing.
            Assert.True(cached.Disposed);
        }

        [Fact]
        public void DataManagerAnswersNullForWhatItCannotCreate()
        {
            DataManager manager = new DataManager();
            Assert.Null(manager.GetObject("No.Such.Type"));
            Assert.Null(manager.GetObject(OtherName, typeof(DataManager).Assembly.Location));
            // Assembly.LoadFrom throws for a missing file, yet GetObject is expected to return
            // null.
            Assert.Null(manager.GetObject(OtherName, "no-such-file.dll"));
            // The failed lookups above leave nothing behind that blocks creating the type by name
            // alone.
            Assert.NotNull(manager.GetObject(OtherName));
        }
    }
}
