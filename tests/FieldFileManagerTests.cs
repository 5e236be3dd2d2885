/*
 * Builds a small field file in memory, has FieldFileManager insert a sequence into it, and checks
 * every offset the insertion must move. The result grows by the sequence length plus one 4-byte
 * table entry. Pointers to later sections and the first section's length move by that full amount.
 * Offsets inside the script header move only by the 4 bytes of the new entry, and the sequence
 * lands at the old start of the second section.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Solvovio.Tests
{
    public class FieldFileManagerTests
    {
        const int SecondSection = 200, TableStart = 86, EntityOffsetsStart = 90;

        // Nine sections: the first at 42 holds the script header at 46 with one entity, its name
        // from 78, one sequence offset at 86 and 32 script offsets from 90; eight 8-byte sections
        // follow from 200.
        static byte[] FieldFile()
        {
            byte[] file = new byte[SecondSection + 8 * 8];
            // A non-zero, position-dependent filler makes any byte copied to the wrong place show
            // up in the checks on unchanged ranges.
            for (int i = 0; i < file.Length; i++) file[i] = (byte)(i * 7);
            Array.Clear(file, 0, 2);
            Put(file, 2, 9, 4);
            Put(file, 6, 42, 4);
            for (int s = 0; s < 8; s++) Put(file, 10 + 4 * s, (uint)(SecondSection + 8 * s), 4);
            Put(file, 42, SecondSection - 46, 4);
            file[48] = 1;
            Put(file, 50, 130, 2);
            Put(file, 52, 1, 2);
            Put(file, TableStart, 120, 4);
            for (int i = 0; i < 32; i++) Put(file, EntityOffsetsStart + 2 * i, (uint)(108 + i), 2);
            return file;
        }

        /// <summary>
        /// BitConverter uses host byte order, so the leading count bytes are the low-order ones
        /// only on a little-endian machine; Get reads them back the same way.
        /// </summary>
        static void Put(byte[] file, int index, uint value, int count)
        {
            Array.Copy(BitConverter.GetBytes(value), 0, file, index, count);
        }

        static uint Get(byte[] file, int index, int count)
        {
            return count == 2 ? BitConverter.ToUInt16(file, index) : BitConverter.ToUInt32(file, index);
        }

        [Fact]
        public void InsertAKAOInFieldFileShiftsOffsetsAndPlacesTheSequence()
        {
            byte[] old = FieldFile();
            byte[] sequence = Enumerable.Range(1, 30).Select(i => (byte)(0xA0 + i)).ToArray();
            string path = Path.GetTempFileName();
            byte[] result;
            try
            {
                File.WriteAllBytes(path, old);
                result = new FieldFileManager(path).InsertAKAOInFieldFile(sequence);
            }
            finally { File.Delete(path); }

            // With 30 sequence bytes the shift is 34. For example, the second section pointer 200
            // becomes 234, and the section length at 42 grows from 154 to 188.
            uint shift = (uint)sequence.Length + 4;
            Assert.Equal(old.Length + shift, result.Length);
            Assert.Equal(old.Take(10), result.Take(10));
            for (int i = 10; i < 46; i += 4) Assert.Equal(Get(old, i, 4) + shift, Get(result, i, 4));
            Assert.Equal(old.Skip(46).Take(4), result.Skip(46).Take(4));
            Assert.Equal(130u + 4, Get(result, 50, 2));
            Assert.Equal(2u, Get(result, 52, 2));
            Assert.Equal(old.Skip(54).Take(TableStart - 54), result.Skip(54).Take(TableStart - 54));
            Assert.Equal(120u + 4, Get(result, TableStart, 4));
            // The new table entry follows the old one and points, relative to the header at 46, to
            // where the sequence now starts at 204: 200 - 46 + 4 = 158.
            Assert.Equal((uint)(SecondSection - 46 + 4), Get(result, TableStart + 4, 4));
            for (int i = 0; i < 32; i++) Assert.Equal((uint)(108 + i + 4), Get(result, EntityOffsetsStart + 4 + 2 * i, 2));
            int scriptEnd = EntityOffsetsStart + 64;
            Assert.Equal(old.Skip(scriptEnd).Take(SecondSection - scriptEnd),
                result.Skip(scriptEnd + 4).Take(SecondSection - scriptEnd));
            Assert.Equal(sequence, result.Skip(SecondSection + 4).Take(sequence.Length));
            Assert.Equal(old.Skip(SecondSection), result.Skip((int)(SecondSection + shift)));
        }
    }
}
