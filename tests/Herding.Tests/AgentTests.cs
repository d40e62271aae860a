using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using Photon.Pun;
using Xunit;

public class AgentTests : SceneTest
{
    /// <summary>
    /// Wraps a single discrete action, which the agent takes as a target number: k picks targets[k
    /// - 1].
    /// </summary>
    static ActionBuffers Action(int target) => new ActionBuffers(new[] { target });

    [Fact]
    public void RLHerderTargetsTheTargetItsKeySelects()
    {
        RLTS_SimulationManager manager = Scenes.BuildSimulation(true, 60000);
        EngineLoop.Run(0.6f);
        RL_TargetSelectionAgent agent = manager.herderAgents[0].GetComponent<RL_TargetSelectionAgent>();

        // UpArrow sets the target number to 1, which selects the first target.
        Input.SetKey(KeyCode.UpArrow, true);
        EngineLoop.Run(0.1f);

        Assert.Equal(1, agent.targetNumber);
        Assert.Same(manager.targets[0], agent.currentTarget);
    }

    [Fact]
    public void RLAgentsChooseNoTargetForActionZeroOrOneOutOfRange()
    {
        RLTS_SimulationManager manager = Scenes.BuildSimulation(false, 60000);
        EngineLoop.Run(0.1f);
        RL_TargetSelectionAgent agent = manager.herderAgents[0].GetComponent<RL_TargetSelectionAgent>();
        int n = manager.targets.Length;

        // Action n is the last valid one; n + 1 and 0 both leave the agent without a target.
        agent.OnActionReceived(Action(n));
        Assert.Same(manager.targets[n - 1], agent.currentTarget);
        agent.OnActionReceived(Action(n + 1));
        Assert.Null(agent.currentTarget);
        // A target is chosen again first, so the null that follows comes from action 0 and not
        // from the step before.
        agent.OnActionReceived(Action(n));
        agent.OnActionReceived(Action(0));
        Assert.Null(agent.currentTarget);
    }

    [Fact]
    public void RLAgentObservesItselfTheOthersTheZoneAndFiveTargetSlots()
    {
        RLTS_SimulationManager manager = Scenes.BuildSimulation(true, 60000);
        EngineLoop.Run(0.6f);
        VectorSensor sensor = new VectorSensor();

        manager.herderAgents[0].GetComponent<RL_TargetSelectionAgent>().CollectObservations(sensor);

        List<float> o = sensor.observations;
        // 33 values: own 3, the other herder's 3, the zone's 2, then five slots of 5 for the
        // targets. This trial has one target, so slots two to five stay zero.
        Assert.Equal(3 + 3 + 2 + 5 * 5, o.Count);
        // Positions are divided by 80.5, so x = -30 is observed as about -0.3727. The comparer
        // allows 1e-3 after scaling back.
        Assert.Equal(new[] { -30f, -20f }, o.Take(2).Select(v => v * 80.5f), new Comparer());
        Assert.Equal(new[] { 40f, 25f }, o.Skip(3).Take(2).Select(v => v * 80.5f), new Comparer());
        Assert.Equal(new[] { 30f, 20f, 0f, 0f }, o.Skip(8).Take(4).Select(v => v * 80.5f), new Comparer());
        Assert.Equal(1f, o[12]);
        Assert.All(o.Skip(13), v => Assert.Equal(0f, v));
    }

