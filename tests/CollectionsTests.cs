/*
 * Exercises ArrayList events and MemoryBuilder: growth from a one-byte start, indexed and ranged
 * reads, search, truncation and removal, appends from two threads, and the warning it logs when it
 * grows. Parallel runs are switched off for the whole assembly, so the tests that swap the
 * process-wide Console.Error do not capture or lose output from tests running alongside.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;
using DRAVEVIO.Robotics.Paint.Collections;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVEVIO.Robotics.Paint.Tests
{
    public class CollectionsTests
    {
        static byte[] Bytes(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        [Fact]
        public void ArrayListRaisesAnEventAfterEachChange()
        {
            ArrayList<string> list = new ArrayList<string>();
            List<string> seen = new List<string>();
            list.OnAdded += value => seen.Add("added " + value);
            list.OnModified += (index, valueNew, valueOld) => seen.Add("modified " + index + " " + valueNew + " " + valueOld);
            list.OnCleared += () => seen.Add("cleared");

            list.Add("a");
            list[0] = "b";
            // Writing past the end throws, raises no OnModified and leaves the element as it was.
            Assert.Throws<ArgumentOutOfRangeException>(() => list[1] = "c");
            Assert.Equal("b", list[0]);
            list.Clear();

            // OnModified gets the index, then the new value, then the old one.
            Assert.Equal(new[] { "added a", "modified 0 b a", "cleared" }, seen);
            Assert.Equal(0, list.Count);
        }

        [Fact]
        public void MemoryBuilderGrowsAndKeepsOnlyTheValidBytes()
        {
            // An initial size of 1 makes each Append overload grow the buffer.
            MemoryBuilder memory = new MemoryBuilder(1);
            memory.Append(Bytes("ab"));
            memory.Append(Bytes("cdXX"), 2);
            memory.Append((byte)'e');
            memory.Append((byte)'f');
            memory.Append((byte)0x80);

            // Seven bytes: a, b, the two of "cdXX" that the count admits, e, f and 0x80, which
            // ToString is expected to render as U+20AC.
            Assert.Equal("abcdef\u20ac", memory.ToString());
            Assert.Equal(7, memory.Length);
            Assert.Equal((byte)'c', memory[2]);
            // Reading at Length throws RankException, not IndexOutOfRangeException.
            Assert.Throws<RankException>(() => memory[7]);
            Assert.Equal(Bytes("cd"), memory.Get(2, 2));
            Assert.Equal(Bytes("f"), memory.Get(5, 1));
            // A range starting at Length yields an empty array instead of throwing.
            Assert.Empty(memory.Get(7, 3));
            Assert.Equal(3, memory.IndexOf(Bytes("de")));
            Assert.Equal(-1, memory.IndexOf(Bytes("ba")));

            // Everything before the first "cd" is dropped and the signature itself is kept, so
            // "abcdef…" becomes "cdef…".
            memory.TruncBeforeSignature(Bytes("cd"));
            Assert.Equal("cdef\u20ac", memory.ToString());
            memory.Remove(1, 2);
            // Remove(1, 2) cuts "de" out of "cdef…", and Buffer holds only the three bytes that
            // remain.
            Assert.Equal(new byte[] { (byte)'c', (byte)'f', 0x80 }, memory.Buffer);
            // A count running past the end removes up to the end without throwing.
            memory.Remove(2, 5);
            Assert.Equal("cf", memory.ToString());
            memory.Trunc(1);
            Assert.Equal("c", memory.ToString());
            memory.Empty();
            Assert.Equal(0, memory.Length);
            Assert.Throws<RankException>(() => memory[0]);
        }

        [Fact]
        public void TruncBeforeSignatureSearchesOnlyTheValidBytes()
        {
            MemoryBuilder stale = new MemoryBuilder(16);
            stale.Append(Bytes("abcdSIG"));
            stale.Remove(0, 7);
            stale.Append(Bytes("xy"));
            // After all seven bytes are removed and "xy" is appended, the search has to cover only
            // those two bytes; finding no "SIG" there leaves the content unchanged.
            stale.TruncBeforeSignature(Bytes("SIG"));
            Assert.Equal("xy", stale.ToString());

            MemoryBuilder full = new MemoryBuilder(8);
            full.Append(Bytes("12345SIG"));
            // A signature ending on the last byte of a buffer filled to its exact size is still
            // found.
            full.TruncBeforeSignature(Bytes("SIG"));
            Assert.Equal("SIG", full.ToString());
        }

        [Fact]
        public void MemoryBuilderKeepsEveryByteAppendedFromTwoThreads()
        {
            // An initial size of 1 replaces the array on every Append.
            MemoryBuilder shared = new MemoryBuilder(1);
            System.Threading.ThreadStart fill = () => { for (int i = 0; i < 5000; i++) shared.Append((byte)1); };
            System.Threading.Thread first = new System.Threading.Thread(fill), second = new System.Threading.Thread(fill);
            first.Start();
            second.Start();
            Assert.True(first.Join(30000) && second.Join(30000));
            // Two threads append 5000 bytes each, so a lost append would show as a shorter length
            // and a lost write as a zero byte.
            Assert.Equal(10000, shared.Length);
            Assert.DoesNotContain((byte)0, shared.Buffer);
        }

        [Fact]
        public void GrowingIsLoggedOnStandardError()
        {
            StringWriter captured = new StringWriter();
            TextWriter error = Console.Error;
            Console.SetError(captured);
            try
            {
                new MemoryBuilder(1).Append(Bytes("ab"));
            }
            finally
            {
                Console.SetError(error);
            }

            // Log.Msg writes the time first, then the severity and a colon, so the expected text
            // starts at the severity.
            Assert.Contains("Warning: DRAVEVIO.Robotics.Paint.Collections.MemoryBuilder::Append(...): Expanding memory", captured.ToString());
        }
    }
}
