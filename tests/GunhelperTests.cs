/*
 * Checks the helper extensions on lists of agents in a bare Mission. setpos places and turns the
 * agents and hands them to the AI. The readiness checks count only agents that hold a bow, with a
 * loaded or an empty bow.
 */
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace gunmod.Tests
{
    public class GunhelperTests
    {
        [Fact]
        public void SetposSpacesTheAgentsAlongDAndFacesThemAlongDTurnedBackAQuarter()
        {
            Mission mission = new Mission();
            List<Agent> agents = new List<Agent>();
            for (int i = 0; i < 3; i++)
            {
                Agent agent = mission.SpawnAgent(null, FormationClass.Infantry, true);
                agent.Controller = Agent.ControllerType.Player;
                agents.Add(agent);
            }
            // With the point at (0,0) and d = (2,0), the agents land at x = -1, 1 and 3. They are
            // one length of d apart, starting half of d behind the point. Each faces (0,-2), which
            // is d turned a quarter, and its control passes from the player to the AI.
            agents.setpos(new Vec2(0, 0), new Vec2(2, 0));
            float[] xs = { -1, 1, 3 };
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(xs[i], agents[i].TargetPosition.x, 4);
                Assert.Equal(0f, agents[i].TargetPosition.y, 4);
                Assert.Equal(0f, agents[i].TargetDirection.x, 4);
                Assert.Equal(-2f, agents[i].TargetDirection.y, 4);
                Assert.Equal(Agent.ControllerType.AI, agents[i].Controller);
            }
        }

        static Agent Archer(Mission mission, bool loaded)
        {
            // Ammo of 2 makes the bow loaded, and 0 makes it empty.
            return mission.SpawnAgent(null, FormationClass.Ranged, true, new MissionWeapon(Battle.Bow, null, (short)(loaded ? 2 : 0)));
        }

        [Fact]
        public void ReadinessCountsActiveBowUsersAndTheVolleyShareIsStrict()
        {
            Mission mission = new Mission();
            List<Agent> agents = new List<Agent> { Archer(mission, true), Archer(mission, true), Archer(mission, true), Archer(mission, false) };
            // 3 of 4 loaded gives 0.75. That is above 0.5 but not above 0.75, so the share must be
            // strictly greater.
            Assert.True(agents.isAlmostReadyToShoot(0.5));
            Assert.False(agents.isAlmostReadyToShoot(0.75));
            Assert.False(agents.isReadyToShoot());
            Assert.False(agents.isReadyToAttack());
            Assert.True(agents.notShootYet());
            mission.RemoveAgent(agents[3], null, AgentState.Killed);
            // Once the empty archer is killed, the three loaded ones are all ready. A share of 1
            // is still not above 1.5.
            Assert.True(agents.isReadyToShoot());
            Assert.False(agents.isAlmostReadyToShoot(1.5));
            Agent swordsman = mission.SpawnAgent(null, FormationClass.Infantry, true);
            agents.Add(swordsman);
            // The swordsman holds no bow and is left out of the count, so 3 of 3 still passes
            // 0.99. An empty list passes nothing, not even 0.
            Assert.True(agents.isAlmostReadyToShoot(0.99));
            Assert.True(agents.isReadyToAttack());
            Assert.False(swordsman.notShootYet());
            Assert.False(new List<Agent>().isAlmostReadyToShoot(0));
            Assert.False(new List<Agent> { swordsman }.notShootYet());
        }
    }
}
