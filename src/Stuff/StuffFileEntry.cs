/*
 * Reads the header tables of archive files and turns each header record into an entry that locates
 * one embedded file by archive path, byte offset and length. Each archive starts with a
 * little-endian 32-bit entry count followed by that many records. LoadAll resets a shared running
 * offset for each archive and lets GetAll and Create read the records in order. It then shifts
 * every offset by the position where the header ends, so offsets count from the start of the
 * archive. The entries from all archives come back together, sorted by full name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Stuff
{
    public class StuffFileEntry
    {
        public static string stuffPath;

        public string Path;
        public string Name;
        public int Length;
        public int Offset;
        public string FullName;
        public string Extension; // File extension, example .bundle
        public string StuffFullName; // path to .stuff file

        private string stuffName;

        public string StuffName
        {
            // Computed on first use and cached; an empty result is recomputed on each access.
            get
            {
                if (string.IsNullOrEmpty(stuffName))
                {
                    stuffName = System.IO.Path.GetFileName(StuffFullName);
                }
                return stuffName;
            }
        }
        private string extensionDotless;

        public string ExtensionDotless
        {
            get
            {
                // TrimStart removes every leading dot, so ".bundle" gives "bundle".
                if (string.IsNullOrEmpty(extensionDotless))
                {
                    extensionDotless = Extension.TrimStart('.');
                }
                return extensionDotless;
            }
        }

        public override string ToString()
        {
            return FullName;
        }

        public Stream GetStream()
        {
            return new StuffFileEntryStream(this);
        }

        /// <summary>
        /// Makes a single Read call for Length bytes into a new array, then disposes the stream.
        /// </summary>
        public byte[] GetBytes()
        {
            var ret = new byte[Length];
            using (var stream = GetStream())
            {
                stream.Read(ret, 0, Length);
            }
            return ret;
        }

        public static StuffFileEntry Create(Stream stream, int offset, string StuffFullName)
        {
            var ret = new StuffFileEntry();
            ret.StuffFullName = StuffFullName;

            stream.Read(intBuffer, 0, 4);
            // Little-endian 32-bit value; a top byte of 128 or more wraps the int negative, which
            // is rejected below.
            ret.Length = intBuffer[0] + intBuffer[1] * 256 + intBuffer[2] * 65536 + intBuffer[3] * 16777216;
            if (ret.Length < 0)
            {
                throw new InvalidDataException("Invalid entry length in " + StuffFullName);
            }
            ret.Offset = offset;

            stream.Read(intBuffer, 0, 4);
            // The stored name length leaves out one trailing byte, which is read but not decoded:
            // a stored 5 reads 6 bytes and keeps the first 5. The total must fit the 2048-byte
            // buffer.
            int length = intBuffer[0] + intBuffer[1] * 256 + intBuffer[2] * 65536 + intBuffer[3] * 16777216 + 1;
            if (length < 1 || length > stringBuffer.Length)
            {
                throw new InvalidDataException("Invalid entry name length in " + StuffFullName);
            }

            if (stream.Read(stringBuffer, 0, length) != length)
            {
                throw new EndOfStreamException("Unexpected end of " + StuffFullName);
            }
            // Names are decoded as ASCII and lowercased.
            string name = Encoding.ASCII.GetString(stringBuffer, 0, length - 1).ToLower();
            ret.Path = System.IO.Path.GetDirectoryName(name);
            ret.Name = System.IO.Path.GetFileName(name);
            ret.Extension = System.IO.Path.GetExtension(name);
            // Names without a directory are filed under "()", so "a.bundle" gets FullName
            // "()\a.bundle".
            if (ret.Path == String.Empty)
            {
                ret.FullName = @"()\" + name;
                ret.Path = "()";
            }
            else
            {
                ret.FullName = name;
            }

            return ret;
        }
        /// <summary>
        /// Scratch buffers shared by every call to Create and LoadAll.
        /// </summary>
        static byte[] intBuffer = new byte[4];
        static byte[] stringBuffer = new byte[2048];

        public static List<StuffFileEntry> LoadAll(List<FileInfo> stuffFiles)
        {
            var ret = new List<StuffFileEntry>();
            int filecount = 0;
            stuffFiles.ForEach(stuffFile =>
            {
                using (FileStream fs = stuffFile.OpenRead())
                {
                    fs.Read(intBuffer, 0, 4);
                    filecount = intBuffer[0] + intBuffer[1] * 256 + intBuffer[2] * 65536 + intBuffer[3] * 16777216;
                    offset = 0;
                    // ToList forces the lazy GetAll to read all records first, so Position
                    // afterwards is the end of the header, which is then added to each relative
                    // offset.
                    var tmp = GetAll(filecount, fs, stuffFile.FullName).ToList();
                    var pos = fs.Position;
                    ret.AddRange(tmp.Select(x => { x.Offset += (int)pos; return x; }));
                    // Raised once per archive, with a null sender and null arguments.
                    if (Loading != null) Loading(null, null);
                }
            });
            // string.CompareTo compares by the current culture.
            ret.Sort((s1, s2) =>
            {
                return s1.FullName.CompareTo(s2.FullName);
            });
            return ret;
        }

        public static event EventHandler Loading;

        /// <summary>
        /// Running data offset of the next entry, measured from the end of the header; LoadAll
        /// resets it for each archive.
        /// </summary>
        static int offset = 0;
        /// <summary>
        /// Yields records lazily; each offset is the sum of the lengths before it, so lengths 10
        /// and 20 give offsets 0 and 10.
        /// </summary>
        static IEnumerable<StuffFileEntry> GetAll(int filecount, Stream fs, string stuffFile)
        {
            while (filecount-- != 0)
            {
                var e = Create(fs, offset, stuffFile);
                offset += e.Length;
                yield return e;
            }
        }
    }
}
