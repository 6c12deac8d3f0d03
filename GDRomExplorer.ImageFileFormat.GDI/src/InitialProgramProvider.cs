using ImageReader.Stream;
using SEGATools.DiscFileSystem;
using SEGATools.Security;
using System;
using System.IO;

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
                    // sector; Read gives fewer bytes only when the track ends first, and such a
                    // track holds no whole boot file.
                    ipBuffer = new byte[InitialProgram.IP_FILESIZE];
                    int read = ipStream.Read(ipBuffer, 0, ipBuffer.Length);
                    if (read < ipBuffer.Length)
                    {
                        throw new EndOfStreamException(String.Format("Only {0} of {1} bytes of the boot file could be read", read, ipBuffer.Length));
                    }
                }
                return InitialProgramConverter.ToInitialProgram(ipBuffer, 0);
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
