/*
 * Checks the .gdi plug-in against sets written by GdiImage. It checks that the format reports its
 * extension and opens the file as two sessions. It checks that the boot file's table is read from
 * the first high-density data track. It checks that each broken set in the theory is rejected with
 * a DiscFormatException whose message holds the expected text.
 */
using GDRomExplorer.ImageFileFormat.GDI;
using SEGATools.DiscFileSystem;
using SEGATools.Security;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace GDRomExplorer.ImageFileFormat.Tests
{
    public class GDImageFormatTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own temporary folder,
        /// which Dispose deletes.
        /// </summary>
        private readonly GdiImage image = new GdiImage();

        public void Dispose()
        {
            image.Dispose();
        }

        private static IEnumerable<string> Describe(IDiscSession session)
        {
            // The last field is the track's ToString, which the expected strings match against the
            // bare file name.
            return session.Tracks.Select(track => String.Format("{0} {1} {2} {3}", track.Index, track.LogicalBlockAddress, track.TrackData, track));
        }

        [Fact]
        public void OpensAGdiFileAsTwoSessions()
        {
            GDImageFormat format = new GDImageFormat();

            IDiscFileSystem disc = format.ImageFileConverter.ToDiscFileSystem(image.Write());

            Assert.Equal(new[] { ".gdi" }, format.FileExtentions);
            Assert.Equal(new[] { "GDROM image file" }, format.FileExtentionDescriptions);
            Assert.Equal(new[] { "Single Density", "High Density" }, disc.Sessions.Select(session => session.Name));
            Assert.Equal(new[] { "1 0 Mode1 track01.bin", "2 450 Audio track02.raw" }, Describe(disc.Sessions[0]));
            // Track 4's name keeps its space, so the quoted name in the .gdi text is read as one
            // field.
            Assert.Equal(new[] { "3 45000 Mode1 track03.bin", "4 45450 Audio track 04.raw", "5 45910 Mode1 track05.bin" }, Describe(disc.Sessions[1]));
        }

        [Fact]
        public void ReadsTheBootFileOfTheFirstHighDensityDataTrack()
        {
            string fileName = image.Write();
            IDiscFileSystem disc = new GDImageBuilder().ToDiscFileSystem(fileName);
            InitialProgramProvider provider = new InitialProgramProvider();

            InitialProgram initialProgram = provider.GetInitialProgram(disc.Sessions[1].Tracks[0]);

            // Traced through ToInitialProgram: 45600 − 45150 = 450, less 150 for the data-to-audio
            // change, gives 300. 46060 − 45600 = 460, less 150, gives 310. The lead-out gives
            // 46380 − 46060 = 320, with no type change.
            Assert.Equal(new[] { 300, 310, 320 }, initialProgram.TableOfContent.Tracks.Select(track => track.Size));
            DiscFormatException error = Assert.Throws<DiscFormatException>(() => provider.GetInitialProgram(disc.Sessions[0].Tracks[0]));
            Assert.Contains("track01.bin does not contain a valid boot sector", error.Message);

            // The first sector of the boot file, table included, in the track's last sector: the rest is cut off.
            using (FileStream track = File.Open(Path.Combine(image.Folder, "track03.bin"), FileMode.Open))
            {
                byte[] sector = new byte[2352];
                track.ReadExactly(sector);
                track.Position = 299 * 2352;
                track.Write(sector);
            }
            // 703248 is 299 × 2352, the byte offset of the sector just overwritten, so the track
            // now starts at its last sector.
            File.WriteAllText(fileName, GdiImage.Gdi.Replace("track03.bin 0", "track03.bin 703248"));
            error = Assert.Throws<DiscFormatException>(() => new GDImageBuilder().ToDiscFileSystem(fileName));
            Assert.Contains("track03.bin does not contain a valid boot sector", error.Message);
        }

        /// <summary>
        /// Track 3 starts at 45000 with 300 sectors plus a 150-sector pregap, so track 4 belongs at
        /// 45450: 45451 leaves a gap and 45449 overlaps. A tocTracks of 2 sets the last-track byte
        /// to 4, so the table lists 4 − 3 + 1 = 2 tracks.
        /// </summary>
        [Theory]
        [InlineData("5\n", "five\n", 320, 3, "Wrong track index at line 1")]
        [InlineData("5\n", "100\n", 320, 3, "Too many tracks")]
        [InlineData("track01.bin 0", "track01.bin", 320, 3, "Unable to parse track at line 2")]
        [InlineData("1 0 4", "1 0 ", 320, 3, "Wrong track type")]
        [InlineData("5\n", "6\n", 320, 3, "Number of tracks doesn't match")]
        [InlineData("track01.bin", "missing.bin", 320, 3, "File missing")]
        [InlineData("5\n", "5\n", 299, 3, "track05.bin must be at least 705600 bytes long")]
        [InlineData("45450 0", "45451 0", 320, 3, "Gap between tracks")]
        [InlineData("45450 0", "45449 0", 320, 3, "Tracks overlap")]
        [InlineData("2 450", "3 450", 320, 3, "track with index 2 is missing")]
        [InlineData("5\n", "5\n", 320, 0, "does not contain a valid TOC")]
        [InlineData("5\n", "5\n", 320, 2, "the boot sector indicates 2 tracks")]
        [InlineData("5\n", "5\n", 321, 3, "track05.bin must be 320 sectors long")]
        public void RejectsAFaultyGdiSet(string find, string replacement, int lastTrackSectors, int tocTracks, string message)
        {
            // Only the .gdi text, the size of track05.bin and the table's track count vary; the
            // other files keep their sizes.
            string fileName = image.Write(GdiImage.Gdi.Replace(find, replacement), lastTrackSectors, tocTracks);

            DiscFormatException error = Assert.Throws<DiscFormatException>(() => new GDImageFormat().ImageFileConverter.ToDiscFileSystem(fileName));
            Assert.Contains(message, error.Message);
        }
    }
}
