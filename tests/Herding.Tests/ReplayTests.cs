using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ReplayTests : SceneTest
{
    // A recorded trial of two herders, 600 rows: herder 0 walks along x from offset, herder 1 along z
    string WriteTrial(string session, int trial, float offset)
    {
        string folder = dataPath + "/ExperimentData/ExpA/" + session + "/ExperimentData/";
        Directory.CreateDirectory(folder);
        // Each row holds herder 0's position and a 90° turn about y, then herder 1's position and
        // identity rotation, then time i / 50. Decimals are written with dots.
        IEnumerable<string> rows = Enumerable.Range(0, 600).Select(i => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},1,0,0,0.7071068,0,0.7071068,0,1,{1},0,0,0,1,{2}", offset + i / 10f, i / 10f, i / 50f));
        // File names put a zero before the trial number, e.g. S1_trialIdentifier03.csv.
        string file = folder + session + "_trialIdentifier0" + trial + ".csv";
        File.WriteAllText(file, "header\n" + string.Join("\n", rows) + "\n");
        return file;
    }

    [Fact]
    public void ReplayListsTheTrialsAndPlotsTheChosenOneOfEverySession()
    {
        // The files hold dots, so reading must not follow this decimal-comma culture.
        System.Globalization.CultureInfo.CurrentCulture = decimalComma;
        // Three recordings a session, written out of the order of their names; trial k starts herder 0 at 10k
        foreach (int trial in new[] { 3, 1, 2 })
        {
            WriteTrial("S1", trial, 10f * trial);
            WriteTrial("S2", trial, 100f + 10f * trial);
        }
        Scenes.ReplayScene scene = Scenes.BuildReplay("ExpA", new List<string> { "S1", "S2" }, 2);
        EngineLoop.Step();
        // Trials are listed in number order, whatever order the files were written in.
        Assert.Equal(new[] { "All Trials", "1", "2", "3" }, scene.manager.trialDropdown.options.Select(o => o.text));

        // Index 0 is "All Trials", which plots no lines.
        scene.manager.OnTrialSelected(0);
        EngineLoop.Step();
        Assert.Empty(scene.plotLines.GetComponentsInChildren<LineRenderer>());

        LineRenderer[] lines = null;
        foreach (int trial in new[] { 3, 2, 1 })
        {
            scene.manager.OnTrialSelected(trial);
            EngineLoop.Step();
            lines = scene.plotLines.GetComponentsInChildren<LineRenderer>();
            // Herder 0's first point lies 24.9 past the trial's offset, e.g. 54.9 for trial 3 of
            // S1 and 154.9 for S2. lines[2] is S2's herder 0.
            Assert.Equal((24.9f + 10f * trial, 124.9f + 10f * trial), (lines[0].GetPosition(0).x, lines[2].GetPosition(0).x));
        }
        // One line per herder for each of the two sessions.
        Assert.Equal(4, lines.Length);
        Assert.All(lines, line => Assert.Equal(103, line.positionCount));
        Assert.Equal("(34.90, 0.05, 0.00) (45.00, 0.05, 0.00)", lines[0].GetPosition(0) + " " + lines[0].GetPosition(102));
        Assert.Equal("(0.00, 0.05, 24.90)", lines[1].GetPosition(0).ToString());

        PlotExperimentData.InitialHerderInfo[] states = scene.plot.GetInitialStateOfHerder();
        // The initial states come from the last session read, S2: 100 + 10 + 24.9 = 134.9.
        Assert.Equal("(134.90, 0.05, 0.00) (0.00, 0.05, 24.90)", states[0].initialPosition + " " + states[1].initialPosition);
        Assert.Equal(0.7071068f, states[0].initialRotation.y);
        // Herder 0's 90° turn about y gives a heading of -π/2; herder 1's identity rotation gives
        // 0.
        Assert.Equal((-Mathf.PI / 2, 0f), (states[0].initialHeadingAngle, states[1].initialHeadingAngle));
    }

    [Fact]
    public void PlotLogsATrialFileThatIsGoneAndPlotsNothing()
    {
        string file = WriteTrial("S1", 1, 0f);
        Scenes.ReplayScene scene = Scenes.BuildReplay("ExpA", new List<string> { "S1" }, 2);
        EngineLoop.Step();
        // Deleted after the scene was built, so the trial is listed but its file is gone when
        // imported.
        File.Delete(file);

        scene.plot.ImportTrialData(0, 2);

        Assert.Contains("!! Data file could not be read/found !!", log.ToString());
        Assert.All(scene.plotLines.GetComponentsInChildren<LineRenderer>(), line => Assert.Equal(0, line.positionCount));
    }

    [Fact]
    public void ParticipantTargetOrderReadsBothExperimentLayouts()
    {
        // ExperimentB rows give the order after two leading columns. ExperimentC rows give ten
        // values after them, with the first column written as 1.0.
        foreach ((string experiment, string row) in new[] { ("ExperimentB", "1,3,1,2"), ("ExperimentC", "1.0,7,1,2,3,4,5,5,4,3,2,1") })
        {
            Directory.CreateDirectory(dataPath + "/ExperimentData/TSPolicies/" + experiment);
            File.WriteAllText(dataPath + "/ExperimentData/TSPolicies/" + experiment + "/" + experiment + "_ActualTargetPolicy_S1.csv", "trial,order\n" + row + "\n");
        }
        // One loader reads either experiment by the name passed in.
        LoadParticipantTargetOrder loader = Scenes.BuildReplay("ExperimentB", new List<string> { "S1" }, 1).targetOrder;

        Assert.Equal(new[] { 3, 1, 2 }, loader.GetParticipantTargetOrderData("ExperimentB", "S1", 1));
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 5, 4, 3, 2, 1 }, loader.GetParticipantTargetOrderData("ExperimentC", "S1", 1));
    }
}
