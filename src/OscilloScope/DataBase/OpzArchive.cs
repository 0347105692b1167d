/*
 * Keeps files as entries of one zip archive on disk, stored and fetched by key. With create true
 * the file is created or truncated and opened for update; with false it is opened read-only, and
 * Compress then throws. Dispose must be called for added entries to be written out.
 */
using System.IO;
using System.IO.Compression;

namespace CyleMex.OscilloScope.DataBase
{
    public class OpzArchive : System.IDisposable
    {
        private FileStream _stream;
        private ZipArchive _zip;

        public OpzArchive(string path, bool create = true)
        {
            _stream = File.Open(
                path,
                create ? FileMode.Create : FileMode.Open,
                create ? FileAccess.ReadWrite : FileAccess.Read);

            // If the stream does not hold a readable zip archive, the constructor throws; the
            // stream is closed before rethrowing, so the file is not left open.
            try
            {
                _zip = new ZipArchive(
                    _stream,
                    create ?
                        ZipArchiveMode.Update :
                        ZipArchiveMode.Read);
            }
            catch
            {
                _stream.Dispose();
                throw;
            }
        }

        public void Compress(string file, string key)
        {
            _zip.CreateEntryFromFile(file, key);
        }

        /// <summary>
        /// Returns false when no entry has this key; otherwise the target file is created or
        /// overwritten with the entry's contents.
        /// </summary>
        public bool Extract(string file, string key)
        {
            var entry = _zip.GetEntry(key);
            if (entry == null)
            {
                return false;
            }

            using (var o = File.Open(file, FileMode.Create))
            using (var s = entry.Open())
            {
                s.CopyTo(o);
            }

            return true;
        }

        public void Dispose()
        {
            // The archive is disposed first, so its pending writes reach the stream before the
            // stream closes.
            _zip.Dispose();
            _stream.Dispose();
        }
    }
}
