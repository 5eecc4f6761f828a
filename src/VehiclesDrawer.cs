/*
 * Draws a two-column legend of vehicle and support categories onto a System.Drawing surface, based
 * on the asset names in a GPO.GPOItems object. Each name in team2Assets, and then in team1Assets,
 * is tested against substring patterns. Each category found draws its label once, in a fixed row
 * for that category. Team2 labels go in the column at x and team1 labels 200 pixels to the right,
 * each column in its own color. Both teams share the same category order and spacing, so rows line
 * up side by side, and a category with no matching asset leaves a gap in its row.
 */
using System;
using System.Linq;

namespace LanreMex {
    /// <summary>
    /// Has only static members and keeps nothing between calls, so each call draws the full legend
    /// on whatever graphics it is given.
    /// </summary>
    class VehiclesDrawer {
        /// <summary>
        /// x and y are the top-left of the team2 column. Labels sit at y + 15 * row for rows 0 to
        /// 11, so the legend spans y to y+165 plus the text height. Example: Tanks is row 4, drawn
        /// at (x, y+60) for team2 and at (x+200, y+60) for team1.
        /// </summary>
        public static void drawVehicles(System.Drawing.Graphics graphics, GPO.GPOItems gpoItems, uint x, uint y) {
            // There is one flag per category and team. Once a flag is set its test is skipped, so
            // a label is drawn at most once however many assets match. Flags prefixed us track
            // team2Assets, and flags prefixed ru track team1Assets.
            bool usTrucksFound = false;
            bool usJeepsFound = false;
            bool usATGMFound = false;
            bool usAPCFound = false;
            bool usTankFound = false;
            bool usAAVFound = false;
            bool usScoutHeliFound = false;
            bool usTransportHeliFound = false;
            bool usAttackHeliFound = false;
            bool usJetFound = false;
            bool usArtilleryFound = false;
            bool usJDAMFound = false;

            bool ruTrucksFound = false;
            bool ruJeepsFound = false;
            bool ruATGMFound = false;
            bool ruAPCFound = false;
            bool ruTankFound = false;
            bool ruAAVFound = false;
            bool ruScoutHeliFound = false;
            bool ruTransportHeliFound = false;
            bool ruAttackHeliFound = false;
            bool ruJetFound = false;
            bool ruArtilleryFound = false;
            bool ruJDAMFound = false;

            // Each asset name is tested against every category not yet found, so one name can set
            // several flags if it holds several patterns. The uint counter is cast to int to index
            // the list.
            for (uint i = 0; i < gpoItems.team2Assets.Count; i++) {
                if (!usTrucksFound) {
                    // String.Contains is an ordinal, case-sensitive test, unlike the zip lookups
                    // in Utils. An asset name in upper case does not match "_trk_".
                    if (gpoItems.team2Assets[(int)i].Contains("_trk_")) {
                        usTrucksFound = true;
                        // The label is drawn as soon as the first matching asset is seen, but its
                        // position comes from the category's fixed row. The order of assets in the
                        // list therefore never changes the layout.
                        OverviewDrawer.drawString(graphics, "Trucks", new System.Drawing.Point((int)x, (int)y), System.Drawing.Color.FromArgb(255, 153, 153, 255), System.Drawing.StringAlignment.Near, false);
                    }
                }
                if (!usJeepsFound) {
                    // Either "_jep_" or "_bik_" fills the Jeeps row.
                    if (gpoItems.team2Assets[(int)i].Contains("_jep_") || gpoItems.team2Assets[(int)i].Contains("_bik_")) {
                        usJeepsFound = true;
                        OverviewDrawer.drawString(graphics, "Jeeps", new System.Drawing.Point((int)x, (int)y + 15), System.Drawing.Color.FromArgb(255, 153, 153, 255), System.Drawing.StringAlignment.Near, false);
                    }
                }
                if (!usATGMFound) {
                    if (gpoItems.team2Assets[(int)i].Contains("_atm_")) {
                        usATGMFound = true;
                        OverviewDrawer.drawString(graphics, "ATGM Vehicles", new System.Drawing.Point((int)x, (int)y + 30), System.Drawing.Color.FromArgb(255, 153, 153, 255), System.Drawing.StringAlignment.Near, false);
                    }
                }
                if (!usAPCFound) {
                    // Either "_apc_" or "_ifv_" fills the APCs row.
                    if (gpoItems.team2Assets[(int)i].Contains("_apc_") || gpoItems.team2Assets[(int)i].Contains("_ifv_")) {
                        usAPCFound = true;
                        OverviewDrawer.drawString(graphics, "APCs", new System.Drawing.Point((int)x, (int)y + 45), System.Drawing.Color.FromArgb(255, 153, 153, 255), System.Drawing.StringAlignment.Near, false);
                    }
                }
                if (!usTankFound) {
                    if (gpoItems.team2Assets[(int)i].Contains("_tnk_")) {
                        usTankFound = true;
                        OverviewDrawer.drawString(graphics, "Tanks", new System.Drawing.Point((int)x, (int)y + 60), System.Drawing.Color.FromArgb(255, 153, 153, 255), System.Drawing.StringAlignment.Near, false);
                    }
                }
                if (!usAAVFound) {
                    if (gpoItems.team2Assets[(int)i].Contains("_aav_")) {
                        usAAVFound = true;
                        OverviewDrawer.drawString(graphics, "AAVs", new System.Drawing.Point((int)x, (int)y + 75), System.Drawing.Color.FromArgb(255, 153, 153, 255), System.Drawing.StringAlignment.Near, false);
                    }
                }
                if (!usScoutHeliFound) {
                    // Scout helicopters are recognised by a fixed list of eight names rather than
                    // a type marker. Each of these names contains either "_ahe_" or "_the_", which
                    // is why the two helicopter checks below exclude them.
                    if (gpoItems.team2Assets[(int)i].Contains("ch_ahe_wz11") || gpoItems.team2Assets[(int)i].Contains("gb_the_lynx") || gpoItems.team2Assets[(int)i].Contains("mec_ahe_ec635") || gpoItems.team2Assets[(int)i].Contains("mec_ahe_sa341h") || gpoItems.team2Assets[(int)i].Contains("mec_the_sa341h") || gpoItems.team2Assets[(int)i].Contains("us_ahe_ah6") || gpoItems.team2Assets[(int)i].Contains("us_ahe_kiowa") || gpoItems.team2Assets[(int)i].Contains("us_the_mh6")) {
                        usScoutHeliFound = true;
                        OverviewDrawer.drawString(graphics, "Scout Helis", new System.Drawing.Point((int)x, (int)y + 90), System.Drawing.Color.FromArgb(255, 153, 153, 255), System.Drawing.StringAlignment.Near, false);
                    }
                }
                if (!usTransportHeliFound) {
                    // Any "_the_" name counts as a transport unless it is one of the three "_the_"
                    // scout names. Example: "mec_the_sa341h" sets only the scout flag and draws at
                    // row 6 (y+90), while another "_the_" name draws at row 7 (y+105).
                    if (gpoItems.team2Assets[(int)i].Contains("_the_") && !gpoItems.team2Assets[(int)i].Contains("gb_the_lynx") && !gpoItems.team2Assets[(int)i].Contains("mec_the_sa341h") && !gpoItems.team2Assets[(int)i].Contains("us_the_mh6")) {
                        usTransportHeliFound = true;
                        OverviewDrawer.drawString(graphics, "Transport Helis", new System.Drawing.Point((int)x, (int)y + 105), System.Drawing.Color.FromArgb(255, 153, 153, 255), System.Drawing.StringAlignment.Near, false);
                    }
                }
                if (!usAttackHeliFound) {
                    // Excludes the five "_ahe_" scout names, so the Attack Helis label needs at
                    // least one other "_ahe_" asset. Together the two exclusion lists cover all
                    // eight scout names.
                    if (gpoItems.team2Assets[(int)i].Contains("_ahe_") && !gpoItems.team2Assets[(int)i].Contains("ch_ahe_wz11") && !gpoItems.team2Assets[(int)i].Contains("mec_ahe_ec635") && !gpoItems.team2Assets[(int)i].Contains("us_ahe_ah6") && !gpoItems.team2Assets[(int)i].Contains("us_ahe_kiowa") && !gpoItems.team2Assets[(int)i].Contains("mec_ahe_sa341h")) {
                        usAttackHeliFound = true;
                        OverviewDrawer.drawString(graphics, "Attack Helis", new System.Drawing.Point((int)x, (int)y + 120), System.Drawing.Color.FromArgb(255, 153, 153, 255), System.Drawing.StringAlignment.Near, false);
                    }
                }
                if (!usJetFound) {
                    if (gpoItems.team2Assets[(int)i].Contains("_jet_")) {
                        usJetFound = true;
                        OverviewDrawer.drawString(graphics, "Jets", new System.Drawing.Point((int)x, (int)y + 135), System.Drawing.Color.FromArgb(255, 153, 153, 255), System.Drawing.StringAlignment.Near, false);
                    }
                }
                if (!usArtilleryFound) {
                    // Artillery and JDAM are matched by plain words with no surrounding
                    // underscores, so the text may appear anywhere in the asset name.
                    if (gpoItems.team2Assets[(int)i].Contains("artillery")) {
                        usArtilleryFound = true;
                        OverviewDrawer.drawString(graphics, "Artillery Support", new System.Drawing.Point((int)x, (int)y + 150), System.Drawing.Color.FromArgb(255, 153, 153, 255), System.Drawing.StringAlignment.Near, false);
                    }
                }
                if (!usJDAMFound) {
                    if (gpoItems.team2Assets[(int)i].Contains("jdam")) {
                        usJDAMFound = true;
                        OverviewDrawer.drawString(graphics, "JDAM Support", new System.Drawing.Point((int)x, (int)y + 165), System.Drawing.Color.FromArgb(255, 153, 153, 255), System.Drawing.StringAlignment.Near, false);
                    }
                }
            }
            // This second pass over team1Assets repeats the same tests and rows. Only the list,
            // the flags, the +200 x offset and the color differ, so a change to one team's rules
            // must be mirrored in the other pass to keep the columns aligned.
            for (uint i = 0; i < gpoItems.team1Assets.Count; i++) {
                if (!ruTrucksFound) {
                    if (gpoItems.team1Assets[(int)i].Contains("_trk_")) {
                        ruTrucksFound = true;
                        // Team1 labels use ARGB (255, 255, 85, 85), where team2 uses (255, 153,
                        // 153, 255). Alpha 255 makes both fully opaque.
                        OverviewDrawer.drawString(graphics, "Trucks", new System.Drawing.Point((int)x + 200, (int)y), System.Drawing.Color.FromArgb(255, 255, 85, 85), System.Drawing.StringAlignment.Near, false);
                    }
                }
                if (!ruJeepsFound) {
                    if (gpoItems.team1Assets[(int)i].Contains("_jep_") || gpoItems.team1Assets[(int)i].Contains("_bik_")) {
                        ruJeepsFound = true;
                        OverviewDrawer.drawString(graphics, "Jeeps", new System.Drawing.Point((int)x + 200, (int)y + 15), System.Drawing.Color.FromArgb(255, 255, 85, 85), System.Drawing.StringAlignment.Near, false);
                    }
                }
                if (!ruATGMFound) {
                    if (gpoItems.team1Assets[(int)i].Contains("_atm_")) {
                        ruATGMFound = true;
                        OverviewDrawer.drawString(graphics, "ATGM Vehicles", new System.Drawing.Point((int)x + 200, (int)y + 30), System.Drawing.Color.FromArgb(255, 255, 85, 85), System.Drawing.StringAlignment.Near, false);
                    }
                }
                if (!ruAPCFound) {
                    if (gpoItems.team1Assets[(int)i].Contains("_apc_") || gpoItems.team1Assets[(int)i].Contains("_ifv_")) {
                        ruAPCFound = true;
                        OverviewDrawer.drawString(graphics, "APCs", new System.Drawing.Point((int)x + 200, (int)y + 45), System.Drawing.Color.FromArgb(255, 255, 85, 85), System.Drawing.StringAlignment.Near, false);
                    }
                }
                if (!ruTankFound) {
                    if (gpoItems.team1Assets[(int)i].Contains("_tnk_")) {
                        ruTankFound = true;
                        OverviewDrawer.drawString(graphics, "Tanks", new System.Drawing.Point((int)x + 200, (int)y + 60), System.Drawing.Color.FromArgb(255, 255, 85, 85), System.Drawing.StringAlignment.Near, false);
                    }
                }
                if (!ruAAVFound) {
                    if (gpoItems.team1Assets[(int)i].Contains("_aav_")) {
                        ruAAVFound = true;
                        OverviewDrawer.drawString(graphics, "AAVs", new System.Drawing.Point((int)x + 200, (int)y + 75), System.Drawing.Color.FromArgb(255, 255, 85, 85), System.Drawing.StringAlignment.Near, false);
                    }
                }
                if (!ruScoutHeliFound) {
                    // These are the same eight scout names as in the team2 pass, so edit both
                    // lists together.
                    if (gpoItems.team1Assets[(int)i].Contains("ch_ahe_wz11") || gpoItems.team1Assets[(int)i].Contains("gb_the_lynx") || gpoItems.team1Assets[(int)i].Contains("mec_ahe_ec635") || gpoItems.team1Assets[(int)i].Contains("mec_ahe_sa341h") || gpoItems.team1Assets[(int)i].Contains("mec_the_sa341h") || gpoItems.team1Assets[(int)i].Contains("us_ahe_ah6") || gpoItems.team1Assets[(int)i].Contains("us_ahe_kiowa") || gpoItems.team1Assets[(int)i].Contains("us_the_mh6")) {
                        ruScoutHeliFound = true;
                        OverviewDrawer.drawString(graphics, "Scout Helis", new System.Drawing.Point((int)x + 200, (int)y + 90), System.Drawing.Color.FromArgb(255, 255, 85, 85), System.Drawing.StringAlignment.Near, false);
                    }
                }
                if (!ruTransportHeliFound) {
                    // As in the team2 pass, the exclusions keep a scout name from also filling the
                    // transport row.
                    if (gpoItems.team1Assets[(int)i].Contains("_the_") && !gpoItems.team1Assets[(int)i].Contains("gb_the_lynx") && !gpoItems.team1Assets[(int)i].Contains("mec_the_sa341h") && !gpoItems.team1Assets[(int)i].Contains("us_the_mh6")) {
                        ruTransportHeliFound = true;
                        OverviewDrawer.drawString(graphics, "Transport Helis", new System.Drawing.Point((int)x + 200, (int)y + 105), System.Drawing.Color.FromArgb(255, 255, 85, 85), System.Drawing.StringAlignment.Near, false);
                    }
                }
                if (!ruAttackHeliFound) {
                    if (gpoItems.team1Assets[(int)i].Contains("_ahe_") && !gpoItems.team1Assets[(int)i].Contains("ch_ahe_wz11") && !gpoItems.team1Assets[(int)i].Contains("mec_ahe_ec635") && !gpoItems.team1Assets[(int)i].Contains("us_ahe_ah6") && !gpoItems.team1Assets[(int)i].Contains("us_ahe_kiowa") && !gpoItems.team1Assets[(int)i].Contains("mec_ahe_sa341h")) {
                        ruAttackHeliFound = true;
                        OverviewDrawer.drawString(graphics, "Attack Helis", new System.Drawing.Point((int)x + 200, (int)y + 120), System.Drawing.Color.FromArgb(255, 255, 85, 85), System.Drawing.StringAlignment.Near, false);
                    }
                }
                if (!ruJetFound) {
                    if (gpoItems.team1Assets[(int)i].Contains("_jet_")) {
                        ruJetFound = true;
                        OverviewDrawer.drawString(graphics, "Jets", new System.Drawing.Point((int)x + 200, (int)y + 135), System.Drawing.Color.FromArgb(255, 255, 85, 85), System.Drawing.StringAlignment.Near, false);
                    }
                }
                if (!ruArtilleryFound) {
                    if (gpoItems.team1Assets[(int)i].Contains("artillery")) {
                        ruArtilleryFound = true;
                        OverviewDrawer.drawString(graphics, "Artillery Support", new System.Drawing.Point((int)x + 200, (int)y + 150), System.Drawing.Color.FromArgb(255, 255, 85, 85), System.Drawing.StringAlignment.Near, false);
                    }
                }
                // JDAM is row 11 at y+165, the lowest label either column can place.
                if (!ruJDAMFound) {
                    if (gpoItems.team1Assets[(int)i].Contains("jdam")) {
                        ruJDAMFound = true;
                        OverviewDrawer.drawString(graphics, "JDAM Support", new System.Drawing.Point((int)x + 200, (int)y + 165), System.Drawing.Color.FromArgb(255, 255, 85, 85), System.Drawing.StringAlignment.Near, false);
                    }
                }
            }
        }
    }
}
