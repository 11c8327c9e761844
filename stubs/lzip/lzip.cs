// Stand-in for the native zip plug-in's C# wrapper: decompress_File unzips the buffer (or the
// file) into the folder with SharpZipLib. It returns 1 on success, a negative number on failure.
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

public class lzip
{
    public static int decompress_File(string zipArchive, string outPath, int[] progress, byte[] FileBuffer = null, int[] proc = null, string password = null)
    {
        try
        {
            Stream input = FileBuffer != null ? new MemoryStream(FileBuffer) : (Stream)File.OpenRead(zipArchive);
            using (ZipInputStream zip = new ZipInputStream(input))
            {
                ZipEntry entry;
                while ((entry = zip.GetNextEntry()) != null)
                {
                    string target = Path.Combine(outPath, entry.Name);
                    if (entry.IsDirectory) { Directory.CreateDirectory(target); continue; }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (FileStream fs = File.Create(target)) zip.CopyTo(fs);
                    if (progress != null && progress.Length > 0) progress[0]++;
                }
            }
            return 1;
        }
        catch (System.Exception)
        {
            return -1;
        }
    }
}
