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
    }
}
