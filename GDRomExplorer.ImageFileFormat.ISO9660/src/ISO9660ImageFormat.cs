/*
 * Describes ISO9660 image files: the .iso extension, its display text, and a converter that reads
 * them with the ISO9660 sector layout.
 */
using SEGATools.FileFormat;
using SEGATools.DiscFileSystem;
using ImageReader.ISOReader;
using ImageReader.DiscSectors;

namespace GDRomExplorer.ImageFileFormat.ISO9660
{
    class ISO9660ImageFormat : AbstractImageFileFormat
    {
        public override string[] FileExtentions
        {
            get
            {
                return new string[]{ 
                    ".iso"                
                };
            }
        }
        /// <summary>
        /// Holds one description, in the same position as the one extension above.
        /// </summary>
        public override string[] FileExtentionDescriptions
        {
            get
            {
                return new string[]{ 
                    "ISO9660 image file"                
                };
            }
        }

    

        public override IDiscFileSystemConverter ImageFileConverter
        {
            get 
            {
                // Each read of this property builds a new converter and sector object, so no
                // instance is shared between reads.
                return new GenericImageConverter(new ImageReader.DiscSectors.ISO9660Sector());
            }
        }

    }
}