    [Fact]
    public void RLAgentRewardsAContainedTargetPenalisesAnEscapedOneAndEachDecision()
    {
        RLTS_SimulationManager manager = Scenes.BuildSimulation(false, 60000);
        EngineLoop.Run(0.1f);
        RL_TargetSelectionAgent agent = manager.herderAgents[0].GetComponent<RL_TargetSelectionAgent>();
        // With the requester off, only the calls below make decisions, so each adds exactly one
        // -0.0001.
        agent.GetComponent<DecisionRequester>().enabled = false;
        Transform target = manager.targets[0];
        Vector3 outside = target.position;
        int n = manager.targets.Length;

        target.position = new Vector3(1f, 0f, 1f);
        // One step lets the target register being in the zone before the decision reads it.
        EngineLoop.Step();
        float start = agent.GetCumulativeReward();
        agent.OnActionReceived(Action(0));
        // A contained target adds 0.6 / n on top of the decision cost, e.g. 0.3 with two targets.
        Assert.Equal(start - 0.0001f + 0.6f / n, agent.GetCumulativeReward(), 5);

        target.position = outside;
        EngineLoop.Step();
        start = agent.GetCumulativeReward();
        agent.OnActionReceived(Action(0));
        // Leaving the zone again costs twice the containment reward, 1.2 / n.
        Assert.Equal(start - 0.0001f - 1.2f / n, agent.GetCumulativeReward(), 5);

        start = agent.GetCumulativeReward();
        // Nothing changed since the last decision, so only the decision cost is charged: each
        // change counts once.
        agent.OnActionReceived(Action(0));
        Assert.Equal(start - 0.0001f, agent.GetCumulativeReward(), 5);
    }

    [Fact]
    public void DRLPartnerHerdsOnlyOnceThisPlayerIsMaster()
    {
        Scenes.NetworkScene scene = Scenes.BuildNetwork();
        // the third target is out of the partner's sight
        scene.targets[2].transform.position = new Vector3(300f, 0f, 300f);
        EngineLoop.Step();
        Scenes.StartExperiment(scene);
        // The key is held from here on, yet the partner stays put while the experimenter is
        // master.
        Input.SetKey(KeyCode.UpArrow, true);
        Vector3 start = scene.partner.transform.position;

        EngineLoop.Run(3f);
        Assert.Equal(start, scene.partner.transform.position);
        // No herder moved, so every target is still at its starting position.
        Assert.Equal(scene.targets.Select(t => t.initPos), scene.targets.Select(t => t.transform.position));

        // Removing the master makes this player master, which starts the partner.
        PhotonNetwork.RemovePlayer(scene.experimenter);
        EngineLoop.Run(3f);
        Assert.Same(scene.targets[0].transform, scene.partner.currentTarget);
        Assert.True(Vector3.Distance(start, scene.partner.transform.position) > 5f);
        // the partner observes itself, both herders under "Herders", the zone and five target slots;
        // each herder's speed against its own last position: the player stands, the partner (second) runs
        EngineLoop.Step();
        VectorSensor sensor = new VectorSensor();
        scene.partner.GetComponent<DRL_TargetSelectionAgent>().CollectObservations(sensor);
        List<float> o = sensor.observations;
        // 36 values: the partner's 3, both herders' 3 each, the zone's 2 and five target slots of
        // 5.
        Assert.Equal(3 + 2 * 3 + 2 + 5 * 5, o.Count);
        Assert.True(o[2] > 0f);
        Assert.Equal((0f, o[2]), (o[5], o[8]));
    }

    [Fact]
    public void HeuristicHerderChasesTheNearestVisibleUncontainedTarget()
    {
        RLTS_Hybrid_play_Manager manager = Scenes.BuildHybrid(60000);
        EngineLoop.Run(0.2f);
        Transform herder = manager.herderAgents[1];
        TargetSelector selector = herder.GetComponent<TargetSelector>();
        // Distances are taken after 0.2 s, so this order matches what the selector saw.
        Transform[] byDistance = manager.targets.OrderBy(t => Vector3.Distance(t.position, herder.position)).ToArray();

        Assert.Same(byDistance[0], selector.currentTarget);
        Assert.Same(byDistance[0], herder.GetComponent<Herder_DMPController>().currentTarget);

        // A target put in the zone is contained and no longer chosen, so the next nearest takes
        // over.
        byDistance[0].position = new Vector3(1f, 0f, 1f);
        EngineLoop.Run(0.2f);
        Assert.Same(byDistance[1], selector.currentTarget);
    }

