/*
 * Carries out each command against the optical drives reported by the StarBurn engine and writes
 * progress and results to the console. Each command that takes a drive first passes its index
 * through CheckDeviceValid, which also records that index in m_Device for a later automatic eject.
 * Burn commands create a burner object, attach a progress handler, queue the paths from
 * CommandLineOptions and start at the speed chosen by GetSpeed. Non-UDF data burns use the shared
 * NMS engine instead. Its status events drive the console output and, with the -eject flag, eject
 * the tray once writing reports DONE.
 */
using System;
using System.Linq;
using RocketDivision.StarBurnX;
using NMSDVDXLib;
using CDBurnerXP.Burning;

namespace CDBurnerXP.CommandLine
{
    static class Commands
    {
        /// <summary>
        /// Handlers are kept in static fields, so the delegates attached to the burner events stay
        /// reachable for the life of the process.
        /// </summary>
        private static IDiscEraserEvents_OnProgressEventHandler m_EraserProgressHandler;
        private static IAudioBurnerEvents_OnProgressEventHandler m_AudioProgressHandler;
        private static IImageBurnerEvents_OnProgressEventHandler m_ImageProgressHandler;
        private static IUDFDataBurnerEvents_OnProgressEventHandler m_DataProgressHandler;
        private static IUDFDataBurnerEvents_OnVerifyEventHandler m_DataVerifyHandler;

        /// <summary>
        /// Set only by the NMS data path from the -eject flag, and read by OnWriteStatus when the
        /// burn finishes.
        /// </summary>
        private static bool m_Eject = false;
        /// <summary>
        /// Stays -1 until CheckDeviceValid accepts an index.
        /// </summary>
        private static short m_Device = -1;

        public static void ListDrives()
        {
            for (short i = 0; i < BurningEngine.StarBurnEngine.Drives.Count; i++)
            {
                Drive drive = BurningEngine.StarBurnEngine.Drives[i];
                // Prints one line per drive, e.g. "0: Vendor Product (E:\)"; the leading index is
                // what a numeric -device value is checked against.
                System.Console.WriteLine("{0:0}: {1} {2} ({3}:\\)", i, drive.DriveInfo.Vendor, drive.DriveInfo.Product, drive.DriveInfo.Letter);
            }
        }

        /// <summary>
        /// Valid indexes run from 0 to Drives.Count - 1, so with two drives, index 2 is rejected
        /// with a message; an accepted index is also stored in m_Device.
        /// </summary>
        private static bool CheckDeviceValid(short deviceIndex)
        {
            if (deviceIndex < 0 || deviceIndex >= BurningEngine.StarBurnEngine.Drives.Count)
            {
                Console.WriteLine("Drive index '{0}' is invalid.", deviceIndex);
                return false;
            }
            m_Device = deviceIndex;
            return true;
        }

        public static void Eject(short deviceIndex)
        {
            if (!CheckDeviceValid(deviceIndex))
                return;

            Drive drive = BurningEngine.StarBurnEngine.Drives[deviceIndex];
            Console.WriteLine("Ejecting disc...");
            drive.Eject();
        }

        public static void Load(short deviceIndex)
        {
            //Check device
            if (!CheckDeviceValid(deviceIndex))
                return;

            Drive drive = BurningEngine.StarBurnEngine.Drives[deviceIndex];
            Console.WriteLine("Closing tray...");
            drive.Load();
        }

        public static void Erase(short deviceIndex)
        {
            if (!CheckDeviceValid(deviceIndex))
                return;

            DiscEraser eraser = new DiscEraser();
            eraser.Drive = BurningEngine.StarBurnEngine.Drives[deviceIndex];
            m_EraserProgressHandler = new IDiscEraserEvents_OnProgressEventHandler(m_DiscEraser_OnProgress);
            eraser.OnProgress += m_EraserProgressHandler;
            Console.WriteLine("Erasing disc...");
            eraser.Erase();
        }

