/*
 * Converts per-level user results to and from a compact text form and merges a remote list into a
 * local dictionary. EncodeData writes "uuid,score,stars" records joined by semicolons; DecodeData
 * reads that form back. MergeData keeps the higher score for each level uuid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MissionLib
{
    using Levels;

    public class DataEncoder
    {
        /// <summary>
        /// Appends "uuid,score,stars;" for each item and then drops the final semicolon. For
        /// example, two items give "a,10,3;b,5,1". An empty list gives an empty string.
        /// </summary>
        internal static string EncodeData(List<LevelUserData> data)
        {
            StringBuilder result = new StringBuilder();
            foreach (var item in data)
                result.Append(String.Format("{0},{1},{2};", item.LevelUuid, item.Score, item.Stars));

            if (result.Length > 0)
                result = result.Remove(result.Length - 1, 1);
            
            return result.ToString();
        }

        internal static List<LevelUserData> DecodeData(string data)
        {
            // An empty string, which is what an empty list encodes to, decodes to null rather than
            // to an empty list.
            if (String.IsNullOrEmpty(data))
                return null;

            // Any malformed record, such as a missing field or a non-numeric score or star count,
            // makes the whole decode return null instead of a partial list.
            try
            {
                var result = new List<LevelUserData>();

                foreach (var item in data.Split(';'))
                {
                    var split = item.Split(',');
                    var itemData = new LevelUserData();
                    itemData.LevelUuid = split[0];
                    itemData.Score = Convert.ToInt32(split[1]);
                    itemData.Stars = Convert.ToInt16(split[2]);
                    
                    result.Add(itemData);
                }

                return result;
            }

            catch { return null; }
        }

        /// <summary>
        /// local is passed by ref so that a dictionary created here for a null input reaches the
        /// caller.
        /// </summary>
        internal static void MergeData(ref Dictionary<string, LevelUserData> local, List<LevelUserData> remote)
        {
            if (local == null)
                local = new Dictionary<string, LevelUserData>();
            
            foreach (var item in remote)
            {
                // Remote entries with a score of zero or less are ignored entirely.
                if (item.Score > 0)
                {
                    if (local.ContainsKey(item.LevelUuid))
                    {
                        //Update local score
                        var localData = local[item.LevelUuid];
                        // Score and stars are replaced together, and only when the remote score is
                        // strictly higher. An equal score keeps the local stars.
                        if (localData.Score < item.Score)
                        {
                            localData.Score = item.Score;
                            localData.Stars = item.Stars;
                        }
                    }
                    else
                        //Insert score from server
                        local.Add(item.LevelUuid, item);
                }
            }
        }
    }
}
