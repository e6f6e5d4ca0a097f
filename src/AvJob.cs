/*
 * Collects scanned card images from a folder into AvCardPair entries, one per card prefix. Each
 * entry holds a front and/or back image path and a charset code. ParseFolder2 keeps .png, .jpg and
 * .bmp names that fit a pattern, splits each name into prefix, side and language tag, and merges
 * consecutive files that share a prefix into one pair. A static last-prefix value, shared by every
 * AvJob, makes later parses skip prefixes at or below the last one taken, until ClearLastJobPrefix
 * resets it. DeleteAllFiles removes the image files named by the collected pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using WSBSystem;
using WSBUtility;
using System.Text.RegularExpressions;

namespace WSAScanWzd
{
    // 單筆AvCard資料
    public class AvCardPair
    {
        /// <summary>
        /// Code from ParseCharset for the pair's language tag; it stays 0 when the tag is unknown
        /// or when the pair comes from the parameterless constructor.
        /// </summary>
        public ushort CharSet;
        public string FrontFile;
        public string BackFile;

        /// <summary>
        /// Leading digit group of the file name, which ParseFolder2 uses to decide which files
        /// belong to the same card; pairs built by ParseFolder leave it null.
        /// </summary>
        public string Prefix;

        public AvCardPair(string prefix, ushort charSet)
        {
            Prefix = prefix;
            CharSet = charSet;
        }

        public AvCardPair() { }

        /// <summary>
        /// Moves a lone back image into the front slot, so a pair with one image exposes it as
        /// FrontFile; pairs that have a front, or have neither image, are left unchanged.
        /// </summary>
        public void FixSide()
        {
            if(string.IsNullOrEmpty(FrontFile) && !string.IsNullOrEmpty(BackFile))
            {
                FrontFile = BackFile;
                BackFile = null;
            }
        }
    }

    public class AvJob
    {
        /// <summary>
        /// Shared by all AvJob instances and kept between calls: ParseFolder2 skips any file whose
        /// prefix is not greater than this value, then sets it to the prefix of the last pair in
        /// Files. Null means nothing has been taken yet, and every string compares greater than
        /// null.
        /// </summary>
        private static string lastJobPrefix;
        /// <summary>
        /// Neither parse method clears this list, so repeated calls on one instance append to it,
        /// and ParseFolder2 may merge a new file into the last pair left from an earlier call.
        /// </summary>
        public readonly List<AvCardPair> Files = new List<AvCardPair>();

        /// <summary>
        /// Pairs files by position: a front is remembered until the next file, and a following back
        /// joins it only when their trimmed names are equal; otherwise each side becomes its own
        /// pair. Any exception stops the scan and is logged, leaving the pairs already added in
        /// Files.
        /// </summary>
        [Obsolete]
        public void ParseFolder(string folder)
        {
            try
            {
                var files = Directory.GetFiles(folder)
                    .Where(s => s.EndsWith(".png") || s.EndsWith(".jpg") || s.EndsWith(".bmp"))
                    .OrderBy(f => f)
                    .ToArray();
                string last = null;
                string lastFile = null;
                for (int i = 0; i < files.Length; i++)
                {
                    string filename = Path.GetFileNameWithoutExtension(files[i]);
                    if(string.IsNullOrEmpty(filename))
                        continue;

                    if(!(filename.EndsWith("_F") || filename.EndsWith("_B")))
                        continue;
                            
                    // The pairing key is the name without its last five characters; a name shorter
                    // than five characters throws here, which ends the whole scan through the
                    // catch below.
                    var prefix = filename.Remove(filename.Length - 5);
                    if (filename.EndsWith("_B")) // is back
                    {
                        var pair = new AvCardPair();
                        if (prefix == last) // same pair
                        {
                            pair.BackFile = files[i];
                            pair.FrontFile = lastFile;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(lastFile)) // last is front
                            {
                                if (Path.GetFileNameWithoutExtension(lastFile).EndsWith("_F"))
                                {
                                    AvCardPair front = new AvCardPair() { FrontFile = lastFile };
                                    Files.Add(front);
                                }
                            }
                            // A back without its front stays, as a back-only pair.
                            pair.BackFile = files[i];
                        }
                        Files.Add(pair);
                        // Clearing both markers after a back means a front is only ever paired
                        // with the back that directly follows it.
                        last = null;
                        lastFile = null;
                    }
                    else // is front
                    {
                        // A new front pushes out a remembered front that got no back, adding that
                        // front as a front-only pair.
                        if (prefix != last && !string.IsNullOrEmpty(lastFile))
                        {
                            AvCardPair front = new AvCardPair() { FrontFile = lastFile };
                            Files.Add(front);
                        }
                        last = prefix;
                        lastFile = files[i];
                    }
                }
                // A front still remembered at the end of the list is added on its own.
                if (!string.IsNullOrEmpty(lastFile))
                {
                    AvCardPair front = new AvCardPair() { FrontFile = lastFile };
                    Files.Add(front);
                }
            }
            catch (Exception ex)
            {
                WSSystem.GetSystem().WriteLog("AdfImport", LOG_LEVEL.ERROR, "AvJob parse folder error: " + ex.Message);
            }
        }

        public void ParseFolder2(string folder)
        {
            if (string.IsNullOrEmpty(folder))
            {
                WSSystem.GetSystem().WriteLog("AdfImport", LOG_LEVEL.WARNING, "AvJob got empty folder path!");
                return;
            }
            // Accepts names such as 0012_F_B5 or 0012_B_zh-TW: digits, a side letter, then a tag
            // whose first character is a letter and whose second is a letter or 5, with anything
            // after.
            var regex = new Regex(@"^\d+_(F|B)_[A-Za-z][5A-Za-z].*");
            try
            {
                // The extension test is case-sensitive, so .PNG files are skipped; sorting by path
                // puts files sharing a prefix next to each other, which the merge below depends
                // on.
                var files = Directory.GetFiles(folder)
                    .Where(s => s.EndsWith(".png") || s.EndsWith(".jpg") || s.EndsWith(".bmp"))
                    .OrderBy(f => f)
                    .ToArray();
                for (int i = 0; i < files.Length; i++)
                {
                    string filename = Path.GetFileNameWithoutExtension(files[i]);
                    if (string.IsNullOrEmpty(filename))
                        continue;
                    WSSystem.GetSystem().WriteLog("AdfImport", LOG_LEVEL.TEST, "Parsing file: " + filename);
                    var match = regex.Match(filename);
                    if (!match.Success)
                        continue;
                    // Splitting on both _ and & leaves items[2] as the bare language tag, e.g.
                    // 0012_F_zh-TW&x gives 0012, F and zh-TW.
                    var items = filename.Split(new[] { '_', '&' });
                    var prefix = items[0];
                    // The comparison is textual and ignores case, so prefixes of equal length
                    // order by number but 10 counts as lower than 9; files at or below the last
                    // taken prefix are treated as already handled.
                    if (string.Compare(prefix, lastJobPrefix, StringComparison.InvariantCultureIgnoreCase) <= 0)
                    {
                        WSSystem.GetSystem().WriteLog("AdfImport", LOG_LEVEL.TEST, "Parsing file prefix: " + prefix + " is lower than last: " + lastJobPrefix + "!");
                        continue; // ignore
                    }

                    WSSystem.GetSystem().WriteLog("AdfImport", LOG_LEVEL.TEST, "Parsing success.");
                    var charset = ParseCharset(items[2]);
                    // Only the newest pair is checked, so a file joins a pair only when the
                    // previous accepted file, or the last pair left from an earlier call, has the
                    // same prefix.
                    var last = Files.LastOrDefault();
                    if (last == null)
                    {
                        var pair = new AvCardPair(prefix, charset);
                        if (items[1] == "F")
                            pair.FrontFile = files[i];
                        else
                            pair.BackFile = files[i];
                        Files.Add(pair);
                        continue;
                    }
                    // A merge keeps the charset of the first file seen for the prefix, and a
                    // second file with the same side replaces the earlier path.
                    if (last.Prefix == prefix)
                    {
                        if (items[1] == "F")
                            last.FrontFile = files[i];
                        else
                            last.BackFile = files[i];
                    }
                    else
                    {
                        var pair = new AvCardPair(prefix, charset);
                        if (items[1] == "F")
                            pair.FrontFile = files[i];
                        else
                            pair.BackFile = files[i];
                        Files.Add(pair);
                    }
                }
                // The marker moves only when Files holds a pair; an exception skips this step, so
                // a failed scan leaves the marker where it was.
                if (Files.Count > 0)
                {
                    lastJobPrefix = Files.Last().Prefix;
                    WSSystem.GetSystem().WriteLog("AdfImport", LOG_LEVEL.DEBUG, $"AvJob find {Files.Count} files, last index is {lastJobPrefix}.");
                }
            }
            catch (Exception ex)
            {
                WSSystem.GetSystem().WriteLog("AdfImport", LOG_LEVEL.ERROR, "AvJob parse folder error: " + ex.Message + ", path=" + folder);
            }
        }

        /// <summary>
        /// File.Exists returns false for null, so a missing side is skipped. A failure deleting the
        /// front also skips the back of that pair and is silently ignored; Files itself is not
        /// cleared.
        /// </summary>
        public void DeleteAllFiles()
        {
            foreach (var pair in Files)
            {
                if (pair == null)
                    continue;
                try
                {
                    if (File.Exists(pair.FrontFile))
                        File.Delete(pair.FrontFile);
                    if (File.Exists(pair.BackFile))
                        File.Delete(pair.BackFile);
                }
                catch { }
            }
        }

        /// <summary>
        /// Maps a two-letter tag, or its culture-style alternative, to a fixed code. Matching is
        /// case-sensitive, so B5 and zh-TW both give 0x0404 but b5 falls to the default.
        /// </summary>
        private static ushort ParseCharset(string charset)
        {
            switch (charset)
            {
                case "B5": case "zh-TW":
                    // traditional chinese
                    return 0x0404; // 1028
                case "HK": case "zh-HK":
                    // hong kong, Traditional Chinese
                    return 0x0C04; // 3076
                case "GB": case "zh-CN":
                    // simple chinese
                    return 0x0804; // 2052
                case "EN": case "en":
                    // USA, GBR
                    return 0x09; // 9
                case "GE": case "de":
                    // DCH
                    return 0x07; // 7
                case "FR": case "fr":
                    // Standard French
                    return 0x0C; // 12
                case "IT": case "it":
                    // Italian
                    return 0x10; // 16
                case "ES": case "es":
                    // Traditional Spanish
                    return 0x0A; // 10
                case "NO": case "no":
                    // Norwegian-Bokmal
                    return 0x14; // 20
                case "HU": case "hu":
                    // hungarian
                    return 0x0E; // 14
                case "PL": case "pl":
                    // polish
                    return 0x15; // 21
                case "SE": case "sv":
                    // Swedish
                    return 0x1D; // 29
                case "NL": case "nl":
                    // NLD
                    return 0x13; // 19
                case "TR": case "tr":
                    // Turkish
                    return 0x1F; // 31
                case "RU": case "ru":
                    // Russian
                    return 0x0419; // 1049
                case "JP": case "ja":
                    // Standard Japanese
                    return 0x0411; // 1041
                case "KS": case "ko":
                    // Korean
                    return 0x0412; // 1042
                case "DK": case "da":
                    // Danish
                    return 0x06; // 6
                case "FI": case "fi":
                    // Finnish
                    return 0x0B; // 11
                case "PT": case "pt":
                    // PT
                    return 0x16; // 22
                case "GR": case "el":
                    // Greek
                    return 0x0408; // 1032
                case "BR": case "pt-BR":
                    // Brazilian
                    return 0x0416; // 1046
                case "MX": case "es-MX":
                    // MEX
                    return 0x080A; // 2058
                case "CZ": case "cs":
                    // Czech
                    return 0x0405; // 1029
                case "SK": case "sk":
                    // Slovak
                    return 0x041B; // 1051
                case "AR": case "ar":
                    // Arabic
                    return 0x0401; // 1025
                case "TH": case "th":
                    // Thai
                    return 0x041E; // 1054
                // Unknown tags are logged and give 0, which the pair then carries as its CharSet,
                // and parsing carries on.
                default:
                    WSSystem.GetSystem().WriteLog("AdfImport", LOG_LEVEL.WARNING, "Unsupported language: " + charset);
                    return 0x00; // not supported
            }
        }

        /// <summary>
        /// Lets the next ParseFolder2 call accept every prefix again, including ones taken before.
        /// </summary>
        public static void ClearLastJobPrefix()
        {
            lastJobPrefix = null;
        }
    }

}
