using SEGATools.DiscFileSystem;

namespace GDRomExplorer.ImageFileFormat.GDI
{
    /// <summary>
    /// Validates a file system.
    /// </summary>
    public interface IGDIFileSystemValidator
    {
        /// <summary>
        /// Checks the size of the track.
        /// </summary>
        /// <param name="track">The track.</param>
        void CheckDiscTrackSize(IDiscTrack track);

        /// <summary>
        /// Checks the GDRom file system.
        /// </summary>
        /// <param name="disc">The disc.</param>
        void CheckDiscFileSystem(IDiscFileSystem disc);
    }
}
