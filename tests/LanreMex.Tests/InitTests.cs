/*
 * Writes HeightData.con, Init.con and init_custom.con to a temp folder and checks what parseInit
 * reads. It reads map size, team names and tickets for each team and player count. The custom file
 * replaces only the values it names and leaves the rest from Init.con.
 */
using System;
using System.IO;
using Xunit;

namespace LanreMex.Tests
{
    public class InitTests
    {
        [Fact]
        public void parseInit_readsSizeTeamsTicketsAndLetsCustomInitOverrideWhatItNames()
        {
            String dir = TestMap.newFolder();
            // The sea water line comes first and does not count; the size comes from
            // setHeightmapSize.
            File.WriteAllText(Path.Combine(dir, "HeightData.con"), "heightmapcluster.setSeaWaterLevel 0\nHeightmapCluster.setHeightmapSize 2048\n");
            // Each tickets line gives player count, team and tickets, so 64 2 250 sets team 2's
            // tickets for 64 players.
            File.WriteAllText(Path.Combine(dir, "Init.con"),
                "run ../../factions/faction_init.con 1 \"ru\"\nrun ../../factions/faction_init.con 2 \"us\"\n" +
                "gameLogic.setDefaultNumberOfTicketsEx 16 1 100\ngameLogic.setDefaultNumberOfTicketsEx 16 2 150\n" +
                "gameLogic.setDefaultNumberOfTicketsEx 64 1 300\ngameLogic.setDefaultNumberOfTicketsEx 64 2 250\n" +
                "gameLogic.setDefaultNumberOfTicketsEx 128 2 500\n");
            File.WriteAllText(Path.Combine(dir, "init_custom.con"),
                "run ../../factions/faction_init.con 2 \"mec\"\ngameLogic.setDefaultNumberOfTicketsEx 64 2 400\n");

            Init.InitItems items = Init.parseInit(Path.Combine(dir, "HeightData.con"), Path.Combine(dir, "Init.con"), Path.Combine(dir, "init_custom.con"));

            Assert.Equal(2048u, items.mapSize);
            Assert.Equal("ru", items.team1Name);
            // The custom file's team 2 line replaces us, and team 1 stays ru.
            Assert.Equal("mec", items.team2Name);
            Assert.Equal(100u, items.ticketsTeam116);
            Assert.Equal(150u, items.ticketsTeam216);
            Assert.Equal(300u, items.ticketsTeam164);
            // The custom value of 400 replaces Init.con's 250.
            Assert.Equal(400u, items.ticketsTeam264);
            Assert.Equal(500u, items.ticketsTeam2128);
            // No line names team 1's 128 tickets.
            Assert.Equal(0u, items.ticketsTeam1128);
        }
    }
}
