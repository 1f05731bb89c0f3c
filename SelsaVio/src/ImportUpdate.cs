/*
 * Imports an update package from a file on disk. The whole file is read into memory and its MSI
 * and CAB are checked against RSA signatures in the package's hash file. Those bytes go to
 * Aufgaben.VerarbeiteProgZip, old update versions are cleaned up, and the outcome becomes a German
 * status text. CheckZipFileSignature looks only at entries in the archive root.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.IO;

namespace SelsaVio
{
    public static class ImportUpdate
    {
        /// <summary>
        /// Reads the package once, checks its signature and installs those same bytes; returns a
        /// status text, and any exception becomes "Unbekannter Fehler" text.
        /// </summary>
        public static string ImportFile(string sFilename)
        {
            try
            {
                // Removes surrounding double quotes, for example from a path passed quoted on a
                // command line.
                sFilename = sFilename.Trim('\"');

                using (var fs = new FileStream(sFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    byte[] content;
                    using (var ms = new MemoryStream())
                    {
                        fs.CopyTo(ms);
                        content = ms.ToArray();
                    }

                    // The check runs on a read-only stream over the same byte array that is later
                    // installed.
                    string signatureResult = CheckZipFileSignature(new MemoryStream(content, false));

                    // Closed early so the file is no longer held open while the package is
                    // installed.
                    fs.Close();
                    fs.Dispose();

                    // Any text other than "OK" is passed back to the caller unchanged as the
                    // status.
                    if (signatureResult != "OK")
                    {
                        return signatureResult;
                    }

                    FileInfo fi = new FileInfo(sFilename);

                    // Creation time, size and bare file name of the package go along with its
                    // bytes.
                    ServiceMain.ServiceActionResult ret = Aufgaben.VerarbeiteProgZip(fi.CreationTime, content.Length, content, Path.GetFileName(sFilename));

                    try
                    {
                        // Cleanup errors are swallowed so they cannot change the import result.
                        Aufgaben.CleanupOldUpdateVersion();
                    }
                    catch
                    { }


                    Logging.TryWriteMessage("ImportFile", "sRes.MarkAsCompleted = " + ret.MarkAsCompleted + ", sRes.ActionResult = " + ret.ActionResult);
                    Logging.TryWriteMessage("ImportFile", "  -> Status:  " + ret.Status);


                    if (ret != null && ret.ActionResult)
                        return "Alles OK!";
                    else
                        return "Fehler beim Einspielen!";
                }
            }
            catch (Exception ex)
            {
                return "Unbekannter Fehler ... \r\n" + ex.ToString();
            }
        }

        /// <summary>
        /// Checks in a fixed order: hash file, line count, MSI and CAB present, MSI signature, CAB
        /// signature. It returns the first failure text or "OK". The stream must be seekable, and
        /// names are compared exactly, case included.
        /// </summary>
        public static string CheckZipFileSignature(Stream fs)
        {
            ZipInManager zipman = new ZipInManager(fs);
            ZipFileInfo fiSigFile = zipman.GetFilesFromFolder("").FirstOrDefault(n => n.FileName == "Hashes.txt");

            if (fiSigFile == null)
            {
                return "Kein Hashfile gefunden!";
            }
            else
            {
                //hashfile laden
                string[] sHashFile = null;
                using (StreamReader sr = new StreamReader(new MemoryStream(fiSigFile.Content, false)))
                {
                    // Splits only on CRLF. A hash file with LF-only line endings gives one element
                    // and fails the check below.
                    sHashFile = sr.ReadToEnd().Split(new string[] { "\r\n" }, StringSplitOptions.None);
                }

                if (sHashFile == null || sHashFile.Length < 2)
                    return "Falsches Hashfile gefunden!";

                // Helper.SetKey receives the public key text in sPublic before the two
                // VerifySignedHash calls.
                Helper.SetKey(sPublic);

                ZipFileInfo fiMSI = zipman.GetFilesFromFolder("").FirstOrDefault(n => n.FileName == "AIT2Couponing.msi");
                ZipFileInfo fiCAB1 = zipman.GetFilesFromFolder("").FirstOrDefault(n => n.FileName == "COUP1.cab");

                if (fiCAB1 == null || fiMSI == null)
                {
                    return "CAB/MSI fehlt!";
                }

                if (!Helper.VerifySignedHash(fiMSI.Content, sHashFile[0]))
                {
                    return "MSI-File beschädigt!";
                }

                if (!Helper.VerifySignedHash(fiCAB1.Content, sHashFile[1]))
                {
                    return "CAB-File beschädigt!";
                }

                return "OK";
            }
        }

        /// <summary>
        /// The XML holds only the Modulus and Exponent elements, so only public key material is
        /// embedded.
        /// </summary>
        private static string sPublic = @"<RSAKeyValue><Modulus>tIORIDbi8F0hdt5KNu2+YedLN7MyFWsMuLkwdpBTe5UUsXL0XPSIilaAbvMK5wsLP1XGO3HJMFkwEXRdpEB5cmezkTpYPiwBpp4jdvorf+ZRJfWYyg8hmqMluEaVSSvn4AGOJfwNrtPuwmGWgHiX7f+TNEowy5zy6T9LTHl7A8IkMuzFWpC5mWelFvnYqvM25dLzBbcWvtysNRoXeY9sXsXZO5pY96cEt7Jz/zudspVhknXK5NZMezQoPa7QfdXU+fSm6Ms91KfnNgcuANLXlJQa7e81rKV7CSFBHGcJM4HxwnulExvyNzxLUsZ5GrzydbRlwwiny4Gj0cWPBPvSIw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
    }
}
