// Stand-in for the COM burning library NMSDVDXLib, which no registry serves: it drives the same
// stand-in drives as the StarBurnX stand-in (folders), with only the members the program calls.
using System.Collections.Generic;
using RocketDivision.StarBurnX;

namespace NMSDVDXLib
{
    public enum eWriteStatusCodeX
    {
        LEAD_IN,
        WRITING,
        LEAD_OUT,
        CLOSING_TRACK,
        DONE
    }

    public delegate void DVDBurnerX_OnItemAddedEventHandler(int lImageID, ref DataItemX objDataItem);
    public delegate void DVDBurnerX_OnWriteStatusEventHandler(int lImageID, short nImageProgress, int lImageBlocksWritten, int lImageTotalBlocks,
        short nCurrentTrack, short nTrackCount, short nTrackProgress, int lTrackBlocksWritten, int lTrackTotalBlocks,
        eWriteStatusCodeX status, ref bool bCancel);
    public delegate void DVDBurnerX_OnVerifyStartEventHandler(int lImageID, int lFileCount);
    public delegate void DVDBurnerX_OnFileVerifyCompleteEventHandler(int lImageID, int lFileCount, int lMatchedFiles);

    public class DataItemX
    {
        private readonly string m_Source;

        internal DataItemX(string source)
        {
            m_Source = source;
        }

        public string GetSourceFilePath()
        {
            return m_Source;
        }
    }

    public class DeviceX
    {
        internal readonly string Folder;

        internal DeviceX(string folder)
        {
            Folder = folder;
        }

        public string GetDriveLetter()
        {
            return StandInDrives.Letter(Folder);
        }
    }

    public class DVDBurnerX
    {
        private readonly List<string> m_Folders = StandInDrives.Folders();
        private readonly List<List<KeyValuePair<string, string>>> m_Images = new List<List<KeyValuePair<string, string>>>();

        public event DVDBurnerX_OnItemAddedEventHandler OnItemAdded;
        public event DVDBurnerX_OnWriteStatusEventHandler OnWriteStatus;
        public event DVDBurnerX_OnVerifyStartEventHandler OnVerifyStart;
        public event DVDBurnerX_OnFileVerifyCompleteEventHandler OnFileVerifyComplete;

        public short GetDeviceCount()
        {
            return (short)m_Folders.Count;
        }

        public DeviceX GetDevice(short index)
        {
            return new DeviceX(m_Folders[index]);
        }

        public int CreateDataImage()
        {
            m_Images.Add(new List<KeyValuePair<string, string>>());
            return m_Images.Count - 1;
        }

        public void AddItem(int imageId, string source, string target)
        {
            m_Images[imageId].AddRange(StandInDrives.Files(source, target));
            DataItemX item = new DataItemX(source);
            OnItemAdded?.Invoke(imageId, ref item);
        }

        /// <summary>
        /// The speed is taken and ignored.
        /// </summary>
        public void WriteImage(int imageId, DeviceX device, int speed, bool verify)
        {
            List<KeyValuePair<string, string>> files = m_Images[imageId];
            Status(imageId, 0, eWriteStatusCodeX.LEAD_IN);
            StandInDrives.Write(device.Folder, files, p => Status(imageId, (short)p, eWriteStatusCodeX.WRITING));
            Status(imageId, 100, eWriteStatusCodeX.LEAD_OUT);
            Status(imageId, 100, eWriteStatusCodeX.CLOSING_TRACK);
            if (verify)
            {
                OnVerifyStart?.Invoke(imageId, files.Count);
                OnFileVerifyComplete?.Invoke(imageId, files.Count, StandInDrives.Verify(device.Folder, files, p => { }));
            }
            Status(imageId, 100, eWriteStatusCodeX.DONE);
        }

        private void Status(int imageId, short progress, eWriteStatusCodeX status)
        {
            bool cancel = false;
            OnWriteStatus?.Invoke(imageId, progress, 0, 0, 1, 1, progress, 0, 0, status, ref cancel);
        }
    }
}
