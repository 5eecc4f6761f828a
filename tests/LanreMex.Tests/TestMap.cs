/*
 * Builds mod folders for the tests. newFolder makes a unique temp folder, writeModDir adds the
 * English localization file and GamePlayObjects.con, and parse runs parseGPO on the result. Each
 * call makes a new folder, and nothing here deletes it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LanreMex.Tests
{
    /// <summary>
    /// Writes a small mod folder to a temp folder: one English localization file and one map,
    /// testmap, whose gpm_cq GamePlayObjects.con has both main bases without an SGID and points on
    /// two routes (101, 201 on route 1; 102, 302 on route 2, which lacks group 2).
    /// </summary>
    static class TestMap
    {
        /// <summary>
        /// The text holds a Rem line, a heli spawner with a team line and one without. It also
        /// holds control points with and without names, teams and SGIDs, one position block, and
        /// two combat areas, the last of which ends the file.
        /// </summary>
        public const String Gpo = @"Rem ObjectTemplate.create ControlPoint cp_ghost
run ../../init_custom.con
run ../../factions/faction_init.con 1 ""ru""
run ../../factions/faction_init.con 2 ""us""

ObjectTemplate.create ObjectSpawner sp_heli
ObjectTemplate.setObjectTemplate 1 ru_jep_uaz
ObjectTemplate.setObjectTemplate 2 us_ahe_ah6
ObjectTemplate.team 2

ObjectTemplate.create ObjectSpawner sp_both
ObjectTemplate.setObjectTemplate 1 ru_tnk_t72
ObjectTemplate.setObjectTemplate 2 us_trk_m923

ObjectTemplate.create ControlPoint cp_t1main
ObjectTemplate.setControlPointName CPNAME_testmap_aas_t1main
ObjectTemplate.radius 50
ObjectTemplate.team 1
ObjectTemplate.unableToChangeTeam 1
ObjectTemplate.showOnMinimap 1

ObjectTemplate.create ControlPoint cp_t2main
ObjectTemplate.setControlPointName CPNAME_testmap_aas_t2main
ObjectTemplate.team 2
ObjectTemplate.showOnMinimap 0

ObjectTemplate.create ControlPoint cp_north
ObjectTemplate.setControlPointName CPNAME_othermap_north
ObjectTemplate.supplyGroupId 101

ObjectTemplate.create ControlPoint cp_201
ObjectTemplate.supplyGroupId 201

ObjectTemplate.create ControlPoint cp_102
ObjectTemplate.supplyGroupId 102

ObjectTemplate.create ControlPoint cp_302
ObjectTemplate.supplyGroupId 302

Object.create cp_t1main
Object.absolutePosition -300.5/20/400
Object.rotation 0/0/0

CombatAreaManager.use 1
CombatArea.create ca_ru
CombatArea.team 1
CombatArea.vehicles 2
CombatArea.addAreaPoint -512/-512
CombatArea.addAreaPoint 512/-512
CombatArea.addAreaPoint 512/512
CombatArea.inverted 1
CombatArea.create ca_all
CombatArea.addAreaPoint 0/0
";

        public static String newFolder()
        {
            // The N format gives 32 hex digits with no hyphens, so folders from tests that run in
            // parallel do not collide.
            String dir = Path.Combine(Path.GetTempPath(), "lanremex_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static String writeModDir(String gpo = Gpo)
        {
            String modDir = newFolder();
            Directory.CreateDirectory(Path.Combine(modDir, "localization", "English"));
            // Each line pairs a key with its text after two escape characters; only the team 1
            // main's key is here, so other points fall back to their keys.
            File.WriteAllText(Path.Combine(modDir, "localization", "English", "pr.utxt"), "CPNAME_other_x \x1b\x1bOther\nCPNAME_testmap_aas_t1main \x1b\x1bRussian Main\n");
            File.WriteAllText(Path.Combine(modDir, "GamePlayObjects.con"), gpo);
            return modDir;
        }

        /// <summary>
        /// The map is testmap, mode aas and size 64; the errors parseGPO reports are ignored.
        /// </summary>
        public static GPO.GPOItems parse(String gpo = Gpo)
        {
            String modDir = writeModDir(gpo);
            List<String> errors;
            return GPO.parseGPO(Path.Combine(modDir, "GamePlayObjects.con"), modDir, "English", "testmap", "aas", "64", out errors);
        }
    }
}
