using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using System.Globalization;


/// <summary>
/// Runs herding trials in a loop. Each trial builds obstacles and targets and moves the scene's
/// herders to their start positions. The trial starts after a delay and ends when all targets are
/// contained or the step limit passes. Every herder here must carry both Herder_DMPController and
/// RL_TargetSelectionAgent.
/// </summary>
public class RLTS_SimulationManager : MonoBehaviour {

    //----------------------------------------------------------------------------------------------------
    //HERDING AGENTS AND TASK VARIABLES
    [Header("Herding Task Agents and Settings")]
    public GameObject herders;                          //references the herders GameObject assigned in the Inspector
    public Transform[] herderAgents;                    //this array holds all the transforms of the Herder Agents
    public GameObject targetHerd;                       //this GameObject is used to combine the targets into a single Herd holder (to allow herding behavior)
    [SerializeField]
    Rigidbody[] targetAgents;                           //this array holds all the rigidbodies of the Target Agents
    public Transform[] targets;                         //this array holds all the transforms for the Target Agents
    public int minNumberTargetAgents = 1;               //mininum number of target agents to use in run
    public int maxNumberTargetAgents = 3;               //maximum number of target agents to use in run
    [SerializeField]
    int numberTargetAgents = 3;                         //the chosen number of target agents for the current trial
    public int numberObstacles;                         //the number of obstacles to place in the environment on each trial
    GameObject Obstacles;                               //this GameObject is used to combine the Obstacles into a single Obstacles holder (to allow single-step Destroy())
    //Transforms of Agents and Items in the Scene
    [SerializeField]
    Transform[] trObstacles;                            //this array holds all the transforms for the Obstacles
    public Transform containmentZone;
    //Initial Position Settings
    public Vector3 minInitialPosition = new Vector3(20.0f, 0.0f, 15.0f);        //the minimum coordinates for an object's initial position
    public Vector3 maxInitialPosition = new Vector3(60.0f, 0.0f, 35.0f);        //the maximum coordinates for an object's initial position
    public float minInterTargetDistance = 15.0f;        //used to keep targets away from eachother at trial start
    public float minHerderTargetDistance = 25.0f;       //used to keep targets away from herders at trial start
    public bool drawHerderPaths = true;
    //----------------------------------------------------------------------------------------------------
    [Header("Prefabs for Instantiation")]
    public GameObject herderAgentPrefab;                //reference to herder agent prefab (assigned in Inspector)
    public GameObject targetPrefab;                     //reference to target prefab (assigned in Inspector)
    public GameObject obstaclePrefab;                   //reference to obstacle prefab (assigned in Inspector)
    //----------------------------------------------------------------------------------------------------
    [Header("Run Settings")]                
    public int timeScale = 1;                                   //setting in Inspector (I usually use 2 now to make sims and debugging faster)
    public string sessionID = "rlts999";                        //ID for file management
    private Int32 trialIdentifier;                              //Identifier for the trial
    public int maxTrialSteps = 60000;                           //maximum number of lock-steps (FixedUpdate) allowed for each trial
    private bool trialOn;                                       //bool to indicate FixedUpdate and other methods are running a trial
    private bool recordingData;                                 //bool to indicate if data are being recorded (used in ReachResultCheck to end data recording)
    //ini file variables
    public bool useIniDataFile;                                 //bool that determines whether or not to use ini data file
    [HideInInspector]
    public iniDataReader inidataReader;                         //script reference
    public string iniFileName = "iniSimExperimentC.csv";          //name of the .ini datafile to use for setting the Environment and Agents
    Int32[] trialIndices;                                       //useful to shuffle trial indices to avoid order effects
    Int32 numiniDataTrials;                                     //number of trialinfos in the dataFile
    //data recording
    public bool recordData;                                     //bool set in Inspector to indicate if data should be recorded
    //internal variables
    private string dataFilePath;                                //string used to assign the path for output data file
    private string fileHeader;                                  //string to hold the header for the data file
    private float trialSteps;                                   //count the number of lockstep iterations in this trial
    //Singleton Instance
    public static RLTS_SimulationManager instance { get; private set;  }     //singleton pattern
    //----------------------------------------------------------------------------------------------------
    //birdseye view
    [Header("Birdseye Camera Settings")]
    public Camera birdsEyeCamera;
    //Trial Path Variables
    public LineRenderer[] herderPathLines;
    int linePosCount;


