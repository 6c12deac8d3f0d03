using ImageReader.Stream;
using SEGATools.DiscFileSystem;
using SEGATools.Security;
using System;

namespace GDRomExplorer.ImageFileFormat.GDI
{
    public class InitialProgramProvider : IInitialProgramProvider
    {
        /// <summary>
        /// Gets the initial program from a data track.
        /// </summary>
        /// <param name="track">The track.</param>
        /// <returns></returns>
        public InitialProgram GetInitialProgram(IDiscTrack track)
        {
            try
            {
                byte[] ipBuffer;
                using (DiscSectorStream ipStream = new DiscSectorStream(track.FileInputStream, track.TrackSector))
                {
                    // Exactly the size of the boot file is read, starting at the track's first
                    // sector; only the number of bytes Read actually returns can be relied on to
                    // be filled.
                    ipBuffer = new byte[InitialProgram.IP_FILESIZE];
                    ipStream.Read(ipBuffer, 0, ipBuffer.Length);
                }
                InitialProgram result = InitialProgramConverter.ToInitialProgram(ipBuffer, 0);

                return result;
            }
            catch (Exception ex)
            {
                // Any failure while reading or converting is wrapped so callers see a single
                // format error that names the track and keeps the cause.
                throw new DiscFormatException(String.Format("Invalid boot sector: {0} does not contain a valid boot sector (IP)", track), ex);
            }
        }
    }
}
