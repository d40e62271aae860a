/*
 * Returns handles to the parts that Program's runs drive or read. Arena gathers what the
 * simulation and hybrid managers share: the herder parent, the containment area, inactive target
 * and obstacle templates, the camera, and the herders with their path lines. The layer numbers set
 * here become FieldOfView's masks. RunTrials is the step driver for both trial managers; after
 * each step it takes a fresh targets array from the manager to tell when one trial ends and
 * whether another begins.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Photon.Pun;
using Photon.Realtime;
using Unity.MLAgents;

// Builds in code what each Unity scene holds: GameObjects, components, inspector values, prefabs as inactive templates.
public static class Scenes
{
    /// <summary>
    /// These layer numbers go to FieldOfView as bit masks, so TargetLayer 9 becomes 1 &lt;&lt; 9 =
    /// 512.
    /// </summary>
    public const int HerderLayer = 8;
    public const int TargetLayer = 9;
    public const int ContainmentLayer = 10;
    public const int ObstacleLayer = 11;

    /// <summary>
    /// Position is set after parenting, so x and z are world coordinates and y is always 0. With no
    /// parent the object sits at the scene root.
    /// </summary>
    public static GameObject Make(string name, Transform parent = null, float x = 0f, float z = 0f)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.position = new Vector3(x, 0f, z);
        return go;
    }

    // A cow: a Rigidbody with a collider and its movement controller
    public static TargetMovement_Controller MakeTarget(string name, Transform parent, float x = 0f, float z = 0f)
    {
        GameObject go = Make(name, parent, x, z);
        go.layer = TargetLayer;
        // TargetMovement_Controller takes this Rigidbody in Awake and sets its velocity when it
        // flees.
        go.AddComponent<Rigidbody>();
        go.AddComponent<Collider>();
        return go.AddComponent<TargetMovement_Controller>();
    }

    /// <summary>
    /// The two trial builders hand these references to their manager. AddHerder appends to both
    /// lists together, so index i in each list is the same herder.
    /// </summary>
    public class Arena
    {
        public GameObject herders;
        public GameObject containmentArea;
        public GameObject targetPrefab;
        public GameObject obstaclePrefab;
        public Camera birdsEyeCamera;
        public List<Transform> herderAgents = new List<Transform>();
        public List<LineRenderer> herderPathLines = new List<LineRenderer>();
    }

    public static Arena BuildArena()
    {
        Arena arena = new Arena();
        // TargetMovement_Controller finds this object by the name ContainmentArea. Scale 10 gives
        // a containment radius of lossyScale.x / 2 = 5, the same as this collider's radius.
        arena.containmentArea = Make("ContainmentArea");
        arena.containmentArea.layer = ContainmentLayer;
        arena.containmentArea.transform.localScale = new Vector3(10f, 1f, 10f);
        arena.containmentArea.AddComponent<Collider>().radius = 5f;
        arena.herders = Make("Herders");

        // The template's cow is a child of an inactive root, so EngineLoop, which skips objects
        // not active in the hierarchy, never wakes or moves it.
        arena.targetPrefab = Make("Target");
        MakeTarget("Cow", arena.targetPrefab.transform);
        arena.targetPrefab.SetActive(false);

        arena.obstaclePrefab = Make("Obstacle");
        arena.obstaclePrefab.layer = ObstacleLayer;
        arena.obstaclePrefab.AddComponent<Collider>();
        arena.obstaclePrefab.SetActive(false);

        arena.birdsEyeCamera = Make("BirdsEyeCamera").AddComponent<Camera>();
        arena.birdsEyeCamera.enabled = false;
        return arena;
    }

    // An AI herder: DMP steering with RL target selection (rlts) or the heuristic TargetSelector with a field of view
    public static Herder_DMPController AddHerder(Arena arena, bool rlts)
    {
        // Names follow the count so far, HerderAgent0 then HerderAgent1. The heading goal and path
        // line get the same prefix.
        string name = "HerderAgent" + arena.herderAgents.Count;
        // Herders sit under Herders with a Rigidbody; that is how TargetMovement_Controller finds
        // the herders to flee from.
        GameObject go = Make(name, arena.herders.transform);
        go.layer = HerderLayer;
        go.AddComponent<Rigidbody>();
        go.AddComponent<Collider>();
        Herder_DMPController dmp = go.AddComponent<Herder_DMPController>();
        dmp.RLTS = rlts;
        // The heading goal and the path line are root objects, not children of the herder, so they
        // do not follow its transform.
        dmp.headingGoal = Make(name + "_HeadingGoal").transform;
        if (rlts)
        {
            go.AddComponent<RL_TargetSelectionAgent>();
            // In the stub, an agent's Decide is called only from a DecisionRequester on the same
            // object, so an RL herder without one would never act.
            go.AddComponent<DecisionRequester>();
        }
        else
        {
            go.AddComponent<TargetSelector>();
            // The heuristic herder sees 150 units all round, and its TargetSelector picks from
            // this FieldOfView's visible targets.
            AddFieldOfView(go, 150f, 360f);
        }
        arena.herderAgents.Add(go.transform);
        arena.herderPathLines.Add(Make(name + "_Path").AddComponent<LineRenderer>());
        return dmp;
    }

    public static FieldOfView AddFieldOfView(GameObject go, float viewRadius, float viewAngle)
    {
        FieldOfView fov = go.AddComponent<FieldOfView>();
        fov.viewRadius = viewRadius;
        fov.viewAngle = viewAngle;
        fov.herderMask = 1 << HerderLayer;
        fov.targetMask = 1 << TargetLayer;
        fov.obstacleMask = 1 << ObstacleLayer;
        fov.containmentAreaMask = 1 << ContainmentLayer;
        return fov;
    }

    // Each RL herder observes the others
    static void LinkOtherHerders(Arena arena)
    {
        foreach (Transform herder in arena.herderAgents)
        {
            RL_TargetSelectionAgent agent = herder.GetComponent<RL_TargetSelectionAgent>();
            if (agent != null)
                agent.otherHerders = arena.herderAgents.FindAll(h => h != herder).ConvertAll(h => h.GetComponent<Rigidbody>()).ToArray();
        }
    }

    public static RLTS_SimulationManager BuildSimulation(bool useIniDataFile, int maxTrialSteps)
    {
        Arena arena = BuildArena();
        AddHerder(arena, true);
        AddHerder(arena, true);
        LinkOtherHerders(arena);

        GameObject go = Make("RLTS_SimulationManager");
        go.AddComponent<iniDataReader>();
        go.AddComponent<DataRecorder>();
        RLTS_SimulationManager manager = go.AddComponent<RLTS_SimulationManager>();
        // useIniDataFile comes from --random. Recording is on, and PrintTrials lists the CSVs
        // written after the run began.
        manager.useIniDataFile = useIniDataFile;
        manager.recordData = true;
        manager.maxTrialSteps = maxTrialSteps;
        manager.herders = arena.herders;
        manager.herderAgents = arena.herderAgents.ToArray();
        manager.containmentZone = arena.containmentArea.transform;
        manager.targetPrefab = arena.targetPrefab;
        manager.obstaclePrefab = arena.obstaclePrefab;
        manager.birdsEyeCamera = arena.birdsEyeCamera;
        manager.herderPathLines = arena.herderPathLines.ToArray();
        // Every herder's DMP controller is pointed back at this manager.
        foreach (Transform herder in arena.herderAgents)
            herder.GetComponent<Herder_DMPController>().RLTS_SimulationManager = manager;
        return manager;
    }

    public static RLTS_Hybrid_play_Manager BuildHybrid(int maxTrialSteps)
    {
        Arena arena = BuildArena();
        AddHerder(arena, true);
        // Herder 0 is RL and herder 1 is heuristic, so LinkOtherHerders gives only herder 0 an
        // array of other herders.
        AddHerder(arena, false);
        LinkOtherHerders(arena);

        GameObject go = Make("RLTS_Hybrid_play_Manager");
        go.AddComponent<iniDataReader>();
        go.AddComponent<DataRecorder>();
        RLTS_Hybrid_play_Manager manager = go.AddComponent<RLTS_Hybrid_play_Manager>();
        manager.recordData = true;
        manager.maxTrialSteps = maxTrialSteps;
        manager.herders = arena.herders;
        manager.herderAgents = arena.herderAgents.ToArray();
        manager.containmentZone = arena.containmentArea.transform;
        manager.targetPrefab = arena.targetPrefab;
        manager.obstaclePrefab = arena.obstaclePrefab;
        manager.birdsEyeCamera = arena.birdsEyeCamera;
        manager.herderPathLines = arena.herderPathLines.ToArray();
        // Only herder 0's DMP controller gets the hybrid manager; the heuristic herder's reference
        // is left unset.
        arena.herderAgents[0].GetComponent<Herder_DMPController>().RLTS_Hybrid_play_Manager = manager;
        return manager;
    }

    /// <summary>
    /// RunTrials records one of these when a trial's targets disappear: whether all of them were
    /// contained, the time, and the point count of the herder's path.
    /// </summary>
    public class TrialEnd
    {
        public bool contained;
        public float time;
        public int pathPoints;
    }

    // Runs the loop, holding from each time in keys its key until the next one; a trial has ended when its
    // targets are destroyed. Stops when no new trial follows, or after the given seconds.
    public static List<TrialEnd> RunTrials(Func<Transform[]> currentTargets, LineRenderer path, SortedList<float, KeyCode> keys, float seconds)
    {
        List<TrialEnd> ends = new List<TrialEnd>();
        Transform[] targets = null;
        // seconds bounds the whole run, not each trial.
        while (Time.time < seconds)
        {
            // Every key in the list is released, then only the entry with the latest time not
            // after Time.time is pressed. With UpArrow@0, DownArrow@70, UpArrow@140 and
            // DownArrow@180, DownArrow is held at 100 s and UpArrow at 150 s. Before the first
            // entry's time, no key is held.
            foreach (KeyCode key in keys.Values)
                Input.SetKey(key, false);
            for (int i = keys.Count - 1; i >= 0; i--)
                if (keys.Keys[i] <= Time.time)
                {
                    Input.SetKey(keys.Values[i], true);
                    break;
                }

            // Counted before the step, so a trial's pathPoints is the line as it stood just before
            // the step that ended the trial.
            int points = path.positionCount;
            EngineLoop.Step();
            // The first target comparing equal to null marks the end of the trial being watched.
            // targets is null until after the first step, so nothing can end on that step.
            if (targets != null && targets[0] == null)
            {
                bool contained = Array.TrueForAll(targets, t => t.GetComponent<TargetMovement_Controller>().targetContained);
                ends.Add(new TrialEnd { contained = contained, time = Time.time, pathPoints = points });
                // If the manager still holds the same array after the end, no new trial was set up
                // and the run stops. Otherwise the new array is watched from here on.
                if (currentTargets() == targets)
                    break;
            }
            targets = currentTargets();
        }
        return ends;
    }

    public class NetworkScene
    {
        public Player experimenter;
        public Player participant;
        public ChatController chat;
        public TextMeshProUGUI chatMessage;
        public LostExperimenterController lostExperimenter;
        public Herder_PlayerController player;
        public Herder_DMPController partner;
        public Camera partnerCamera;
        public TargetMovement_Controller[] targets;
    }

    public static NetworkScene BuildNetwork()
    {
        NetworkScene scene = new NetworkScene();
        // The participant is made the local player, so this process plays the participant while
        // the experimenter can later be removed.
        scene.experimenter = PhotonNetwork.AddPlayer("Experimenter");
        scene.participant = PhotonNetwork.AddPlayer("Participant");
        PhotonNetwork.LocalPlayer = scene.participant;

        Make("ContainmentArea").transform.localScale = new Vector3(10f, 1f, 10f);
        GameObject herders = Make("Herders");

        // Start positions are: player (0, -30), AI partner (30, -30), and cows (30, 20), (-30, 20)
        // and (40, -10). All three cows start outside the radius-5 containment area at the origin.
        GameObject player = Make("Player", herders.transform, 0f, -30f);
        player.AddComponent<Rigidbody>();
        scene.player = player.AddComponent<Herder_PlayerController>();
        scene.player.playerCamera = Make("PlayerCamera", player.transform).AddComponent<Camera>();

        GameObject partner = Make("AIPartner", herders.transform, 30f, -30f);
        partner.AddComponent<Rigidbody>();
        scene.partner = partner.AddComponent<Herder_DMPController>();
        scene.partner.RLTS = true;
        scene.partner.headingGoal = Make("AIPartner_HeadingGoal").transform;
        // Unlike AddHerder's herders, the partner uses DRL_TargetSelectionAgent with a 200-unit
        // field of view. It also has a head controller whose playerCamera is the partner's own
        // camera.
        partner.AddComponent<DRL_TargetSelectionAgent>();
        partner.AddComponent<DecisionRequester>();
        AddFieldOfView(partner, 200f, 360f);
        Herder_Head_DMPController head = partner.AddComponent<Herder_Head_DMPController>();
        scene.partnerCamera = Make("AIPartnerCamera", partner.transform).AddComponent<Camera>();
        head.playerCamera = scene.partnerCamera;

        GameObject herd = Make("TargetHerd");
        scene.targets = new[] { MakeTarget("Cow1", herd.transform, 30f, 20f), MakeTarget("Cow2", herd.transform, -30f, 20f), MakeTarget("Cow3", herd.transform, 40f, -10f) };

        GameObject chat = Make("Chat");
        chat.AddComponent<PhotonView>();
        scene.chat = chat.AddComponent<ChatController>();
        // chatMessage is kept apart from the controller's fields so RunNetwork can set its text
        // and pass it to OnChatSubmit.
        scene.chat.chatHistoryText = Make("ChatHistory", chat.transform).AddComponent<Text>();
        scene.chat.chatInput = Make("ChatInput", chat.transform).AddComponent<TMP_InputField>();
        scene.chatMessage = Make("ChatInputText", chat.transform).AddComponent<TextMeshProUGUI>();
        scene.chat.chatSubmitButton = Make("ChatSubmit", chat.transform).AddComponent<Button>();

        GameObject lost = Make("LostExperimenter");
        lost.AddComponent<PhotonView>();
        scene.lostExperimenter = lost.AddComponent<LostExperimenterController>();
        scene.lostExperimenter.lostExperimenterPanel = Make("LostExperimenterPanel", lost.transform);
        // The panel starts hidden. RunNetwork prints its state before and after the experimenter
        // leaves.
        scene.lostExperimenter.lostExperimenterPanel.SetActive(false);

        // NetworkManager sets its static instance when it wakes on the first step.
        Make("NetworkManager").AddComponent<NetworkManager>();
        return scene;
    }

    // The experiment starts: the participant moves, the AI partner and the targets are activated
    public static void StartExperiment(NetworkScene scene)
    {
        scene.player.active = true;
        scene.partner.ActivateHerderAgent();
        foreach (TargetMovement_Controller target in scene.targets)
            target.ActivateTarget();
    }

    public class ReplayScene
    {
        public SimulationManager manager;
        public PlotExperimentData plot;
        public LoadParticipantTargetOrder targetOrder;
        public GameObject plotLines;
    }

    public static ReplayScene BuildReplay(string experimentFolder, List<string> sessionIDs, int numberHerders)
    {
        // SimulationManager.Start reads sessionIDs[0], so the list must hold at least one session
        // before the first step. The plot and target-order components share one object, and
        // plotted lines go under PlotLines.
        ReplayScene scene = new ReplayScene();
        GameObject go = Make("SimulationManager");
        scene.manager = go.AddComponent<SimulationManager>();
        scene.manager.experimentFolder = experimentFolder;
        scene.manager.sessionIDs = sessionIDs;
        scene.manager.numberHerders = numberHerders;
        scene.manager.trialDropdown = Make("TrialDropdown").AddComponent<Dropdown>();

        GameObject plot = Make("PlotExperimentData");
        scene.plot = plot.AddComponent<PlotExperimentData>();
        scene.targetOrder = plot.AddComponent<LoadParticipantTargetOrder>();
        scene.plotLines = Make("PlotLines");
        scene.plot.PlotLinesParentObject = scene.plotLines;
        scene.manager.plotExperimentData = scene.plot;
        return scene;
    }

    public static Herd_Functions BuildHerd(int numberOfAnimals)
    {
        GameObject herd = Make("Herd");
        for (int i = 0; i < numberOfAnimals; i++)
            MakeTarget("Animal" + i, herd.transform).targetNumber = i + 1;
        Herd_Functions functions = Make("HerdFunctions").AddComponent<Herd_Functions>();
        // The animals are direct children of Herd, the object Herd_Functions is given.
        functions.herd = herd;
        return functions;
    }

    public static sandbox BuildSandbox(Vector3 positionA, Vector3 positionB)
    {
        sandbox script = Make("Sandbox").AddComponent<sandbox>();
        // The spheres keep only the x and z of the given positions; y is always 0.
        script.sphereA = Make("SphereA", null, positionA.x, positionA.z).transform;
        script.sphereB = Make("SphereB", null, positionB.x, positionB.z).transform;
        script.origin = Make("Origin").transform;
        return script;
    }
}
