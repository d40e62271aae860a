/*
 * Drives the herding simulation scenes through the engine loop and checks their trial sequencing,
 * step timing, arena placement, containment-based trial endings, CSV recording and ini reading.
 * Each test builds a manager through Scenes, then steps or runs the loop or moves targets onto a
 * point inside the containment zone. It then asserts on the results. A new trial is detected when
 * the manager's targets array is swapped for a new one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SimulationTests : SceneTest
{
    /// <summary>
    /// Point the tests move targets to so that their controllers report them as contained.
    /// </summary>
    static readonly Vector3 inZone = new Vector3(1f, 0f, 1f);

    /// <summary>
    /// True only if every target's controller is flagged contained, and true for an empty array, as
    /// with All.
    /// </summary>
    static bool AllContained(Transform[] targets) => targets.All(t => t.GetComponent<TargetMovement_Controller>().targetContained);

    [Fact]
    public void SimulationPlaysTheIniTrialsInOrderUntilTheLastEnds()
    {
        RLTS_SimulationManager manager = Scenes.BuildSimulation(true, 6000);
        // Key presses keyed by time in seconds; the SortedList keeps them in time order.
        SortedList<float, KeyCode> keys = new SortedList<float, KeyCode> { { 0f, KeyCode.UpArrow }, { 70f, KeyCode.DownArrow }, { 140f, KeyCode.UpArrow }, { 180f, KeyCode.DownArrow } };

        List<Scenes.TrialEnd> ends = Scenes.RunTrials(() => manager.targets, manager.herderPathLines[0], keys, 400f);

        Assert.Equal(new[] { true, true, false }, ends.Select(e => e.contained));
        // The last trial is not contained, so it ends after a 0.5 s gap plus 6001 fixed steps, one
        // more than the 6000 passed to BuildSimulation.
        Assert.Equal(ends[1].time + 0.5f + 6001 * Time.fixedDeltaTime, ends[2].time, 2);
        Assert.Equal(ends[2].time, Time.time);
        Assert.True(ends[0].pathPoints > 1000);
        // One output file per trial: three trials give three files.
        Assert.Equal(3, Directory.GetFiles(dataPath + "/OutData/RLTSData").Length);
        // the last trial's model settings came from the ini file
        Assert.Equal(9f, manager.herderAgents[0].GetComponent<Herder_DMPController>().modelSettings.offSet);
    }

    [Fact]
    public void RandomTrialIsPlacedInTheArenaAndEndsOnlyWhenAllItsTargetsAreContained()
    {
        RLTS_SimulationManager manager = Scenes.BuildSimulation(false, 60000);
        EngineLoop.Step();
        Transform[] targets = manager.targets;
        Assert.InRange(targets.Length, 2, 3);
        foreach (Transform t in targets.Concat(manager.herderAgents))
        {
            Assert.InRange(Mathf.Abs(t.position.x), 20f, 60f);
            Assert.InRange(Mathf.Abs(t.position.z), 15f, 35f);
        }

        // Starts at 1, so every target except the first is in the zone, and the trial must keep
        // running.
        for (int i = 1; i < targets.Length; i++)
            targets[i].position = inZone;
        EngineLoop.Run(1f);
        Assert.Same(targets, manager.targets);

        targets[0].position = inZone;
        // Moving the last target in completes containment, and the manager replaces its targets
        // array.
        StepUntil(() => manager.targets != targets, 0.1f);
        Assert.True(AllContained(targets));
        // Unity's overloaded == reports the old first target as null once the finished trial's
        // targets are destroyed.
        Assert.True(targets[0] == null);
    }

    [Fact]
    public void HybridTrialAfterAContainedOneRunsItsFullSteps()
    {
        RLTS_Hybrid_play_Manager manager = Scenes.BuildHybrid(200);
        EngineLoop.Run(2f);
        Transform[] first = manager.targets;
        foreach (Transform t in first)
            t.position = inZone;
        float contained = StepUntil(() => manager.targets != first, 0.1f);
        Transform[] second = manager.targets;

        float timedOut = StepUntil(() => manager.targets != second, 10f);

        Assert.False(AllContained(second));
        // The second trial is never contained and ends 202 fixed steps after the first, two more
        // than the 200 given to BuildHybrid.
        Assert.Equal(contained + 202 * Time.fixedDeltaTime, timedOut, 2);
    }

    [Fact]
    public void RecordedTrialHasTheHeaderAndOneRowAStep()
    {
        // A decimal-comma culture would add separators into numbers and break the column count if
        // the writer used the current culture.
        System.Globalization.CultureInfo.CurrentCulture = decimalComma;
        RLTS_SimulationManager manager = Scenes.BuildSimulation(true, 50);
        EngineLoop.Step();
        Transform[] first = manager.targets;
        StepUntil(() => manager.targets != first, 2f);

        string[] lines = File.ReadAllLines(Directory.GetFiles(dataPath + "/OutData/RLTSData", "FirstPersonHerding_rlts999_trialIdentifier01_*.csv").Single());
        string herder(int k) => string.Join(",", new[] { "x", "y", "z", "xq", "yq", "zq", "wq" }.Select(c => "hA" + k + c));
        string target = string.Join(",", new[] { "x", "y", "z", "xq", "yq", "zq", "wq", "xv", "yv", "zv", "ct", "run" }.Select(c => "t0" + c));
        Assert.Equal(herder(0) + "," + herder(1) + "," + target + ",cZxpos,cZy,cZz,time", lines[0]);
        // A header plus 50 rows, one per step for the 50 passed in.
        Assert.Equal(51, lines.Length);
        // 30 columns: 2 herders × 7, plus 12 for the target, plus 4 for the zone and time.
        Assert.All(lines, line => Assert.Equal(30, line.Split(',').Length));
        // SkipLast drops the time column, whose value depends on when the row was taken.
        Assert.Equal("-30,1,-20,0,0,0,1,40,1,25,0,0,0,1,30,0,20,0,0,0,1,0,0,0,False,False,0,0,0", string.Join(",", lines[1].Split(',').SkipLast(1)));
    }

    [Fact]
    public void IniReaderReadsEachTrialRowInColumnOrder()
    {
        System.Globalization.CultureInfo.CurrentCulture = decimalComma;
        iniDataReader reader = Scenes.Make("Reader").AddComponent<iniDataReader>();

        Assert.Equal(3, reader.ImportIniData("iniSimExperimentC.csv"));
        reader.GetIniData(3);

        Assert.Equal("3", reader.trialInfo.trialID);
        Assert.Equal((2, 1), (reader.trialInfo.num_targets, reader.trialInfo.num_obstacles));
        Assert.Equal((-50f, -30f), (reader.herderAgentSettings[1].xpos, reader.herderAgentSettings[1].zpos));
        Assert.Equal((-40f, 20f), (reader.targetSettings[1].xpos, reader.targetSettings[1].zpos));
        Assert.Equal((-45f, -25f), (reader.obstacleSettings[0].xpos, reader.obstacleSettings[0].zpos));
        Assert.Equal((9f, 0.15f), (reader.modelSettings.offSet, reader.modelSettings.c9_o));
    }

    [Fact]
    public void IniReaderCountsTrialsWithOrWithoutATrailingEmptyLineAndSurvivesAMissingFile()
    {
        iniDataReader reader = Scenes.Make("Reader").AddComponent<iniDataReader>();
        string row = File.ReadAllLines(dataPath + "/iniData/iniSimExperimentC.csv")[1];
        // The same row is written once with a trailing newline and once without; both files must
        // count as one trial.
        File.WriteAllText(dataPath + "/iniData/ended.csv", "header\n" + row + "\n");
        File.WriteAllText(dataPath + "/iniData/open.csv", "header\n" + row);

        Assert.Equal(1, reader.ImportIniData("ended.csv"));
        Assert.Equal(1, reader.ImportIniData("open.csv"));
        // A missing file yields 0 trials and a logged message instead of an exception.
        Assert.Equal(0, reader.ImportIniData("missing.csv"));
        Assert.Contains("!! ini file could not be read/found !!", log.ToString());
    }
}