    /// <summary>
    /// Time.timeScale is global and is set before the duplicate check, so a duplicate manager's
    /// value also applies. An int field allows only whole-number speeds.
    /// </summary>
    void Awake () {
        //Code in Awake() called before Start()
        Time.timeScale = timeScale;                             //set the TimeScale (running faster helps training and debugging to iterate faster)
        if (instance != null && instance != this) {
            // Destroys only this component; its GameObject remains.
            Destroy(this);
            return;
        } else {
            instance = this;
        }
    }


    void Start () {
        recordingData = false;      //starts as false
        birdsEyeCamera.enabled = true;
        if (useIniDataFile) {
            //read the ini file and the number of trials within the file
            inidataReader = GetComponent<iniDataReader>();
            // Caps how many trials run. Without the ini file it stays 0 and is not read.
            numiniDataTrials = inidataReader.ImportIniData(iniFileName);
        }
        //Setup the data file
        dataFilePath = Application.dataPath + "/OutData/RLTSData";
        
        //If the directory does not exist, create it
        if (!Directory.Exists(dataFilePath))
        {
            Directory.CreateDirectory(dataFilePath);
        }

        if (drawHerderPaths)
        {
            for (int j = 0; j < herderPathLines.Length; j++)
            {
                herderPathLines[j].enabled = true;
            }
        }

        // SetupTrial increments before use, so trial 1 is the first read from the ini file and is
        // named "trialIdentifier01".
        trialIdentifier = 0;    //set the identifier
        SetupTrial();
    }


    void FixedUpdate () {
        // Steps are physics steps; at a 0.02 s fixed timestep, 60000 of them is 1200 s of
        // simulated time.
        if (trialOn) {
            //count the trial steps for the max check
            trialSteps += 1f;
            //set the trial steps to zero if you go beyond the max limit
            if (trialSteps > maxTrialSteps) {
                // The test is strict, so this fires when the count reaches maxTrialSteps + 1.
                // StopTrial already sets up the next trial, while trialOn stays false until
                // OnStartTrial fires.
                StopTrial(false);
                trialSteps = 0;
            }
            // Checked again because StopTrial clears trialOn and nulls targetAgents, which
            // HerdContainedCheck indexes.
            if (trialOn)
                HerdContainedCheck();
            // Goes false when a trial ends, so no row follows the end.
            if (recordingData) {
                GetComponent<DataRecorder>().SaveData(GetDataString());
            }
            if (drawHerderPaths)
            {
                DrawHerderPaths();
            }
        }
    }

    /// <summary>
    /// One linePosCount serves every line, so all lines hold the same number of points and
    /// herderPathLines needs an entry per herder. A count of 0 seeds each line with two identical
    /// points at the start. After that each call adds one point: count 2 becomes 3, written at
    /// index 2.
    /// </summary>
    void DrawHerderPaths() {
        if (linePosCount == 0)
        {
            for (int j = 0; j < herderAgents.Length; j++)
            {
                herderPathLines[j].positionCount = 2;
                herderPathLines[j].SetPosition(0, herderAgents[j].transform.position);
                herderPathLines[j].SetPosition(1, herderAgents[j].transform.position);
            }
            linePosCount = 2;

            return;
        }

        for (int j = 0; j < herderAgents.Length; j++)
        {
            // Grows first, since index linePosCount is valid only once positionCount exceeds it.
            herderPathLines[j].positionCount += 1;
            herderPathLines[j].SetPosition(linePosCount, herderAgents[j].transform.position);
            herderPathLines[j].SetPosition(linePosCount, herderAgents[j].transform.position);
        }
        linePosCount += 1;
    }

    //------------------------------------------------------------------------------------------------------------------
    #region TRIAL AND STATES

