using SEGATools.DiscFileSystem;
using SEGATools.Security;

namespace GDRomExplorer.ImageFileFormat.GDI
{
    /// <summary>
    /// Provides information about the initial program (IP, also called boot file) from a GD-Rom file system.
    /// </summary>
    public interface IInitialProgramProvider
    {
        /// <summary>
        /// Gets the initial program from a data track.
        /// </summary>
        /// <param name="track">The track.</param>
        /// <returns></returns>
        InitialProgram GetInitialProgram(IDiscTrack track);
    }
}
