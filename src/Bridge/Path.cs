using System;
using System.Collections.Generic;
using System.Linq;
using IxteRex.Helpers;

namespace IxteRex.Bridge
{
    public class Path
    {
        public static string GetFileName(string relFile)
        {             
            return ParsePath(relFile).Item2;
        }

        public static string GetFileFolderPath(string relFile)
        {
            // With no folders, return an empty string rather than joining an empty list.
            if(ParsePath(relFile).Item1.Count == 0)
            {
                return "";
            }
            return ParsePath(relFile).Item1.MyJoin(Consts.DirSep);
        }

        /// <summary>
        /// The last DirSep-separated segment is the file name and the rest are folders. For
        /// example, segments a, b, c.txt give ([a, b], "c.txt"). With no separator, the folder list
        /// is empty.
        /// </summary>
        public static Tuple<List<string>,string> ParsePath(string path)
        {
            var splits = path.Split(Consts.DirSep);
            var fileName = splits.Last();
            
            return new Tuple<List<string>, string>(splits.TakeAllButLast().ToList(),fileName);
        }
    }
}
