// Stands in for the host program's library SEGATools: the members that the plug-ins use, nothing more.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SEGATools.Security
{
    /// <summary>
    /// The boot file (IP.BIN) of a GD-ROM.
    /// </summary>
    public class InitialProgram
    {
        /// <summary>
        /// The size of the boot file: 16 sectors of 2048 bytes.
        /// </summary>
        public const int IP_FILESIZE = 0x8000;

        internal InitialProgram(TableOfContent tableOfContent)
        {
            TableOfContent = tableOfContent;
        }

        /// <summary>
        /// Gets the table of contents of the high-density area, or null when the boot file holds none.
        /// </summary>
        public TableOfContent TableOfContent { get; }
    }

    public class TableOfContent
    {
        internal TableOfContent(List<InitialProgramTrackInfo> tracks)
        {
            Tracks = tracks;
        }

        public List<InitialProgramTrackInfo> Tracks { get; }
    }

    public class InitialProgramTrackInfo
    {
        internal InitialProgramTrackInfo(int size)
        {
            Size = size;
        }

        /// <summary>
        /// Gets the size of the track in sectors, without the pregap of the track that follows.
        /// </summary>
        public int Size { get; }
    }

    public static class InitialProgramConverter
    {
        #region Constants

        private static readonly string HARDWARE_ID = "SEGA SEGAKATANA ";
        private static readonly string TOC_MAGIC = "TOC1";
        private static readonly int TOC_OFFSET = 0x100;
        private static readonly int TOC_ENTRIES = 97;
        private static readonly int PREGAP_SIZE = 150;
        #endregion // Constants

        #region Methods

        /// <summary>
        /// Reads the boot file that starts at the given index of the buffer.
        /// </summary>
        public static InitialProgram ToInitialProgram(byte[] buffer, int startIndex)
        {
            if (Encoding.ASCII.GetString(buffer, startIndex, HARDWARE_ID.Length) != HARDWARE_ID)
            {
                throw new InvalidDataException("The boot file does not start with the hardware id");
            }
            int toc = startIndex + TOC_OFFSET;
            if (Encoding.ASCII.GetString(buffer, toc, TOC_MAGIC.Length) != TOC_MAGIC)
            {
                return new InitialProgram(null);
            }

            // The entries follow the magic; then come the first track, the last track and the lead-out.
            int entries = toc + TOC_MAGIC.Length;
            int trackCount = buffer[entries + (TOC_ENTRIES + 1) * 4 + 2] - buffer[entries + TOC_ENTRIES * 4 + 2] + 1;
            int leadOut = entries + (TOC_ENTRIES + 2) * 4;

            List<InitialProgramTrackInfo> tracks = new List<InitialProgramTrackInfo>();
            for (int i = 0; i < trackCount; i++)
            {
                int entry = entries + i * 4;
                int next = i + 1 < trackCount ? entry + 4 : leadOut;
                int size = FrameAddress(buffer, next) - FrameAddress(buffer, entry);
                if (IsData(buffer, next) != IsData(buffer, entry))
                {
                    size -= PREGAP_SIZE;
                }
                tracks.Add(new InitialProgramTrackInfo(size));
            }
            return new InitialProgram(new TableOfContent(tracks));
        }

        /// <summary>
        /// Reads the frame address of the entry: its low 24 bits.
        /// </summary>
        private static int FrameAddress(byte[] buffer, int entry)
        {
            return BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(entry)) & 0xFFFFFF;
        }

        /// <summary>
        /// Tells whether the control bits of the entry (its top byte) mark a data track.
        /// </summary>
        private static bool IsData(byte[] buffer, int entry)
        {
            return (buffer[entry + 3] & 0x40) != 0;
        }
        #endregion // Methods
    }
}
