/*
 * Fills one InitItems value with a map size, two team names and per-size ticket counts, all read
 * from plain-text config files. parseInit first scans the height file and stops at the first size
 * line. It then reads the whole init file, and after that the customInit file, but only when that
 * argument differs from its default "init.con". Fields are simply overwritten, so the last
 * matching line wins and custom-file values replace base ones. Fields with no matching line keep
 * their defaults of null or zero.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace LanreMex
{
    class Init
    {
        /// <summary>
        /// A value type, so the caller gets a copy of the result. Its fields start as null for the
        /// names and 0 for the numbers.
        /// </summary>
        public struct InitItems
        {
            public string team1Name;
            public string team2Name;
            /// <summary>
            /// The eight ticket fields cover each pair of size token (16, 32, 64, 128) and team
            /// token (1, 2) on a tickets line. This one is set by size 16, team 1.
            /// </summary>
            public uint ticketsTeam116;
            public uint ticketsTeam216;
            public uint ticketsTeam132;
            public uint ticketsTeam232;
            public uint ticketsTeam164;
            public uint ticketsTeam264;
            public uint ticketsTeam1128;
            public uint ticketsTeam2128;
            /// <summary>
            /// Set from the last space-separated token of the first size line in the height file.
            /// </summary>
            public uint mapSize;
        }

        /// <summary>
        /// All three string arguments are file paths. A missing file, a non-numeric or negative
        /// number, or a line with too few tokens throws instead of returning partial results.
        /// </summary>
        public static InitItems parseInit(string heightData, string init, string customInit = "init.con")
        {
            InitItems initItems = new InitItems();

            using (StreamReader file = new StreamReader(heightData))
            {
                string line;
                while ((line = file.ReadLine()) != null)
                {
                    // Lowercasing makes the match case-insensitive. The trailing space keeps it
                    // from matching a longer command name that starts with the same text.
                    if (line.ToLower().Contains("heightmapcluster.setheightmapsize "))
                    {
                        string[] splittedLine = line.Split(' ');
                        // For example, "HeightmapCluster.setHeightmapSize 2048" splits into two
                        // tokens, and mapSize becomes 2048.
                        initItems.mapSize = UInt32.Parse(splittedLine[splittedLine.Length - 1], CultureInfo.InvariantCulture);
                        // Only the first size line counts. The init loops below never break, so
                        // they keep the last match instead.
                        break;
                    }
                }
            }
            using (StreamReader file = new StreamReader(init))
            {

                string line;
                while ((line = file.ReadLine()) != null)
                {
                    if (line.ToLower().Contains("faction_init"))
                    {
                        // Splitting on both spaces and quotes means a line such as `run
                        // faction_init 1 "MEC"` gives ["run", "faction_init", "1", "", "MEC", ""].
                        // Index 2 is the team and the next-to-last token is the name, because the
                        // closing quote leaves an empty last token.
                        string[] splittedLine = line.Split(' ', '"');
                        // The comparison is exact, so any team token other than "1" or "2" is
                        // ignored.
                        if (splittedLine[2] == "1")
                        {
                            initItems.team1Name = splittedLine[splittedLine.Length - 2];
                        }
                        else if (splittedLine[2] == "2")
                        {
                            initItems.team2Name = splittedLine[splittedLine.Length - 2];
                        }
                    }
                    // This check runs even if the faction check above matched, because both are
                    // plain ifs, not else-if.
                    if (line.ToLower().Contains("gamelogic.setdefaultnumberofticketsex "))
                    {
                        // The line is split on single spaces only, so tabs or doubled spaces shift
                        // the indexes. For example, "gameLogic.setDefaultNumberOfTicketsEx 32 1
                        // 300" gives size "32", team "1" and value 300, which is stored in
                        // ticketsTeam132.
                        string[] splittedLine = line.Split(' ');
                        // Size tokens other than 16, 32, 64 and 128 leave every ticket field
                        // unchanged.
                        if (splittedLine[1] == "16")
                        {
                            if (splittedLine[2] == "1")
                            {
                                initItems.ticketsTeam116 = UInt32.Parse(splittedLine[splittedLine.Length - 1], CultureInfo.InvariantCulture);
                            }
                            else if (splittedLine[2] == "2")
                            {
                                initItems.ticketsTeam216 = UInt32.Parse(splittedLine[splittedLine.Length - 1], CultureInfo.InvariantCulture);
                            }
                        }
                        else if (splittedLine[1] == "32")
                        {
                            if (splittedLine[2] == "1")
                            {
                                initItems.ticketsTeam132 = UInt32.Parse(splittedLine[splittedLine.Length - 1], CultureInfo.InvariantCulture);
                            }
                            else if (splittedLine[2] == "2")
                            {
                                initItems.ticketsTeam232 = UInt32.Parse(splittedLine[splittedLine.Length - 1], CultureInfo.InvariantCulture);
                            }
                        }
                        else if (splittedLine[1] == "64")
                        {
                            if (splittedLine[2] == "1")
                            {
                                initItems.ticketsTeam164 = UInt32.Parse(splittedLine[splittedLine.Length - 1], CultureInfo.InvariantCulture);
                            }
                            else if (splittedLine[2] == "2")
                            {
                                initItems.ticketsTeam264 = UInt32.Parse(splittedLine[splittedLine.Length - 1], CultureInfo.InvariantCulture);
                            }
                        }
                        else if (splittedLine[1] == "128")
                        {
                            if (splittedLine[2] == "1")
                            {
                                initItems.ticketsTeam1128 = UInt32.Parse(splittedLine[splittedLine.Length - 1], CultureInfo.InvariantCulture);
                            }
                            else if (splittedLine[2] == "2")
                            {
                                initItems.ticketsTeam2128 = UInt32.Parse(splittedLine[splittedLine.Length - 1], CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }
            }
            // An ordinal string check against the default. Passing "init.con" explicitly also
            // skips this pass, while any other path is read even if it names the same file as
            // init.
            if (customInit != "init.con")
            {
                using (StreamReader file = new StreamReader(customInit))
                {
                    string line;
                    while ((line = file.ReadLine()) != null)
                    {
                        // The same faction and ticket rules as the init pass. Running later, any
                        // match here overwrites the value read from init.
                        if (line.ToLower().Contains("faction_init"))
                        {
                            string[] splittedLine = line.Split(' ', '"');
                            if (splittedLine[2] == "1")
                            {
                                initItems.team1Name = splittedLine[splittedLine.Length - 2];
                            }
                            else if (splittedLine[2] == "2")
                            {
                                initItems.team2Name = splittedLine[splittedLine.Length - 2];
                            }
                        }
                        if (line.ToLower().Contains("gamelogic.setdefaultnumberofticketsex "))
                        {
                            // As in the init pass, a short line makes index 1 or 2 out of range
                            // and throws.
                            string[] splittedLine = line.Split(' ');
                            if (splittedLine[1] == "16")
                            {
                                if (splittedLine[2] == "1")
                                {
                                    initItems.ticketsTeam116 = UInt32.Parse(splittedLine[splittedLine.Length - 1], CultureInfo.InvariantCulture);
                                }
                                else if (splittedLine[2] == "2")
                                {
                                    initItems.ticketsTeam216 = UInt32.Parse(splittedLine[splittedLine.Length - 1], CultureInfo.InvariantCulture);
                                }
                            }
                            else if (splittedLine[1] == "32")
                            {
                                if (splittedLine[2] == "1")
                                {
                                    initItems.ticketsTeam132 = UInt32.Parse(splittedLine[splittedLine.Length - 1], CultureInfo.InvariantCulture);
                                }
                                else if (splittedLine[2] == "2")
                                {
                                    initItems.ticketsTeam232 = UInt32.Parse(splittedLine[splittedLine.Length - 1], CultureInfo.InvariantCulture);
                                }
                            }
                            else if (splittedLine[1] == "64")
                            {
                                if (splittedLine[2] == "1")
                                {
                                    initItems.ticketsTeam164 = UInt32.Parse(splittedLine[splittedLine.Length - 1], CultureInfo.InvariantCulture);
                                }
                                else if (splittedLine[2] == "2")
                                {
                                    initItems.ticketsTeam264 = UInt32.Parse(splittedLine[splittedLine.Length - 1], CultureInfo.InvariantCulture);
                                }
                            }
                            else if (splittedLine[1] == "128")
                            {
                                if (splittedLine[2] == "1")
                                {
                                    initItems.ticketsTeam1128 = UInt32.Parse(splittedLine[splittedLine.Length - 1], CultureInfo.InvariantCulture);
                                }
                                else if (splittedLine[2] == "2")
                                {
                                    initItems.ticketsTeam2128 = UInt32.Parse(splittedLine[splittedLine.Length - 1], CultureInfo.InvariantCulture);
                                }
                            }
                        }
                    }
                }
            }
            // Returned by value. Names or counts never found remain null or 0, so callers cannot
            // tell "absent" from an explicit zero ticket count.
            return initItems;
        }
    }
}