    public void SetupTrial() {
        // Returns without scheduling a start once all ini trials are used, so trialOn stays false
        // and FixedUpdate idles. Example: with 5 ini trials, the call after trial 5 stops here.
        if (useIniDataFile && trialIdentifier >= numiniDataTrials) {
            //don't go further with the trial setup if the number of trials is equal to or beyond the number of inidata trials
            return;
        } else {
            //set an easy to use trial identifier
            trialIdentifier += 1;

            if (useIniDataFile) {
                inidataReader.GetIniData(trialIdentifier);
                // Only the ini file sets numberObstacles; otherwise the Inspector value holds for
                // all trials.
                numberObstacles = inidataReader.trialInfo.num_obstacles;
                numberTargetAgents = inidataReader.trialInfo.num_targets;
            } else {
                // The int Random.Range excludes its upper bound; the + 1 lets min 1, max 3 yield
                // 1, 2 or 3.
                numberTargetAgents = UnityEngine.Random.Range(minNumberTargetAgents, maxNumberTargetAgents + 1);
            }

            //setup the obstacles
            if (numberObstacles > 0) 
                SetupObstacles(numberObstacles);

            //setup the target agents
            if (numberTargetAgents > 0)
                SetupTargets(numberTargetAgents);

            //setup the herder agents position
            if (herderAgents.Length != 0)
            {
                // Herders are not created per trial; the same scene herders are moved back each
                // time. This must follow SetupTargets, because it hands each agent the new
                // targetHerd.
                SetupHerderAgents(herderAgents.Length);
            }
                

            if (drawHerderPaths) {
                // A count of 0 makes DrawHerderPaths restart all lines, dropping the previous
                // trial's path.
                linePosCount = 0;
                DrawHerderPaths();
            }

            //handle data file initialization for data recording
            if (recordData) {
                // Comes after object setup because the header is sized from targetAgents and
                // trObstacles.
                InitializeDataFile();
            }

            StartCoroutine(OnStartTrial());
        }
    }


    /// <summary>
    /// WaitForSeconds runs on scaled time, and the tiny delay still lasts at least a frame. trialOn
    /// is false meanwhile, so FixedUpdate neither counts nor records.
    /// </summary>
    IEnumerator OnStartTrial() {
        //delay the trial start to make sure all other Script intiailizations are completed (mostly for iniDataFile reader, but misc_Instructions as well)
        if (useIniDataFile) {
            yield return new WaitForSeconds(0.5f);
        } else {
            yield return new WaitForSeconds(0.000001f);
        }

        StartTrial();
    }

    public void StartTrial() {
        trialOn = true;
        // The step count restarts here, not in SetupTrial, so the delay before the start is never
        // counted.
        trialSteps = 0;
        if (recordData) {
            recordingData = true;       //set the data recording on
        }
        if (numberTargetAgents > 0)
            ActivateTargets();

        if (herderAgents.Length != 0)
            ActivateHerderAgents();
    }

    /// <summary>
    /// Ends the trial and immediately sets up the next, so the run cycles until SetupTrial returns
    /// early; without the ini file it never does. Recording stops first, while the recorded objects
    /// still exist.
    /// </summary>
    public void StopTrial(bool success) {
        trialOn = false;
        //recoridng data bookkeeping stuff (started in StartTrial() and ended here or in HerdContainedCheck() when the trial ends)
        if (recordingData) {
            recordingData = false;
            GetComponent<DataRecorder>().StopDataRecording();
        }

        //deactivate the herders
        for (int j = 0; j < herderAgents.Length; j++)
        {
            herderAgents[j].gameObject.GetComponent<Herder_DMPController>().active = false;        //set the herder agent inactive
            herderAgents[j].gameObject.GetComponent<RL_TargetSelectionAgent>().active = false;     //set the RLTS agent inactive
            // Called for every herder, whether the trial succeeded or timed out; the success flag
            // does not reach the agents here.
            herderAgents[j].GetComponent<RL_TargetSelectionAgent>().EndEpisode();
        }

        // Destroy takes effect at frame end, but the arrays are nulled immediately, so nothing may
        // read targetAgents or trObstacles until setup refills them.
        if (numberTargetAgents > 0)
            DestroyTargets();

        if (numberObstacles > 0)
            DestroyObstacles();

        // Starts the next trial from inside StopTrial; this call chain is what drives the whole
        // run.
        SetupTrial();
    }
    #endregion
    //------------------------------------------------------------------------------------------------------------------
    #region HERDER AGENTS