        public static void BurnIso(short deviceIndex, CommandLineOptions options)
        {
            if (!CheckDeviceValid(deviceIndex))
                return;

            // A list with only folders is rejected; of the files given, only the first existing
            // one is burned.
            if (!options.FilesAndFolders.HasAtLeastOneFile())
            {
                Console.WriteLine("No image file given.");
                return;
            }

            Drive drive = BurningEngine.StarBurnEngine.Drives[deviceIndex];
            ImageBurner burner = new ImageBurner();
            burner.Drive = drive;
            burner.ImageFile = options.FilesAndFolders.GetFirstFile().SourcePath;
            m_ImageProgressHandler = new IImageBurnerEvents_OnProgressEventHandler(m_ImageBurner_OnProgress);
            burner.OnProgress += m_ImageProgressHandler;
            Console.WriteLine("Burning image...");
            burner.Burn(GetSpeed(drive, options));
        }

        public static void BurnAudio(short deviceIndex, CommandLineOptions options)
        {
            if (!CheckDeviceValid(deviceIndex))
                return;

            Drive drive = BurningEngine.StarBurnEngine.Drives[deviceIndex];
            AudioBurner burner = new AudioBurner();
            burner.Drive = drive;
            m_AudioProgressHandler = new IAudioBurnerEvents_OnProgressEventHandler(m_AudioBurner_OnProgress);
            burner.OnProgress += m_AudioProgressHandler;
            // Folders and paths that do not exist as files are skipped without a message, and
            // target paths are not used for audio.
            foreach (FileFolderArgument arg in options.FilesAndFolders)
            {
                if (arg.IsFile) burner.AddFile(arg.SourcePath);
            }
            Console.WriteLine("Burning audio disc...");
            burner.Burn(GetSpeed(drive, options));
        }

        public static void BurnData(short deviceIndex, CommandLineOptions options)
        {
            if (!CheckDeviceValid(deviceIndex))
                return;

            Drive drive = BurningEngine.StarBurnEngine.Drives[deviceIndex];
            // Flags are matched exactly and with case, so "-Verify" does not turn on verification.
            bool verify = options.Flags.Contains("-verify");
            // The -udf flag selects the UDF burner from the StarBurn library; without it, the NMS
            // engine builds and writes an image. Only the NMS path honours -eject.
            if (options.Flags.Contains("-udf"))
            {
                UDFDataBurner burner = new UDFDataBurner();
                burner.Drive = drive;
                m_DataProgressHandler = new IUDFDataBurnerEvents_OnProgressEventHandler(m_DataBurner_OnProgress);
                burner.OnProgress += m_DataProgressHandler;
                m_DataVerifyHandler = new IUDFDataBurnerEvents_OnVerifyEventHandler(m_DataBurner_OnVerifying);
                burner.OnVerify += m_DataVerifyHandler;
                foreach (FileFolderArgument arg in options.FilesAndFolders)
                {
                    // Each source is added with its bracketed target path, which is empty when
                    // none was given.
                    burner.AddItem(arg.SourcePath, arg.TargetPath);
                }
                burner.Burn(GetSpeed(drive, options), verify);
            }
            else
            {
                DVDBurnerX burner = BurningEngine.NmsEngine;
                m_Eject = options.Flags.Contains("-eject");
                // Handlers are attached to the shared engine instance each time this branch runs.
                burner.OnItemAdded += OnItemAdded;
                burner.OnWriteStatus += OnWriteStatus;
                burner.OnVerifyStart += OnVerifyStart;
                burner.OnFileVerifyComplete += OnFileVerifyComplete;
                int imageId = burner.CreateDataImage();
                foreach (FileFolderArgument arg in options.FilesAndFolders)
                {
                    burner.AddItem(imageId, arg.SourcePath, arg.TargetPath);
                }
                // The NMS device is fetched with the same index that CheckDeviceValid tested
                // against the StarBurn drive list, and the speed comes from the StarBurn drive.
                burner.WriteImage(imageId, burner.GetDevice(deviceIndex), GetSpeed(drive, options), verify);
            }
        }

