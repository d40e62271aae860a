/*
 * Parses the command line into a scene name and --name value options, clears the engine loop,
 * seeds Unity's random generator and sets the data folder. It then builds one scene through Scenes
 * and drives it with EngineLoop. Each Run method builds its scene, holds keys or axes through
 * Input, advances simulated time and prints values read back from the components. The simulation
 * and hybrid runs also list the CSV files written under OutData/RLTSData since they began. All
 * runs read their settings through Option, from the one dictionary Main fills.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;

// The example: does Unity's part for the scene named on the command line, then prints what happened.
//   dotnet run --project examples/Scenes -- SCENE [--data DIR] [options]
public static class Program
{
    /// <summary>
    /// Names are stored without their leading dashes, so "--seed 7" is found as "seed".
    /// </summary>
    static Dictionary<string, string> options = new Dictionary<string, string>();

    /// <summary>
    /// Gives the fallback string when the option was not given. Callers parse the result
    /// themselves, so a non-numeric --seed, --seconds or --max-steps throws at int.Parse or
    /// float.Parse.
    /// </summary>
    static string Option(string name, string fallback) => options.TryGetValue(name, out string value) ? value : fallback;

    public static int Main(string[] args)
    {
        // Reads the arguments after the scene name in pairs: "simulation --seed 7 --data X" stores
        // seed=7 and data=X. A last argument with no value after it is dropped, and a repeated
        // name keeps its later value.
        for (int i = 1; i + 1 < args.Length; i += 2)
            options[args[i].TrimStart('-')] = args[i + 1];
        // With no arguments the scene is empty, matches no case and ends in the usage line with
        // exit code 1.
        string scene = args.Length > 0 ? args[0] : "";

        // Reset runs before anything is built, so the scene goes into an empty loop with time,
        // keys, axes and the Photon room cleared.
        EngineLoop.Reset();
        UnityEngine.Random.InitState(int.Parse(Option("seed", "1")));
        // A relative --data folder is resolved against the current directory. PrintTrials and
        // RunReplay build their file paths on this value.
        Application.dataPath = Path.GetFullPath(Option("data", "src/Assets"));

        switch (scene)
        {
            case "simulation": RunSimulation(); return 0;
            case "hybrid": RunHybrid(); return 0;
            case "network": RunNetwork(); return 0;
            case "replay": RunReplay(); return 0;
            case "herd": RunHerd(); return 0;
            case "sandbox": RunSandbox(); return 0;
        }
        Console.WriteLine("usage: Scenes simulation|hybrid|network|replay|herd|sandbox [--data DIR] [options] (see README.md)");
        return 1;
    }

    /// <summary>
    /// Parses --keys, or the fallback, as comma-separated KEY@SECONDS entries into a list sorted by
    /// time. RunTrials holds each key from its time until the next entry's time, so
    /// "UpArrow@0,DownArrow@70" holds UpArrow for the first 70 s and DownArrow after that. When two
    /// entries share a time the later one wins. An entry without '@' fails on parts[1], and a name
    /// that is not a KeyCode throws in Enum.Parse.
    /// </summary>
    static SortedList<float, KeyCode> Keys(string fallback)
    {
        SortedList<float, KeyCode> keys = new SortedList<float, KeyCode>();
        foreach (string key in Option("keys", fallback).Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = key.Split('@');
            keys[float.Parse(parts[1])] = Enum.Parse<KeyCode>(parts[0]);
        }
        return keys;
    }

    /// <summary>
    /// Prints one line per finished trial. It then lists each CSV in OutData/RLTSData under the
    /// data folder whose last write is at or after started, sorted by name, with its line count
    /// less one for the header line.
    /// </summary>
    static void PrintTrials(List<Scenes.TrialEnd> ends, DateTime started)
    {
        for (int i = 0; i < ends.Count; i++)
            Console.WriteLine("trial {0}: {1} at {2:F2} s (herder path: {3} points)", i + 1, ends[i].contained ? "contained" : "timed out", ends[i].time, ends[i].pathPoints);
        Console.WriteLine("data files written:");
        foreach (FileInfo file in new DirectoryInfo(Application.dataPath + "/OutData/RLTSData").GetFiles("*.csv").Where(f => f.LastWriteTimeUtc >= started).OrderBy(f => f.Name))
            Console.WriteLine("  {0} ({1} rows)", file.FullName, File.ReadAllLines(file.FullName).Length - 1);
    }

    // RLTS_SimulationManager with two RL herders; the ini file unless --random
    static void RunSimulation()
    {
        DateTime started = DateTime.UtcNow;
        // --random is "no" unless given, and that builds the manager to read the ini file; any
        // other value turns the ini file off. --max-steps (default 6000) becomes the manager's
        // maxTrialSteps.
        RLTS_SimulationManager manager = Scenes.BuildSimulation(Option("random", "no") == "no", int.Parse(Option("max-steps", "6000")));
        // RunTrials calls the lambda again after every step, so it sees any new targets array the
        // manager sets up for a new trial; the path counted is herder 0's. The default keys switch
        // between UpArrow and DownArrow at 0, 70, 140 and 180 s, and the run stops at 400 s at the
        // latest.
        List<Scenes.TrialEnd> ends = Scenes.RunTrials(() => manager.targets, manager.herderPathLines[0], Keys("UpArrow@0,DownArrow@70,UpArrow@140,DownArrow@180"), float.Parse(Option("seconds", "400")));
        PrintTrials(ends, started);
    }

    // RLTS_Hybrid_play_Manager at random, one RL herder and one heuristic herder
    static void RunHybrid()
    {
        DateTime started = DateTime.UtcNow;
        // This builder takes no ini switch; --max-steps defaults to 3000 here.
        RLTS_Hybrid_play_Manager manager = Scenes.BuildHybrid(int.Parse(Option("max-steps", "3000")));
        // UpArrow is held for the whole run, which lasts up to 180 s by default.
        List<Scenes.TrialEnd> ends = Scenes.RunTrials(() => manager.targets, manager.herderPathLines[0], Keys("UpArrow@0"), float.Parse(Option("seconds", "180")));
        PrintTrials(ends, started);
    }

    static void RunNetwork()
    {
        Scenes.NetworkScene scene = Scenes.BuildNetwork();
        TextWriter console = Console.Out;
        // Everything written to the console while the scene runs goes into log instead. The
        // summary below is therefore printed apart from it, and the log is reduced to its line
        // count and last line.
        StringWriter log = new StringWriter();
        Console.SetOut(log);

        // The first step wakes and starts every object BuildNetwork made. The experiment is
        // started and the chat message submitted only after that step.
        EngineLoop.Step();
        Scenes.StartExperiment(scene);
        scene.chatMessage.text = "Hello, I am ready";
        scene.chat.OnChatSubmit(scene.chatMessage);

        // W is held for 100 steps of 0.02 s (0.04 s plus 1.96 s). Mouse X reads 45 for only the
        // first two of those steps, then 0.
        Input.SetKey(KeyCode.W, true);
        Input.SetAxis("Mouse X", 45f);
        EngineLoop.Run(0.04f);
        Input.SetAxis("Mouse X", 0f);
        EngineLoop.Run(1.96f);
        Input.SetKey(KeyCode.W, false);
        // The partner's position is taken before the experimenter leaves, to compare with its
        // position at the end.
        Vector3 partnerBefore = scene.partner.transform.position;

        bool panelBefore = scene.lostExperimenter.lostExperimenterPanel.activeSelf;
        // After the experimenter is removed, UpArrow is held for 15 s (750 steps) and is not
        // released before the exit button is clicked.
        PhotonNetwork.RemovePlayer(scene.experimenter);
        Input.SetKey(KeyCode.UpArrow, true);
        EngineLoop.Run(15f);
        scene.lostExperimenter.OnExitButtonClicked();
        // The real console comes back only after the exit button, so whatever that click writes
        // also goes into log.
        Console.SetOut(console);

        Console.WriteLine("chat history:" + scene.chat.chatHistoryText.text.Replace("\n", "\n  "));
        Console.WriteLine("lost-experimenter panel shown: before the experimenter left {0}, after {1}", panelBefore, scene.lostExperimenter.lostExperimenterPanel.activeSelf);
        Console.WriteLine("participant is master client: {0}", PhotonNetwork.IsMasterClient);
        Console.WriteLine("player at {0}, heading {1:F1} deg", scene.player.transform.position, scene.player.transform.eulerAngles.y);
        Console.WriteLine("AI partner at {0} before the experimenter left, now at {1}, heading for {2}", partnerBefore, scene.partner.transform.position, scene.partner.currentTarget == null ? "no target" : scene.partner.currentTarget.name);
        Console.WriteLine("AI partner's camera turned to {0:F2} deg", scene.partnerCamera.transform.localRotation.eulerAngles.y);
        foreach (TargetMovement_Controller target in scene.targets)
            Console.WriteLine("{0} moved from {1} to {2}, running {3}", target.name, target.initPos, target.transform.position, target.targetRunning);
        // Empty lines, including the one after a final newline, are dropped before counting. With
        // no lines left, the last line prints as empty.
        string[] lines = log.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
        Console.WriteLine("log: {0} lines, the last: {1}", lines.Length, lines.Length > 0 ? lines[^1] : "");
        Console.WriteLine("scene loaded: {0}", SceneManager.GetActiveScene().name);
    }

    // SimulationManager and PlotExperimentData over --data/ExperimentData/EXPERIMENT/SESSION/ExperimentData/*.csv
    static void RunReplay()
    {
        // --experiment, --sessions (comma-separated) and --trial default to ExperimentA, rlts999
        // and 1.
        string experiment = Option("experiment", "ExperimentA");
        List<string> sessions = Option("sessions", "rlts999").Split(',').ToList();
        int trial = int.Parse(Option("trial", "1"));
        // Each session needs an ExperimentData folder under
        // data/ExperimentData/EXPERIMENT/SESSION. The first session without one is reported, and
        // nothing is built.
        string missing = sessions.FirstOrDefault(s => !Directory.Exists(Application.dataPath + "/ExperimentData/" + experiment + "/" + s + "/ExperimentData"));
        if (missing != null)
        {
            Console.WriteLine("no recorded trials of session {0} in {1}/ExperimentData/{2}", missing, Application.dataPath, experiment);
            return;
        }
        Scenes.ReplayScene scene = Scenes.BuildReplay(experiment, sessions, int.Parse(Option("herders", "2")));
        // This step runs SimulationManager.Start, which loads the first session through
        // InitializeSessionData, so the dropdown options can be printed after it.
        EngineLoop.Step();
        Console.WriteLine("trials: " + string.Join(", ", scene.manager.trialDropdown.options.Select(o => o.text)));

        // The dropdown value is set and OnTrialSelected is also called directly. OnTrialSelected
        // imports trial N as index N-1 for every session and imports nothing for option 0, so
        // trial 0 returns right after the options list.
        scene.manager.trialDropdown.value = trial;
        scene.manager.OnTrialSelected(trial);
        EngineLoop.Step();
        if (trial == 0)
            return;
        foreach (LineRenderer line in scene.plotLines.GetComponentsInChildren<LineRenderer>())
            Console.WriteLine("plotted line: {0} points from {1} to {2}", line.positionCount, line.GetPosition(0), line.GetPosition(line.positionCount - 1));
        foreach (PlotExperimentData.InitialHerderInfo state in scene.plot.GetInitialStateOfHerder())
            Console.WriteLine("initial herder state: position {0}, rotation {1}, heading {2:F3} rad", state.initialPosition, state.initialRotation, state.initialHeadingAngle);

        foreach (string session in sessions)
        {
            // The target order is printed only for sessions that have a TSPolicies file named
            // EXPERIMENT_ActualTargetPolicy_SESSION.csv.
            string policy = Application.dataPath + "/ExperimentData/TSPolicies/" + experiment + "/" + experiment + "_ActualTargetPolicy_" + session + ".csv";
            if (File.Exists(policy))
                Console.WriteLine("participant target order, session {0}: {1}", session, string.Join(" ", scene.targetOrder.GetParticipantTargetOrderData(experiment, session, trial)));
        }
    }

    static void RunHerd()
    {
        // --animals defaults to 4. The pen is centred at (10, 0, 10) with scale 6, and the step
        // wakes the herd and Herd_Functions.
        Herd_Functions herd = Scenes.BuildHerd(int.Parse(Option("animals", "4")));
        GameObject pen = Scenes.Make("Pen", null, 10f, 10f);
        pen.transform.localScale = new Vector3(6f, 1f, 6f);
        EngineLoop.Step();

        // Animals are placed at random between (-20, 0, -20) and (20, 0, 20). The active counts
        // printed before and after DisplayAllAnimals show what placing and showing each change.
        herd.SetRandomAnimalPositions(new Vector3(-20f, 0f, -20f), new Vector3(20f, 0f, 20f), 3f);
        Console.WriteLine("{0} animals, {1} active after placing", herd.NumberOfAnimals(), herd.NumberOfActiveAnimals());
        herd.DisplayAllAnimals(true);
        Console.WriteLine("shown: {0} active, centre of mass {1}", herd.NumberOfActiveAnimals(), herd.GetHerdCOM());
        Console.WriteLine("collected within 5 of the centre: {0}; in the pen: {1}", herd.HerdCollected_InCom(5f), herd.HerdCollected_InTarget(pen));
        for (int i = 0; i < herd.NumberOfAnimals(); i++)
            herd.MoveAnimalToLocation(i, new Vector3(9f + i % 2, 0f, 9f + i / 2));
        Console.WriteLine("moved into the pen: centre of mass {0}, collected within 5: {1}, in the pen: {2}", herd.GetHerdCOM(), herd.HerdCollected_InCom(5f), herd.HerdCollected_InTarget(pen));
        // Animal 0 is then moved out near (30, 0, 30) and afterwards hidden, to show how
        // HerdCollected_InTarget treats a far animal and then an inactive one.
        herd.MoveAnimalToRandomLocation(0, new Vector3(30f, 0f, 30f), 10f, 15f);
        Console.WriteLine("one animal moved away: in the pen: {0}", herd.HerdCollected_InTarget(pen));
        herd.DisplayAnimal(0, false);
        Console.WriteLine("that animal hidden: {0} active, in the pen: {1}", herd.NumberOfActiveAnimals(), herd.HerdCollected_InTarget(pen));
    }

    static void RunSandbox()
    {
        // A and B both lie 5 from the origin and at right angles to each other (3·-4 + 4·3 = 0).
        // The step wakes and starts the sandbox script with them.
        Scenes.BuildSandbox(new Vector3(3f, 0f, 4f), new Vector3(-4f, 0f, 3f));
        EngineLoop.Step();
    }
}
