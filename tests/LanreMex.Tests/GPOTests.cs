/*
 * Checks the map readers against small files written to temp folders. Gamemodes come from the
 * map's .desc file. parseGPO runs over TestMap's GamePlayObjects text and over short texts that
 * end blocks unusually. SupplyGroupID's split of a number into digits is checked on its own.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace LanreMex.Tests
{
    public class GPOTests
    {
        [Fact]
        public void getGamemodes_givesModeAndPlayersInDescOrder()
        {
            String mapDir = TestMap.newFolder();
            Directory.CreateDirectory(Path.Combine(mapDir, "info"));
            File.WriteAllText(Path.Combine(mapDir, "info", "testmap.desc"),
                "<map><name>Test Map</name><modes>" +
                "<mode type=\"gpm_cq\"><maptype ai=\"1\" players=\"16\"/><maptype players=\"64\"/></mode>" +
                "<mode type=\"gpm_skirmish\"><maptype players=\"16\"/></mode>" +
                "</modes></map>");

            // Each maptype gives one mode/players entry in document order, and the ai attribute
            // adds no separate entry.
            Assert.Equal(new[] { "gpm_cq/16", "gpm_cq/64", "gpm_skirmish/16" }, GPO.getGamemodes(mapDir, "testmap"));
        }

        [Fact]
        public void parseGPO_readsInitTeamsAssetsControlPointsAndCombatAreas()
        {
            GPO.GPOItems items = TestMap.parse();

            // Only the file name of the run ../../init_custom.con line is kept.
            Assert.Equal("init_custom.con", items.init);
            Assert.Equal("ru", items.team1Name);
            Assert.Equal("us", items.team2Name);
            // The team line keeps only the heli spawner's team 2 template; a spawner without one
            // gives each team its own template.
            Assert.Equal(new[] { "ru_tnk_t72" }, items.team1Assets);
            Assert.Equal(new[] { "us_ahe_ah6", "us_trk_m923" }, items.team2Assets);

            // The Rem line makes no control point.
            Assert.Equal(new[] { "cp_t1main", "cp_t2main", "cp_north", "cp_201", "cp_102", "cp_302" }, items.cps.Select(cp => cp.cp));

            GPO.ControlPoint t1main = items.cps[0];
            // The name comes from the localization file, which maps this key to Russian Main.
            Assert.Equal("Russian Main", t1main.locName);
            Assert.Equal(50u, t1main.radius);
            Assert.Equal(1u, t1main.team);
            Assert.True(t1main.uncappable);
            Assert.True(t1main.show);
            // The x is the first part of absolutePosition and the y its third part; the height of
            // 20 is dropped.
            Assert.Equal(-300.5, t1main.position.x);
            Assert.Equal(400, t1main.position.y);
            // A team 1 point without SGID is valid with group 0.
            Assert.True(t1main.sgid.IsValid);
            Assert.Equal(0, t1main.sgid.Group);

            GPO.ControlPoint t2main = items.cps[1];
            // With no localization entry, the key is lowercased and marked @ when it names this
            // map and mode, and ! when it names another map, as cp_north shows.
            Assert.Equal("@cpname_testmap_aas_t2main", t2main.locName);
            Assert.Equal(2u, t2main.team);
            Assert.False(t2main.show);
            // Unlike the team 1 main, a team 2 point without SGID is invalid.
            Assert.False(t2main.sgid.IsValid);

            GPO.ControlPoint north = items.cps[2];
            Assert.Equal("!cpname_othermap_north", north.locName);
            // SGID 101 gives group 1 and route 1.
            Assert.Equal(1, north.sgid.Group);
            Assert.Equal(1, north.sgid.Route);

            Assert.Equal(2, items.CombatAreas.Count);
            CombatArea ru = items.CombatAreas[0];
            Assert.Equal(1, ru.Team);
            // CombatArea.vehicles 2 maps to Planes.
            Assert.Equal(CombatAreaVehicles.Planes, ru.Vehicles);
            Assert.True(ru.Inverted);
            // Points keep their file order, each split as x/y.
            Assert.Equal(new[] { -512f, 512f, 512f }, ru.Points.Select(p => p.X));
            Assert.Equal(new[] { -512f, -512f, 512f }, ru.Points.Select(p => p.Y));
            CombatArea all = items.CombatAreas[1];
            // With no team, vehicles or inverted line, the area gets team 0, All vehicles and no
            // inversion.
            Assert.Equal(0, all.Team);
            Assert.Equal(CombatAreaVehicles.All, all.Vehicles);
            Assert.False(all.Inverted);
            Assert.Single(all.Points);
        }

        [Fact]
        public void parseGPO_keepsBlocksThatEndTheFileOrFollowCombatAreas()
        {
            // A spawner, a control point and a position block may end the file with no blank line.
            Assert.Equal(new[] { "ru_jep_uaz" }, TestMap.parse("ObjectTemplate.create ObjectSpawner sp_end\nObjectTemplate.setObjectTemplate 1 ru_jep_uaz").team1Assets);
            // The point has no blank line after its position block, yet the position is still
            // read.
            GPO.ControlPoint positioned = TestMap.parse("ObjectTemplate.create ControlPoint cp_end\n\nObject.create cp_end\nObject.absolutePosition 10/0/20").cps[0];
            Assert.Equal(10, positioned.position.x);
            Assert.Equal(20, positioned.position.y);

            // The line that ends a combat area section is parsed like any other.
            GPO.GPOItems items = TestMap.parse("CombatAreaManager.use 1\nCombatArea.create ca\nCombatArea.addAreaPoint 0/0\nObjectTemplate.create ControlPoint cp_after\nObjectTemplate.team 2");
            // The ObjectTemplate.create line ends the area with one point and also starts
            // cp_after, whose team line still applies.
            Assert.Single(items.CombatAreas[0].Points);
            Assert.Equal(new[] { "cp_after" }, items.cps.Select(cp => cp.cp));
            Assert.Equal(2u, items.cps[0].team);
        }

        [Fact]
        public void SupplyGroupID_splitsGroupRandomRouteAndRejectsZero()
        {
            // 312 splits as group 3 in the hundreds, random 1 in the tens and route 2 in the ones,
            // and ToString gives the number back.
            SupplyGroupID sgid = new SupplyGroupID(312);
            Assert.True(sgid.IsValid);
            Assert.Equal(3, sgid.Group);
            Assert.Equal(1, sgid.Random);
            Assert.Equal(2, sgid.Route);
            Assert.Equal("312", sgid.ToString());

            // Zero is not a valid SGID.
            Assert.False(new SupplyGroupID(0).IsValid);
        }
    }
}
