// Stands in for the host program's library ImageReader: the members that the plug-ins use, nothing more.
using ImageReader.DiscSectors;
using SEGATools.DiscFileSystem;
using System;
using System.Collections.Generic;
using System.IO;

namespace ImageReader.DiscSectors
{
    /// <summary>
    /// The layout of one sector in an image file.
    /// </summary>
    public interface IDiscSector
    {
        /// <summary>
        /// Gets the number of bytes of one sector in the file.
        /// </summary>
        int Size { get; }

        /// <summary>
        /// Gets where the user data starts in a sector.
        /// </summary>
        int DataOffset { get; }

        /// <summary>
        /// Gets the number of bytes of user data in a sector.
        /// </summary>
        int DataSize { get; }
    }

    /// <summary>
    /// A 2048-byte sector of user data only.
    /// </summary>
    public class ISO9660Sector : IDiscSector
    {
        public int Size { get; } = 2048;
        public int DataOffset { get; } = 0;
        public int DataSize { get; } = 2048;
    }

    /// <summary>
    /// A raw 2352-byte Mode 1 sector: 12 sync and 4 header bytes, 2048 bytes of user data, then error correction.
    /// </summary>
    public class CDROMMode1RawSector : IDiscSector
    {
        public int Size { get; } = 2352;
        public int DataOffset { get; } = 16;
        public int DataSize { get; } = 2048;
    }

    /// <summary>
    /// A raw 2352-byte sector that is all data, as audio is.
    /// </summary>
    public class RawSector : IDiscSector
    {
        public int Size { get; } = 2352;
        public int DataOffset { get; } = 0;
        public int DataSize { get; } = 2352;
    }
}

namespace ImageReader.Stream
{
    /// <summary>
    /// Reads the user data of the sectors that follow one another in a stream.
    /// </summary>
    public class DiscSectorStream : IDisposable
    {
        private readonly System.IO.Stream stream;
        private readonly IDiscSector sector;
        private readonly byte[] sectorBuffer;

        /// <summary>
        /// The number of bytes of the buffered sector's user data already read.
        /// </summary>
        private int sectorPosition;

        public DiscSectorStream(System.IO.Stream stream, IDiscSector sector)
        {
            this.stream = stream;
            this.sector = sector;
            sectorBuffer = new byte[sector.Size];
            sectorPosition = sector.DataSize;
        }

        /// <summary>
        /// Reads user data into the buffer, across sectors; fewer bytes than asked only at the end of the stream.
        /// </summary>
        /// <returns>The number of bytes read.</returns>
        public int Read(byte[] buffer, int offset, int count)
        {
            int read = 0;
            while (read < count)
            {
                if (sectorPosition == sector.DataSize)
                {
                    if (stream.ReadAtLeast(sectorBuffer, sectorBuffer.Length, false) < sectorBuffer.Length)
                    {
                        break;
                    }
                    sectorPosition = 0;
                }
                int length = Math.Min(sector.DataSize - sectorPosition, count - read);
                Array.Copy(sectorBuffer, sector.DataOffset + sectorPosition, buffer, offset + read, length);
                sectorPosition += length;
                read += length;
            }
            return read;
        }

        public void Dispose()
        {
            stream.Dispose();
        }
    }
}

namespace ImageReader.ISOReader
{
    /// <summary>
    /// Opens an image file that is a single data track.
    /// </summary>
    public class GenericImageConverter : IDiscFileSystemConverter
    {
        private readonly IDiscSector sector;

        public GenericImageConverter(IDiscSector sector)
        {
            this.sector = sector;
        }

        public IDiscFileSystem ToDiscFileSystem(string imageFileName)
        {
            IDiscTrack track = new DiscTrack(imageFileName, 0, new FileInfo(imageFileName).Length, 0, 1, TrackModeType.Mode1, sector);
            DiscSession session = new DiscSession(1, "Session 1", new List<IDiscTrack>() { track });
            return new DiscFileSystem(imageFileName, new List<IDiscSession>() { session }, true, false, false);
        }
    }
}