    public void SetupHerderAgents(int numHerders)
    {
        // The ini file must hold a herder setting for each scene herder. All herders share the ini
        // modelSettings, and they always start at y = 1.
        for (int k = 0; k < numHerders; k++)
        {
            if (useIniDataFile)
            {
                herderAgents[k].transform.position = new Vector3(inidataReader.herderAgentSettings[k].xpos, 1f, inidataReader.herderAgentSettings[k].zpos);
                herderAgents[k].GetComponent<Herder_DMPController>().modelSettings = inidataReader.modelSettings;
            } else {
                herderAgents[k].transform.position = SetRandomHerderPosition();
            }


            //tell the RL agent about the herd
            herderAgents[k].GetComponent<RL_TargetSelectionAgent>().SetTargets(targetHerd);
            herderAgents[k].GetComponent<RL_TargetSelectionAgent>().containmentArea = containmentZone.transform;
        }
    }

    public void ActivateHerderAgents() {
        for (int j = 0; j < herderAgents.Length; j++) {
            herderAgents[j].gameObject.GetComponent<Herder_DMPController>().runSimulation = true;      //set the herder agent's runSimulation to true
            herderAgents[j].gameObject.GetComponent<Herder_DMPController>().ActivateHerderAgent();		//turn the herder agent bool on
            herderAgents[j].gameObject.GetComponent<RL_TargetSelectionAgent>().active = true;           //set the RLTS agent active
        }
    }

    /// <summary>
    /// Nulls herderAgents, which SetupTrial, StopTrial and the recording methods read, so call this
    /// only when no trial follows.
    /// </summary>
    public void DestroyHerderAgents() {
        for (int j = 0; j < herderAgents.Length; j++) {
            Destroy(herderAgents[j].gameObject);
        }
        herderAgents = null;

        Destroy(herders.gameObject);        //since all the agents will be destroyed, destroy the parent
    }

    //randomly place the herder agent
    public Vector3 SetRandomHerderPosition() {
        //find a random location within the constraints of the Vector3s posBoundary using UnityEngine's Random class
        Vector3 randomPos = new Vector3(UnityEngine.Random.Range(minInitialPosition.x, maxInitialPosition.x), 1.0f, 
            UnityEngine.Random.Range(minInitialPosition.z, maxInitialPosition.z));
        
        //with equal probability change the sign on the x position vector component
        if (UnityEngine.Random.Range(-1.0f, 1.0f) < 0f)
            randomPos.x *= -1f;

        // with equal probability change the sign on the z position vector component
        if (UnityEngine.Random.Range(-1.0f, 1.0f) < 0f)
            randomPos.z *= -1f;

        // With default bounds, |x| lies in 20..60 and |z| in 15..35. For example, (42, 1, 18) can
        // become (-42, 1, -18), so a herder never starts near either axis.
        return randomPos;
    }

    #endregion
    //------------------------------------------------------------------------------------------------------------------
    #region ITEM STATES

    //handle the randomly generated target agents for the trial
    public void SetupTargets(int numTargets) {
        targetHerd = new GameObject();      //this GameObject is used to combine the Targets into a single Herd holder (to allow single-step Destroy())
        targetHerd.gameObject.name = "TargetHerd";

        // HerdContainedCheck indexes up to numberTargetAgents, so this length must equal it.
        targetAgents = new Rigidbody[numTargets];
        targets = new Transform[numTargets];

        for (int h = 0; h < numTargets; h++) {
            GameObject go;
            if (useIniDataFile) {
                go = Instantiate(targetPrefab, new Vector3(inidataReader.targetSettings[h].xpos, 
                    0.0f, inidataReader.targetSettings[h].zpos), Quaternion.identity);
            } else {
                go = Instantiate(targetPrefab, SetRandomTargetPosition(), Quaternion.identity);
            }

            // The Rigidbody sits on a child of the prefab root; its parent, the root, is the
            // object moved under the herd.
            targetAgents[h] = go.GetComponentInChildren<Rigidbody>();

            targetAgents[h].transform.parent.SetParent(targetHerd.transform);                    //make the target a child of the Target Herd so we can destroy this easily
            // Same transform as targetAgents[h].transform.
            targets[h] = go.GetComponentInChildren<Rigidbody>().transform;
        }
    }