        /// <summary>
        /// Looks up the -speed value among the drive's supported write speeds: "-speed:8" picks the
        /// entry whose ratio prints as "8" and returns its Speed value; a missing or unmatched
        /// value yields 0.
        /// </summary>
        private static int GetSpeed(Drive device, CommandLineOptions options)
        {
            if (options.Arguments.ContainsKey("-speed"))
            {
                foreach (DriveSpeed speed in device.DriveInfo.SupportedWriteSpeeds)
                {
                    //Compare with the ratio as printed, which has no trailing zeros
                    if (options.Arguments["-speed"] == speed.SpeedRatio.ToString())
                    {
                        return speed.Speed;
                    }
                }
            }

            //Max speed
            return 0;
        }

        #region Events
        public static void OnItemAdded(int lImageID, ref DataItemX objDataItem)
        {
            string source = objDataItem.GetSourceFilePath();
            // Items without a source path are not printed.
            if (!string.IsNullOrEmpty(source)) { Console.WriteLine("Added: {0}", source); }
        }

        public static void OnVerifyStart(int lImageID, int lFileCount)
        {
            Console.WriteLine("Started verifying {0} files...", lFileCount);
        }

        /// <summary>
        /// Starts at -1 so that the first WRITING event is printed, even at 0%.
        /// </summary>
        private static int m_LastProgress = -1;

        public static void OnWriteStatus(int lImageID, short nImageProgress, int lImageBlocksWritten, int lImageTotalBlocks,
            short nCurrentTrack, short nTrackCount, short nTrackProgress, int lTrackBlocksWritten, int lTrackTotalBlocks,
            eWriteStatusCodeX status, ref bool bCancel)
        {
            switch (status)
            {
                case eWriteStatusCodeX.CLOSING_TRACK:
                    Console.WriteLine("Closing track...");
                    break;
                case eWriteStatusCodeX.DONE:
                    Console.WriteLine("Burned disc successfully.");
                    // Eject reuses the index that CheckDeviceValid recorded at the start of
                    // BurnData and validates it again.
                    if (m_Eject) Eject(m_Device);
                    break;
                case eWriteStatusCodeX.LEAD_IN:
                    Console.WriteLine("Writing lead-in...");
                    break;
                case eWriteStatusCodeX.LEAD_OUT:
                    Console.WriteLine("Writing lead-out...");
                    break;
                case eWriteStatusCodeX.WRITING:
                    // Prints only when the whole-image percentage changes, so repeated events at
                    // the same percentage produce a single line.
                    if (m_LastProgress != nImageProgress)
                    {
                        m_LastProgress = nImageProgress;
                        Console.WriteLine("{0}%", nImageProgress);
                    }
                    break;
            }
        }

        public static void OnFileVerifyComplete(int lImageID, int lFileCount, int lMatchedFiles)
        {
            Console.WriteLine("Verified {0} of {1} files.", lMatchedFiles, lFileCount);
        }
        #endregion

        #region Progress callbacks
        /// <summary>
        /// Like the other StarBurn progress callbacks below, prints only the percentage and ignores
        /// TimeRemaining.
        /// </summary>
        private static void m_AudioBurner_OnProgress(int Percent, int TimeRemaining)
        {
            Console.WriteLine("{0}%", Percent);
        }

        private static void m_ImageBurner_OnProgress(int Percent, int TimeRemaining)
        {
            Console.WriteLine("{0}%", Percent);
        }

        private static void m_DataBurner_OnProgress(int Percent, int TimeRemaining)
        {
            Console.WriteLine("{0}%", Percent);
        }

        private static void m_DiscEraser_OnProgress(int Percent, int TimeRemaining)
        {
            Console.WriteLine("{0}%", Percent);
        }

        private static void m_DataBurner_OnVerifying(int Percent, int TimeRemaining)
        {
            // Verification progress has a prefix so it can be told apart from write progress.
            Console.WriteLine("Verifying: {0}%", Percent);
        }
        #endregion
    }
}
