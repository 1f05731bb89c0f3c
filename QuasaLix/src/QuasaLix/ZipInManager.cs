/*
 * Indexes the entries of a zip archive, given as a byte array or a file, and hands out their bytes
 * on request. Each constructor opens one stream and reads it two ways: a ZipInputStream walks the
 * entries in order to build ContainingFiles, and a ZipFile over the same stream gives random
 * access to each entry's data. Both share that stream for the object's lifetime, so GetFileList,
 * GetFileContent and Extract all need it to stay open.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;
using System.Linq;

namespace QuasaLix
{
    public class ZipInManager
    {
        ICSharpCode.SharpZipLib.Zip.ZipInputStream zipinStream;
        ICSharpCode.SharpZipLib.Zip.ZipFile _zipfile;

        public ZipInManager(byte[] data, string ContentOnlyForFileExtenstions = null)
        {
            var memStream = new System.IO.MemoryStream(data);
            zipinStream = new ZipInputStream(memStream);
            _zipfile = new ZipFile(memStream);
            // The ZipFile constructor reads the central directory and moves the position;
            // rewinding lets the ZipInputStream start at the first entry.
            memStream.Seek(0, SeekOrigin.Begin); // damit auch das ZIP im Stream stimmt!
            _zipfile.IsStreamOwner = false; // muß IMMER false sein, sonst wird der Stream aufgelöst -> important! SharpZipLib 0.86 Bug
            zipinStream.IsStreamOwner = false;
            GetFileList(ContentOnlyForFileExtenstions);
        }

        public ZipInManager(string filename, string ContentOnlyForFileExtenstions=null)
        {
            // The file is opened read-only and shared for reading, and this class never closes it.
            System.IO.FileStream fileStreamIn = new FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            zipinStream = new ZipInputStream(fileStreamIn);
            _zipfile = new ZipFile(fileStreamIn);
            fileStreamIn.Seek(0, SeekOrigin.Begin); // damit auch das ZIP im Stream stimmt!
            _zipfile.IsStreamOwner = false; // muß IMMER false sein, sonst wird der Stream aufgelöst -> important! SharpZipLib 0.86 Bug
            zipinStream.IsStreamOwner = false;
            GetFileList(ContentOnlyForFileExtenstions);
        }

        public List<ZipFileInfo> ContainingFiles { get; set; }

        /// <summary>
        /// The filter is matched with EndsWith against the file name. Null preloads every entry,
        /// and any other value preloads only names ending with it; the other entries keep Content
        /// null and are read later through GetFileContent.
        /// </summary>
        private void GetFileList(string ContentOnlyForFileExtenstions = null)
        {
            var lFiles = new List<ZipFileInfo>();

            ZipEntry entry = null;
            while ((entry = zipinStream.GetNextEntry()) != null)
            {
                var zipFI = new ZipFileInfo();

                // Example: "img/icons/a.png" gives FileName "a.png" and Folder "img\icons"; a
                // top-level file gets Folder "", and a directory entry "img/" gives FileName ""
                // and Folder "img".
                var parts = entry.Name.Split(new char[] { '/' });
                zipFI.FileName = parts.Last();
                zipFI.Folder = String.Join("\\", parts.Take(parts.Length - 1).ToArray());
                zipFI.Fullname = entry.Name;
                zipFI.FullnameLowercase = entry.Name.ToLower();
                zipFI.Entry = entry;

                lFiles.Add(zipFI);
            }
            foreach (var f in lFiles)
            {
                if (f.Content == null)
                {
                    if (ContentOnlyForFileExtenstions == null || f.FileName.EndsWith(ContentOnlyForFileExtenstions))
                    {
                        var stream = this._zipfile.GetInputStream(f.Entry);

                        using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                        {
                            byte[] buff = new byte[4096];
                            ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(stream, ms, buff);
                            f.Content = ms.ToArray();
                        }
                    }
                }
            }
            this.ContainingFiles = lFiles;
        }

        /// <summary>
        /// Compares against the backslash-joined Folder exactly and case-sensitively, so pass
        /// "img\icons" rather than "img/icons"; an empty string returns the top-level entries.
        /// </summary>
        public List<ZipFileInfo> GetFilesFromFolder(string folder)
        {
            return this.ContainingFiles.Where(n => n.Folder == folder).ToList();
        }

        /// <summary>
        /// Appends the entry's uncompressed bytes to msTemp at its current position and leaves the
        /// position at the end, so a caller must seek back before reading.
        /// </summary>
        internal void Extract(ZipEntry zipEntry, System.IO.MemoryStream msTemp)
        {

            byte[] data = new byte[4096];

            Stream inStream = this._zipfile.GetInputStream(zipEntry);
            ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(inStream, msTemp, data);
        }
        /// <summary>
        /// Decompresses the entry from the archive on every call and ignores any preloaded Content.
        /// </summary>
        public byte[] GetFileContent(ZipFileInfo zif)
        {
            Stream inStream = _zipfile.GetInputStream(zif.Entry);

            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                byte[] buff = new byte[4096];
                ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(inStream, ms, buff);
                return  ms.ToArray();
            }
        }
    }

    /// <summary>
    /// One index record per zip entry; Content is filled only for entries that GetFileList
    /// preloaded.
    /// </summary>
    public class ZipFileInfo
    {
        public string Fullname { get; set; }
        public string FullnameLowercase { get; set; }
        public string Folder { get; set; }
        public string FileName { get; set; }
        public ZipEntry Entry { get; set; }
        public byte[] Content { get; set; }

    }
}
