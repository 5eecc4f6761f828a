/*
 * Runs OverviewDrawer's private getRoutes and validateRoutes over TestMap's control points. The
 * tests check the order of points in each route and the report for a route with a missing group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

namespace LanreMex.Tests
{
    /// <summary>
    /// drawOverview names a WPF type and cannot load under Mono, so its route rules are called
    /// through reflection.
    /// </summary>
    public class RouteTests
    {
        static object call(String method, params object[] args)
        {
            // A method name that is not found gives null here and a NullReferenceException, and
            // any exception the method throws comes back wrapped in TargetInvocationException.
            return typeof(OverviewDrawer).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void getRoutes_putsRouteZeroPointsInEveryRouteFirst()
        {
            List<List<GPO.ControlPoint>> routes = (List<List<GPO.ControlPoint>>)call("getRoutes", TestMap.parse().cps);

            // Each route runs from the team 1 main through its own points in group order to the
            // team 2 main.
            Assert.Equal(new[] { "cp_t1main", "cp_north", "cp_201", "cp_t2main" }, routes[0].Select(cp => cp.cp));
            Assert.Equal(new[] { "cp_t1main", "cp_102", "cp_302", "cp_t2main" }, routes[1].Select(cp => cp.cp));
        }

        [Fact]
        public void validateRoutes_countsOnlyTheRoutesOwnAndRouteZeroGroups()
        {
            String report = (String)call("validateRoutes", TestMap.parse().cps, "testmap", "gpm_cq", "64");

            // Route 2 has groups 1 and 3 but lacks 2, so index [2] is reported, while route 1 with
            // 101 and 201 is complete.
            Assert.StartsWith("CP Error on map: testmap / gpm_cq / 64 : Missing CP in route 2 with capture order index of [2]\n", report);
            Assert.DoesNotContain("route 1", report);
        }
    }
}
