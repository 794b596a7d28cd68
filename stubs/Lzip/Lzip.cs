// Stand-in for the lzip/lzma native archive plugins: entry lists and whole-entry reads of .zip (System.IO.Compression)
// and .7z (SharpCompress) files; fileBuffer (in-memory archives) and passwords are not supported.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using SharpCompress.Archives.SevenZip;

public static class lzip
{
    /// <summary>Names of the file entries found by the last getFileInfo, in archive order.</summary>
    public static List<string> ninfo = new List<string>();

    /// <summary>Lists the archive's file entries into ninfo; returns their total size, or -1 when the archive can't be read.</summary>
    public static long getFileInfo(string zipArchive, string password = null, byte[] fileBuffer = null)
    {
        ninfo.Clear();
        try
        {
            using (var zip = ZipFile.OpenRead(zipArchive))
            {
                long size = 0;
                foreach (var e in zip.Entries.Where(e => e.Name.Length > 0))
                {
                    ninfo.Add(e.FullName);
                    size += e.Length;
                }
                return size;
            }
        }
        catch (Exception)
        {
            return -1;
        }
    }

    /// <summary>Reads one entry whole into data; returns its size, or -1 when the archive or the entry can't be read.</summary>
    public static int entry2Buffer(string zipArchive, string entry, ref byte[] data, byte[] fileBuffer = null, string password = null)
    {
        try
        {
            using (var zip = ZipFile.OpenRead(zipArchive))
            {
                var e = zip.GetEntry(entry);
                if (e == null)
                    return -1;
                using (var s = e.Open())
                using (var m = new MemoryStream())
                {
                    s.CopyTo(m);
                    data = m.ToArray();
                    return data.Length;
                }
            }
        }
        catch (Exception)
        {
            return -1;
        }
    }
}

public static class lzma
{
    /// <summary>Names of the file entries found by the last get7zInfo, in archive order.</summary>
    public static List<string> ninfo = new List<string>();

    /// <summary>Lists the archive's file entries into ninfo; returns their count, or -1 when the archive can't be read.</summary>
    public static int get7zInfo(string archive, string password = null, byte[] fileBuffer = null)
    {
        ninfo.Clear();
        try
        {
            using (var a = SevenZipArchive.Open(archive))
            {
                foreach (var e in a.Entries.Where(e => !e.IsDirectory))
                    ninfo.Add(e.Key);
                return ninfo.Count;
            }
        }
        catch (Exception)
        {
            return -1;
        }
    }

    /// <summary>Decodes one entry whole; null when the archive or the entry can't be read.</summary>
    public static byte[] decode2Buffer(string archive, string entry, string password = null, byte[] fileBuffer = null)
    {
        try
        {
            using (var a = SevenZipArchive.Open(archive))
            {
                var e = a.Entries.FirstOrDefault(x => !x.IsDirectory && x.Key == entry);
                if (e == null)
                    return null;
                using (var s = e.OpenEntryStream())
                using (var m = new MemoryStream())
                {
                    s.CopyTo(m);
                    return m.ToArray();
                }
            }
        }
        catch (Exception)
        {
            return null;
        }
    }
}