    public void ActivateTargets() {
        for (int h = 0; h < targetAgents.Length; h++) {
            targetAgents[h].gameObject.GetComponent<TargetMovement_Controller>().runSimulation = true;  //set the target agent's runSimulation to true
            targetAgents[h].gameObject.GetComponent<TargetMovement_Controller>().ActivateTarget();      //turn the TargetMovement_Controller ON
        }
    }

    //destroy all the targets from the trial
    public void DestroyTargets() {
        for (int h = 0; h < targetAgents.Length; h++) {
            // Removes the Rigidbody objects; their roots go with targetHerd below.
            Destroy(targetAgents[h].gameObject);
        }
        targetAgents = null;

        Destroy(targetHerd.gameObject);         //because all targets are children, destroy the parent of the targets
    }

    //randomly position the target agent
    public Vector3 SetRandomTargetPosition() {
        //find a random location within the constraints of the Vector3s posBoundary using UnityEngine's Random class
        Vector3 randomPos = new Vector3(UnityEngine.Random.Range(minInitialPosition.x, maxInitialPosition.x), 0.0f,
            UnityEngine.Random.Range(minInitialPosition.z, maxInitialPosition.z));

        //with equal probability change the sign on the x position vector component
        if (UnityEngine.Random.Range(-1.0f, 1.0f) < 0f) {
            randomPos.x *= -1f;
        }

        // with equal probability change the sign on the z position vector component
        if (UnityEngine.Random.Range(-1.0f, 1.0f) < 0f) {
            randomPos.z *= -1f;
        }

        // Same quadrant placement as the herders, but at y = 0.
        return randomPos;
    }
    #endregion
    //------------------------------------------------------------------------------------------------------------------
    #region ENVIRONMENTS

    public void SetupObstacles(int numObstacles){
        //create a parent GameObject and add all the obstacles to it
        Obstacles = new GameObject();
        Obstacles.gameObject.name = "Obstacles";

        trObstacles = new Transform[numObstacles];

        for (int j = 0; j < numObstacles; j++){
            GameObject go;
            if (useIniDataFile) {
                // Ini obstacles sit at y = 1, random ones at y = 0.
                go = Instantiate(obstaclePrefab, new Vector3(inidataReader.obstacleSettings[j].xpos, 
                    1f, inidataReader.obstacleSettings[j].zpos), Quaternion.identity);
            } else {
                go = Instantiate(obstaclePrefab, SetRandomObstaclePosition(), Quaternion.identity);
            }

            trObstacles[j] = go.transform;
            trObstacles[j].parent = Obstacles.transform;                               //make the parent of the obstacles the GameObject Obstacles
        }
    }

    //destroy all the obstacles from the trial
    public void DestroyObstacles()
    {
        for (int j = 0; j < trObstacles.Length; j++)
        {
            Destroy(trObstacles[j].gameObject);
        }
        trObstacles = null;

        Destroy(Obstacles.gameObject);              //because all obstacles are children, destroy the parent
    }

    //randomly position the environment element(s)
    public Vector3 SetRandomObstaclePosition(){
        //find a random location within the constraints of the Vector3s posBoundary using UnityEngine's Random class
        Vector3 randomPos = new Vector3(UnityEngine.Random.Range(minInitialPosition.x, maxInitialPosition.x), 0.0f,
            UnityEngine.Random.Range(minInitialPosition.z, maxInitialPosition.z));

        //with equal probability change the sign on the x position vector component
        if (UnityEngine.Random.Range(-1.0f, 1.0f) < 0f){
            randomPos.x *= -1f;
        }

        // with equal probability change the sign on the z position vector component
        if (UnityEngine.Random.Range(-1.0f, 1.0f) < 0f){
            randomPos.z *= -1f;
        }

        return randomPos;
    }

    #endregion
    //------------------------------------------------------------------------------------------------------------------
    #region SUCCESS CHECK AND DATA RECORDING

