// Stand-in for the COM burning library RocketDivision.StarBurnX, which no registry serves: it
// drives the stand-in drives of StandInDrives (folders), with only the members the program calls.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RocketDivision.StarBurnX
{
    public delegate void IDiscEraserEvents_OnProgressEventHandler(int Percent, int TimeRemaining);
    public delegate void IAudioBurnerEvents_OnProgressEventHandler(int Percent, int TimeRemaining);
    public delegate void IImageBurnerEvents_OnProgressEventHandler(int Percent, int TimeRemaining);
    public delegate void IUDFDataBurnerEvents_OnProgressEventHandler(int Percent, int TimeRemaining);
    public delegate void IUDFDataBurnerEvents_OnVerifyEventHandler(int Percent, int TimeRemaining);

    public class StarBurnX
    {
        public List<Drive> Drives { get; } = StandInDrives.Folders().Select(f => new Drive(f)).ToList();
    }

    public class Drive
    {
        internal readonly string Folder;

        internal Drive(string folder)
        {
            Folder = folder;
            DriveInfo = new DriveInfo { Letter = StandInDrives.Letter(folder) };
        }

        public DriveInfo DriveInfo { get; }

        /// <summary>
        /// This Eject only creates an empty marker file named after the drive folder with .open
        /// appended, and Load deletes it; the library itself opens and closes the tray of a
        /// physical drive.
        /// </summary>
        public void Eject()
        {
            File.Create(Folder + ".open").Dispose();
        }

        public void Load()
        {
            File.Delete(Folder + ".open");
        }
    }

    public class DriveInfo
    {
        /// <summary>
        /// The vendor, the product and the list of write speeds are fixed here for every drive,
        /// whereas the library reports what each physical drive returns.
        /// </summary>
        public string Vendor { get; } = "Stand-in";
        public string Product { get; } = "Disc Drive";
        public string Letter { get; internal set; }
        public List<DriveSpeed> SupportedWriteSpeeds { get; } = new[] { 48, 32, 24, 16, 8, 4 }
            .Select(ratio => new DriveSpeed { SpeedRatio = ratio, Speed = ratio * 176 }).ToList();
    }

    public class DriveSpeed
    {
        public double SpeedRatio { get; internal set; }
        public int Speed { get; internal set; }
    }

    public class DiscEraser
    {
        public Drive Drive { get; set; }
        public event IDiscEraserEvents_OnProgressEventHandler OnProgress;

        public void Erase()
        {
            StandInDrives.Erase(Drive.Folder, p => OnProgress?.Invoke(p, 0));
        }
    }

    public class AudioBurner
    {
        private readonly List<KeyValuePair<string, string>> m_Tracks = new List<KeyValuePair<string, string>>();
        public Drive Drive { get; set; }
        public event IAudioBurnerEvents_OnProgressEventHandler OnProgress;

        public void AddFile(string path)
        {
            m_Tracks.AddRange(StandInDrives.Files(path, string.Format("Track{0:00}{1}", m_Tracks.Count + 1, Path.GetExtension(path))));
        }

        /// <summary>
        /// The speed is taken and ignored.
        /// </summary>
        public void Burn(int speed)
        {
            StandInDrives.Write(Drive.Folder, m_Tracks, p => OnProgress?.Invoke(p, 0));
        }
    }

    public class ImageBurner
    {
        public Drive Drive { get; set; }
        public string ImageFile { get; set; }
        public event IImageBurnerEvents_OnProgressEventHandler OnProgress;

        /// <summary>
        /// The speed is taken and ignored.
        /// </summary>
        public void Burn(int speed)
        {
            StandInDrives.Write(Drive.Folder, StandInDrives.Files(ImageFile, ""), p => OnProgress?.Invoke(p, 0));
        }
    }

    public class UDFDataBurner
    {
        private readonly List<KeyValuePair<string, string>> m_Files = new List<KeyValuePair<string, string>>();
        public Drive Drive { get; set; }
        public event IUDFDataBurnerEvents_OnProgressEventHandler OnProgress;
        public event IUDFDataBurnerEvents_OnVerifyEventHandler OnVerify;

        public void AddItem(string source, string target)
        {
            m_Files.AddRange(StandInDrives.Files(source, target));
        }

        /// <summary>
        /// The speed is taken and ignored.
        /// </summary>
        public void Burn(int speed, bool verify)
        {
            StandInDrives.Write(Drive.Folder, m_Files, p => OnProgress?.Invoke(p, 0));
            if (verify) StandInDrives.Verify(Drive.Folder, m_Files, p => OnVerify?.Invoke(p, 0));
        }
    }
}
