/*
 * Reads a PAK archive whose header is a run of entries, each a 4-byte little-endian start offset
 * followed by a zero-terminated name, ended by an offset of zero. The constructor parses that
 * header once into a list of nodes, deriving each entry's size from the next entry's offset and
 * the last one's from the file length. Lookup methods search that list by exact, case-sensitive
 * name, with the first match winning, and each extraction reopens the archive by its stored path.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace libPAKfile
{
    public class nodeInfo
    {
        /// <summary>
        /// Byte offset of the entry's data from the start of the archive.
        /// </summary>
        public int StartPos;
        /// <summary>
        /// Not stored in the archive; Load derives it from neighbouring offsets.
        /// </summary>
        public int Size;
        public string ID;
    }

    public class PAKfile
    {
        List<nodeInfo> files;
        string PAKfileName = "";
        public PAKfile(string filename)
        {
            Load(filename);
            PAKfileName = filename;
        }
        public string ArchiveFilename
        {
            get
            {
                return PAKfileName;
            }
        }

        public string ArchiveFileTitle
        {
            get
            {
                // Text after the last platform separator, so "data/a.pak" gives "a.pak" on Unix;
                // with no separator, LastIndexOf returns -1 and the whole path is returned.
                return PAKfileName.Substring(PAKfileName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            }
        }

        void Load(string filename)
        {
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException("PAK file not found.", filename);
            }


            #region Variables init
            byte Char;
            byte[] temp = new byte[4];
            string NameBuffer = "";
            bool ReadIsOn = true;
            int index = 0;
            nodeInfo node = new nodeInfo();
            #endregion

            // Built locally and assigned to the field only after the header is fully read.
            List<nodeInfo> files = new List<nodeInfo>();

            #region Read Header
            Console.WriteLine("Loading PAK file '" + filename + "'...");
            // The using declaration closes the reader even when a truncated header throws.
            using BinaryReader br = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read));
            while (ReadIsOn)
            {
                // ReadByte throws EndOfStreamException if the header ends before a zero offset.
                temp[0] = br.ReadByte();
                temp[1] = br.ReadByte();
                temp[2] = br.ReadByte();
                temp[3] = br.ReadByte();
                // Reverse bytes if the architecture uses big-endian
                if (!BitConverter.IsLittleEndian)
                    Array.Reverse(temp);
                node.StartPos = BitConverter.ToInt32(temp, 0);
                // If start position is zero, we have reached the end of the header
                if (node.StartPos == 0)
                {
                    ReadIsOn = false;
                    break;
                }
                NameBuffer = "";
                Char = br.ReadByte();
                while (Char != 0)
                {
                    // Each byte becomes the char with the same code, so names are read one byte
                    // per character.
                    NameBuffer += Convert.ToChar(Char).ToString();
                    Char = br.ReadByte();
                }
                // Lookups compare against this trimmed name, not the raw bytes.
                node.ID = NameBuffer.Trim();
                // Example: entries at 100 and then 250 give the first a size of 150 once the
                // second is added.
                files.Add(node);
                //Set last file node's size as ( Start of this file - start of last file)
                if (index > 0)
                    files[index - 1].Size = files[index].StartPos - files[index - 1].StartPos;
                index++;
                // A fresh node is needed because the list holds a reference to the one just added.
                node = new nodeInfo();

                // The index was already incremented, so index-1 is the entry just added.
                Console.WriteLine(NameBuffer + " @ " + files[index-1].StartPos);
            }
            files.TrimExcess();
            //Update last node with the filesize; an archive with no entries has none.
            if (index > 0)
                files[index-1].Size = (int)br.BaseStream.Length - files[index-1].StartPos;
            br.Close();
            //Set return list to built list
            this.files = files;
            Console.WriteLine("Found " + index + " files.");
            #endregion

        }

        public string[] GetFileList()
        {
            string[] ret = new string[files.Count];
            int index = 0;
            foreach (nodeInfo node in files)
            {
                ret[index] = node.ID;
                index++;
            }
            return ret;
        }

        /// <summary>
        /// Returns 0 for a missing name, which looks the same as a zero-size entry.
        /// </summary>
        public int GetFileSize(string filename)
        {
            int ret = 0;
            foreach (nodeInfo node in files)
            {
                if (node.ID == filename)
                {
                    ret = node.Size;
                    break;
                }
            }
            return ret;
        }

        public byte[] ExtractFile(string filename)
        {
            byte[] ret = new byte[0];
            bool found = false;
            foreach (nodeInfo node in files)
            {
                if (node.ID == filename)
                {
                    BinaryReader br = new BinaryReader(new FileStream(PAKfileName, FileMode.Open, FileAccess.Read));
                    long length = br.BaseStream.Length;
                    // StartPos equal to the length passes and yields an empty array.
                    if (node.StartPos < 0 || node.Size < 0 || node.StartPos > length)
                    {
                        br.Close();
                        throw new InvalidDataException("Entry offset or size is out of range.");
                    }
                    br.BaseStream.Seek(node.StartPos, SeekOrigin.Begin);
                    // Clamps the read to the end of the file; StartPos 900, Size 200, length 1000
                    // reads 100 bytes.
                    ret = br.ReadBytes((int)Math.Min(node.Size, length - node.StartPos));
                    br.Close(); found = true; break;
                }
            }
            if (!found)
                throw new FileNotFoundException("Entry not found.", filename);

            return ret;
        }

        /// <summary>
        /// Overwrites any existing destination; it either returns true or lets an exception from
        /// extraction or writing propagate.
        /// </summary>
        public bool ExtractFile(string filename, string destFilename)
        {
            byte[] buffer = ExtractFile(filename);
            BinaryWriter bw = new BinaryWriter(new FileStream(destFilename, FileMode.Create));
            bw.Write(buffer);
            bw.Close();
            return true;
        }

        public bool FileExists(string filename)
        {
            bool ret = false;
            foreach (nodeInfo node in files)
            {
                if (node.ID == filename)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }
    }
}
