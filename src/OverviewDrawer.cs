/*
 * Renders one 800 by 1024 overview image for each game mode and layer of a map, and collects text
 * describing gaps in control-point capture order. drawOverview first runs validateRoutes on every
 * mode's control points. Unless only routes are being checked, it then loads the converted in-game
 * minimap once and, for each mode, crops it around the combat areas, draws combat areas, route
 * lines, flag markers and labels, fills a lower info band and saves the file. getRoutes splits the
 * control points into one list per route, sorted with CompareRoutes, and those lists drive both
 * the line drawing and the flag drawing. initItems, gamemodes and gpoItems are read in parallel by
 * the same index, and each gamemode string must hold a mode and a layer separated by a slash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Text.RegularExpressions;

namespace LanreMex
{
    /// <summary>
    /// Has only static members and no shared state, so every call to drawOverview works only from
    /// its arguments and the files under outputDir.
    /// </summary>
    class OverviewDrawer
    {
        /// <summary>
        /// Returns the validation text from validateRoutes for all modes, or "QUIT_OUT_OF_FUNCTION"
        /// when route selection returns early. For each mode it writes one image into outputDir,
        /// named from the mode and layer. The image is a JPEG when galleryStyle is set and a PNG
        /// otherwise. It expects outputDir\temp\InGameMap.dds to exist and progressWindow to have a
        /// dispatcher when selectRoutes can show the route dialog.
        /// </summary>
        public static string drawOverview(string mapName, Init.InitItems[] initItems, string[] gamemodes, GPO.GPOItems[] gpoItems, string outputDir, bool drawCpText, bool drawRoutes, bool checkRoutesOnly, bool selectRoutes, bool galleryStyle, bool drawCA, bool zoomMinimap, ProgressWindow progressWindow)
        {
            string out_listErrors = "";
            // Validation runs for every mode before any drawing and whether or not checkRoutesOnly
            // is set. It indexes gpoItems with the same index as gamemodes, so gpoItems needs at
            // least as many entries as gamemodes. Each gamemode string is split on '/', so a
            // string without a slash fails at index 1.
            for (uint x = 0; x < gamemodes.Length; x++)
            {
                out_listErrors = out_listErrors + validateRoutes(gpoItems[x].cps, mapName, gamemodes[x].Split('/')[0], gamemodes[x].Split('/')[1]);
            }
            if (!checkRoutesOnly)
            {
                // Only the converted BMP is read back, and one copy of the minimap is shared by
                // every mode in the loop below.
                Utils.convertImage(outputDir + "\\temp\\InGameMap.dds", outputDir + "\\temp\\InGameMap.bmp", "bmp");

                // Image.FromFile keeps the file open until the image is disposed, so inGameMap is
                // disposed after the mode loop and also on the early return from route selection.
                Bitmap inGameMap = (Bitmap)Image.FromFile(outputDir + "\\temp\\InGameMap.bmp");
                for (uint i = 0; i < gamemodes.Length; i++)
                {
                    // These lists are created fresh for each mode. A control point that sits on
                    // several routes is then marked and labelled once per image rather than once
                    // per route.
                    List<uint> existingUIDs = new List<uint>();
                    List<uint> existingTextUIDs = new List<uint>();
                    float mapSize = initItems[i].mapSize;
                    // This is half the map size. World coordinates are treated as running from
                    // -mapOffset to +mapOffset around the origin; for example, mapSize 1024 gives
                    // a range of -512 to 512.
                    float mapOffset = mapSize - mapSize / 2;

                    // world_x1 and world_x2 become the smallest and largest X, world_y1 the
                    // largest Y (top edge) and world_y2 the smallest Y (bottom edge). Each starts
                    // at the opposite extreme so that the first combat-area point replaces it.
                    float world_x1 = float.MaxValue;
                    float world_x2 = float.MinValue;
                    float world_y1 = float.MinValue;
                    float world_y2 = float.MaxValue;


                    /// CA detection

                    foreach (var item in gpoItems[i].CombatAreas)
                    {
                        foreach (var order in item.Points)
                        {
                            if (order.X < world_x1)
                            {
                                world_x1 = order.X;
                            }
                            if (order.X > world_x2)
                            {
                                world_x2 = order.X;
                            }
                            if (order.Y > world_y1)
                            {
                                world_y1 = order.Y;
                            }
                            if (order.Y < world_y2)
                            {
                                world_y2 = order.Y;
                            }
                        }
                    }

                    // Clamping keeps the crop inside the minimap when a combat area reaches past
                    // the playable square.
                    if (world_x1 < -mapOffset) { world_x1 = -mapOffset; }
                    if (world_y2 < -mapOffset) { world_y2 = -mapOffset; }
                    if (world_x2 > mapOffset) { world_x2 = mapOffset; }
                    if (world_y1 > mapOffset) { world_y1 = mapOffset; }


                    // A world coordinate maps to a minimap pixel as W*(world+offset)/mapSize, and
                    // Y is negated because image rows grow downward. After the subtraction,
                    // screen_x2 and screen_y2 hold the crop width and height, not the far corner.
                    // Example: mapSize 1024, width 2048, X from -256 to 256 gives screen_x1 512
                    // and width 1536-512=1024. When world+offset is 0, the division yields
                    // infinity and the pixel becomes 0.
                    float screen_x1 = inGameMap.Width / (mapSize / (world_x1 + mapOffset));
                    float screen_y1 = inGameMap.Height / (mapSize / (-world_y1 + mapOffset));
                    float screen_x2 = inGameMap.Width / (mapSize / (world_x2 + mapOffset)) - screen_x1;
                    float screen_y2 = inGameMap.Height / (mapSize / (-world_y2 + mapOffset)) - screen_y1;
                    float offset_x = 0f;
                    float offset_y = 0f;

                    // Widens the shorter side of the crop by half the difference on each side, so
                    // the square 800 by 800 target is not stretched. Example: a crop 800 wide and
                    // 1000 high moves screen_x1 left by 100 and becomes 1000 wide.
                    if (screen_x2 < screen_y2)
                    {
                        screen_x1 -= (screen_y2 - screen_x2) / 2;
                        screen_x2 = screen_y2;
                    }
                    else if (screen_y2 < screen_x2)
                    {
                        screen_y1 -= (screen_x2 - screen_y2) / 2;
                        screen_y2 = screen_x2;
                    }

                    // The scale simplifies to 800*W/cropWidth, so uniformPPM is
                    // mapSize*cropWidth/(800*W), the world units per output pixel. Example:
                    // mapSize 1024, width 2048 and crop 1024 give 1024*1024/(800*2048) = 0.64.
                    float uniformScale_x = (800.0f / inGameMap.Width) * (inGameMap.Width / (screen_x2 / inGameMap.Width));
                    float uniformPPM_x = mapSize / uniformScale_x;
                    float uniformScale_y = (800.0f / inGameMap.Height) * (inGameMap.Height / (screen_y2 / inGameMap.Height));
                    float uniformPPM_y = mapSize / uniformScale_y;
                    // This simplifies to 400 - (world_x1+world_x2)/(2*uniformPPM_x). Every drawn X
                    // is world/uniformPPM_x + center_x, so the middle of the combat area's X range
                    // lands at output X 400. Example: X from -256 to 256 gives center_x 400.
                    float center_x = (400.0f - (400.0f + world_x1 / uniformPPM_x)) + ((800f - ((world_x2 / uniformPPM_x) + (400.0f - (400.0f + world_x1 / uniformPPM_x)))) / 2) + offset_x;
                    // After the next line, center_y equals 400 +
                    // (world_y1+world_y2)/(2*uniformPPM_y). Drawn Y is center_y -
                    // world/uniformPPM_y, which flips the axis and puts the middle of the Y range
                    // at output row 400.
                    float center_y = world_y1 / uniformPPM_y;
                    center_y += ((800f - (center_y - (world_y2 / uniformPPM_y)))) / 2 + offset_y;


                    // Without combat areas, or with zooming off, the whole minimap is used and the
                    // origin sits at output pixel 400,400. Example: mapSize 2048 gives 2.56 world
                    // units per pixel. Doing this after the crop maths means the bounds computed
                    // from infinite initial values are never used in that case.
                    if (gpoItems[i].CombatAreas.Count == 0 || !zoomMinimap)
                    {
                        world_x1 = -mapOffset;
                        world_y1 = mapOffset;
                        world_x2 = mapOffset;
                        world_y2 = -mapOffset;
                        screen_x1 = 0;
                        screen_y1 = 0;
                        screen_x2 = inGameMap.Width;
                        screen_y2 = inGameMap.Height;
                        uniformPPM_x = mapSize / 800f;
                        uniformPPM_y = mapSize / 800f;
                        center_x = 400f;
                        center_y = 400f;
                    }


                    /// Route Detection 

                    List<List<GPO.ControlPoint>> routes = getRoutes(gpoItems[i].cps);

                    // By default, every route from getRoutes is drawn. When a single route is
                    // selected, the range narrows to just that index.
                    uint startIndex = 0;
                    uint endIndex = Convert.ToUInt32(routes.Count);
                    // The dialog appears only when there is more than one route, and not for the
                    // insurgency or cnc modes, whose route lines are not drawn.
                    if (selectRoutes && gamemodes[i].Split('/')[0] != "gpm_insurgency" && gamemodes[i].Split('/')[0] != "gpm_cnc" && endIndex > 1)
                    {
                        // Dispatcher.Invoke runs the dialog on the window's UI thread and blocks
                        // this thread until ShowDialog returns. Only after that is the static
                        // RouteSelectWindow.selectedRoute read.
                        progressWindow.Dispatcher.Invoke(new Action(() =>
                        {
                            RouteSelectWindow selectRoute = new RouteSelectWindow(progressWindow, string.Format("{0}/{1}", mapName, gamemodes[i]), endIndex);
                            selectRoute.ShowDialog();
                        }),
                        System.Windows.Threading.DispatcherPriority.Normal);
                        startIndex = RouteSelectWindow.selectedRoute;
                        // When selectedRoute is 1000, the method returns at once. Images already
                        // saved for earlier modes stay on disk, and the validation text gathered
                        // so far is replaced by the marker string.
                        if (startIndex == 1000)
                        {
                            inGameMap.Dispose();
                            out_listErrors = "QUIT_OUT_OF_FUNCTION";
                            return out_listErrors;
                        }
                        // With endIndex one past the chosen index, the route, flag and label loops
                        // each cover only that one route.
                        endIndex = RouteSelectWindow.selectedRoute+1;
                    }


                    // The top 800 by 800 pixels hold the map, and rows 800 to 1023 form the info
                    // band drawn later. A new Graphics is created for each stage below, with the
                    // same quality settings.
                    Bitmap bitmap = new Bitmap(800, 1024, PixelFormat.Format24bppRgb);
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        g.CompositingQuality = CompositingQuality.HighQuality;
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        // The source rectangle is x, y, width, height in minimap pixels, truncated
                        // to int, and is scaled into the 800 by 800 square.
                        g.DrawImage(inGameMap, new Rectangle(0, 0, 800, 800), new Rectangle((int)screen_x1, (int)screen_y1, (int)screen_x2, (int)screen_y2), GraphicsUnit.Pixel);
                    }

                    // Draw CAs


                    if (drawCA)
                    {
                        using (Graphics g = Graphics.FromImage(bitmap))
                        {
                            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            g.SmoothingMode = SmoothingMode.AntiAlias;
                            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                            g.CompositingQuality = CompositingQuality.HighQuality;
                            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                            // Combat-area points use the same world-to-output mapping as routes
                            // and flags, so everything lines up with the cropped minimap.
                            foreach (var item in gpoItems[i].CombatAreas)
                            {
                                if (item.Points.Count != 0)
                                {
                                    List<PointF> points = new List<PointF>();

                                    foreach (var point in item.Points)
                                    {
                                        points.Add(new PointF(point.X / uniformPPM_x + center_x, center_y - (point.Y / uniformPPM_y)));
                                    }

                                    // Team 1 is blue, team 2 red, and any other team value
                                    // magenta. An inverted area gets a translucent fill (alpha 80)
                                    // with a 2 pixel outline at alpha 200. Other areas get only a
                                    // 3 pixel opaque outline.
                                    Color myColor = Color.FromArgb(255, 0, 255);

                                    if(item.Team == 1)
                                    {
                                        myColor = Color.FromArgb(0, 0, 255);
                                    }
                                    else if (item.Team == 2)
                                    {
                                        myColor = Color.FromArgb(255, 0, 0);
                                    }

                                    if (item.Inverted)
                                    {
                                        g.FillPolygon(new SolidBrush(Color.FromArgb(80, myColor)), points.ToArray());
                                        g.DrawPolygon(new Pen(new SolidBrush(Color.FromArgb(200, myColor)), 2), points.ToArray());
                                    }
                                    else
                                    {
                                        g.DrawPolygon(new Pen(new SolidBrush(myColor), 3), points.ToArray());
                                    }
                                }
                            }
                        }
                    }


                    // Route lines are skipped for the insurgency and cnc modes, but flags and
                    // labels below are still drawn for every route in the range.
                    if (drawRoutes && gamemodes[i].Split('/')[0] != "gpm_insurgency" && gamemodes[i].Split('/')[0] != "gpm_cnc")
                    {
                        using (Graphics g = Graphics.FromImage(bitmap))
                        {
                            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            g.SmoothingMode = SmoothingMode.AntiAlias;
                            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                            g.CompositingQuality = CompositingQuality.HighQuality;
                            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                            for (uint r = startIndex; r < endIndex; r++)
                            {
                                Color drawColor;
                                // The colour follows the route index, so one route keeps the same
                                // colour when drawn alone after selection. A map with a single
                                // route is red, and indices above 8 fall back to red as well.
                                if (routes.Count > 1)
                                {
                                    switch (r)
                                    {
                                        case 0:
                                            drawColor = Color.FromArgb(255, 255, 0, 0);
                                            break;
                                        case 1:
                                            drawColor = Color.FromArgb(255, 0, 255, 0);
                                            break;
                                        case 2:
                                            drawColor = Color.FromArgb(255, 0, 0, 255);
                                            break;
                                        case 3:
                                            drawColor = Color.FromArgb(255, 255, 255, 0);
                                            break;
                                        case 4:
                                            drawColor = Color.FromArgb(255, 255, 0, 255);
                                            break;
                                        case 5:
                                            drawColor = Color.FromArgb(255, 0, 255, 255);
                                            break;
                                        case 6:
                                            drawColor = Color.FromArgb(255, 255, 127, 0);
                                            break;
                                        case 7:
                                            drawColor = Color.FromArgb(255, 127, 0, 127);
                                            break;
                                        case 8:
                                            drawColor = Color.FromArgb(255, 127, 255, 150);
                                            break;
                                        default:
                                            drawColor = Color.FromArgb(255, 255, 0, 0);
                                            break;
                                    }
                                }
                                else
                                {
                                    drawColor = Color.FromArgb(255, 255, 0, 0);
                                }

                                // last_x and last_y hold the world start of the next segment. The
                                // pair 0,0 means "start from point i1", which is how a new chain
                                // begins after a single-point step.
                                double last_x = 0.0; double last_y = 0.0;
                                // The loop stops one short of the end because each step draws to
                                // points after i1. The last point is reached only as a
                                // destination.
                                for (uint i1 = 0; i1 < routes[(int)r].Count - 1; i1++)
                                {

                                    double curr_x = 0.0; double curr_y = 0.0;
                                    double af_x = 0.0; double af_y = 0.0;
                                    uint grpcount = 0;
                                    uint o = 0;
                                    if (last_x == 0.0 && last_y == 0.0)
                                    {
                                        // Adding 2*r world units to each route's coordinates
                                        // shifts the lines of different routes apart where they
                                        // pass through the same control points.
                                        last_x = routes[(int)r][(int)i1].position.x + r * 2;
                                        last_y = routes[(int)r][(int)i1].position.y + r * 2;
                                    }
                                    o = i1 + 1;
                                    // Collects the run of consecutive points after i1 that share
                                    // the group of point i1+1 and sums their positions. Since the
                                    // lists are sorted by group, this run is a whole capture step.
                                    // Example: three points of group 3 at X 100, 200 and 300 give
                                    // grpcount 3 and curr_x 200 plus the route offset.
                                    while (o < routes[(int)r].Count && routes[(int)r][(int)o].sgid.Group == routes[(int)r][(int)(i1 + 1)].sgid.Group) { af_x += routes[(int)r][(int)o].position.x; af_y += routes[(int)r][(int)o].position.y; o++; grpcount++; }
                                    curr_x = (af_x / grpcount) + r * 2;
                                    curr_y = (af_y / grpcount) + r * 2;



                                    // A solid line runs from the previous step, or from point i1,
                                    // to the average position of the next group.
                                    g.DrawLine(new Pen(drawColor, 2), new Point(Convert.ToInt32(last_x / uniformPPM_x + center_x), Convert.ToInt32(center_y - (last_y / uniformPPM_y))), new Point(Convert.ToInt32(curr_x / uniformPPM_x + center_x), Convert.ToInt32(center_y - (curr_y / uniformPPM_y))));

                                    if (grpcount > 1)
                                    {
                                        // For a group of several points, dashed lines run from the
                                        // group's average to each member at its unshifted
                                        // position.
                                        for (o = i1 + 1; o < routes[(int)r].Count && o <= grpcount + i1; o++)
                                        {
                                            g.DrawLine(new Pen(drawColor, 2) { DashStyle = DashStyle.Dash }, new Point(Convert.ToInt32(curr_x / uniformPPM_x + center_x), Convert.ToInt32(center_y - (curr_y / uniformPPM_y))), new Point(Convert.ToInt32((routes[(int)r][(int)o].position.x / uniformPPM_x + center_x)), Convert.ToInt32((center_y - (routes[(int)r][(int)o].position.y / uniformPPM_y)))));
                                        }
                                        // The skip makes the next iteration start at the group's
                                        // last member, and keeping the average as the next start
                                        // makes the following line leave from the group's centre.
                                        // Example: i1 0 with grpcount 3 becomes 2, then the loop
                                        // increment moves it to 3.
                                        i1 += grpcount - 1;

                                        last_x = curr_x;
                                        last_y = curr_y;
                                    }
                                    else
                                    {
                                        // After a one-point group, the next segment starts from
                                        // point i1 of the next iteration, which is the point just
                                        // drawn to.
                                        last_x = 0.0; last_y = 0.0;
                                    }
                                }

                            }
                        }
                    }


                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        g.CompositingQuality = CompositingQuality.HighQuality;
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                        //FlagLocations

                        for (uint r = startIndex; r < endIndex; r++)
                        {
                            for (uint j = 0; j < routes[(int)r].Count; j++)
                            {

                                // Each control point uid is drawn once per image, even when it
                                // appears in several of the selected routes.
                                if (!existingUIDs.Contains(routes[(int)r][(int)j].uid))
                                {
                                    existingUIDs.Add(routes[(int)r][(int)j].uid);
                                    double position_x = routes[(int)r][(int)j].position.x;
                                    double position_y = routes[(int)r][(int)j].position.y;
                                    double radius = routes[(int)r][(int)j].radius;

                                    // The capture radius is converted to output pixels along each
                                    // axis so the circle matches the map scale. Example: radius 32
                                    // at 0.64 units per pixel gives a 50 pixel radius.
                                    double uniformRadius_x = radius / uniformPPM_x;
                                    double uniformRadius_y = radius / uniformPPM_y;
                                    double uniformDiameter_x = uniformRadius_x * 2;
                                    double uniformDiameter_y = uniformRadius_y * 2;



                                    // Team 0 is white, team 1 red and team 2 blue. Points that are
                                    // uncappable or not shown get a fixed 48 by 24 box centred on
                                    // them. Others get a translucent circle of their capture
                                    // radius. Other team values get no shape, only the centre dot.
                                    if (routes[(int)r][(int)j].team == 0)
                                    {
                                        if (routes[(int)r][(int)j].uncappable || !routes[(int)r][(int)j].show)
                                        {
                                            g.FillRectangle(new SolidBrush(Color.FromArgb(200, 255, 255, 255)), Convert.ToInt32(position_x / uniformPPM_x + center_x - 24), Convert.ToInt32(center_y - (position_y / uniformPPM_y) - 12), 48, 24);
                                        }
                                        else
                                        {
                                            g.FillEllipse(new SolidBrush(Color.FromArgb(60, 255, 255, 255)), Convert.ToInt32(position_x / uniformPPM_x + center_x - uniformRadius_x), Convert.ToInt32(center_y - (position_y / uniformPPM_y) - uniformRadius_y), (int)uniformDiameter_x, (int)uniformDiameter_y);
                                        }
                                    }
                                    else if (routes[(int)r][(int)j].team == 1)
                                    {
                                        if (routes[(int)r][(int)j].uncappable || !routes[(int)r][(int)j].show)
                                        {
                                            g.FillRectangle(new SolidBrush(Color.FromArgb(200, 255, 0, 0)), Convert.ToInt32(position_x / uniformPPM_x + center_x - 24), Convert.ToInt32(center_y - (position_y / uniformPPM_y) - 12), 48, 24);
                                        }
                                        else
                                        {
                                            g.FillEllipse(new SolidBrush(Color.FromArgb(60, 255, 0, 0)), Convert.ToInt32(position_x / uniformPPM_x + center_x - uniformRadius_x), Convert.ToInt32(center_y - (position_y / uniformPPM_y) - uniformRadius_y), (int)uniformDiameter_x, (int)uniformDiameter_y);
                                        }
                                    }
                                    else if (routes[(int)r][(int)j].team == 2)
                                    {
                                        if (routes[(int)r][(int)j].uncappable || !routes[(int)r][(int)j].show)
                                        {
                                            g.FillRectangle(new SolidBrush(Color.FromArgb(200, 0, 0, 255)), Convert.ToInt32(position_x / uniformPPM_x + center_x - 24), Convert.ToInt32(center_y - (position_y / uniformPPM_y) - 12), 48, 24);
                                        }
                                        else
                                        {
                                            g.FillEllipse(new SolidBrush(Color.FromArgb(60, 0, 0, 255)), Convert.ToInt32(position_x / uniformPPM_x + center_x - uniformRadius_x), Convert.ToInt32(center_y - (position_y / uniformPPM_y) - uniformRadius_y), (int)uniformDiameter_x, (int)uniformDiameter_y);
                                        }
                                    }

                                    // A 4 pixel green dot marks the exact position for every
                                    // control point, whatever its team.
                                    g.FillEllipse(new SolidBrush(Color.FromArgb(255, 0, 255, 0)), Convert.ToInt32(position_x / uniformPPM_x + center_x - 2), Convert.ToInt32(center_y - (position_y / uniformPPM_y) - 2), 4, 4);
                                }
                            }
                        }
                    }

                    if (drawCpText)
                    {
                        // FlagText
                        using (Graphics g = Graphics.FromImage(bitmap))
                        {
                            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            g.SmoothingMode = SmoothingMode.AntiAlias;
                            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                            g.CompositingQuality = CompositingQuality.HighQuality;
                            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;


                            for (uint r = startIndex; r < endIndex; r++)
                            {
                                for (uint j = 0; j < routes[(int)r].Count; j++)
                                {
                                    // Labels use their own uid list, so a point is labelled once
                                    // even though flag drawing already recorded it in
                                    // existingUIDs.
                                    if (!existingTextUIDs.Contains(routes[(int)r][(int)j].uid))
                                    {
                                        existingTextUIDs.Add(routes[(int)r][(int)j].uid);
                                        double position_x = routes[(int)r][(int)j].position.x;
                                        double position_y = routes[(int)r][(int)j].position.y;

                                        if (routes[(int)r][(int)j].show)
                                        {
                                            // Names starting with "!" are drawn in magenta and
                                            // those starting with "@" in green, with the prefix
                                            // removed by splitting at its first occurrence. Other
                                            // names use the team colour, and names of other teams
                                            // are not drawn. Hidden points get no name but still
                                            // get their group and radius text.
                                            if (routes[(int)r][(int)j].locName.IndexOf("!") != 0 && routes[(int)r][(int)j].locName.IndexOf("@") != 0)
                                            {
                                                if (routes[(int)r][(int)j].team == 0)
                                                {
                                                    drawString(g, routes[(int)r][(int)j].locName, new Point(Convert.ToInt32(position_x / uniformPPM_x + center_x), Convert.ToInt32(center_y - (position_y / uniformPPM_y)) + 5), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Center, true);
                                                }
                                                else if (routes[(int)r][(int)j].team == 1)
                                                {
                                                    drawString(g, routes[(int)r][(int)j].locName, new Point(Convert.ToInt32(position_x / uniformPPM_x + center_x), Convert.ToInt32(center_y - (position_y / uniformPPM_y)) + 5), Color.FromArgb(255, 255, 85, 85), System.Drawing.StringAlignment.Center, true);
                                                }
                                                else if (routes[(int)r][(int)j].team == 2)
                                                {
                                                    drawString(g, routes[(int)r][(int)j].locName, new Point(Convert.ToInt32(position_x / uniformPPM_x + center_x), Convert.ToInt32(center_y - (position_y / uniformPPM_y)) + 5), Color.FromArgb(255, 153, 153, 255), System.Drawing.StringAlignment.Center, true);
                                                }
                                            }
                                            else if (routes[(int)r][(int)j].locName.IndexOf("!") == 0)
                                            {
                                                drawString(g, routes[(int)r][(int)j].locName.Split(new char[] { '!' }, 2)[1], new Point(Convert.ToInt32(position_x / uniformPPM_x + center_x), Convert.ToInt32(center_y - (position_y / uniformPPM_y)) + 5), Color.FromArgb(255, 255, 0, 255), System.Drawing.StringAlignment.Center, true);
                                            }
                                            else if (routes[(int)r][(int)j].locName.IndexOf("@") == 0)
                                            {
                                                drawString(g, routes[(int)r][(int)j].locName.Split(new char[] { '@' }, 2)[1], new Point(Convert.ToInt32(position_x / uniformPPM_x + center_x), Convert.ToInt32(center_y - (position_y / uniformPPM_y)) + 5), Color.FromArgb(255, 0, 255, 0), System.Drawing.StringAlignment.Center, true);
                                            }
                                        }
                                        // The supply group is drawn just left of the point and
                                        // right-aligned, and the radius with "m" just right of it
                                        // and left-aligned, both 6 pixels above the point in size
                                        // 10 text.
                                        if (routes[(int)r][(int)j].sgid.IsValid)
                                        {
                                            drawString(g, routes[(int)r][(int)j].sgid.ToString(), new Point(Convert.ToInt32(position_x / uniformPPM_x + center_x) - 5, Convert.ToInt32(center_y - (position_y / uniformPPM_y)) - 6), Color.FromArgb(255, 255, 255, 0), System.Drawing.StringAlignment.Far, true, 10);
                                        }
                                        drawString(g, (routes[(int)r][(int)j].radius) + "m", new Point(Convert.ToInt32(position_x / uniformPPM_x + center_x) + 5, Convert.ToInt32(center_y - (position_y / uniformPPM_y)) - 6), Color.FromArgb(255, 255, 255, 0), System.Drawing.StringAlignment.Near, true, 10);
                                    }
                                }
                            }
                        }


                    }


                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        g.CompositingQuality = CompositingQuality.HighQuality;
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;


                        // Body

                        g.FillRectangle(new SolidBrush(Color.FromArgb(255, 0, 0, 0)), new Rectangle(0, 800, 800, bitmap.Height - 800));

                        // The info band is painted black first, so its white text stays readable
                        // whatever part of the minimap sits above it.
                        drawString(g, mapName, new Point(20, 810), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 24);

                        // Only the listed mode identifiers get a mode name at row 840. Any other
                        // mode leaves that row empty.
                        if (gamemodes[i].Split('/')[0] == "gpm_cq")
                        {
                            drawString(g, "AAS", new Point(20, 840), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 16);
                        }
                        else if (gamemodes[i].Split('/')[0] == "gpm_skirmish")
                        {
                            drawString(g, "Skirmish", new Point(20, 840), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 16);
                        }
                        else if (gamemodes[i].Split('/')[0] == "gpm_insurgency")
                        {
                            drawString(g, "Insurgency", new Point(20, 840), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 16);
                        }
                        else if (gamemodes[i].Split('/')[0] == "gpm_cnc")
                        {
                            drawString(g, "Command & Control", new Point(20, 840), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 16);
                        }
                        else if (gamemodes[i].Split('/')[0] == "gpm_vehicles")
                        {
                            drawString(g, "Vehicle Warfare", new Point(20, 840), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 16);
                        }
                        else if (gamemodes[i].Split('/')[0] == "gpm_coop")
                        {
                            drawString(g, "Co-Operative", new Point(20, 840), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 16);
                        }

                        // Team Ticket Numbers
                        double team2textWidth = 0;
                        double team1textWidth = 0;

                        // Team Names
                        if (gpoItems[i].team2Name != "NO_GPO_DEFINED_TEAM")
                        {
                            // The team name from gpoItems wins unless it holds the marker
                            // "NO_GPO_DEFINED_TEAM", in which case the name from initItems is
                            // used. The returned text width places the ticket count 4 pixels after
                            // the name, at 20 + width + 4.
                            team2textWidth = drawString(g, "Team 2: " + gpoItems[i].team2Name, new Point(20, 890), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                        }
                        else
                        {
                            team2textWidth = drawString(g, "Team 2: " + initItems[i].team2Name, new Point(20, 890), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                        }

                        if (gpoItems[i].team1Name != "NO_GPO_DEFINED_TEAM")
                        {
                            team1textWidth = drawString(g, "Team 1: " + gpoItems[i].team1Name, new Point(20, 910), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                        }
                        else
                        {
                            team1textWidth = drawString(g, "Team 1: " + initItems[i].team1Name, new Point(20, 910), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                        }

                        // Gamemode Header text
                        if (gamemodes[i].Split('/')[1] == "16")
                        {
                            // The layer's player count picks a layer label and which set of
                            // initItems ticket fields is shown. Layers other than 16, 32, 64 and
                            // 128 get neither a label nor ticket counts.
                            drawString(g, "Infantry", new Point(20, 860), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 16);

                            if (gamemodes[i].Split('/')[0] == "gpm_skirmish")
                            {
                                // Skirmish shows a fixed 150 for both teams, except on the one map
                                // named here, which uses its own configured tickets.
                                if (mapName == "The Falklands")
                                {
                                    drawString(g, "| " + initItems[i].ticketsTeam216, new Point(20 + (int)team2textWidth + 4, 890), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                    drawString(g, "| " + initItems[i].ticketsTeam116, new Point(20 + (int)team1textWidth + 4, 910), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                }
                                else
                                {
                                    drawString(g, "| 150", new Point(20 + (int)team2textWidth + 4, 890), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                    drawString(g, "| 150", new Point(20 + (int)team1textWidth + 4, 910), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                }
                            }
                            else if (gamemodes[i].Split('/')[0] == "gpm_vehicles")
                            {
                                // Vehicle warfare shows a fixed 200 for both teams on every layer.
                                drawString(g, "| 200", new Point(20 + (int)team2textWidth + 4, 890), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                drawString(g, "| 200", new Point(20 + (int)team1textWidth + 4, 910), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                            }
                            else if (gamemodes[i].Split('/')[0] == "gpm_coop")
                            {
                                // Co-operative shows 60 percent of the configured tickets, rounded
                                // down; for example, 300 gives 180. This case exists only for the
                                // 16 layer, so co-operative on other layers falls through to the
                                // configured values.
                                drawString(g, "| " + Math.Floor(initItems[i].ticketsTeam216 * 0.6), new Point(20 + (int)team2textWidth + 4, 890), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                drawString(g, "| " + Math.Floor(initItems[i].ticketsTeam116 * 0.6), new Point(20 + (int)team1textWidth + 4, 910), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                            }
                            else
                            {
                                // Team 2 uses the configured count for this layer in every
                                // remaining mode, while team 1 shows N/A for insurgency.
                                drawString(g, "| " + initItems[i].ticketsTeam216, new Point(20 + (int)team2textWidth + 4, 890), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);

                                if (gamemodes[i].Split('/')[0] == "gpm_insurgency")
                                {
                                    drawString(g, "| N/A", new Point(20 + (int)team1textWidth + 4, 910), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                }
                                else
                                {
                                    drawString(g, "| " + initItems[i].ticketsTeam116, new Point(20 + (int)team1textWidth + 4, 910), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                }
                            }
                        }
                        else if (gamemodes[i].Split('/')[1] == "32")
                        {
                            // The 32 layer follows the same rules as the 16 layer, but reads the
                            // 32 fields and has no co-operative case.
                            drawString(g, "Alternative", new Point(20, 860), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 16);

                            if (gamemodes[i].Split('/')[0] == "gpm_skirmish")
                            {
                                if (mapName == "The Falklands")
                                {
                                    drawString(g, "| " + initItems[i].ticketsTeam232, new Point(20 + (int)team2textWidth + 4, 890), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                    drawString(g, "| " + initItems[i].ticketsTeam132, new Point(20 + (int)team1textWidth + 4, 910), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                }
                                else
                                {
                                    drawString(g, "| 150", new Point(20 + (int)team2textWidth + 4, 890), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                    drawString(g, "| 150", new Point(20 + (int)team1textWidth + 4, 910), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                }
                            }
                            else if (gamemodes[i].Split('/')[0] == "gpm_vehicles")
                            {
                                drawString(g, "| 200", new Point(20 + (int)team2textWidth + 4, 890), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                drawString(g, "| 200", new Point(20 + (int)team1textWidth + 4, 910), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                            }
                            else
                            {
                                drawString(g, "| " + initItems[i].ticketsTeam232, new Point(20 + (int)team2textWidth + 4, 890), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);

                                if (gamemodes[i].Split('/')[0] == "gpm_insurgency")
                                {
                                    drawString(g, "| N/A", new Point(20 + (int)team1textWidth + 4, 910), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                }
                                else
                                {
                                    drawString(g, "| " + initItems[i].ticketsTeam132, new Point(20 + (int)team1textWidth + 4, 910), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                }
                            }
                        }
                        else if (gamemodes[i].Split('/')[1] == "64")
                        {
                            // The 64 layer repeats the same skirmish, vehicle and insurgency rules
                            // with the 64 fields.
                            drawString(g, "Standard", new Point(20, 860), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 16);

                            if (gamemodes[i].Split('/')[0] == "gpm_skirmish")
                            {
                                if (mapName == "The Falklands")
                                {
                                    drawString(g, "| " + initItems[i].ticketsTeam264, new Point(20 + (int)team2textWidth + 4, 890), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                    drawString(g, "| " + initItems[i].ticketsTeam164, new Point(20 + (int)team1textWidth + 4, 910), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                }
                                else
                                {
                                    drawString(g, "| 150", new Point(20 + (int)team2textWidth + 4, 890), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                    drawString(g, "| 150", new Point(20 + (int)team1textWidth + 4, 910), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                }
                            }
                            else if (gamemodes[i].Split('/')[0] == "gpm_vehicles")
                            {
                                drawString(g, "| 200", new Point(20 + (int)team2textWidth + 4, 890), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                drawString(g, "| 200", new Point(20 + (int)team1textWidth + 4, 910), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                            }
                            else
                            {
                                drawString(g, "| " + initItems[i].ticketsTeam264, new Point(20 + (int)team2textWidth + 4, 890), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);

                                if (gamemodes[i].Split('/')[0] == "gpm_insurgency")
                                {
                                    drawString(g, "| N/A", new Point(20 + (int)team1textWidth + 4, 910), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                }
                                else
                                {
                                    drawString(g, "| " + initItems[i].ticketsTeam164, new Point(20 + (int)team1textWidth + 4, 910), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                }
                            }
                        }
                        else if (gamemodes[i].Split('/')[1] == "128")
                        {
                            // The 128 layer repeats the same rules with the 128 fields.
                            drawString(g, "Large", new Point(20, 860), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 16);

                            if (gamemodes[i].Split('/')[0] == "gpm_skirmish")
                            {
                                if (mapName == "The Falklands")
                                {
                                    drawString(g, "| " + initItems[i].ticketsTeam2128, new Point(20 + (int)team2textWidth + 4, 890), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                    drawString(g, "| " + initItems[i].ticketsTeam1128, new Point(20 + (int)team1textWidth + 4, 910), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                }
                                else
                                {
                                    drawString(g, "| 150", new Point(20 + (int)team2textWidth + 4, 890), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                    drawString(g, "| 150", new Point(20 + (int)team1textWidth + 4, 910), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                }
                            }
                            else if (gamemodes[i].Split('/')[0] == "gpm_vehicles")
                            {
                                drawString(g, "| 200", new Point(20 + (int)team2textWidth + 4, 890), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                drawString(g, "| 200", new Point(20 + (int)team1textWidth + 4, 910), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                            }
                            else
                            {
                                drawString(g, "| " + initItems[i].ticketsTeam2128, new Point(20 + (int)team2textWidth + 4, 890), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);

                                if (gamemodes[i].Split('/')[0] == "gpm_insurgency")
                                {
                                    drawString(g, "| N/A", new Point(20 + (int)team1textWidth + 4, 910), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                }
                                else
                                {
                                    drawString(g, "| " + initItems[i].ticketsTeam1128, new Point(20 + (int)team1textWidth + 4, 910), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                                }
                            }
                        }

                        // Map Size
                        if (initItems[i].mapSize == 256)
                        {
                            // Power-of-two sizes from 256 to 8192 are shown in kilometres. Any
                            // other size is printed as the raw number with no unit.
                            drawString(g, "Size: 0.25km", new Point(20, 940), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                        }
                        else if (initItems[i].mapSize == 512)
                        {
                            drawString(g, "Size: 0.5km", new Point(20, 940), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                        }
                        else if (initItems[i].mapSize == 1024)
                        {
                            drawString(g, "Size: 1km", new Point(20, 940), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                        }
                        else if (initItems[i].mapSize == 2048)
                        {
                            drawString(g, "Size: 2km", new Point(20, 940), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                        }
                        else if (initItems[i].mapSize == 4096)
                        {
                            drawString(g, "Size: 4km", new Point(20, 940), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                        }
                        else if (initItems[i].mapSize == 8192)
                        {
                            drawString(g, "Size: 8km", new Point(20, 940), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                        }
                        else
                        {
                            drawString(g, "Size: " + initItems[i].mapSize, new Point(20, 940), Color.FromArgb(255, 255, 255, 255), System.Drawing.StringAlignment.Near, false, 14);
                        }

                        // Vehicle information is drawn by VehiclesDrawer into the right half of
                        // the band, starting at x 400 and y 820, with the same Graphics before it
                        // is disposed.
                        VehiclesDrawer.drawVehicles(g, gpoItems[i], 400, 820);
                    }

                    // GetHbitmap creates a GDI bitmap handle that the managed image does not own.
                    // It is passed to Utils.DeleteObject as soon as FromHbitmap has built
                    // doneImage from it.
                    IntPtr hBitmap = bitmap.GetHbitmap();
                    Image doneImage = Image.FromHbitmap(hBitmap);
                    Utils.DeleteObject(hBitmap);

                    if (galleryStyle)
                    {
                        // The file name is built from the mode and layer parts of the gamemode
                        // string, so a second entry with the same mode and layer overwrites the
                        // earlier file.
                        doneImage.Save(string.Format("{0}\\detailedOverview_{1}_{2}.jpg", outputDir, gamemodes[i].Split('/')[0], gamemodes[i].Split('/')[1]), ImageFormat.Jpeg);
                    }
                    else
                    {
                        doneImage.Save(string.Format("{0}\\mapOverviewHelper_{1}_{2}.png", outputDir, gamemodes[i].Split('/')[0], gamemodes[i].Split('/')[1]), ImageFormat.Png);
                    }
                    // Both images are disposed at the end of each mode, so only the shared minimap
                    // stays open across iterations.
                    doneImage.Dispose();
                    bitmap.Dispose();
                }
                inGameMap.Dispose();
            }
            return out_listErrors;
        }

        /// <summary>
        /// Draws text at a point with the given alignment in Tahoma, in pixel units, and returns
        /// its measured width in pixels, which callers use to place text after it. With outline
        /// set, a 3 pixel black stroke of the glyph outlines is drawn first and the coloured text
        /// on top, so labels stay legible over the map.
        /// </summary>
        public static double drawString(Graphics graphics, string text, Point point, Color color, StringAlignment align = StringAlignment.Center, bool outline = true, uint size = 12)
        {
            StringFormat stringFormat = new StringFormat(StringFormat.GenericDefault)
            {
                Alignment = align,
            };

            if (outline)
            {
                // The outline path is built 1 pixel left of the text position with the same size
                // and alignment, so the stroke sits around the glyphs drawn next.
                GraphicsPath p = new GraphicsPath();
                p.AddString(text, new FontFamily("Tahoma"), (int)FontStyle.Regular, size, new Point(point.X - 1, point.Y), stringFormat);
                graphics.DrawPath(new Pen(new SolidBrush(Color.FromArgb(255, 0, 0, 0)), 3), p);
            }
            graphics.DrawString(text, new Font(new FontFamily("Tahoma"), size, FontStyle.Regular, GraphicsUnit.Pixel), new SolidBrush(color), point, stringFormat);

            // The width is measured without the StringFormat, so it reflects the text and font
            // size only, not the alignment.
            return graphics.MeasureString(text, new Font(new FontFamily("Tahoma"), size, FontStyle.Regular, GraphicsUnit.Pixel)).Width;
        }

        /// <summary>
        /// Checks, for each route, that the capture-order group numbers of valid SGIDs have no
        /// gaps, and returns one or two lines per faulty route, or an empty string when nothing is
        /// missing. Example: groups 1, 2 and 4 on a route report [3], followed by the list of every
        /// valid SGID.
        /// </summary>
        private static string validateRoutes(List<GPO.ControlPoint> cplist, string mapName, string gamemode, string layer)
        {
            List<SupplyGroupID> allSgid = new List<SupplyGroupID>();
            List<int> ungroupedSgid = new List<int>();
            List<int> missingGrpIndexes;

            // routeCount starts at 1, so points without a route number are still checked as one
            // route.
            int routeCount = 1;
            string missingStr = "";
            string ret = "";

            // Get the number of routes and add all the valid grouped SGID's together

            for (int i = 0; i < cplist.Count; i++)
            {
                if (cplist[i].sgid.IsValid) { allSgid.Add(cplist[i].sgid); }
            }

            for (int i = 0; i < allSgid.Count; i++)
            {
                if (allSgid[i].Route > routeCount) { routeCount = allSgid[i].Route; }
            }

            // Each pass checks route i+1. Route-0 entries take part in every pass, so a route-0
            // group fills that group number for all routes.
            for (int i = 0; i < routeCount; i++)
            {
                // With no valid SGIDs there is nothing to check, and the result stays empty.
                if (allSgid.Count == 0)
                {
                    break;
                }

                ungroupedSgid.Clear();

                // Add group SGID's to a temp list, single sgid's will never have a route assigned to them and will be evaluated for every route

                for (int j = 0; j < allSgid.Count; j++)
                {
                    int sgid = allSgid[j].Group;

                    // For route i+1, this keeps entries on that route or on route 0 whatever their
                    // group.
                    if (allSgid[j].Route == (i + 1) || allSgid[j].Route == 0)
                    {
                        ungroupedSgid.Add(sgid);
                    }
                }

                // After sorting and Distinct, the first and last entries are the smallest and
                // largest group numbers, which bound the search for missing numbers.
                ungroupedSgid.Sort();
                ungroupedSgid = ungroupedSgid.Distinct().ToList();

                // Find missing group sgids from the whole list

                missingGrpIndexes = FindMissing(ungroupedSgid, ungroupedSgid[0], ungroupedSgid[ungroupedSgid.Count - 1]);

                // The missing numbers are joined as a bracketed, comma-separated list, for example
                // [3, 5].
                if (missingGrpIndexes.Count() > 0)
                {
                    missingStr = "[";

                    for (int k = 0; k < missingGrpIndexes.Count; k++)
                    {
                        missingStr += missingGrpIndexes[k];
                        if (k != missingGrpIndexes.Count - 1) { missingStr += ", "; }
                    }
                    missingStr += "]";

                    // The route number appears in the message only when the map has more than one
                    // route.
                    if (routeCount > 1)
                    {
                        ret += string.Format("CP Error on map: {0} / {1} / {2} : Missing CP in route {3} with capture order index of {4}\n", mapName, gamemode, layer, (i + 1), missingStr);
                    }
                    else
                    {
                        ret += string.Format("CP Error on map: {0} / {1} / {2} : Missing CP with capture order index of {3}\n", mapName, gamemode, layer, missingStr);
                    }

                    // Sorting with CompareSgids lists the current SGIDs by group and then route,
                    // which makes the gap easy to see. Because a new group list is built on each
                    // pass, re-sorting allSgid does not affect later routes.
                    allSgid.Sort(CompareSgids);

                    ret += "Current CP SGID's: [";
                    for (int k = 0; k < allSgid.Count; k++)
                    {
                        ret += allSgid[k];
                        if (k != allSgid.Count - 1) { ret += ", "; }
                    }
                    ret += "]";
                    ret += "\n";
                }
            }
            // A non-empty result gets an extra newline, so reports for different modes are
            // separated by a blank line when concatenated by the caller.
            if (!string.IsNullOrWhiteSpace(ret))
            {
                return ret + "\n";
            }
            else
            {
                return ret;
            }
        }

        /// <summary>
        /// Builds one sorted control-point list per route, from 1 up to the highest route number.
        /// Points without a valid SGID, and route-0 points whatever their group, are added to
        /// every route's list.
        /// </summary>
        private static List<List<GPO.ControlPoint>> getRoutes(List<GPO.ControlPoint> cplist)
        {
            // The outer list is indexed by route number minus one, and the drawing code reads it
            // with indices from 0 up to its count.
            List<List<GPO.ControlPoint>> routes = new List<List<GPO.ControlPoint>>();

            // Get the number of routes

            int routeCount = 1;
            // The scan reads Route from every point, including those whose SGID is not valid, and
            // never goes below 1, so at least one list is built.
            for (int i = 0; i < cplist.Count; i++)
            {
                if (cplist[i].sgid.Route > routeCount) { routeCount = cplist[i].sgid.Route; }
            }

            // Sort routes

            for (int i = 0; i < routeCount; i++)
            {
                List<GPO.ControlPoint> tempCP = new List<GPO.ControlPoint>();

                for (int j = 0; j < cplist.Count; j++)
                {
                    // Points without a valid SGID go into every route's list, and CompareRoutes
                    // sorts them to the end.
                    if (!cplist[j].sgid.IsValid)
                    {
                        tempCP.Add(cplist[j]);
                    }
                    else if (cplist[j].sgid.Route == (i + 1))
                    {
                        tempCP.Add(cplist[j]);
                    }
                    else if (cplist[j].sgid.Route == 0)
                    {
                        tempCP.Add(cplist[j]);
                    }
                }
                // List.Sort is not stable, so points with the same group and route may come out in
                // any order relative to each other.
                tempCP.Sort(CompareRoutes);
                
                routes.Add(tempCP);
            }
            return routes;
        }


        /// <summary>
        /// Returns the integers in a range that are absent from values. When from is at least 1,
        /// the range is 1 to to inclusive; for example, values 1, 2 and 4 with to 4 give [3]. When
        /// from is below 1, Enumerable.Range starts at from and produces to numbers.
        /// </summary>
        private static List<int> FindMissing(IEnumerable<int> values, int from, int to)
        {
            if(from < 1)
            {
                return Enumerable.Range(from, to).Except(values).ToList();
            }
            return Enumerable.Range(1, to).Except(values).ToList();
        }
        /// <summary>
        /// Orders valid SGIDs before invalid ones, then by group ascending, then by route. Two
        /// invalid SGIDs compare equal.
        /// </summary>
        private static int CompareSgids(SupplyGroupID left, SupplyGroupID right)
        {
            if (!left.IsValid && !right.IsValid) { return 0; }
            if (!left.IsValid) { return 1; }
            if (!right.IsValid) { return -1; }

            int lValueGroup = left.Group;
            int rValueGroup = right.Group;
            // A route of 0 or less counts as route 1 for ordering. For example, group 2 route 0
            // and group 2 route 1 compare equal, while group 2 route 2 sorts after them.
            int lValueRoute = 1;
            int rValueRoute = 1;

            if (left.Route > 0)
            {
                lValueRoute = left.Route;
            }

            if (right.Route > 0)
            {
                rValueRoute = right.Route;
            }


            if (lValueGroup == rValueGroup)
            {
                if (lValueRoute == rValueRoute) { return 0; }
                if (lValueRoute < rValueRoute) { return -1; }
                return 1;
            }

            if (lValueGroup < rValueGroup) { return -1; }
            return 1;
        }
        /// <summary>
        /// Applies the same ordering as CompareSgids to control points through their sgid. This
        /// gives getRoutes lists where each capture group forms a consecutive run, which is what
        /// the route line drawing relies on.
        /// </summary>
        private static int CompareRoutes(GPO.ControlPoint left, GPO.ControlPoint right)
        {
            if (!left.sgid.IsValid && !right.sgid.IsValid) { return 0; }
            if (!left.sgid.IsValid) { return 1; }
            if (!right.sgid.IsValid) { return -1; }

            int lValueGroup = left.sgid.Group;
            int rValueGroup = right.sgid.Group;
            int lValueRoute = 1;
            int rValueRoute = 1;

            if (left.sgid.Route > 0)
            {
                lValueRoute = left.sgid.Route;
            }

            if (right.sgid.Route > 0)
            {
                rValueRoute = right.sgid.Route;
            }


            if (lValueGroup == rValueGroup)
            {
                if (lValueRoute == rValueRoute) { return 0; }
                if (lValueRoute < rValueRoute) { return -1; }
                return 1;
            }

            if (lValueGroup < rValueGroup) { return -1; }
            return 1;
        }


    }
}