    //check if all the targets are contained and end the trial if so
    public void HerdContainedCheck() {
        int check = 0;
        // Counts contained targets each physics step.
        for (int k = 0; k < numberTargetAgents; k++) {
            if (targetAgents[k].GetComponent<TargetMovement_Controller>().targetContained) {
                check += 1;
            }
        }

        // With zero targets, 0 >= 0 holds, so such a trial ends as a success on its first step.
        if (check >= numberTargetAgents) {
            // Clearing the flag here keeps StopTrial from stopping the recorder again.
            if (recordingData) {
                recordingData = false;                                      //set the data recording switch off
                GetComponent<DataRecorder>().StopDataRecording();          //stop the writer
            }
            StopTrial(true);
        }
    }
    #region DATA RECORDING
    //----------------------------------------------------------------------

    //Dump the header and empty data structure in preparation for staring data recording
    private void InitializeDataFile() {
        SetFileHeader();    //get a string for the csv header

        //make the filename using a timestamp
        string filename = "";
        // "00" pads to at least two digits (3 gives "03", 123 gives "123"). The local
        // yyyyMMdd_HHmmss stamp makes names unique only to the second.
        filename = "FirstPersonHerding_" + sessionID + "_trialIdentifier" + trialIdentifier.ToString("00") + "_" + DateTime.Now.Year.ToString() + 
                DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + "_" + DateTime.Now.Hour.ToString("00") +
                DateTime.Now.Minute.ToString("00") + DateTime.Now.Second.ToString("00");
        GetComponent<DataRecorder>().InitializeDataRecording(filename, dataFilePath + "/", fileHeader);
    }

    /// <summary>
    /// Columns must line up with GetDataString: 7 per herder, 12 per target, 3 per obstacle, 3 for
    /// the zone, then time. For example, 2 herders, 3 targets and 1 obstacle give 14 + 36 + 3 + 3 +
    /// 1 = 57 columns. Each group ends in a comma, and time ends the line without one.
    /// </summary>
    private void SetFileHeader()
    {

        //put the Herder agent info into the csv header
        string headerHerderAgent = "";
        if (herderAgents.Length != 0)
        {
            for (int k = 0; k < herderAgents.Length; k++)
            {
                //position [x,y,z] and orientation quaternion [x, y, z, w]
                headerHerderAgent += "hA" + k.ToString() + "x," + "hA" + k.ToString() + "y," + "hA" + k.ToString() + "z," +
                                "hA" + k.ToString() + "xq," + "hA" + k.ToString() + "yq," + "hA" + k.ToString() + "zq," + "hA" + k.ToString() + "wq,";
            }
        }
        //put the Target Agent data into the csv header
        string headerTargetAgent = "";
        if (numberTargetAgents > 0)
        {
            for (int h = 0; h < targetAgents.Length; h++)
            {
                //target position and orientation
                headerTargetAgent += "t" + h.ToString() + "x," + "t" + h.ToString() + "y," + "t" + h.ToString() + "z," + 
                    "t" + h.ToString() + "xq," +  "t" + h.ToString() + "yq," + "t" + h.ToString() + "zq," + "t" + h.ToString() + "wq,";

                //target velocity
                headerTargetAgent += "t" + h.ToString() + "xv," + "t" + h.ToString() + "yv," + "t" + h.ToString() + "zv,";

                //target in containment area
                headerTargetAgent += "t" + h.ToString() + "ct,";

                //target moving (running)
                headerTargetAgent += "t" + h.ToString() + "run,";
            }            
        }

        //put the Obstacle data into the csv header
        string headerObstacles = "";
        if (numberObstacles > 0)
        {
            for (int k = 0; k < trObstacles.Length; k++)
            {
                headerObstacles += "ob" + k.ToString() + "x," + "ob" + k.ToString() + "y," + "ob" + k.ToString() + "z,";
            }
        }

        //put the Environment Structure data into the csv header
        string headerEnviroStructure = "cZxpos,cZy,cZz,";

        //put the time into the csv header
        string headerTime = "time";

        //put all the data into the GameObject variables
        fileHeader = headerHerderAgent + headerTargetAgent + headerObstacles + headerEnviroStructure + headerTime;
    }

