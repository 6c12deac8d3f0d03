// Does the host program's part: loads the image-format plug-ins lying beside it, picks one by the file's extension
// and opens the image with it.
using SEGATools.DiscFileSystem;
using SEGATools.FileFormat;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace GDRomExplorer.Example
{
    internal static class Program
    {
        /// <summary>
        /// Opens each image file given on the command line and prints its sessions and tracks.
        /// </summary>
        /// <param name="args">The image files.</param>
        /// <returns>0 when every file was opened, else 1.</returns>
        private static int Main(string[] args)
        {
            List<AbstractImageFileFormat> formats = LoadFormats();
            if (args.Length == 0)
            {
                Console.WriteLine("usage: dotnet run --project example -- <image.gdi or image.iso> ...");
                PrintFormats(formats);
                return 1;
            }

            int result = 0;
            foreach (string fileName in args)
            {
                AbstractImageFileFormat format = formats.FirstOrDefault(candidate => candidate.FileExtentions.Contains(Path.GetExtension(fileName), StringComparer.OrdinalIgnoreCase));
                if (format == null)
                {
                    Console.WriteLine(String.Format("{0}: no plug-in takes this extension", fileName));
                    PrintFormats(formats);
                    result = 1;
                    continue;
                }
                try
                {
                    PrintDisc(format.ImageFileConverter.ToDiscFileSystem(fileName));
                }
                catch (DiscFormatException ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                    result = 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Creates every image file format of the plug-in assemblies beside the program.
        /// </summary>
        private static List<AbstractImageFileFormat> LoadFormats()
        {
            return Directory.GetFiles(AppContext.BaseDirectory, "GDRomExplorer.ImageFileFormat.*.dll")
                .SelectMany(file => Assembly.LoadFrom(file).GetTypes())
                .Where(type => type.IsSubclassOf(typeof(AbstractImageFileFormat)) && !type.IsAbstract)
                .Select(type => (AbstractImageFileFormat)Activator.CreateInstance(type))
                .ToList();
        }

        private static void PrintFormats(List<AbstractImageFileFormat> formats)
        {
            Console.WriteLine("Image files the plug-ins take:");
            foreach (AbstractImageFileFormat format in formats)
            {
                for (int i = 0; i < format.FileExtentions.Length; i++)
                {
                    Console.WriteLine(String.Format("  {0}  {1}", format.FileExtentions[i], format.FileExtentionDescriptions[i]));
                }
            }
        }

        private static void PrintDisc(IDiscFileSystem disc)
        {
            foreach (IDiscSession session in disc.Sessions)
            {
                Console.WriteLine(session.Name);
                foreach (IDiscTrack track in session.Tracks)
                {
                    Console.WriteLine(String.Format("  track {0}: LBA {1}, {2}, {3}-byte sectors, {4} sectors, {5}", track.Index, track.LogicalBlockAddress, track.TrackData, track.TrackSector.Size, track.Length / track.TrackSector.Size, track));
                }
            }
        }
    }
}
