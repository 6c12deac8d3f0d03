// Stands in for the host program's library SEGATools: the members that the plug-ins use, nothing more.
using ImageReader.DiscSectors;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SEGATools.DiscFileSystem
{
    /// <summary>
    /// Converts an image file into a disc file system.
    /// </summary>
    public interface IDiscFileSystemConverter
    {
        /// <summary>
        /// Opens the specified image file.
        /// </summary>
        /// <param name="imageFileName">Name of the image file.</param>
        /// <returns></returns>
        IDiscFileSystem ToDiscFileSystem(string imageFileName);
    }

    /// <summary>
    /// Thrown when an image file does not have the expected format.
    /// </summary>
    public class DiscFormatException : Exception
    {
        public DiscFormatException(string message) : base(message)
        {
        }

        public DiscFormatException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The kind of data a track holds.
    /// </summary>
    public enum TrackModeType
    {
        Audio,
        Mode1
    }

    /// <summary>
    /// A disc made of sessions.
    /// </summary>
    public interface IDiscFileSystem
    {
        IList<IDiscSession> Sessions { get; }
    }

    /// <summary>
    /// A session made of tracks.
    /// </summary>
    public interface IDiscSession
    {
        string Name { get; }
        IList<IDiscTrack> Tracks { get; }
        IDiscTrack FirstDataTrack { get; }
    }

    /// <summary>
    /// A track stored in a file of sectors.
    /// </summary>
    public interface IDiscTrack
    {
        string FileName { get; }
        long Length { get; }
        uint LogicalBlockAddress { get; }
        int Index { get; }
        TrackModeType TrackData { get; }
        IDiscSector TrackSector { get; }
        IDiscSession Session { get; set; }
        System.IO.Stream FileInputStream { get; }
    }

    public class DiscFileSystem : IDiscFileSystem
    {
        public DiscFileSystem(string fileName, List<IDiscSession> sessions, bool supportDataExtraction, bool supportCueExport, bool supportGdiExport)
        {
            FileName = fileName;
            Sessions = sessions;
            SupportDataExtraction = supportDataExtraction;
            SupportCueExport = supportCueExport;
            SupportGdiExport = supportGdiExport;
        }

        public string FileName { get; }
        public IList<IDiscSession> Sessions { get; }
        public bool SupportDataExtraction { get; }
        public bool SupportCueExport { get; }
        public bool SupportGdiExport { get; }
    }

    public class DiscSession : IDiscSession
    {
        public DiscSession(int index, string name, List<IDiscTrack> tracks)
        {
            Index = index;
            Name = name;
            Tracks = tracks;
            foreach (IDiscTrack track in tracks)
            {
                track.Session = this;
            }
        }

        public int Index { get; }
        public string Name { get; }
        public IList<IDiscTrack> Tracks { get; }

        /// <summary>
        /// Gets the first Mode1 track, or null when the session holds none.
        /// </summary>
        public IDiscTrack FirstDataTrack
        {
            get
            {
                return Tracks.FirstOrDefault(track => track.TrackData == TrackModeType.Mode1);
            }
        }
    }

    public class DiscTrack : IDiscTrack
    {
        private readonly int offset;

        public DiscTrack(string fileName, int offset, long length, uint logicalBlockAddress, int index, TrackModeType trackData, IDiscSector trackSector)
        {
            FileName = fileName;
            this.offset = offset;
            Length = length;
            LogicalBlockAddress = logicalBlockAddress;
            Index = index;
            TrackData = trackData;
            TrackSector = trackSector;
        }

        public string FileName { get; }
        public long Length { get; }
        public uint LogicalBlockAddress { get; }
        public int Index { get; }
        public TrackModeType TrackData { get; }
        public IDiscSector TrackSector { get; }
        public IDiscSession Session { get; set; }

        /// <summary>
        /// Opens the track's file for reading, at the track's offset.
        /// </summary>
        public System.IO.Stream FileInputStream
        {
            get
            {
                FileStream stream = new FileStream(FileName, FileMode.Open, FileAccess.Read);
                stream.Seek(offset, SeekOrigin.Begin);
                return stream;
            }
        }

        public override string ToString()
        {
            return Path.GetFileName(FileName);
        }
    }
}
