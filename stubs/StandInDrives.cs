// Stand-in helper shared by the stand-ins for the two COM burning libraries: the machines have no
// optical drives, so each subfolder of the folder named by BURNER_DRIVES is a drive, and its files
// are the disc in it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace RocketDivision.StarBurnX
{
    internal static class StandInDrives
    {
        /// <summary>
        /// The drive folders in ordinal name order; none when BURNER_DRIVES is unset or missing.
        /// </summary>
        public static List<string> Folders()
        {
            string root = Environment.GetEnvironmentVariable("BURNER_DRIVES");
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root)) return new List<string>();
            List<string> folders = Directory.GetDirectories(root).ToList();
            folders.Sort(StringComparer.Ordinal);
            return folders;
        }

        public static string Letter(string folder)
        {
            return Path.GetFileName(folder).ToUpper();
        }

        /// <summary>
        /// Each file of a source with its path on the disc: the target when given, else the
        /// source's own name at the root; a folder's files keep their paths below it.
        /// </summary>
        public static List<KeyValuePair<string, string>> Files(string source, string target)
        {
            string disc = string.IsNullOrEmpty(target) ? Path.GetFileName(source.TrimEnd('/', '\\')) : target.Replace('\\', '/').Trim('/');
            if (File.Exists(source))
                return new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(source, disc) };
            if (!Directory.Exists(source))
                throw new COMException("The system cannot find the file specified: " + source, unchecked((int)0x80070002));
            return Directory.GetFiles(source, "*", SearchOption.AllDirectories)
                .Select(f => new KeyValuePair<string, string>(f, Path.Combine(disc, Path.GetRelativePath(source, f))))
                .ToList();
        }

        /// <summary>
        /// Copies the files into the drive folder, reporting each new percentage of bytes written.
        /// </summary>
        public static void Write(string folder, List<KeyValuePair<string, string>> files, Action<int> progress)
        {
            long total = files.Sum(f => new FileInfo(f.Key).Length), written = 0;
            int last = -1;
            Action report = () =>
            {
                int percent = total == 0 ? 100 : (int)(written * 100 / total);
                if (percent != last) progress(last = percent);
            };
            report();
            byte[] buffer = new byte[1 << 16];
            foreach (KeyValuePair<string, string> file in files)
            {
                string path = Path.Combine(folder, file.Value);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (FileStream input = File.OpenRead(file.Key))
                using (FileStream output = File.Create(path))
                {
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        written += read;
                        report();
                    }
                }
            }
        }

        /// <summary>
        /// Compares each written file with its source byte for byte, reporting the percentage of
        /// files checked; returns the number that match.
        /// </summary>
        public static int Verify(string folder, List<KeyValuePair<string, string>> files, Action<int> progress)
        {
            int checkedFiles = 0, matched = 0;
            foreach (KeyValuePair<string, string> file in files)
            {
                string path = Path.Combine(folder, file.Value);
                if (File.Exists(path) && File.ReadAllBytes(path).SequenceEqual(File.ReadAllBytes(file.Key))) matched++;
                progress(++checkedFiles * 100 / files.Count);
            }
            return matched;
        }

        public static void Erase(string folder, Action<int> progress)
        {
            progress(0);
            foreach (string file in Directory.GetFiles(folder)) File.Delete(file);
            foreach (string dir in Directory.GetDirectories(folder)) Directory.Delete(dir, true);
            progress(100);
        }
    }
}
