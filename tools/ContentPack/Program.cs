using System;
using System.Globalization;
using System.IO;
using MissionLib.Cypher;

namespace ContentPack
{
    /// <summary>
    /// Usage: ContentPack outputDir source|destination ...
    /// Writes each source, encoded, to outputDir/destination, with the key SourcesData.GetPass
    /// gives the destination's file name without extension (e.g. "texts/About.dat" uses
    /// "MissionABOUTgame1073741813"). The transform is symmetric, so CodeStream encodes as well.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: ContentPack outputDir source|destination ...");
                return 1;
            }

            for (int i = 1; i < args.Length; i++)
            {
                string[] pair = args[i].Split('|');
                string destination = Path.Combine(args[0], pair[1]);
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                using (var source = File.OpenRead(pair[0]))
                using (var target = File.Create(destination))
                {
                    CypherUtils.CodeStream(source, target, GetPass(Path.GetFileNameWithoutExtension(destination)));
                }
            }
            return 0;
        }

        /// <summary>
        /// SourcesData.GetPass: the number is int.MaxValue / 2 - 10. The game upper-cases with the
        /// current culture; the names are ASCII, so the invariant culture gives the same key.
        /// </summary>
        private static string GetPass(string name)
        {
            return "Mission" + name.ToUpper(CultureInfo.InvariantCulture) + "game" + (int.MaxValue / 2 - 10);
        }
    }
}
