/*
 * Reads map data for a game mod: a map's XML description file for its game modes and player
 * counts, and a GPO script for its init file, team names, spawnable assets, control points and
 * combat areas. parseGPO makes one pass over the script. When a line opens a block, the parser
 * reads ahead to the end of that block, so the block's lines are handled together. Control point
 * templates must come before the object.create lines that place them, because positions are only
 * written into points already stored. Localized control point names come from getLocalizedName,
 * which searches the mod's localization files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Text.RegularExpressions;
using System.Globalization;

namespace LanreMex
{
	/// <summary>
	/// One vertex of a combat area outline. It is built from the two halves of an "x/y" token in
	/// parseGPO.
	/// </summary>
	public class CombatAreaPoint
	{
		public float X { get; set; }
		public float Y { get; set; }


		public CombatAreaPoint()
		{
			this.X = 0;
			this.Y = 0;
		}
		public CombatAreaPoint(float x, float y)
		{
			this.X = x;
			this.Y = y;
		}
		/// <summary>
		/// A string that fails to parse leaves its coordinate at 0, so ("12.5", "abc") gives (12.5,
		/// 0). NumberStyles.Number also accepts a sign and thousands separators, so "1,024" gives
		/// 1024.
		/// </summary>
		public CombatAreaPoint(String x, String y)
		{
			float tx = 0, ty = 0;
			float.TryParse(x, NumberStyles.Number, CultureInfo.InvariantCulture, out tx);
			float.TryParse(y, NumberStyles.Number, CultureInfo.InvariantCulture, out ty);

			this.X = tx;
			this.Y = ty;
		}

	}

	/// <summary>
	/// parseGPO sets these values by casting the integer read from a combatarea.vehicles line.
	/// </summary>
	public enum CombatAreaVehicles
	{
		Land = 0,
		Sea = 1,
		Planes = 2,
		Choppers = 3,
		All = 4,
		PlanesAndChoppers = 5
	}

	/// <summary>
	/// If the script never sets them, a new area has team 0, all vehicles and is not inverted.
	/// </summary>
	public class CombatArea
	{
		public List<CombatAreaPoint> Points {get;set;}
		public int Team { get; set; }
		public CombatAreaVehicles Vehicles { get; set; }
		public bool Inverted { get; set; }

		public CombatArea()
		{
			this.Points = new List<CombatAreaPoint>();

			Team = 0;
			Vehicles = CombatAreaVehicles.All;
			Inverted = false;
		}
	}

	/// <summary>
	/// Splits a positive supply group number into its first three decimal digits. For example, 312
	/// gives Group 3, Random 1, Route 2 and Raw "312". 45 gives Group 4, Random 5, Route 0. For
	/// 12345, the digits after the third are ignored, but Raw keeps all of them.
	/// </summary>
	public class SupplyGroupID
	{
		public bool IsValid;
		public int Group;
		public int Random;
		public int Route;
		public string Raw = "";

		public SupplyGroupID(int sgid)
		{
			// Zero and negative ids are invalid. Raw then stays "", and Group, Random and Route
			// stay 0.
			if (sgid <= 0)
			{
				IsValid = false;
				return;
			}

			IsValid = true;

			// The number is positive here, so the string has no sign and each single character
			// parses as a digit.
			string rawValue = sgid.ToString();
			this.Raw = rawValue;

			if (rawValue.Length >= 1)
				Group = int.Parse(rawValue.Substring(0, 1), System.Globalization.CultureInfo.InvariantCulture);
			if (rawValue.Length >= 2)
				Random = int.Parse(rawValue.Substring(1, 1), System.Globalization.CultureInfo.InvariantCulture);
			if (rawValue.Length >= 3)
				Route = int.Parse(rawValue.Substring(2, 1), System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Returns "" for invalid ids. It also returns "" for ids that parseGPO later marks valid
		/// without setting Raw.
		/// </summary>
		public override string ToString()
		{
			return this.Raw;
		}
	}

	public class GPO
	{
		/// <summary>
		/// ControlPoint is a value type. To change an entry in a list, copy it out, modify the copy
		/// and write it back, as the position step in parseGPO does.
		/// </summary>
		public struct ControlPoint
		{
			public String cp;
			public String cpName;
			public String locName;
			public UInt32 radius;
			public UInt32 team;
			public SupplyGroupID sgid;
			public Boolean uncappable;
			public Boolean show;
			public Position position;
			public UInt32 uid;
			
			/// <summary>
			/// A struct constructor must assign every field, so the two position fields are set one
			/// at a time.
			/// </summary>
			public ControlPoint(String template = "", String name = "", String loc = "", UInt32 r = 0, UInt32 t = 0,SupplyGroupID g = null, Boolean u = false, Boolean s = true, double x = 0.0, double y = 0.0, UInt32 i = 0)
			{
				cp = template;
				cpName = name;
				locName = loc;
				radius = r;
				team = t;
				sgid = g;
				uncappable = u;
				show = s;
				position.x = x;
				position.y = y;
				uid = i;
			}
		}

		public struct GPOItems
		{
			public String init;
			public String team1Name;
			public String team2Name;
			public List<String> team1Assets;
			public List<String> team2Assets;
			public List<ControlPoint> cps;
			public List<CombatArea> CombatAreas;

			public GPOItems(String i, String t1n, String t2n, List<String> t1a, List<String> t2a, List<ControlPoint> c, List<CombatArea> ca)
			{
				init = i;
				team1Name = t1n;
				team2Name = t2n;
				team1Assets = t1a;
				team2Assets = t2a;
				cps = c;
				CombatAreas = ca;
			}
		}

		public struct Position
		{
			public double x;
			public double y;
		}

		/// <summary>
		/// Reads "{mapDir}/info/{mapFolder}.desc". Each maptype element is paired with the mode
		/// element read before it. For example, a mode attribute of cq followed by players 16 gives
		/// "cq/16".
		/// </summary>
		public static String[] getGamemodes(String mapDir, String mapFolder)
		{
			List<String> res = new List<string>();
			String currentMode = String.Empty;

			using (XmlTextReader reader = new XmlTextReader(String.Format("{0}/info/{1}.desc", mapDir, mapFolder)))
			{
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLowerInvariant() == "mode")
					{
						// Takes the element's first attribute, whatever its name.
						currentMode = reader.GetAttribute(0);
					}
					if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLowerInvariant() == "maptype")
					{
						// Steps through the maptype attributes until the reader sits on the one
						// named players.
						while (reader.Name.ToLowerInvariant() != "players")
						{
							reader.MoveToNextAttribute();
						}
						res.Add(String.Format("{0}/{1}", currentMode, reader.Value));
					}
				}
			}

			return (res.ToArray());
		}

		/// <summary>
		/// Scans a GPO script line by line and fills in the init file name, team names, spawnable
		/// assets, control points with positions, and combat areas. Errors is always returned
		/// empty. Several blocks read ahead from the file, and a block that ends at end of file
		/// ends there as at a blank line.
		/// </summary>
		public static GPOItems parseGPO(String gpo, String modDir, String locLanguage, String mapFolder, String gamemode, String layer, out List<String> errors)
		{
			// These defaults stay in place when the script has no matching lines.
			GPOItems objects = new GPOItems
			(
				"init.con", 
				"NO_GPO_DEFINED_TEAM",
				"NO_GPO_DEFINED_TEAM",
				new List<String>(),
				new List<String>(),
				new List<ControlPoint>(),
				new List<CombatArea>()
			);

			errors = new List<String>();
			// A scratch buffer shared by every block reader below. It is cleared before each use.
			List<String> cache = new List<String>();
			List<CombatArea> combatAreas = new List<CombatArea>();
			// Gives control points uids in the order their templates are created, starting at 0.
			UInt32 cpCounter = 0;

			using (StreamReader gpoFile = new StreamReader(gpo))
			{
				String totalParts;

				//Parse team faction assets

				String line, nextLine = null;
				// nextLine holds a line that the combat area reader read but did not handle. It is
				// processed on the next pass instead of being lost.
				while ((line = nextLine ?? gpoFile.ReadLine()) != null)
				{
					nextLine = null;
					// Skips lines whose first non-space text starts with Rem, in any letter case.
					if (!Regex.IsMatch(line, @"^\s*?Rem.*", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled))
					{
						//Client init file
						if (line.ToLowerInvariant().Contains("run ") && line.ToLowerInvariant().Contains("init") && !line.ToLowerInvariant().Contains("faction") && !line.ToLowerInvariant().StartsWith("rem"))
						{
							// An example: "run clientarchives/init.con" splits into "run
							// clientarchives", "init" and "". The second-to-last piece gives
							// "init.con".
							totalParts = line.ToLowerInvariant();
							String[] parts = totalParts.Split(new String[] { "/", "\\", ".con" }, StringSplitOptions.None);
							objects.init = parts[parts.Length - 2].ToLowerInvariant() + ".con";
						}

						//Faction names
						else if (line.ToLowerInvariant().Contains("run ") && line.ToLowerInvariant().Contains("faction_init") && !line.ToLowerInvariant().StartsWith("rem"))
						{
							totalParts = line;
							// An example: run x/faction_init.con 1 "us" splits into run,
							// x/faction_init.con, 1, "", us, "". The team number must be the third
							// token. The name is second-to-last because the closing quote leaves
							// an empty last token.
							String[] parts = totalParts.Split(new Char[] { ' ', '\"' });
							if (parts[2] == "1")
								objects.team1Name = parts[parts.Length - 2];
							else if (parts[2] == "2")
								objects.team2Name = parts[parts.Length - 2];
						}

						//Create Objects
						if (line.ToLowerInvariant().Contains("objecttemplate.create objectspawner ") && !line.ToLowerInvariant().StartsWith("rem"))
						{
							//Cache factions
							String obj = "", o1 = "", o2 = "";
							UInt32 faction = 0;
							Boolean foundItem = false;
							cache.Clear();
							// Gathers lines up to the first blank line, or to end of file, which
							// reads as "". The blank line is not cached. It is left in line, so
							// the checks later in this pass see a blank line.
							do
							{
								cache.Add(line);
								line = gpoFile.ReadLine() ?? String.Empty;
							}
							while (!String.IsNullOrWhiteSpace(line.ToLowerInvariant()));

							//Get factions
							for (UInt32 k = 0; k < cache.Count; k++)
							{
								//Find assets
								if (cache[(int)k].ToLowerInvariant().Contains("objecttemplate.setobjecttemplate ") && !cache[(int)k].ToLowerInvariant().StartsWith("rem"))
								{
									// For each setobjecttemplate line, finds the block's first
									// team line.
									for (UInt32 j = 0; j < cache.Count; j++)
									{
										if (cache[(int)j].ToLowerInvariant().Contains("objecttemplate.team ") && !cache[(int)j].ToLowerInvariant().StartsWith("rem"))
										{
											// Token 2 of "objecttemplate.setobjecttemplate 1
											// us_tank" is the template name, and token 1 is the
											// slot number.
											obj = (cache[(int)k].ToLowerInvariant().Split(new Char[] { ' ' }))[2];
											faction = UInt32.Parse((cache[(int)j].ToLowerInvariant().Split(new Char[] { ' ' }))[1]);
											if (faction == 1)
												o1 = obj.ToLowerInvariant();
											else if (faction == 2)
												o2 = obj.ToLowerInvariant();
											foundItem = true;
											break;
										}
									}
									// When a team line exists, the template is added only if its
									// slot equals the team value. Otherwise the loop moves on to
									// the next setobjecttemplate line. After the first add, no
									// more lines are read from this block.
									if (foundItem)
									{
										if (UInt32.Parse((cache[(int)k].ToLowerInvariant().Split(new Char[] { ' ' }))[1]) != faction)
											continue;

										// Any team value other than 1 at this point goes to team
										// 2.
										if (faction == 1)
										{
											objects.team1Assets.Add(o1);
											break;
										}
										else
										{
											objects.team2Assets.Add(o2);
											break;
										}
									}

									// When the block has no team line, the slot number decides.
									// Slot 1 goes to team 1 and every other slot goes to team 2.
									faction = UInt32.Parse((cache[(int)k].ToLowerInvariant().Split(new Char[] { ' ' }))[1]);
									if (faction == 1)
										objects.team1Assets.Add((cache[(int)k].ToLowerInvariant().Split(new Char[] { ' ' }))[2]);
									else
										objects.team2Assets.Add((cache[(int)k].ToLowerInvariant().Split(new Char[] { ' ' }))[2]);
								}
							}
						}

						//Control point objects
						if (line.ToLowerInvariant().Contains("objecttemplate.create controlpoint ") && !line.ToLowerInvariant().StartsWith("rem"))
						{
							//Cache control point entries
							cache.Clear();
							// Gathers the control point block in the same way as the spawner
							// block.
							do
							{
								cache.Add(line);
								line = gpoFile.ReadLine() ?? String.Empty;
							}
							while (!String.IsNullOrWhiteSpace(line.ToLowerInvariant()));

							//Create new control point object
							ControlPoint newCP = new ControlPoint(String.Empty, String.Empty, String.Empty, 0, 0, new SupplyGroupID(0), false, true, 0, 0, cpCounter++);

							//Assign control point parameters
							for (UInt32 k = 0; k < cache.Count; k++)
							{
								// The template name is the lowercased text after the prefix.
								// Object placements are matched against it later.
								if (cache[(int)k].ToLowerInvariant().Contains("objecttemplate.create controlpoint ") && !cache[(int)k].ToLowerInvariant().StartsWith("rem"))
								{
									totalParts = cache[(int)k].ToLowerInvariant();
									String[] parts = totalParts.Split(new String[] { "objecttemplate.create controlpoint " }, StringSplitOptions.None);
									newCP.cp = parts[parts.Length - 1];
								}
								if (cache[(int)k].ToLowerInvariant().Contains("objecttemplate.setcontrolpointname ") && !cache[(int)k].ToLowerInvariant().StartsWith("rem"))
								{
									totalParts = cache[(int)k].ToLowerInvariant();
									String[] parts = totalParts.Split(new String[] { "objecttemplate.setcontrolpointname " }, StringSplitOptions.None);
									newCP.cpName = parts[parts.Length - 1];

									//Identify localized names
									if (newCP.cpName.Contains(String.Format("cpname_{0}_{1}", mapFolder, gamemode)))
									{
										// The stored name is lowercase. Names only match here when
										// mapFolder and gamemode are also lowercase.
										newCP.locName = getLocalizedName(newCP.cpName, modDir, locLanguage);
									}
									else
									{
										// Names that are not map-specific are kept with a "!"
										// prefix instead of being looked up.
										newCP.locName = String.Format("!{0}", newCP.cpName);
									}
								}
								else if (cache[(int)k].ToLowerInvariant().Contains("objecttemplate.radius ") && !cache[(int)k].ToLowerInvariant().StartsWith("rem"))
								{
									totalParts = cache[(int)k].ToLowerInvariant();
									String[] parts = totalParts.Split(new String[] { "objecttemplate.radius " }, StringSplitOptions.None);
									// UInt32.Parse throws FormatException unless the text after
									// the prefix is an unsigned integer.
									newCP.radius = UInt32.Parse(parts[parts.Length - 1], CultureInfo.InvariantCulture);
								}
								else if (cache[(int)k].ToLowerInvariant().Contains("objecttemplate.team ") && !cache[(int)k].ToLowerInvariant().StartsWith("rem"))
								{
									totalParts = cache[(int)k].ToLowerInvariant();
									String[] parts = totalParts.Split(new String[] { "objecttemplate.team " }, StringSplitOptions.None);
									newCP.team = UInt32.Parse(parts[parts.Length - 1], CultureInfo.InvariantCulture);
								}
								else if (cache[(int)k].ToLowerInvariant().Contains("objecttemplate.unabletochangeteam ") && !cache[(int)k].ToLowerInvariant().StartsWith("rem"))
								{
									totalParts = cache[(int)k].ToLowerInvariant();
									String[] parts = totalParts.Split(new String[] { "objecttemplate.unabletochangeteam " }, StringSplitOptions.None);
									// Any nonzero integer means true: "1" gives true and "0" gives
									// false.
									newCP.uncappable = Convert.ToBoolean(Int32.Parse(parts[parts.Length - 1], CultureInfo.InvariantCulture));
								}
								else if (cache[(int)k].ToLowerInvariant().Contains("objecttemplate.showonminimap ") && !cache[(int)k].ToLowerInvariant().StartsWith("rem"))
								{
									totalParts = cache[(int)k].ToLowerInvariant();
									String[] parts = totalParts.Split(new String[] { "objecttemplate.showonminimap " }, StringSplitOptions.None);
									newCP.show = Convert.ToBoolean(Int32.Parse(parts[parts.Length - 1], CultureInfo.InvariantCulture));
								}
								else if (cache[(int)k].ToLowerInvariant().Contains("objecttemplate.supplygroupid ") && !cache[(int)k].ToLowerInvariant().StartsWith("rem"))
								{
									totalParts = cache[(int)k].ToLowerInvariant();
									String[] parts = totalParts.Split(new String[] { "objecttemplate.supplygroupid " }, StringSplitOptions.None);
									newCP.sgid = new SupplyGroupID(int.Parse(parts[parts.Length - 1], CultureInfo.InvariantCulture));
								}
							}

							//Assume team1 only points do not have an SGID
							if (!newCP.sgid.IsValid && newCP.team == 1)
							{
								// Team 1 points with no supply group get group 0. Raw stays "".
								newCP.sgid.IsValid = true;
								newCP.sgid.Group = 0;
							}

							objects.cps.Add(newCP);
						}

						//Control point locations
						if (line.ToLowerInvariant().Contains("object.create "))
						{
							// Placement lines are matched by the text after "object.create "
							// against each stored template name.
							totalParts = line.ToLowerInvariant();
							String[] parts = totalParts.Split(new String[] { "object.create " }, StringSplitOptions.None);
							for(UInt32 j = 0; j < objects.cps.Count; j++)
							{
								if(objects.cps[(int)j].cp.ToLowerInvariant() == parts[parts.Length - 1].ToLowerInvariant())
								{
									cache.Clear();
									do
									{
										cache.Add(line);
										line = gpoFile.ReadLine() ?? String.Empty;
									}
									while (!String.IsNullOrWhiteSpace(line.ToLowerInvariant()));

									// Because ControlPoint is a struct, the entry is copied,
									// updated and written back.
									ControlPoint newCP = objects.cps[(int)j];
									for (UInt32 k = 0; k < cache.Count; k++)
									{
										// Only the first absoluteposition line counts. For
										// example, "object.absoluteposition 100.5/20/-300" splits
										// into "", "100.5", "20", "-300", giving x 100.5 and y
										// -300. The middle component is not used.
										if (cache[(int)k].ToLowerInvariant().Contains("object.absoluteposition") && !cache[(int)k].ToLowerInvariant().StartsWith("rem"))
										{
											totalParts = cache[(int)k].ToLowerInvariant();
											parts = totalParts.Split(new String[] { "object.absoluteposition ", "/" }, StringSplitOptions.None);
											newCP.position.x = Double.Parse(parts[1], CultureInfo.InvariantCulture);
											newCP.position.y = Double.Parse(parts[3], CultureInfo.InvariantCulture);
											break;
										}
									}
									objects.cps[(int)j] = newCP;
									j = 0;
								}
							}
						}


						//Process combat areas
						if (line.ToLowerInvariant().Contains("combatareamanager.use 1") && !line.ToLowerInvariant().StartsWith("rem"))
						{
							// Collects the combat area section. Blank lines are allowed inside it.
							List<string> areaLines = new List<string>();
							// The read continues while lines are blank or begin with "combatarea".
							// It stops at the first other line or at end of file, and that line is
							// handed to the next iteration as nextLine.
							Func<bool> readAreaLine = () => { line = gpoFile.ReadLine(); if (line == null) { return false; } return (String.IsNullOrWhiteSpace(line) || line.ToLowerInvariant().StartsWith("combatarea")); };
							cache.Clear();
							do
							{
								// Lines are stored lowercased, so the checks below match in any
								// case. Blank lines are stored too, but they match no check.
								areaLines.Add(line.ToLowerInvariant());	
							}
							while (readAreaLine());

							CombatArea curArea = null;
							// Each create line stores the area before it and starts a new one.
							// Point, team, vehicle and inverted lines apply to the current area.
							foreach (String content in areaLines)
							{
								if (content.Contains("combatarea.create ") && !content.StartsWith("rem"))
								{
									if(curArea != null)
										combatAreas.Add(curArea);

									curArea = new CombatArea();
									continue;
								}

								if (content.Contains("combatarea.addareapoint ") && (content.Contains("/")) && !content.StartsWith("rem"))
								{
									// The second space-separated token holds "x/y". For example,
									// "combatarea.addareapoint 120/-45" gives X 120 and Y -45.
									string point = content.Split(new String[] { " " }, StringSplitOptions.None)[1];
									string[] nums = point.Split(new string[] { "/" }, StringSplitOptions.None);
									curArea.Points.Add(new CombatAreaPoint(nums[0], nums[1]));
									continue;
								}


								if (content.Contains("combatarea.team ") && !content.StartsWith("rem"))
								{
									int result = 0;
									// If the token does not parse, the team is 0.
									int.TryParse(content.Split(new string[] { " " }, StringSplitOptions.None)[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
									curArea.Team = result;
									continue;
								}

								if (content.Contains("combatarea.vehicles ") && !content.StartsWith("rem"))
								{
									int result = 0;
									int.TryParse(content.Split(new string[] { " " }, StringSplitOptions.None)[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
									try
									{
										curArea.Vehicles = (CombatAreaVehicles)result;
									}
									catch (Exception)
									{
										curArea.Vehicles = CombatAreaVehicles.All;
									}
									continue;
								}

								if (content.Contains("combatarea.inverted ") && !content.StartsWith("rem"))
								{
									int result = 0;
									int.TryParse(content.Split(new string[] { " " }, StringSplitOptions.None)[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
									// Any nonzero value marks the area as inverted.
									curArea.Inverted = (result != 0) ? true : false;
									continue;
								}


							}
							// Stores the last area, because no later create line triggers its add.
							if (curArea != null)
								combatAreas.Add(curArea);
							// Passes the line that ended the section back to the main loop.
							nextLine = line;

							// combatAreas is not reset between sections, so it holds the areas
							// from every section read so far.
							objects.CombatAreas = combatAreas;

						}
					}
				}
			}

			return objects;
		}

		/// <summary>
		/// Searches every file in "{modDir}/localization/{locLanguage}" in the order
		/// Directory.GetFiles returns them. The first line whose first space-separated token equals
		/// cpName, ignoring case, wins. If no line matches, the result is "@" followed by cpName. A
		/// missing directory throws DirectoryNotFoundException.
		/// </summary>
		public static String getLocalizedName(String cpName, String modDir, String locLanguage)
		{
			String[] locFiles = Directory.GetFiles(String.Format("{0}/localization/{1}", modDir, locLanguage));

			for (UInt32 k = 0; k < locFiles.Length; k++)
			{
				using (StreamReader locFile = new StreamReader(locFiles[k]))
				{
					String line;
					while ((line = locFile.ReadLine()) != null)
					{
						if (line.ToLowerInvariant().Split(new Char[] { ' ' })[0] == cpName.ToLowerInvariant())
						{
							String totalParts = line;
							// The localized text is the trimmed second piece after splitting on
							// the separator.
							String[] parts = totalParts.Split(new String[] { "\x1b\x1b" }, StringSplitOptions.None);
							return (parts[1].Trim());
						}
					}
				}
			}
			return ("@" + cpName);
		}
	}
}