    //create the data string for one row of the csv output file
    private string GetDataString()
    {

        //herder agent
        string dataHerderAgent = "";
        // Fields follow header order. InvariantCulture keeps '.' as the decimal mark, since a
        // comma decimal would split one number into two columns. The bool flags print as True or
        // False.
        if (herderAgents.Length != 0)
        {
            for (int k = 0; k < herderAgents.Length; k++)
            {
                //get the herding agent positions and orientation
                dataHerderAgent += herderAgents[k].transform.position.x.ToString(CultureInfo.InvariantCulture) + "," + herderAgents[k].transform.position.y.ToString(CultureInfo.InvariantCulture) + "," +
                herderAgents[k].transform.position.z.ToString(CultureInfo.InvariantCulture) + "," + herderAgents[k].transform.rotation.x.ToString(CultureInfo.InvariantCulture) + "," +
                herderAgents[k].transform.rotation.y.ToString(CultureInfo.InvariantCulture) + "," + herderAgents[k].transform.rotation.z.ToString(CultureInfo.InvariantCulture) + "," +
                herderAgents[k].transform.rotation.w.ToString(CultureInfo.InvariantCulture) + ",";
            }
        }

        //item of interest (target agent)
        string dataTargetAgent = "";
        if (numberTargetAgents > 0)
        {
            for (int h = 0; h < targetAgents.Length; h++)
            {
                //get the target transform position and orientation
                dataTargetAgent += targetAgents[h].transform.position.x.ToString(CultureInfo.InvariantCulture) + "," + targetAgents[h].transform.position.y.ToString(CultureInfo.InvariantCulture) + "," +
                targetAgents[h].transform.position.z.ToString(CultureInfo.InvariantCulture) + "," + targetAgents[h].transform.rotation.x.ToString(CultureInfo.InvariantCulture) + "," +
                targetAgents[h].transform.rotation.y.ToString(CultureInfo.InvariantCulture) + "," + targetAgents[h].transform.rotation.z.ToString(CultureInfo.InvariantCulture) + "," +
                targetAgents[h].transform.rotation.w.ToString(CultureInfo.InvariantCulture) + ",";

                //get the target velocity (x, y, and z coords only)
                dataTargetAgent += targetAgents[h].GetComponent<Rigidbody>().velocity.x.ToString(CultureInfo.InvariantCulture) + "," + targetAgents[h].GetComponent<Rigidbody>().velocity.y.ToString(CultureInfo.InvariantCulture) + "," +
                targetAgents[h].GetComponent<Rigidbody>().velocity.z.ToString(CultureInfo.InvariantCulture) + ",";

                //get the state of the target containment (container true) or not (false) 
                dataTargetAgent += targetAgents[h].GetComponent<TargetMovement_Controller>().targetContained.ToString() + ",";

                //get the state of the target moving (running) or not (false)
                dataTargetAgent += targetAgents[h].GetComponent<TargetMovement_Controller>().targetRunning.ToString() + ",";
            }
        }

        //environment obstacles
        string dataObstacles = "";
        if (numberObstacles > 0)
        {
            for (int k = 0; k < trObstacles.Length; k++)
            {
                //environment (obstacle) positions
                dataObstacles += trObstacles[k].transform.position.x.ToString(CultureInfo.InvariantCulture) + "," + trObstacles[k].transform.position.y.ToString(CultureInfo.InvariantCulture) + "," +
                            trObstacles[k].transform.position.z.ToString(CultureInfo.InvariantCulture) + ",";
            }
        }

        //environment structure (only target containment zone for the experiment at this time)
        string dataEnviroStructure = "";
        dataEnviroStructure = containmentZone.transform.position.x.ToString(CultureInfo.InvariantCulture) + "," + containmentZone.transform.position.y.ToString(CultureInfo.InvariantCulture) + "," + containmentZone.transform.position.z.ToString(CultureInfo.InvariantCulture) + ",";
        
        //time
        string dataTime = "";
        // Scaled seconds since the scene loaded, not since this trial began.
        dataTime = Time.timeSinceLevelLoad.ToString(CultureInfo.InvariantCulture);

        //set all the data to export
        string dataString = dataHerderAgent + dataTargetAgent + dataObstacles + dataEnviroStructure + dataTime;
        return dataString;
    }
    #endregion
    #endregion
}
