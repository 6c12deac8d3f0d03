/*
 * Registers the .gdi extension with its description and returns a new GDImageBuilder each time the
 * converter is requested, so each conversion gets its own validator and boot file provider.
 */
using SEGATools.DiscFileSystem;
using SEGATools.FileFormat;

namespace GDRomExplorer.ImageFileFormat.GDI
{
    /// <summary>
    /// Implements a GDI image file format.
    /// </summary>
    class GDImageFormat : AbstractImageFileFormat
    {
        public override string[] FileExtentions
        {
            get
            {
                return new string[] { ".gdi" };
            }
        }

        public override string[] FileExtentionDescriptions
        {
            get
            {
                return new string[] { "GDROM image file" };
            }
        }

        public override IDiscFileSystemConverter ImageFileConverter
        {
            get
            {
                return new GDImageBuilder();
            }
        }

    }
}
