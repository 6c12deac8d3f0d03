using SEGATools.DiscFileSystem;
using SEGATools.Security;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GDRomExplorer.ImageFileFormat.GDI
{
    internal class GDIFileSystemValidator : IGDIFileSystemValidator
    {
        #region Fields

        /// <summary>
        /// Gets the initial program provider.
        /// </summary>
        /// <value>The ip provider.</value>
        private IInitialProgramProvider IpProvider
        {
            get;
            set;
        }

        #endregion // Fields

        #region Constants

        /// <summary>
        /// The minimum size in sector a data track must be when loaded in the disc drive.
        /// </summary>
        private static readonly int TRACK_MINIMUM_SIZE_IN_SECTORS = 300;
        #endregion // Constants

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GDIFileSystemValidator"/> class.
        /// </summary>
        /// <param name="IpProvider">The ip provider.</param>
        public GDIFileSystemValidator(IInitialProgramProvider IpProvider)
        {
            this.IpProvider = IpProvider;
        }
        #endregion // Constructors

        #region Methods

        /// <summary>
        /// Checks the disc file system.
        /// </summary>
        /// <param name="disc">The disc.</param>
        public void CheckDiscFileSystem(IDiscFileSystem disc)
        {
            // Only two sessions are ever read: the first holds the single-density tracks and the
            // second the high-density tracks, as the builder always creates them, and a disc with
            // fewer sessions makes this indexing throw.
            IDiscSession firstSession = disc.Sessions[0];
            IDiscSession secondSession = disc.Sessions[1];

            // The boot sector is read from the first data track of the high-density session, so a
            // failure to read it surfaces as a DiscFormatException before any track checks run.
            InitialProgram initialProgram = IpProvider.GetInitialProgram(secondSession.FirstDataTrack);

            // The track-by-track comparison runs before the total-size check, so a count or
            // single-size mismatch is reported with the more precise message.
            CheckInitialProgramAndHighDensityTracksMatch(initialProgram, secondSession);
            CheckInitialProgramAndHighDensitySizesMatch(initialProgram, secondSession);

            // Both sessions are joined in order, so numbering and gap checks run across the
            // session boundary as well as within each session.
            List<IDiscTrack> tracks = firstSession.Tracks.Concat(secondSession.Tracks).ToList();

            CheckTrackIndexesAreConsecutive(tracks);
            CheckTrackGapAndOverlap(tracks);
        }

        /// <summary>
        /// Checks the size of the track.
        /// </summary>
        /// <param name="track">The track.</param>
        public void CheckDiscTrackSize(IDiscTrack track)
        {
            // A track must hold a whole number of sectors and at least 300 of them; with 2352-byte
            // sectors that is 705600 bytes, with 2048-byte sectors 614400 bytes.
            if (track.Length % track.TrackSector.Size != 0 || track.Length / track.TrackSector.Size < TRACK_MINIMUM_SIZE_IN_SECTORS)
                throw new DiscFormatException(String.Format("Invalid track size: {0} must be at least {1} bytes long and its size must a multiple of {2}.", Path.GetFileName(track.FileName), TRACK_MINIMUM_SIZE_IN_SECTORS * track.TrackSector.Size, track.TrackSector.Size));
        }

        /// <summary>
        /// Checks the track indexes are consecutive.
        /// </summary>
        /// <param name="tracks">The tracks.</param>
        private void CheckTrackIndexesAreConsecutive(IList<IDiscTrack> tracks)
        {
            IDiscTrack previousTrack = null;
            foreach (IDiscTrack track in tracks)
            {
                // Only neighbouring entries are compared, so the first index may be anything, but
                // each following one must be exactly one more, in the order the tracks were
                // listed.
                if (previousTrack != null && previousTrack.Index + 1 != track.Index)
                {
                    throw new DiscFormatException(String.Format("Track indexes are not consecutive: track with index {0} is missing", previousTrack.Index + 1));
                }
                previousTrack = track;
            }
        }

        /// <summary>
        /// Checks the track gap and overlap.
        /// </summary>
        /// <param name="tracks">The tracks.</param>
        private void CheckTrackGapAndOverlap(IList<IDiscTrack> tracks)
        {
            IDiscTrack previousTrack = null;
            foreach (IDiscTrack track in tracks)
            {
                if (previousTrack != null)
                {
                    // End address is the last sector used: a track at address 0 with 4704000 bytes
                    // of 2352-byte sectors covers 2000 sectors and ends at 1999.
                    long previousTrackEndLBA = previousTrack.LogicalBlockAddress + previousTrack.Length / previousTrack.TrackSector.Size - 1;
                    // A 150-sector pregap is expected wherever the track type changes, for example
                    // from audio to data; between tracks of the same type none is added.
                    int pregap = previousTrack.TrackData != track.TrackData ? 150 : 0;
                    // Overlap is checked across sessions too, while the gap check below applies
                    // only within one session, since the second session starts at a fixed address
                    // far past the first.
                    if (AreTracksOverlapping(previousTrackEndLBA + pregap, track.LogicalBlockAddress))
                    {
                        throw new DiscFormatException(String.Format("Tracks overlap detected: track {0} overlaps track {1}", Path.GetFileName(previousTrack.FileName), Path.GetFileName(track.FileName)));
                    }
                    else if (previousTrack.Session == track.Session && !AreTracksContinuous(previousTrackEndLBA + pregap, track.LogicalBlockAddress))
                    {
                        throw new DiscFormatException(String.Format("Gap between tracks: tracks {0} and {1} are not continuous", Path.GetFileName(previousTrack.FileName), Path.GetFileName(track.FileName)));
                    }

                }
                previousTrack = track;
            }
        }

        /// <summary>
        /// Checks if the initial program track info and the high density tracks match.
        /// </summary>
        /// <param name="initialProgram">The initial program.</param>
        /// <param name="highDensity">The high density.</param>
        private void CheckInitialProgramAndHighDensityTracksMatch(InitialProgram initialProgram, IDiscSession highDensity)
        {
            CheckInitialProgramAndHighDensityTrackCountsMatch(initialProgram, highDensity);

            // Relies on the count check above having passed, so both lists have the same length
            // and the index stays in range for the high-density tracks.
            for (int i = 0; i < initialProgram.TableOfContent.Tracks.Count; i++)
            {
                InitialProgramTrackInfo trackInfo = initialProgram.TableOfContent.Tracks[i];
                IDiscTrack highDensityTrack = highDensity.Tracks[i];

                // Size in sectors is the file length divided by the sector size; the earlier size
                // check ensures this divides exactly.
                long trackSize = highDensityTrack.Length / highDensityTrack.TrackSector.Size;
                if (trackSize != trackInfo.Size)
                {
                    throw new DiscFormatException(String.Format("Invalid track size: {0} must be {1} sectors long", highDensityTrack, trackInfo.Size));
                }
            }
        }

        /// <summary>
        /// Checks if the initial program session size and the high density sessions match.
        /// </summary>
        /// <param name="initialProgram">The initial program.</param>
        /// <param name="highDensity">The high density.</param>
        private void CheckInitialProgramAndHighDensitySizesMatch(InitialProgram initialProgram, IDiscSession highDensity)
        {
            long actualSessionSize = 0;
            foreach (IDiscTrack track in highDensity.Tracks)
            {
                actualSessionSize += track.Length / track.TrackSector.Size;
            }

            // Sums the sector counts from the boot sector's table; this matches the per-track
            // check unless the table itself is inconsistent, so it stands as a second guard.
            long expectedSessionSize = initialProgram.TableOfContent.Tracks.Sum(track => track.Size);
            if (actualSessionSize != expectedSessionSize)
            {
                throw new DiscFormatException(String.Format("Invalid session size: the high density session must be {0} sectors long", expectedSessionSize));
            }
        }

        /// <summary>
        /// Checks if the initial program track counts and the high density tracks counts match.
        /// </summary>
        /// <param name="initialProgram">The initial program.</param>
        /// <param name="highDensity">The high density.</param>
        private void CheckInitialProgramAndHighDensityTrackCountsMatch(InitialProgram initialProgram, IDiscSession highDensity)
        {
            // A boot sector without a table of contents is rejected here, before any of its tracks
            // are read.
            if (initialProgram.TableOfContent == null)
            {
                throw new DiscFormatException("Invalid boot sector: the boot sector does not contain a valid TOC");
            }
            if (initialProgram.TableOfContent.Tracks.Count != highDensity.Tracks.Count)
            {
                throw new DiscFormatException(String.Format("Invalid number of tracks: the boot sector indicates {0} tracks whereas the {1} contains {2}", initialProgram.TableOfContent.Tracks.Count, highDensity.Name, highDensity.Tracks.Count));
            }
        }

        /// <summary>
        /// Determines whether two tracks are overlapping.
        /// </summary>
        /// <param name="firstTrackEndLBA">The first track end LBA.</param>
        /// <param name="secondTrackStartLBA">The second track start LBA.</param>
        /// <returns></returns>
        private bool AreTracksOverlapping(long firstTrackEndLBA, long secondTrackStartLBA)
        {
            return (firstTrackEndLBA >= secondTrackStartLBA);
        }

        /// <summary>
        /// Determines whether two tracks are continues.
        /// </summary>
        /// <param name="firstTrackEndLBA">The first track end LBA.</param>
        /// <param name="secondTrackStartLBA">The second track start LBA.</param>
        /// <returns></returns>
        private bool AreTracksContinuous(long firstTrackEndLBA, long secondTrackStartLBA)
        {
            // Continuous means the next track starts on the sector right after the previous end
            // plus any pregap; for example, an end at 1999 with a 150-sector pregap requires the
            // next start to be 2150.
            return (firstTrackEndLBA + 1 == secondTrackStartLBA);
        }
        #endregion // Methods
    }
}
