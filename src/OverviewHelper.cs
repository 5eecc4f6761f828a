/*
 * Lists the map folders of a mod, lets the user pick maps from a list box, and then builds
 * overview helper files for each picked map. getMaps fills three arrays that share one index per
 * map (folder path, folder name, display name) and binds a list of display strings in the same
 * order. getSelectedMaps copies the rows whose list items are selected, and generate reads only
 * those copies. So getMaps must run before getSelectedMaps, and both before generate. For each
 * map, generate gathers gameplay, height and init files into a temp folder under outputDir, parses
 * them and hands them to OverviewDrawer. Route failure text from every map is joined and given to
 * setComplete.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using System.Windows.Controls;

namespace LanreMex
{
    class OverviewHelper
    {
        public string modDir = string.Empty;
        public string outputDir = string.Empty;
        /// <summary>
        /// Options handed on to OverviewDrawer.drawOverview. useZips chooses between reading
        /// entries from server.zip and client.zip and copying loose files from the map folder.
        /// checkRoutes also skips fetching the minimap image.
        /// </summary>
        public bool selectRoutes = false, checkRoutes = false, cpNames = true, routes = true, galleryStyle = false, drawCA = true, useZips = true, zoomMinimap = true;
        public ProgressWindow progress;
        public ProgressMethods progressMethods;
        /// <summary>
        /// Filled by getMaps. mapDirs, mapFolders and mapNames share one index per map, in list box
        /// order.
        /// </summary>
        string[] mapDirs;
        string[] mapFolders;
        string[] mapNames;
        /// <summary>
        /// Filled by getSelectedMaps with the selected rows of the arrays above, still sharing one
        /// index per map.
        /// </summary>
        string[] selectedMaps;
        string[] selectedMapDirs;
        string[] selectedMapFolders;
        string[] selectedMapNames;
        /// <summary>
        /// Set by the progress window when it closes during a run. generate checks it when each map
        /// starts, and clears it once every map has ended.
        /// </summary>
        public bool cancelling = false;
        /// <summary>
        /// Read from the registry in getMaps. It picks the localization folder that must exist and
        /// is passed to GPO.parseGPO.
        /// </summary>
        string locLanguage;
        List<string> mapFoldersList = new List<string>();
        List<string> mapNamesList = new List<string>();
        List<string> mapListSource = new List<string>();
        List<string> selectedMapsList = new List<string>();
        List<string> selectedMapDirsList = new List<string>();
        List<string> selectedMapFoldersList = new List<string>();
        List<string> selectedMapNamesList = new List<string>();

        public bool getMaps(ListBox mapList)
        {
            // Opens the 32-bit view of HKLM. If the game key is absent, or it has no Language
            // value, the language falls back to English.
            using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey prKey = localKey.OpenSubKey(@"SOFTWARE\Electronic Arts\EA Games\Battlefield 2"))
            {
                locLanguage = prKey != null ? (string)prKey.GetValue("Language", "English") : "English";
            }

            if (String.IsNullOrWhiteSpace(modDir))
            {
                progressMethods.showMessage(LanreMex.Properties.Resources.error_structuredModFolder, "Error", System.Drawing.SystemIcons.Error);
                return false;
            }

            mapFoldersList.Clear();
            mapNamesList.Clear();

            // Both levels and localization/<language> must exist under modDir. Otherwise the same
            // structure error as an empty modDir is shown.
            if (System.IO.Directory.Exists(modDir + "/levels/") && System.IO.Directory.Exists(String.Format("{0}/localization/{1}", modDir, locLanguage)))
            {
                string[] allDirs = System.IO.Directory.GetDirectories(modDir + @"\levels\");
                List<string> listDirs = new List<string>();
                listDirs.Clear();

                // Skips any folder whose path contains .svn.
                for (int i = 0; i < allDirs.Length; i++)
                    if (!allDirs[i].Contains(".svn"))
                        listDirs.Add(allDirs[i]);

                mapDirs = listDirs.ToArray();

                for (int i = 0; i < mapDirs.Length; ++i)
                {
                    // The last path segment is the map's folder name. For example ...\levels\mymap
                    // gives mymap, and the map must have info\mymap.desc.
                    string[] mapNameSplit = (mapDirs[i].Split('\\', '/'));

                    if (System.IO.File.Exists(String.Format("{0}/info/{1}.desc", mapDirs[i], mapNameSplit[mapNameSplit.Length - 1])))
                    {
                        mapFoldersList.Add(mapNameSplit[mapNameSplit.Length - 1]);

                        using (XmlTextReader reader = new XmlTextReader(String.Format("{0}/info/{1}.desc", mapDirs[i], mapNameSplit[mapNameSplit.Length - 1])))
                        {
                            // Adds the trimmed text of each element named name, in any letter
                            // case, as a display name.
                            while (reader.Read())
                                if (reader.Name.ToLower() == "name")
                                    mapNamesList.Add(reader.ReadElementContentAsString().Trim());
                        }
                    }
                    else
                    {
                        // Drops a folder that has no .desc file from mapDirs, then steps i back so
                        // the folder shifted into slot i is not skipped. This keeps mapDirs in
                        // step with mapFoldersList.
                        List<string> mapTemp = new List<string>(mapDirs);
                        mapTemp.RemoveAt(i);
                        mapDirs = mapTemp.ToArray();
                        --i;
                    }
                }
            }
            else
            {
                progressMethods.showMessage(LanreMex.Properties.Resources.error_structuredModFolder, "Error", System.Drawing.SystemIcons.Error);
                return false;
            }

            mapFolders = mapFoldersList.ToArray();
            mapNames = mapNamesList.ToArray();

            for (int i = 0; i < mapNames.Length; ++i)
            {
                // A blank name stops the whole scan with an error naming that map folder, and
                // nothing is bound to the list.
                if (String.IsNullOrWhiteSpace(mapNames[i]))
                {
                    progressMethods.showMessage(String.Format("{0} {1}", mapDirs[i], LanreMex.Properties.Resources.error_descFile), "Error", System.Drawing.SystemIcons.Error);
                    return false;
                }
            }

            mapListSource.Clear();

            // Each list entry reads as Name (folder), at the same index as the arrays.
            for (int i = 0; i < mapNames.Length; ++i)
                mapListSource.Add(String.Format("{0} ({1})", mapNames[i], mapFolders[i]));

            // WPF will not allow Items.Clear while ItemsSource is set, so the source is detached
            // first. Binding again to the same List instance then makes the list box show its new
            // contents, since List<T> sends no change notices.
            mapList.ItemsSource = null;
            mapList.Items.Clear();
            mapList.ItemsSource = mapListSource;

            return true;
        }

        /// <summary>
        /// Only checks that outputDir exists. Writability is not tested.
        /// </summary>
        public bool checkOutput()
        {
            if (!System.IO.Directory.Exists(outputDir))
            {
                progressMethods.showMessage(LanreMex.Properties.Resources.error_outputDir, "Error", System.Drawing.SystemIcons.Error);
                return false;
            }

            return true;
        }

        public bool getSelectedMaps(ListBox mapList)
        {
            selectedMapsList.Clear();
            selectedMapDirsList.Clear();
            selectedMapFoldersList.Clear();
            selectedMapNamesList.Clear();

            // Item index i matches the array index because the list box is bound to mapListSource,
            // which getMaps built in array order.
            for (int i = 0; i < mapList.Items.Count; ++i)
            {
                if (mapList.SelectedItems.Contains(mapList.Items[i]))
                {
                    selectedMapsList.Add((string)mapList.Items[i]);
                    selectedMapDirsList.Add(mapDirs[i]);
                    selectedMapFoldersList.Add(mapFolders[i]);
                    selectedMapNamesList.Add(mapNames[i]);
                }
            }

            selectedMaps = selectedMapsList.ToArray();
            selectedMapDirs = selectedMapDirsList.ToArray();
            selectedMapFolders = selectedMapFoldersList.ToArray();
            selectedMapNames = selectedMapNamesList.ToArray();

            // An empty selection shows an error and returns false, and the emptied selected arrays
            // stay as they are.
            if (selectedMaps.Length == 0)
            {
                progressMethods.showMessage(LanreMex.Properties.Resources.error_selectMaps, "Error", System.Drawing.SystemIcons.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs on the progress window's background thread, with maps processed in parallel and
        /// every UI update sent through progressMethods. If an extraction or copy fails, that map's
        /// body returns early, so its temp folder stays and the bar does not advance for it.
        /// </summary>
        public void generate()
        {
            // Shared by every parallel map body. Each append is made under routeFailsLock.
            string routeFails = "";
            object routeFailsLock = new object();
            progressMethods.initializeTime();
            Stopwatch time = new Stopwatch();
            time.Start();
            progressMethods.updateProgressHeader("Generating PR:BF2 Map Overview Helpers");
            // The bar runs from 0 to the number of selected maps and advances once per map that
            // finishes.
            progressMethods.updateProgressBarValues(0, (uint)selectedMaps.Length);
            progressMethods.showTime();

            Parallel.For(0, selectedMaps.Length, i =>
            {
                // Cancellation is only checked when a map body starts. Maps already running go on
                // to their end.
                if (cancelling)
                {
                    return;
                }

                progressMethods.updateProgressText("Current Map: " + selectedMapNames[i]);

                Utils.createDirectory(String.Format(@"{0}\{1}", outputDir, selectedMapFolders[i]), progressMethods);

                string[] gamemodes = GPO.getGamemodes(selectedMapDirs[i], selectedMapFolders[i]);

                List<GPO.GPOItems> gpoList = new List<GPO.GPOItems>();

                for (int j = 0; j < gamemodes.Length; ++j)
                {
                    // Each gamemode gets its own temp subfolder, so the GamePlayObjects.con files
                    // of different gamemodes do not overwrite each other.
                    Utils.createDirectory(String.Format(@"{0}\{1}\temp\{2}", outputDir, selectedMapFolders[i], gamemodes[j]), progressMethods);
                    if (useZips)
                    {
                        if (!Utils.extractFile(selectedMapDirs[i] + @"\server.zip", String.Format(@"GameModes/{0}/GamePlayObjects.con", gamemodes[j]), String.Format(@"{0}\{1}\temp\{2}", outputDir, selectedMapFolders[i], gamemodes[j]), progressMethods))
                            return;
                    }
                    else
                    {
                        try
                        {
                            File.Copy(String.Format(@"{0}\GameModes\{1}\GamePlayObjects.con", selectedMapDirs[i], gamemodes[j]), String.Format(@"{0}\{1}\temp\{2}\GamePlayObjects.con", outputDir, selectedMapFolders[i], gamemodes[j]), true);
                        }
                        catch(Exception e)
                        {
                            progressMethods.showMessage(e.Message, "Copy Error", System.Drawing.SystemIcons.Error);
                            return;
                        }
                    }

                    // Splits a gamemode such as gpm_cq/64 into gamemode cq and layer 64. The code
                    // needs a slash in every gamemode, or split[1] throws.
                    string[] split = gamemodes[j].Replace("gpm_", string.Empty).Split('/');
                    string gpmGamemode = split[0];
                    string gpmLayer = split[1];

                    // Any cq inside the gamemode name becomes aas, so in the example above the
                    // gamemode passed to parseGPO is aas.
                    if (gpmGamemode.Contains("cq"))
                        gpmGamemode = gpmGamemode.Replace("cq", "aas");

                    List<string> fails;
                    // Parses the copied file. Failure lines from the out list are joined with
                    // newlines and added under the lock.
                    gpoList.Add(GPO.parseGPO(String.Format(@"{0}\{1}\temp\{2}\GamePlayObjects.con", outputDir, selectedMapFolders[i], gamemodes[j]), modDir, locLanguage, selectedMapFolders[i], gpmGamemode, gpmLayer, out fails));
                    
                    if(fails.Count > 0)
                        lock (routeFailsLock)
                            routeFails += String.Join("\n", fails) + "\n";
                }

                // One GPO result was added per gamemode in the loop above, so gpoItemsArray[j]
                // pairs with gamemodes[j].
                GPO.GPOItems[] gpoItemsArray = gpoList.ToArray();

                if (useZips)
                {
                    // HeightData.con and Init.con are fetched once per map into the temp root, and
                    // every gamemode shares them.
                    if (!Utils.extractFile(selectedMapDirs[i] + @"\server.zip", "HeightData.con", String.Format(@"{0}\{1}\temp", outputDir, selectedMapFolders[i]), progressMethods))
                        return;
                    
                    if (!Utils.extractFile(selectedMapDirs[i] + @"\server.zip", "Init.con", String.Format(@"{0}\{1}\temp", outputDir, selectedMapFolders[i]), progressMethods))
                        return;
                }
                else
                {
                    try
                    {
                        File.Copy(String.Format(@"{0}\HeightData.con", selectedMapDirs[i]), String.Format(@"{0}\{1}\temp\HeightData.con", outputDir, selectedMapFolders[i]), true);
                        File.Copy(String.Format(@"{0}\Init.con", selectedMapDirs[i]), String.Format(@"{0}\{1}\temp\Init.con", outputDir, selectedMapFolders[i]), true);
                    }
                    catch (Exception e)
                    {
                        progressMethods.showMessage(e.Message, "Copy Error", System.Drawing.SystemIcons.Error);
                        return;
                    }
                }

                List<Init.InitItems> initList = new List<Init.InitItems>();
                for (int j = 0; j < gamemodes.Length; ++j)
                {
                    if (useZips)
                    {
                        // The init file named by each gamemode's parsed GPO is a path relative to
                        // the map folder. It is fetched into the temp root under that same
                        // relative path.
                        if (!Utils.extractFile(selectedMapDirs[i] + @"\server.zip", gpoItemsArray[j].init, String.Format(@"{0}\{1}\temp", outputDir, selectedMapFolders[i]), progressMethods))
                            return;
                    }
                    else
                    {
                        try
                        {
                            File.Copy(String.Format(@"{0}\{1}", selectedMapDirs[i], gpoItemsArray[j].init), String.Format(@"{0}\{1}\temp\{2}", outputDir, selectedMapFolders[i], gpoItemsArray[j].init), true);
                        }
                        catch (Exception e)
                        {
                            progressMethods.showMessage(e.Message, "Copy Error", System.Drawing.SystemIcons.Error);
                            return;
                        }
                    }
                    // Windows paths ignore letter case, so the init.con read here is the Init.con
                    // fetched above.
                    initList.Add(Init.parseInit(String.Format(@"{0}\{1}\temp\HeightData.con", outputDir, selectedMapFolders[i]), String.Format(@"{0}\{1}\temp\init.con", outputDir, selectedMapFolders[i]), String.Format(@"{0}\{1}\temp\{2}", outputDir, selectedMapFolders[i], gpoItemsArray[j].init)));
                }

                Init.InitItems[] initItemsArray = initList.ToArray();

                // The minimap image is only needed when checkRoutes is off.
                if (!checkRoutes)
                {
                    if (useZips)
                    {
                        if (!Utils.extractFile(selectedMapDirs[i] + @"\client.zip", @"Hud/Minimap/InGameMap.dds", String.Format(@"{0}\{1}\temp", outputDir, selectedMapFolders[i]), progressMethods))
                            return;
                    }
                    else
                    {
                        try
                        {
                            File.Copy(String.Format(@"{0}\Hud\Minimap\InGameMap.dds", selectedMapDirs[i]), String.Format(@"{0}\{1}\temp\InGameMap.dds", outputDir, selectedMapFolders[i]), true);
                        }
                        catch (Exception e)
                        {
                            progressMethods.showMessage(e.Message, "Copy Error", System.Drawing.SystemIcons.Error);
                            return;
                        }
                    }
                }
                try
                {
                    // Returns failure text, which is added to routeFails. An exception here is
                    // shown with its stack trace, but the map still goes on to cleanup and
                    // advances the bar.
                    string drawnFails = OverviewDrawer.drawOverview(selectedMapNames[i], initItemsArray, gamemodes, gpoItemsArray, String.Format(@"{0}\{1}", outputDir, selectedMapFolders[i]), cpNames, routes, checkRoutes, selectRoutes, galleryStyle, drawCA, zoomMinimap, progress);
                    lock (routeFailsLock)
                        routeFails += drawnFails;
                }
                catch(Exception e)
                {
                    progressMethods.showMessage(e.ToString(), "Error", System.Drawing.SystemIcons.Error);
                }

                // routeFails is shared, so once any map's text holds this marker, every map that
                // reaches this line afterwards keeps its temp folder and does not advance the bar.
                if (routeFails.Contains("QUIT_OUT_OF_FUNCTION"))
                    return;

                Utils.deleteDirectory(String.Format(@"{0}\{1}\temp", outputDir, selectedMapFolders[i]), progressMethods);
                progressMethods.updateProgressBar();

                // Passes the time since the stopwatch last restarted, which another map may have
                // done, along with this map's index rather than a count of finished maps.
                progressMethods.calulateTime(time.Elapsed, i, selectedMaps.Length);
                time.Restart();
            });

            // Cleared only after every iteration has returned, so the next run starts uncancelled.
            cancelling = false;
            time.Stop();
            progressMethods.stopTime();
            progressMethods.setComplete(routeFails);
        }
    }
}
