// Stand-in for the C1Zip library (not served here), done by System.IO.Compression.
using System.IO;
using System.IO.Compression;

namespace C1.C1Zip
{
    public class C1ZipFile
    {
        public C1ZipEntryCollection Entries;

        public C1ZipFile(string fileName)
        {
            Entries = new C1ZipEntryCollection { FileName = fileName };
        }
    }

    public class C1ZipEntryCollection
    {
        public string FileName;

        public void ExtractFolder(string path)
        {
            using (ZipArchive zip = ZipFile.OpenRead(FileName))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    string target = Path.Combine(path, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    if (entry.Name != "")
                    {
                        entry.ExtractToFile(target, true);
                    }
                }
            }
        }
    }
}
