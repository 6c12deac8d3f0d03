using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace GDRomExplorer.ImageFileFormat.Tests
{
    /// <summary>
    /// Writes a .gdi set into a temporary folder: five tracks of 2352-byte sectors, with the boot file in the user
    /// data of the first 16 sectors of track 3, the first data track of the high-density area.
    /// </summary>
    public sealed class GdiImage : IDisposable
    {
        /// <summary>
        /// The .gdi file of the set, whose tracks follow one another with a 150-sector pregap where the type changes.
        /// </summary>
        public const string Gdi = "5\n1 0 4 2352 track01.bin 0\n2 450 0 2352 track02.raw 0\n3 45000 4 2352 track03.bin 0\n4 45450 0 2352 \"track 04.raw\" 0\n5 45910 4 2352 track05.bin 0\n";

        private static readonly string[] FILE_NAMES = { "track01.bin", "track02.raw", "track03.bin", "track 04.raw", "track05.bin" };

        public string Folder { get; } = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// Writes the set and returns the path of its .gdi file.
        /// </summary>
        /// <param name="gdi">The text of the .gdi file.</param>
        /// <param name="lastTrackSectors">The number of sectors of the last track's file.</param>
        /// <param name="tocTracks">The number of tracks that the boot file's table lists; 0 for no table.</param>
        public string Write(string gdi = Gdi, int lastTrackSectors = 320, int tocTracks = 3)
        {
            int[] sectors = { 300, 300, 300, 310, lastTrackSectors };
            for (int i = 0; i < FILE_NAMES.Length; i++)
            {
                using (FileStream track = File.Create(Path.Combine(Folder, FILE_NAMES[i])))
                {
                    track.SetLength(sectors[i] * 2352L);
                }
            }

            byte[] boot = new byte[0x8000];
            Encoding.ASCII.GetBytes("SEGA SEGAKATANA ").CopyTo(boot, 0);
            if (tocTracks > 0)
            {
                // Frame addresses are the addresses plus 150; the top byte is 0x41 for data and 0x01 for audio.
                Encoding.ASCII.GetBytes("TOC1").CopyTo(boot, 0x100);
                uint[] entries = { 0x41000000 | 45150, 0x01000000 | 45600, 0x41000000 | 46060 };
                for (int i = 0; i < entries.Length; i++)
                {
                    BinaryPrimitives.WriteUInt32LittleEndian(boot.AsSpan(0x104 + i * 4), entries[i]);
                }
                boot[0x104 + 97 * 4 + 2] = 3;
                boot[0x104 + 98 * 4 + 2] = (byte)(2 + tocTracks);
                BinaryPrimitives.WriteUInt32LittleEndian(boot.AsSpan(0x104 + 99 * 4), 0x41000000 | 46380);
            }
            using (FileStream track = File.OpenWrite(Path.Combine(Folder, "track03.bin")))
            {
                for (int sector = 0; sector < 16; sector++)
                {
                    track.Position = sector * 2352 + 16;
                    track.Write(boot, sector * 2048, 2048);
                }
            }

            string fileName = Path.Combine(Folder, "disc.gdi");
            File.WriteAllText(fileName, gdi);
            return fileName;
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
