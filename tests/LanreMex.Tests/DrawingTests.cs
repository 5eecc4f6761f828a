/*
 * Draws vehicle lists and a string onto in-memory bitmaps on a black background. Each result is
 * checked by sampling pixel colours in chosen areas rather than by comparing whole images.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Xunit;

namespace LanreMex.Tests
{
    public class DrawingTests
    {
        /// <summary>
        /// Stops at the first pixel in the area that passes the test, with right and bottom edges
        /// excluded; an empty area gives false.
        /// </summary>
        static bool inked(Bitmap bitmap, Rectangle area, Func<Color, bool> test)
        {
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                    if (test(bitmap.GetPixel(x, y)))
                        return true;
            return false;
        }

        [Fact]
        public void drawVehicles_drawsEachTeamsCategoriesInTheirRowsAndColours()
        {
            // Team 1 is ru with one truck, team 2 is us with a scout heli and a tank; there are no
            // control points or combat areas.
            GPO.GPOItems items = new GPO.GPOItems("init.con", "ru", "us", new List<String> { "ru_trk_kamaz" }, new List<String> { "us_ahe_ah6", "us_tnk_m1a2" }, new List<GPO.ControlPoint>(), new List<CombatArea>());
            // A pixel counts as blue when B is over 100 and beats R by more than 30, so
            // (40,60,200) passes and a greyish edge pixel (120,120,130) fails.
            Func<Color, bool> blue = c => c.B > 100 && c.B > c.R + 30;
            Func<Color, bool> red = c => c.R > 100 && c.R > c.B + 30;

            using (Bitmap bitmap = new Bitmap(420, 200))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.Black);
                    VehiclesDrawer.drawVehicles(g, items, 10, 10);
                }
                // Each row is a 190 by 10 strip starting 2 px below 10 plus the offset, so row(10,
                // 90) covers y 102 to 111; team 2 is drawn in the column at x 10 and team 1 in the
                // column at x 210.
                Func<int, int, Rectangle> row = (x, offset) => new Rectangle(x, 10 + offset + 2, 190, 10);

                Assert.True(inked(bitmap, row(10, 90), blue), "team 2 Scout Helis");
                // Any brightness over 0.1 on black means something was drawn, so this row must
                // stay blank while the scout heli row is blue.
                Assert.False(inked(bitmap, row(10, 120), c => c.GetBrightness() > 0.1), "team 2 Attack Helis");
                Assert.True(inked(bitmap, row(10, 60), blue), "team 2 Tanks");
                Assert.True(inked(bitmap, row(210, 0), red), "team 1 Trucks");
                Assert.False(inked(bitmap, row(210, 60), c => c.GetBrightness() > 0.1), "team 1 Tanks");
                Assert.False(inked(bitmap, row(10, 0), c => c.GetBrightness() > 0.1), "team 2 Trucks");
            }
        }

        [Fact]
        public void drawString_returnsTheWidthOfWhatItDrew()
        {
            using (Bitmap bitmap = new Bitmap(400, 60))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.Black);
                double width = OverviewDrawer.drawString(g, "Command & Control", new Point(10, 10), Color.White, StringAlignment.Near, false, 16);

                int right = 0;
                for (int x = 0; x < bitmap.Width; x++)
                    for (int y = 0; y < bitmap.Height; y++)
                        if (bitmap.GetPixel(x, y).GetBrightness() > 0.1)
                            right = x;

                // Text starts at x 10, so the rightmost lit pixel must lie between 10 plus half
                // the returned width and 10 plus the width; a width of 150 allows 85 to 160.
                Assert.InRange(right, 10 + width / 2, 10 + width);
            }
        }
    }
}
