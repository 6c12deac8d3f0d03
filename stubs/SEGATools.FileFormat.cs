// Stands in for the host program's library SEGATools: the members that the plug-ins use, nothing more.
using SEGATools.DiscFileSystem;

namespace SEGATools.FileFormat
{
    /// <summary>
    /// An image file format; the host finds its subclasses in the plug-ins by reflection.
    /// </summary>
    public abstract class AbstractImageFileFormat
    {
        /// <summary>
        /// Gets the file extensions of the format, such as ".iso".
        /// </summary>
        public abstract string[] FileExtentions { get; }

        /// <summary>
        /// Gets the descriptions of the file extensions, by position.
        /// </summary>
        public abstract string[] FileExtentionDescriptions { get; }

        /// <summary>
        /// Gets the converter that opens an image file of the format.
        /// </summary>
        public abstract IDiscFileSystemConverter ImageFileConverter { get; }
    }
}
