/*
 * Checks that the ISO9660 plug-in names the .iso extension and opens a plain file as one session
 * holding one Mode1 track of 2048-byte sectors.
 */
using GDRomExplorer.ImageFileFormat.ISO9660;
using SEGATools.DiscFileSystem;
using System.IO;
using Xunit;

namespace GDRomExplorer.ImageFileFormat.Tests
{
    public class ISO9660ImageFormatTests
    {
        [Fact]
        public void OpensAnIsoFileAsOneDataTrack()
        {
            string fileName = Path.GetTempFileName();
            try
            {
                // Ten zeroed 2048-byte sectors; the track's length is then the file's byte count,
                // 20480.
                File.WriteAllBytes(fileName, new byte[10 * 2048]);
                ISO9660ImageFormat format = new ISO9660ImageFormat();

                IDiscFileSystem disc = format.ImageFileConverter.ToDiscFileSystem(fileName);

                Assert.Equal(new[] { ".iso" }, format.FileExtentions);
                Assert.Equal(new[] { "ISO9660 image file" }, format.FileExtentionDescriptions);
                IDiscTrack track = Assert.Single(Assert.Single(disc.Sessions).Tracks);
                Assert.Equal(TrackModeType.Mode1, track.TrackData);
                Assert.Equal(10 * 2048, track.Length);
                Assert.Equal(2048, track.TrackSector.Size);
            }
            finally
            {
                // The temporary file is deleted even when an assertion fails.
                File.Delete(fileName);
            }
        }
    }
}
