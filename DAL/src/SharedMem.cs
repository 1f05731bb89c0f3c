using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace VelroLin
{
    /// <summary>
    /// Ein Block geteilter Speicher je (Name, GUID) zwischen Hauptprogramm und VelroLin.exe.
    /// Dateigestützt (%TEMP%\Name_GUID.shm), damit er unter Windows und Mono zwischen zwei Prozessen geteilt wird.
    /// Kopf: [0] Sperre, [1] Schreibzähler, [2] zuletzt gelesener Schreibzähler (Quittung), [3] Schreiber, [4] Länge.
    /// </summary>
    public unsafe class CSharedMem<T> : IDisposable where T : struct
    {
        /// <summary>
        /// The header uses five ints (20 bytes), and 32 leaves spare room. The file is HEADER +
        /// CAPACITY = 8224 bytes.
        /// </summary>
        private const int HEADER = 32;
        private const int CAPACITY = 8192;
        /// <summary>
        /// Sorted by metadata token to get declaration order, because GetFields promises no order.
        /// Both processes must see the same order.
        /// </summary>
        private static readonly FieldInfo[] m_Fields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.MetadataToken).ToArray();

        /// <summary>
        /// Forced odd, so it is never 0 and cannot match the zeroed writer slot of a fresh file.
        /// </summary>
        private readonly int m_nId = Guid.NewGuid().GetHashCode() | 1;
        private FileStream m_File;
        private MemoryMappedFile m_Map;
        private MemoryMappedViewAccessor m_View;
        private byte* m_p;
        private int* m_h;

        public CSharedMem(string name, string guid) : this(name, guid, false) { }

        /// <summary>
        /// Legt den Block an oder öffnet ihn. Mit create wird ein alter Inhalt verworfen.
        /// </summary>
        public CSharedMem(string name, string guid, bool create)
        {
            // ReadWrite | Delete sharing lets the other process open the same file at the same
            // time.
            m_File = new FileStream(Path.Combine(Path.GetTempPath(), name + "_" + guid + ".shm"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
            // This only grows the file. A larger existing file is kept as it is.
            if (m_File.Length < HEADER + CAPACITY)
                m_File.SetLength(HEADER + CAPACITY);
            // leaveOpen is true, so Dispose has to close m_File separately.
            m_Map = MemoryMappedFile.CreateFromFile(m_File, null, HEADER + CAPACITY, MemoryMappedFileAccess.ReadWrite, null, HandleInheritability.None, true);
            m_View = m_Map.CreateViewAccessor(0, HEADER + CAPACITY);
            // The pointer stays acquired until Dispose calls ReleasePointer.
            m_View.SafeMemoryMappedViewHandle.AcquirePointer(ref m_p);
            m_h = (int*)m_p;
            // Resetting the counters makes Read return false until the next Write. The old payload
            // bytes stay in place.
            if (create)
            {
                Lock();
                m_h[1] = 0;
                m_h[2] = 0;
                Unlock();
            }
        }

        private void Lock()
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Eine Sperre, die ein beendeter Prozess hinterlassen hat, wird nach 1 s übernommen.
            while (Interlocked.CompareExchange(ref m_h[0], 1, 0) != 0 && sw.ElapsedMilliseconds < 1000)
                Thread.Sleep(0);
        }

        private void Unlock()
        {
            // Clears the flag whoever set it, which also frees a lock taken over after the
            // timeout.
            Interlocked.Exchange(ref m_h[0], 0);
        }

        /// <summary>
        /// false, solange nichts geschrieben wurde. Liest die andere Seite, quittiert das den Schreibvorgang.
        /// </summary>
        public bool Read(out T data)
        {
            data = default(T);
            byte[] buf;
            Lock();
            try
            {
                // Sequence 0 means nothing has been written since creation or reset.
                if (m_h[1] == 0)
                    return false;
                buf = new byte[m_h[4]];
                System.Runtime.InteropServices.Marshal.Copy((IntPtr)(m_p + HEADER), buf, 0, buf.Length);
                // Only a read by another instance acknowledges. An instance reading its own write
                // leaves slot 2 untouched.
                if (m_h[3] != m_nId)
                    m_h[2] = m_h[1];
            }
            finally
            {
                Unlock();
            }

            // The struct is boxed once so that SetValue changes this copy. SetValue on the unboxed
            // struct would change a temporary.
            object o = data;
            using (BinaryReader r = new BinaryReader(new MemoryStream(buf)))
            {
                // The field order and the per-type encoding must mirror Write. Fields of other
                // types are skipped on both sides.
                foreach (FieldInfo f in m_Fields)
                {
                    if (f.FieldType == typeof(int)) f.SetValue(o, r.ReadInt32());
                    else if (f.FieldType == typeof(decimal)) f.SetValue(o, r.ReadDecimal());
                    else if (f.FieldType == typeof(DateTime)) f.SetValue(o, DateTime.FromBinary(r.ReadInt64()));
                    else if (f.FieldType == typeof(string)) f.SetValue(o, r.ReadBoolean() ? r.ReadString() : null);
                }
            }
            data = (T)o;
            return true;
        }

        public bool Write(T data)
        {
            return Write(data, out int nSeq);
        }

        private bool Write(T data, out int nSeq)
        {
            nSeq = 0;
            MemoryStream ms = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                foreach (FieldInfo f in m_Fields)
                {
                    object v = f.GetValue(data);
                    if (f.FieldType == typeof(int)) w.Write((int)v);
                    else if (f.FieldType == typeof(decimal)) w.Write((decimal)v);
                    else if (f.FieldType == typeof(DateTime)) w.Write(((DateTime)v).ToBinary());
                    else if (f.FieldType == typeof(string))
                    {
                        w.Write(v != null);
                        if (v != null) w.Write((string)v);
                    }
                }
            }
            // Serialized before locking, so the lock covers only the copy. A payload over 8192
            // bytes is rejected and the block stays unchanged.
            byte[] buf = ms.ToArray();
            if (buf.Length > CAPACITY)
                return false;

            Lock();
            System.Runtime.InteropServices.Marshal.Copy(buf, 0, (IntPtr)(m_p + HEADER), buf.Length);
            m_h[4] = buf.Length;
            m_h[3] = m_nId;
            // Wraps from int.MaxValue to 1, skipping 0, which Read treats as never written.
            nSeq = m_h[1] == int.MaxValue ? 1 : m_h[1] + 1;
            m_h[1] = nSeq;
            Unlock();
            return true;
        }

        /// <summary>
        /// Schreibt und wartet bis zu 2 s, bis die andere Seite genau diesen Schreibvorgang gelesen hat.
        /// </summary>
        public bool WriteAndWaitOnRead(T data)
        {
            if (!Write(data, out int nSeq))
                return false;
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < 2000)
            {
                // Volatile reads are needed because the other process updates these slots. A
                // changed sequence means a later write replaced this one, so it can no longer be
                // acknowledged.
                if (Volatile.Read(ref m_h[2]) == nSeq)
                    return true;
                if (Volatile.Read(ref m_h[1]) != nSeq)
                    return false;
                Thread.Sleep(10);
            }
            return false;
        }

        public void Dispose()
        {
            // A null view marks disposal, so repeated calls do nothing. The pointer is released
            // before the view closes.
            if (m_View != null)
            {
                m_View.SafeMemoryMappedViewHandle.ReleasePointer();
                m_View.Dispose();
                m_Map.Dispose();
                m_File.Dispose();
                m_View = null;
            }
        }
    }

    /// <summary>
    /// Die Datenblöcke zwischen Hauptprogramm und VelroLin.exe.
    /// </summary>
    public static class SharedMemInterop
    {
        /// <summary>
        /// The declaration order of the fields is the wire format, so both programs must declare
        /// them identically. Only int, decimal, DateTime and string fields are transferred.
        /// </summary>
        public struct CInterOpDataRezept
        {
            public enum EnumInterOp { RechnungSuchen = 10, DataFound = 11, DataFoundReadEnd = 12 }

            public int m_nIsNotEmpty;
            public int m_nType;
            public int m_nMandantId;
            public int m_nProdukte;
            public int LfdNr;
            public int Count;
            public DateTime m_dt_Timestamp;
            public DateTime m_dtDatumVon;
            public DateTime m_dtDatumBis;
            public DateTime m_dtDatum;
            public string IN_PZN_Beigabe;
            public string IN_PZN_Bonus;
            public string IN_PZN_Coupon;
            public string m_TNS;
            public string m_str_GUID;
            public string m_strMessage;
            public string PZN;
            public string VorgangNrPrintable;
            public string VorgangNr;
            public string VorgangPosNr;
            public decimal Menge;
            public decimal MengeStueck;
        }

        public struct CInterOpDataPZN
        {
            public int m_nIsNotEmpty;
            public int m_nType;
            public string PZN;
            public string m_str_GUID;
        }

        public struct CInterOpDataStammdaten
        {
            public int m_nIsNotEmpty;
            public string m_strIDF;
            public string m_strUsername;
            public string m_strKennwort;
        }

        public struct CInterOpDataIODrivers
        {
            public int m_nIsNotEmpty;
            public string m_strDriver;
            public string m_ConnectedTo_Node;
            public string m_ConnectedTo_Driver;
            public string m_ConnectedTo_CLID;
            public decimal m_CLID;
            public decimal m_Speed;
            public decimal m_Databits;
            public decimal m_Parity;
            public decimal m_Stopbits;
            public decimal m_Handshake;
        }

        public static CInterOpDataRezept CreateCInterOpData()
        {
            // m_nIsNotEmpty = 1 marks a filled block, and each call gets a new GUID.
            return new CInterOpDataRezept() { m_nIsNotEmpty = 1, m_str_GUID = Guid.NewGuid().ToString(), m_dt_Timestamp = DateTime.Now };
        }

        public static CInterOpDataPZN CreateCInterOpDataPZN()
        {
            return new CInterOpDataPZN() { m_nIsNotEmpty = 1, m_str_GUID = Guid.NewGuid().ToString() };
        }
    }
}

namespace VelroLinInterop
{
    using VelroLin;

    public static class SharedMemConnectHelper
    {
        /// <summary>
        /// Leert den Block (m_nIsNotEmpty = 0, m_nType = 0); darauf wartet VelroLin.exe nach dem letzten Datensatz.
        /// </summary>
        public static SharedMemInterop.CInterOpDataRezept Cleanup(SharedMemInterop.CInterOpDataRezept data, CSharedMem<SharedMemInterop.CInterOpDataRezept> mem)
        {
            // data is a copy, so callers must use the returned value to see the cleared fields.
            data.m_nIsNotEmpty = 0;
            data.m_nType = 0;
            mem.Write(data);
            return data;
        }
    }
}
