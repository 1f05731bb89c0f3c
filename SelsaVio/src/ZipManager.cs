using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelsaVio
{
    /// <summary>
    /// Writes a zip archive at compression level 5; Close must be called to write the central
    /// directory.
    /// </summary>
    public class ZipManager
    {
        private System.IO.Stream outStream;
        private ZipOutputStream zipoutStream;

        public ZipManager(string filename)
        {
            outStream = File.Create(filename);
            zipoutStream = new ZipOutputStream(outStream);
            zipoutStream.SetLevel(5); // 0-9, 9 being the highest level of compression
        }

        public ZipManager(System.IO.Stream ms)
        {
            outStream = ms;
            zipoutStream = new ZipOutputStream(outStream);
            zipoutStream.SetLevel(5); // 0-9, 9 being the highest level of compression
        }

        public void AddFile(string filename, string fullpath, bool bPreservePath = true)
        {
            // Lock keeps entries from interleaving when several threads add files.
            lock (zipoutStream)
            {
                // the path used in the archive
                string path;
                if (bPreservePath == true)
                {
                    // With bPreservePath the full folder becomes part of the entry name; CleanName
                    // strips the drive and turns backslashes into slashes.
                    path = fullpath + "\\" + filename;
                }
                else
                {
                    path = filename;
                }

                // create file info to get file size
                FileInfo fi = new FileInfo(fullpath + "\\" + filename);

                // new archive entry
                // filename path syntax example: "folder/dir/filename.ext"
                ZipEntry zipentry = new ZipEntry(ZipEntry.CleanName(path));
                // this is important! set the timestamp for correct backup
                zipentry.DateTime = fi.LastWriteTime;

                // set file size in archive
                // may help to find corrupt files
                zipentry.Size = fi.Length;

                // put entry in archive
                zipoutStream.PutNextEntry(zipentry);

                // buffer for the content
                byte[] buffer = new byte[128];

                // read file from fullpath and write buffer to archive
                using (FileStream fs = File.OpenRead(bPreservePath == true
                    ? path
                    : fullpath + "\\" + filename))
                {
                    // copy file to archive using streamutils buffer 
                    // can copy even large (1GB+) files
                    StreamUtils.Copy(fs, zipoutStream, buffer);
                }

                // flush stream
                zipoutStream.Flush();

                zipoutStream.CloseEntry();
            }
        }

        public void AddFileFromStream(string filename, string fullpath, MemoryStream ms)
        {
            lock (zipoutStream)
            {
                // new archive entry
                // filename path syntax example: "folder/dir/filename.ext"
                ZipEntry zipentry = new ZipEntry(ZipEntry.CleanName(fullpath + "\\" + filename));
                // this is important! set the timestamp for correct backup
                zipentry.DateTime = DateTime.Now;

                // set file size in archive
                // may help to find corrupt files
                zipentry.Size = ms.Length;

                // put entry in archive
                zipoutStream.PutNextEntry(zipentry);

                // buffer for the content
                byte[] buffer = new byte[128];

                // Copy file to archive using streamutils buffer 
                // can copy even large (1GB+) files
                StreamUtils.Copy(ms, zipoutStream, buffer);

                // flush stream
                zipoutStream.Flush();

                zipoutStream.CloseEntry();
            }
        }

        /// <summary>
        /// Finish writes the central directory; both streams are then closed, including a stream
        /// passed in by the caller.
        /// </summary>
        public void Close()
        {
            // finnish, close streams
            zipoutStream.Finish();

            if (zipoutStream != null)
            {
                zipoutStream.Close();
                zipoutStream.Dispose();
            }

            // close zip archive stream
            if (outStream != null)
            {
                outStream.Close();
                outStream.Dispose();
            }
        }
    }

    /// <summary>
    /// Reads a whole zip into memory: entry names come from a forward scan, and content is read
    /// through ZipFile random access.
    /// </summary>
    public class ZipInManager
    {
        private ZipInputStream zipinStream;
        private ZipFile _zipfile;

        public ZipInManager(byte[] data, string ContentOnlyForFileExtenstions = null)
        {
            MemoryStream ms = new MemoryStream(data);
            this.zipinStream = new ZipInputStream(ms);
            // ZipFile reads the central directory and moves the position, so the stream is rewound
            // before ZipInputStream scans it.
            this._zipfile = new ZipFile(ms);

            ms.Seek(0, SeekOrigin.Begin);
            // Neither reader may close the stream; the caller owns it.
            _zipfile.IsStreamOwner = false;
            zipinStream.IsStreamOwner = false;

            GetFileList(ContentOnlyForFileExtenstions);
        }

        public ZipInManager(System.IO.Stream stream, string ContentOnlyForFileExtenstions = null)
        {
            this.zipinStream = new ZipInputStream(stream);
            this._zipfile = new ZipFile(stream);

            stream.Seek(0, SeekOrigin.Begin);
            _zipfile.IsStreamOwner = false;
            zipinStream.IsStreamOwner = false;

            GetFileList(ContentOnlyForFileExtenstions);
        }

        private List<ZipFileInfo> ContainingFiles { get; set; }

        /// <summary>
        /// Content is only loaded for names ending with the given text; the others keep Content
        /// null. Null loads everything.
        /// </summary>
        private void GetFileList(string ContentOnlyForFileExtenstions = null)
        {
            //Alle anlegen
            List<ZipFileInfo> lst = new List<ZipFileInfo>();
            ZipEntry nextEntry = null;
            while ((nextEntry = zipinStream.GetNextEntry()) != null)
            {
                ZipFileInfo fi = new ZipFileInfo();
                string[] path = nextEntry.Name.Split('/');
                fi.FileName = path.Last();
                // Folders use backslashes and the root is "", e.g. "a/b/c.txt" gives folder "a\b"
                // and file "c.txt".
                fi.Folder = string.Join("\\", path.Take(path.Length - 1));
                fi.Entry = nextEntry;

                lst.Add(fi);
            }

            //Content holen
            foreach (ZipFileInfo fi in lst)
            {
                if (fi.Content == null)
                {
                    if (ContentOnlyForFileExtenstions == null
                        || fi.FileName.EndsWith(ContentOnlyForFileExtenstions))
                    {
                        var s = _zipfile.GetInputStream(fi.Entry);
                        using (MemoryStream msTemp = new MemoryStream())
                        {
                            byte[] buffer = new byte[4096];
                            StreamUtils.Copy(s, msTemp, buffer);

                            fi.Content = msTemp.ToArray();
                        }
                    }
                }
            }

            this.ContainingFiles = lst;
        }

        public List<ZipFileInfo> GetFilesFromFolder(string folder)
        {
            // Exact match only, so subfolders are not included.
            return ContainingFiles.Where(n => n.Folder == folder).ToList();
        }

        internal void Extract(ZipEntry zipEntry, MemoryStream msTemp)
        {
            var s = this._zipfile.GetInputStream(zipEntry);

            byte[] buffer = new byte[4096];
            StreamUtils.Copy(s, msTemp, buffer);
        }
    }

    public class ZipFileInfo
    {
        public string FileName { get; set; }
        public string Folder { get; set; }
        public ZipEntry Entry { get; set; }

        public byte[] Content { get; set; }
    }

}
