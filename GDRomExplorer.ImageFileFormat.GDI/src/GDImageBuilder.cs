/*
 * Reads a GDI text file and builds a two-session disc file system from it. The first line holds
 * the track count; each later non-blank line gives a track's index, start LBA, type, sector size,
 * file name and offset. Each parsed line becomes a DiscTrack whose size the validator checks at
 * once, and the track is sorted into a session by its start LBA. Once every line is read, the
 * number of tracks must match the header. The validator then checks the assembled disc, reading
 * the boot file from the second session's first data track.
 */
using ImageReader.DiscSectors;
using SEGATools.DiscFileSystem;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace GDRomExplorer.ImageFileFormat.GDI
{
    /// <summary>
    /// A DiscFileSystemBuilder to use on GDI image files.
    /// </summary>
    public class GDImageBuilder : IDiscFileSystemConverter
    {
        #region Fields

        /// <summary>
        /// Holds the digits of the GDI file formats.
        /// </summary>
        private static readonly Regex gdiRegex = new Regex(
                    @"^(?<index>[1-9]|[1-9][0-9]?)[ \t]+" +
                    @"(?<lba>[0-9]{1,6}?)[ \t]+" +
                    @"(?<type>0|4?)[ \t]+" +
                    @"(?<mode>2352|2048?)[ \t]+" +
                    @"(?<filename>"".+\.\S{1,4}""|\S+\.\S{1,4}?)[ \t]+" + // deal with track names/file names containing whitespace characters (like Tomb Raider)
                    @"(?<offset>[+-]*[0-9]{1,6}?)[ \t]*$"
                    , RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        /// <summary>
        /// The file system validator.
        /// </summary>
        protected IGDIFileSystemValidator Validator;

        /// <summary>
        /// The initial program provider.
        /// </summary>
        protected IInitialProgramProvider IpProvider;
        #endregion // Fields

        #region Constants
        private static readonly string FIRST_SESSION_NAME = "Single Density";
        private static readonly string SECOND_SESSION_NAME = "High Density";
        /// <summary>
        /// Tracks starting below this LBA go to the single density session and all others to the
        /// high density one, e.g. a track at 44999 lands in the first session and one at 45000 in
        /// the second.
        /// </summary>
        private static readonly int HIGH_DENSITY_START_LBA = 45000;

        /// <summary>
        /// These three flags are passed unchanged to the DiscFileSystem constructor.
        /// </summary>
        private static readonly bool SUPPORT_DATA_EXTRACTION = true;
        private static readonly bool SUPPORT_CUE_EXPORT = true;
        private static readonly bool SUPPORT_GDI_EXPORT = true;
        #endregion // Constants


        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="GDImageBuilder"/> class.
        /// </summary>
        public GDImageBuilder()
        {
            // The validator gets this same provider instance and uses it to read the boot file
            // when the whole disc is checked.
            IpProvider = new InitialProgramProvider();
            Validator = new GDIFileSystemValidator(IpProvider);
        }
        #endregion // Constructor

        #region Methods
        /// <summary>
        /// Parse the specified image file.
        /// </summary>
        /// <param name="imageFileName">Name of the image file.</param>
        /// <returns></returns>
        public IDiscFileSystem ToDiscFileSystem(string imageFileName)
        {
            // trackCount is the value declared on the first line; parsedTrackCount counts the
            // track lines actually read, and the two must agree after the loop.
            short trackCount = 0;
            short parsedTrackCount = 0;
            List<IDiscTrack> firstSessionTracks = new List<IDiscTrack>();
            List<IDiscTrack> secondSessionTracks = new List<IDiscTrack>();

            // lineCount is used only in error messages; it starts at 1 for the header and also
            // advances on blank lines, so reported numbers match the file's lines.
            short lineCount = 1;
            using (StreamReader gdiStream = new StreamReader(imageFileName))
            {
                // The first line must be the track count alone; an empty file gives no line and
                // fails the same check.
                string trackCountLine = gdiStream.ReadLine()?.Trim();
                if (!Int16.TryParse(trackCountLine, out trackCount))
                {
                    throw new DiscFormatException(String.Format("Wrong track index at line {0}", lineCount));
                }
                lineCount++;

                if (trackCount > 99) // Though the available TOC in theory permits a maximum of 102 tracks in one session,
                {                    // the GD-ROM format only seems to support a maximum of 99 tracks.
                    throw new DiscFormatException(String.Format("Too many tracks: maximum is 99, got {0}", trackCount));
                }

                // Lines are read until the end of the stream; whitespace-only lines are skipped,
                // and every other line must match the whole pattern.
                while (!gdiStream.EndOfStream)
                {
                    string trackLine = gdiStream.ReadLine().Trim();
                    if (String.IsNullOrEmpty(trackLine))
                    {
                        lineCount++;
                    }
                    else
                    {
                        Match match = gdiRegex.Match(trackLine);
                        if (!match.Success)
                        {
                            throw new DiscFormatException(String.Format("Unable to parse track at line {0}", lineCount));
                        }

                        TrackModeType type;
                        // Type 4 is a data track read as Mode 1 and type 0 an audio track; any
                        // other captured value is rejected.
                        if (match.Groups["type"].Value == "4")
                        {
                            type = TrackModeType.Mode1;
                        }
                        else if (match.Groups["type"].Value == "0")
                        {
                            type = TrackModeType.Audio;
                        }
                        else
                        {
                            throw new DiscFormatException(String.Format("Wrong track type: got {0} whereas 0 for audio or 4 for data was expected", match.Groups["type"].Value));
                        }

                        IDiscSector trackSector = null;
                        // For 2352-byte sectors, data tracks get a Mode 1 raw sector and audio
                        // tracks a plain raw sector; 2048-byte sectors are read as ISO 9660 user
                        // data whatever the type.
                        if (match.Groups["mode"].Value == "2352")
                        {
                            if (type == TrackModeType.Mode1)
                            {
                                trackSector = new CDROMMode1RawSector();
                            }
                            else
                            {
                                trackSector = new RawSector();
                            }
                        }
                        else if (match.Groups["mode"].Value == "2048")
                        {
                            trackSector = new ISO9660Sector();
                        }
                        else
                        {
                            throw new DiscFormatException(String.Format("Wrong track mode: got {0} whereas 2352 or 2048 was expected", match.Groups["mode"].Value));
                        }

                        int index;
                        if (!Int32.TryParse(match.Groups["index"].Value, out index))
                        {
                            throw new DiscFormatException(String.Format("Wrong track index: {0}", match.Groups["index"].Value));
                        }

                        uint logicalBlockAddress;
                        if (!UInt32.TryParse(match.Groups["lba"].Value, out logicalBlockAddress))
                        {
                            throw new DiscFormatException(String.Format("Wrong logical block address: {0}", match.Groups["lba"].Value));
                        }

                        int trackBeginning;
                        // The offset column may carry a sign, e.g. "+0" parses to 0, while a value
                        // such as "--1" matches the pattern but fails here.
                        if (!Int32.TryParse(match.Groups["offset"].Value, out trackBeginning))
                        {
                            throw new DiscFormatException(String.Format("Wrong offset: {0}", match.Groups["offset"].Value));
                        }

                        // All quote marks are removed, so a quoted name containing spaces becomes
                        // a plain path.
                        string trackFileName = match.Groups["filename"].Value.Trim();
                        trackFileName = trackFileName.Replace("\"", "");
                        // A relative name is resolved against the GDI file's own directory, e.g.
                        // "track03.bin" beside C:\img\disc.gdi becomes C:\img\track03.bin.
                        if (!Path.IsPathRooted(trackFileName))
                        {
                            trackFileName = Path.Combine(Path.GetDirectoryName(imageFileName), trackFileName);
                        }
                        // Checking first turns a missing file into a DiscFormatException that
                        // names the full resolved path.
                        if (!File.Exists(trackFileName))
                        {
                            throw new DiscFormatException(String.Format("File missing: {0}", trackFileName));
                        }
                        FileInfo file = new FileInfo(trackFileName);

                        // The file's byte length becomes the track length; CheckDiscTrackSize
                        // requires a whole number of sectors and at least 300 of them, so a
                        // 2352-byte-sector track needs at least 705600 bytes.
                        IDiscTrack track = new DiscTrack(trackFileName, trackBeginning, file.Length, logicalBlockAddress, index, type, trackSector);
                        Validator.CheckDiscTrackSize(track);
                        if (track.LogicalBlockAddress < HIGH_DENSITY_START_LBA)
                        {
                            firstSessionTracks.Add(track);
                        }
                        else
                        {
                            secondSessionTracks.Add(track);
                        }
                        parsedTrackCount++;

                        lineCount++;
                    }
                }
                // Catches both a header that declares more tracks than are listed and extra track
                // lines beyond the declared count.
                if (trackCount != parsedTrackCount)
                {
                    throw new DiscFormatException(String.Format("Number of tracks doesn't match: expected {0}, got {1}", trackCount, parsedTrackCount));
                }
            }

            // Both sessions are created even when one of them received no tracks, because
            // CheckDiscFileSystem reads Sessions[0] and Sessions[1].
            List<IDiscSession> sessions = new List<IDiscSession>() { new DiscSession(1, FIRST_SESSION_NAME, firstSessionTracks), new DiscSession(2, SECOND_SESSION_NAME, secondSessionTracks) };
            IDiscFileSystem resultDiscFileSystem = new DiscFileSystem(imageFileName, sessions, SUPPORT_DATA_EXTRACTION, SUPPORT_CUE_EXPORT, SUPPORT_GDI_EXPORT);
            // Validation runs only on the assembled file system, so a DiscFormatException from it
            // reaches the caller and no file system is returned.
            Validator.CheckDiscFileSystem(resultDiscFileSystem);

            return resultDiscFileSystem;
        }

        #endregion // Methods
    }
}
