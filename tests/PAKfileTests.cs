/*
 * xUnit tests for PAKfile that write small archives into a temporary directory, then check
 * listing, sizes, existence, extraction to memory and to file, name trimming and case, and error
 * cases. xUnit creates a new class instance for each test, so each test gets its own directory,
 * and Dispose deletes that directory with its contents. WritePak always writes test.pak in that
 * directory, so a second call in one test would overwrite the first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using libPAKfile;
using Xunit;

namespace libPAKfile.Tests
{
    public class PAKfileTests : IDisposable
    {
        /// <summary>
        /// The GUID in the name keeps each instance's directory apart from other tests and from
        /// leftovers of earlier runs.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "pak-" + Guid.NewGuid().ToString("N"));

        public PAKfileTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        // Writes the header (a 4-byte little-endian offset and a zero-terminated name per entry,
        // then a zero offset) and the data. Offsets are given relative to the end of the header.
        string WritePak(string[] names, int[] offsets, string data)
        {
            // The count starts at 4 for the closing zero offset, and each entry adds 4 offset
            // bytes, its name and a terminator. For A.TXT, B.BIN and C.DAT this gives 4 + 3 × 10 =
            // 34, so the data starts at byte 34.
            int headerLength = 4;
            foreach (string name in names)
            {
                headerLength += 4 + name.Length + 1;
            }
            List<byte> bytes = new List<byte>();
            for (int i = 0; i < names.Length; i++)
            {
                // The stored offset is absolute, the header length plus the relative offset, so
                // B.BIN in ThreeEntries is stored as 34 + 5 = 39.
                bytes.AddRange(BitConverter.GetBytes(headerLength + offsets[i]));
                bytes.AddRange(Encoding.ASCII.GetBytes(names[i] + "\0"));
            }
            bytes.AddRange(new byte[4]);
            bytes.AddRange(Encoding.ASCII.GetBytes(data));
            string path = Path.Combine(dir, "test.pak");
            File.WriteAllBytes(path, bytes.ToArray());
            return path;
        }

        PAKfile ThreeEntries()
        {
            // Offsets 0, 5 and 12 split "helloworlds!xyz" into "hello", "worlds!" and "xyz". The
            // expected sizes 5, 7 and 3 mean an entry runs up to the next offset, and the last
            // entry runs to the end of the file.
            return new PAKfile(WritePak(new[] { "A.TXT", "B.BIN", "C.DAT" }, new[] { 0, 5, 12 }, "helloworlds!xyz"));
        }

        [Fact]
        public void OpensAndNamesArchive()
        {
            PAKfile pak = ThreeEntries();
            Assert.Equal(Path.Combine(dir, "test.pak"), pak.ArchiveFilename);
            Assert.Equal("test.pak", pak.ArchiveFileTitle);
        }

        [Fact]
        public void ListsEntriesInHeaderOrder()
        {
            Assert.Equal(new[] { "A.TXT", "B.BIN", "C.DAT" }, ThreeEntries().GetFileList());
            Assert.Empty(new PAKfile(WritePak(new string[0], new int[0], "")).GetFileList());
        }

        [Fact]
        public void SizesEveryEntryAndZeroForMissing()
        {
            PAKfile pak = ThreeEntries();
            Assert.Equal(5, pak.GetFileSize("A.TXT"));
            Assert.Equal(7, pak.GetFileSize("B.BIN"));
            Assert.Equal(3, pak.GetFileSize("C.DAT"));
            Assert.Equal(0, pak.GetFileSize("D.TXT"));
        }

        [Fact]
        public void TellsWhetherEntryExists()
        {
            PAKfile pak = ThreeEntries();
            Assert.True(pak.FileExists("A.TXT"));
            Assert.True(pak.FileExists("B.BIN"));
            Assert.True(pak.FileExists("C.DAT"));
            Assert.False(pak.FileExists("D.TXT"));
        }

        [Fact]
        public void ExtractsEveryEntryToMemory()
        {
            PAKfile pak = ThreeEntries();
            // A read-only archive loads and extracts all the same (for a user who is not root).
            File.SetAttributes(pak.ArchiveFilename, FileAttributes.ReadOnly);
            pak = new PAKfile(pak.ArchiveFilename);
            Assert.Equal("hello", Encoding.ASCII.GetString(pak.ExtractFile("A.TXT")));
            Assert.Equal("worlds!", Encoding.ASCII.GetString(pak.ExtractFile("B.BIN")));
            Assert.Equal("xyz", Encoding.ASCII.GetString(pak.ExtractFile("C.DAT")));
        }

        [Fact]
        public void ExtractsEveryEntryToFile()
        {
            PAKfile pak = ThreeEntries();
            string dest = Path.Combine(dir, "out.bin");
            // Reusing one destination also shows that each later, shorter entry fully replaces the
            // earlier content instead of leaving a tail, as "xyz" after "worlds!" proves.
            Assert.True(pak.ExtractFile("A.TXT", dest));
            Assert.Equal("hello", File.ReadAllText(dest));
            Assert.True(pak.ExtractFile("B.BIN", dest));
            Assert.Equal("worlds!", File.ReadAllText(dest));
            Assert.True(pak.ExtractFile("C.DAT", dest));
            Assert.Equal("xyz", File.ReadAllText(dest));
        }

        [Fact]
        public void NamesAreTrimmedAndCaseSensitive()
        {
            PAKfile pak = new PAKfile(WritePak(new[] { " A.TXT " }, new[] { 0 }, "hello"));
            Assert.Equal(new[] { "A.TXT" }, pak.GetFileList());
            Assert.True(pak.FileExists("A.TXT"));
            Assert.False(pak.FileExists("a.txt"));
        }

        [Fact]
        public void MissingArchiveThrowsFileNotFound()
        {
            Assert.Throws<FileNotFoundException>(() => new PAKfile(Path.Combine(dir, "none.pak")));
        }

        [Fact]
        public void MissingEntryThrowsFileNotFoundAndWritesNothing()
        {
            PAKfile pak = ThreeEntries();
            string dest = Path.Combine(dir, "out.bin");
            Assert.Throws<FileNotFoundException>(() => pak.ExtractFile("D.TXT"));
            Assert.Throws<FileNotFoundException>(() => pak.ExtractFile("D.TXT", dest));
            // This shows that the missing entry is detected before the destination file is
            // created.
            Assert.False(File.Exists(dest));
        }

        [Fact]
        public void OffsetsPastTheEndThrowOrReadShort()
        {
            // A starts 3 bytes into "abcdef" and runs up to B, which lies past the end of the file.
            PAKfile pak = new PAKfile(WritePak(new[] { "A", "B" }, new[] { 3, 100 }, "abcdef"));
            // Both names are one character, so the header is 4 + 6 + 6 = 16 bytes. A sits at 19
            // and B at 116 in a 22-byte file, so A reads from 19 to the end of the file and gives
            // "def", even though its declared end is 116.
            Assert.Equal("def", Encoding.ASCII.GetString(pak.ExtractFile("A")));
            Assert.Throws<InvalidDataException>(() => pak.ExtractFile("B"));
        }
    }
}