    [Fact]
    public void FieldOfViewSeesTargetsWithinItsAngleAndRadiusOnly()
    {
        GameObject viewer = Scenes.Make("Viewer");
        FieldOfView fov = Scenes.AddFieldOfView(viewer, 20f, 90f);
        Scenes.MakeTarget("Ahead", null, 0f, 10f);
        Scenes.MakeTarget("Behind", null, 0f, -10f);
        // Aside lies atan(10 / 2) ≈ 79° off forward, outside the 45° half-angle. Far is 30 away,
        // past the radius of 20.
        Scenes.MakeTarget("Aside", null, 10f, 2f);
        Scenes.MakeTarget("Far", null, 0f, 30f);

        EngineLoop.Run(0.2f);
        Assert.Equal(new[] { "Ahead" }, fov.visibleTargets.Select(t => t.transform.name));

        // Turning 180° about y swaps what lies ahead and what lies behind.
        viewer.transform.Rotate(0f, 180f, 0f);
        EngineLoop.Run(0.2f);
        Assert.Equal(new[] { "Behind" }, fov.visibleTargets.Select(t => t.transform.name));
    }

    [Fact]
    public void DMPHerderSteersToTheGoalBehindItsTarget()
    {
        RLTS_SimulationManager manager = Scenes.BuildSimulation(true, 60000);
        EngineLoop.Run(0.6f);
        Herder_DMPController herder = manager.herderAgents[0].GetComponent<Herder_DMPController>();
        Vector3 target = manager.targets[0].position;
        // The goal lies 8.5 beyond the target on the line from the origin. A target at (30, 0, 20)
        // gives about (37.07, 0, 24.71).
        Vector3 goal = target + target.normalized * 8.5f;
        float before = Vector3.Distance(herder.transform.position, goal);

        Input.SetKey(KeyCode.UpArrow, true);
        EngineLoop.Run(5f);

        // The target has moved by now, so the goal is worked out again from its new position.
        target = manager.targets[0].position;
        Assert.Equal(0f, Vector3.Distance(target + target.normalized * 8.5f, herder.headingGoal.position), 1);
        // Closing in by more than 15 units within 5 s shows that the herder heads for the goal.
        Assert.True(Vector3.Distance(herder.transform.position, herder.headingGoal.position) < before - 15f);
    }

    [Fact]
    public void DMPHerderStandsStillWithoutATarget()
    {
        RLTS_SimulationManager manager = Scenes.BuildSimulation(true, 60000);

        EngineLoop.Run(3f);

        // Without the key no target is chosen, so the herder keeps its start position and heading.
        Assert.Equal(new Vector3(-30f, 1f, -20f), manager.herderAgents[0].position);
        Assert.Equal(0f, manager.herderAgents[0].eulerAngles.y);
    }

    [Fact]
    public void PartnerHeadTurnsOnlyWhileItHasATarget()
    {
        Scenes.NetworkScene scene = Scenes.BuildNetwork();
        EngineLoop.Step();
        Scenes.StartExperiment(scene);
        PhotonNetwork.RemovePlayer(scene.experimenter);

        EngineLoop.Run(1f);
        // With no target the head keeps its identity rotation.
        Assert.Equal(Quaternion.identity, scene.partnerCamera.transform.localRotation);

        Input.SetKey(KeyCode.UpArrow, true);
        EngineLoop.Run(0.2f);
        Vector3 turn = scene.partnerCamera.transform.localRotation.eulerAngles;
        // The head turns about y only.
        Assert.Equal((0f, 0f), (turn.x, turn.z));
        Assert.NotEqual(0f, turn.y);

        // the head goes on turning until it faces the target, wherever the body heads
        EngineLoop.Run(5f);
        Vector3 toTarget = scene.partner.currentTarget.position - scene.partner.transform.position;
        // Flattened so that both angles are measured in the ground plane.
        toTarget.y = 0f;
        Assert.True(Vector3.Angle(scene.partner.transform.forward, toTarget) > 20f);
        Assert.True(Vector3.Angle(scene.partnerCamera.transform.forward, toTarget) < 5f);
    }

    class Comparer : IEqualityComparer<float>
    {
        public bool Equals(float a, float b) => Mathf.Abs(a - b) < 1e-3f;
        /// <summary>
        /// Values within 1e-3 count as equal. The hash is constant so that close values always
        /// reach Equals.
        /// </summary>
        public int GetHashCode(float value) => 0;
    }
}
