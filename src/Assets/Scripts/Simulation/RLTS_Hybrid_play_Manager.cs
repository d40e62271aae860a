/*
 * Runs back-to-back herding trials in the scene. Each trial places obstacles, targets and herder
 * agents, either from rows read by iniDataReader or at random mirrored positions. It then waits
 * briefly in a coroutine and activates them. On every physics step it counts steps, checks whether
 * every target reports itself contained, writes one data row and extends the herder path lines. A
 * trial ends on containment, counted as success, or when it passes maxTrialSteps, counted as
 * failure. StopTrial then switches the herders off, rewards RL herders with +1 or -1, destroys
 * targets and obstacles, and calls SetupTrial at once, so the trials chain until the ini rows run
 * out.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;
using System.Globalization;

/// <summary>
/// Fetches DataRecorder, and iniDataReader when useIniDataFile is set, with GetComponent on its own
/// GameObject, so both components must sit beside this one.
/// </summary>
public class RLTS_Hybrid_play_Manager : MonoBehaviour
{
	//Public Parameter Variables
	[Header("Herding Task Agents and Settings")] 
	public GameObject herders;
	/// <summary>
	/// Herders come from the scene and are reused across trials, only moved, never instantiated
	/// here; herderPathLines is indexed with the same i, so it needs at least this many entries.
	/// </summary>
	public Transform[] herderAgents;
	public GameObject targetHerd;
	[SerializeField]
	private Rigidbody[] targetAgents;
	public Transform[] targets;
	public int minNumberTargetAgents = 1;
	public int maxNumberTargetAgents = 3;
	[SerializeField]
	private int numberTargetAgents = 3;
	/// <summary>
	/// These bounds form a box in the positive x/z quadrant; the random position helpers flip the
	/// sign of x and z separately, so an x drawn from 20..60 becomes -60..-20 about half the time.
	/// </summary>
	public Vector3 minInitialPosition = new Vector3(20f, 0.0f, 15f);
	public Vector3 maxInitialPosition = new Vector3(60f, 0.0f, 35f);
	public float minInterTargetDistance = 15.0f;
	public float minHerderTargetDistance = 25.0f;
	/// <summary>
	/// Kept from the inspector in random mode, but replaced by the ini row's obstacle count each
	/// trial when useIniDataFile is set.
	/// </summary>
	public int numberObstacles;
	private GameObject Obstacles;
	[SerializeField]
	private Transform[] trObstacles;
	public Transform containmentZone;
	public GameObject herderAgentPrefab;
	public GameObject targetPrefab;
	public GameObject obstaclePrefab;

	public static RLTS_Hybrid_play_Manager instance { get; private set; }

	[Header("Birdseye Camera Settings")]
	public Camera birdsEyeCamera;
	public bool drawHerderPaths = true;
	public LineRenderer[] herderPathLines;
	/// <summary>
	/// Next index to write in every path line; 0 means the lines must be reset before appending.
	/// </summary>
	private int linePosCount;

	[Header("Run Settings")]
	public int timeScale = 1;
	public string sessionID = "rlts999";
	private int trialIdentifier;
	private bool trialOn;
	private bool recordingData;
	private string dataFilePath;
	private string fileHeader;
	/// <summary>
	/// Counted in FixedUpdate calls, so the real duration depends on the fixed timestep and
	/// timeScale.
	/// </summary>
	public int maxTrialSteps = 60000;
	private float trialSteps;
	public bool useIniDataFile;
	[HideInInspector]
	public iniDataReader inidataReader;
	public string iniFileName = "iniSimExperimentC.csv";
	private int[] trialIndices;
	private int numiniDataTrials;
	public bool recordData;

	private void Awake()
	{
	    // Runs before the singleton check, so even an instance that is about to be discarded sets
	    // the global time scale.
	    Time.timeScale = timeScale;   //Set this to adjust speed at which simulation is run

	    if (instance != null && instance != this)
	    {
	        // Destroys only this component, not its GameObject.
	        Destroy(this);
	        return;
	    }

	    instance = this;
	}


	private void Start()
	{
	    recordingData = false;
	    birdsEyeCamera.enabled = true;
		if (useIniDataFile) 
		{
		    inidataReader = GetComponent<iniDataReader>();
		    // The returned row count caps how many trials SetupTrial will start.
		    numiniDataTrials = inidataReader.ImportIniData(iniFileName);
		}

		//Check if data file directory exists. Create if not.
		dataFilePath = Application.dataPath + "/OutData/RLTSData";
		if(!Directory.Exists(dataFilePath))
		{
			Directory.CreateDirectory(dataFilePath);
		}

		if (drawHerderPaths)
		{
		    for (int i = 0; i < herderPathLines.Length; i++)
		    {
		        herderPathLines[i].enabled = true;
		    }
		}

	    trialIdentifier = 0;
	    // Starts the first trial; every later one is started from StopTrial.
	    SetupTrial();
	}


	private void FixedUpdate()
	{
		if (trialOn) 
		{
			trialSteps++;
			// Strictly greater, so with the default 60000 the timeout fires on step 60001.
			if (trialSteps > maxTrialSteps) 
			{
			    // StopTrial has already set up the next trial by the time this returns, so the
			    // reset step count belongs to the new trial.
			    StopTrial(false);
			    trialSteps = 0;
			}
			// Checked again because a timeout has just cleared trialOn; the next trial's targets
			// exist already but must not be judged before OnStartTrial starts them.
			if (trialOn)
			    HerdContainedCheck();

			if (recordingData)
			{
			    // One row per physics step while recording; StopTrial clears recordingData, so
			    // nothing is written after a timeout in the same step.
			    GetComponent<DataRecorder>().SaveData(GetDataString());        
			}

			if (drawHerderPaths)
			{
			    DrawHerderPaths();
			}
		}
	}

	private void DrawHerderPaths()
	{
	    // On reset, each line gets two points at the herder's current position, so every line has
	    // a valid segment from the start.
	    if (linePosCount == 0)
	    {
	        for (int i = 0; i < herderAgents.Length; i++)
	        {
	            herderPathLines[i].positionCount = 2;
	            herderPathLines[i].SetPosition(0, herderAgents[i].transform.position);
	            herderPathLines[i].SetPosition(1, herderAgents[i].transform.position);
	        }
	        linePosCount = 2;
	        return;
	    }

	    for (int i = 0; i < herderAgents.Length; i++)
	    {
	        // Grows each line by one point and writes the newest position at the last index; for
	        // example, after a reset the count is 2, so this call makes it 3, writes index 2 and
	        // moves linePosCount to 3.
	        herderPathLines[i].positionCount++;
	        herderPathLines[i].SetPosition(linePosCount, herderAgents[i].transform.position);
	        herderPathLines[i].SetPosition(linePosCount, herderAgents[i].transform.position);
	    }

	    linePosCount++;

	    return;
	}


	public void SetupTrial()
	{
		if (useIniDataFile) {
		    // Once every ini row has been used, it returns without starting the coroutine, so
		    // trialOn stays false and FixedUpdate does nothing more.
		    if (trialIdentifier >= numiniDataTrials)
		    {
		        return;
		    }
		}

	    // Incremented before GetIniData, so the first trial asks for row 1, and the data file name
	    // uses the same number.
	    trialIdentifier++;

	    //Get details of experiment if useIniDataFile = "true"
		if (useIniDataFile) 
		{
		    inidataReader.GetIniData(trialIdentifier);
		    numberObstacles = inidataReader.trialInfo.num_obstacles;
		    numberTargetAgents = inidataReader.trialInfo.num_targets;
		}
		else
		{
		    // The int overload of Random.Range excludes its upper bound, hence the +1; the
		    // defaults 1 and 3 give 1, 2 or 3 targets.
		    numberTargetAgents = UnityEngine.Random.Range(minNumberTargetAgents, maxNumberTargetAgents + 1);
		}

		//Set up obstacle(s)
		if (numberObstacles > 0) 
		{
		    // Obstacles and targets are built before the herders because SetupHerderAgents hands
		    // the new targetHerd to the RL agents.
		    SetupObstacles(numberObstacles);
		}


		//Set up target(s)
		if (numberTargetAgents > 0) 
		{
		    SetupTargets(numberTargetAgents);
		}

		//Set up herders
		if (herderAgents.Length > 0) 
		{
		    SetupHerderAgents(herderAgents.Length);
		}

		if (drawHerderPaths)
		{
		    // Runs after SetupHerderAgents has moved the herders, so the new paths begin at this
		    // trial's start positions.
		    linePosCount = 0;
		    DrawHerderPaths();
		}


		if (recordData) 
		{
		    // Opens a new data file for each trial; the header is built from this trial's counts
		    // of herders, targets and obstacles.
		    InitializeDataFile();
		}

		//Call Coroutine to start the trial
		StartCoroutine(OnStartTrial());
	}

	IEnumerator OnStartTrial()
	{
		if (useIniDataFile) 
		{
			// WaitForSeconds uses scaled time, so with timeScale 10 this half second passes in
			// about 0.05 real seconds.
			yield return new WaitForSeconds(0.5f);
		} else {
			// Even this tiny wait defers StartTrial to a later frame instead of running it inside
			// SetupTrial.
			yield return new WaitForSeconds(0.000001f);
		}
		StartTrial ();
	}

	public void StartTrial()
	{
		trialOn = true;   //set true to begin trial
		trialSteps = 0;
	    if (recordData) 
	    {
	        recordingData = true;
	    }
		
	    if (numberTargetAgents > 0) 
	    {
	        ActivateTargets();
	    }

	    if (herderAgents.Length > 0) 
	    {
	        ActivateHerderAgents();
	    }

	}

	public void StopTrial(bool success)
	{
		trialOn = false;
	    if (recordingData) {
	        recordingData = false;
	        GetComponent<DataRecorder>().StopDataRecording();
	    }

	    for (int i = 0; i < herderAgents.Length; i++)
	    {
	        // Both the movement controller and the active target selector are switched off; which
	        // selector each herder uses depends on its RLTS flag.
	        herderAgents[i].gameObject.GetComponent<Herder_DMPController>().active = false;
	        if (herderAgents[i].GetComponent<Herder_DMPController>().RLTS)
	        {
	            herderAgents[i].gameObject.GetComponent<RL_TargetSelectionAgent>().active = false;
	        }
	        else
	        {
	            herderAgents[i].gameObject.GetComponent<TargetSelector>().active = false;
	        }

	        // Only RLTS herders get a reward: +1 when all targets were contained, -1 on timeout.
	        // The episode is ended after the reward is set.
	        if (success && herderAgents[i].gameObject.GetComponent<Herder_DMPController>().RLTS)
	        {
	            herderAgents[i].gameObject.GetComponent<RL_TargetSelectionAgent>().SetReward(1.0f);
	        }
	        else if(herderAgents[i].gameObject.GetComponent<Herder_DMPController>().RLTS)
	        {
			    	
	            herderAgents[i].gameObject.GetComponent<RL_TargetSelectionAgent>().SetReward(-1.0f);
	        }

	        if (herderAgents[i].gameObject.GetComponent<Herder_DMPController>().RLTS)
	        {
	            herderAgents[i].GetComponent<RL_TargetSelectionAgent>().EndEpisode();
	        }
	    }



	    // Unity's Destroy takes effect at the end of the frame, so the old objects still exist
	    // while SetupTrial below creates the new ones.
	    if (numberTargetAgents > 0) 
	    {
	        DestroyTargets();
	    }

	    if (numberObstacles > 0) 
	    {
	        DestroyObstacles();
	    }

	    // Chains straight into the next trial, which SetupTrial skips once the ini rows run out.
	    SetupTrial();
	}


	//Set up Herder Agent
	public void SetupHerderAgents(int numHerders)
	{
	    for (int i = 0; i < numHerders; i++)
		{
			if (useIniDataFile) 
			{
			    // Herders sit at y = 1; in ini mode the herder settings list needs an entry for
			    // each herder index.
			    herderAgents[i].transform.position = new Vector3(inidataReader.herderAgentSettings[i].xpos, 1f, inidataReader.herderAgentSettings[i].zpos);
			    herderAgents[i].GetComponent<Herder_DMPController>().modelSettings = inidataReader.modelSettings;
			} 
			else 
			{
			    herderAgents[i].transform.position = SetRandomHerderPosition();
			}

			if (herderAgents[i].GetComponent<Herder_DMPController>().RLTS)
			{
			    // RL herders get the fresh targetHerd and the containment zone each trial, because
			    // the previous herd object has been destroyed.
			    herderAgents[i].GetComponent<RL_TargetSelectionAgent>().SetTargets(targetHerd);
			    herderAgents[i].GetComponent<RL_TargetSelectionAgent>().containmentArea = containmentZone;
			}
		}
	}

	public void ActivateHerderAgents()
	{
		for (int i = 0; i < herderAgents.Length; i++)
		{
			//Get references to herderAgentcomponents for activation
			herderAgents[i].gameObject.GetComponent<Herder_DMPController>().runSimulation = true;
			herderAgents[i].gameObject.GetComponent<Herder_DMPController>().ActivateHerderAgent();

			if (herderAgents[i].GetComponent<Herder_DMPController>().RLTS)
			{
			    herderAgents[i].gameObject.GetComponent<RL_TargetSelectionAgent>().active = true;
			}
			else
			{
			    herderAgents[i].gameObject.GetComponent<TargetSelector>().active = true;
			}
		}
	}

	/// <summary>
	/// Removes the scene herders and their parent object; afterwards herderAgents is null.
	/// </summary>
	public void DestroyHerderAgents()
	{
		//Destroy Herder Agents to clear scene and prepare for next trial
		for (int i = 0; i < herderAgents.Length; i++)
		{
			Destroy(herderAgents[i].gameObject);
		}

		herderAgents = null;
		Destroy(herders.gameObject);
	}

	public Vector3 SetRandomHerderPosition()
	{
		//Set initial x-z position to be in one of the four quadrants in testing scene enclosure
        
		Vector3 herderPosition = new Vector3(UnityEngine.Random.Range(minInitialPosition.x, maxInitialPosition.x), 1f, UnityEngine.Random.Range(minInitialPosition.z, maxInitialPosition.z));
		// A uniform draw on [-1, 1) is below zero about half the time, which picks the mirrored
		// quadrant.
		if (UnityEngine.Random.Range(-1f, 1f) < 0f) 
		{
			herderPosition.x = herderPosition.x * -1f;
		}

		if (UnityEngine.Random.Range(-1f, 1f) < 0f) 
		{
			herderPosition.z = herderPosition.z * -1f;
		}

        return herderPosition;
	}


	public void SetupTargets(int numTargets)
	{
	    // A new empty parent per trial groups the targets, so DestroyTargets can remove what is
	    // left by destroying this one object.
	    targetHerd = new GameObject();
	    targetHerd.gameObject.name = "TargetHerd";
	    targetAgents = new Rigidbody[numTargets];
	    targets = new Transform[numTargets];
	    GameObject target;

		for (int i = 0; i < numTargets; i++)
		{

			if (useIniDataFile) 
			{
			    // Targets are placed at y = 0, while herders use y = 1.
			    target = Instantiate(targetPrefab, new Vector3(inidataReader.targetSettings[i].xpos, 0f, inidataReader.targetSettings[i].zpos), Quaternion.identity);
			} 
			else 
			{
			    target = Instantiate(targetPrefab, SetRandomTargetPosition(), Quaternion.identity);
			}

			targetAgents[i] = target.GetComponentInChildren<Rigidbody>();
			// The parent of the Rigidbody's transform, not the Rigidbody itself, is moved under
			// targetHerd, so the prefab's hierarchy above the body stays intact.
			targetAgents[i].transform.parent.SetParent(targetHerd.transform);
			// The same transform as targetAgents[i].transform, kept as a separate Transform array.
			targets[i] = target.GetComponentInChildren<Rigidbody>().transform;
		}
	}

	public void ActivateTargets()
	{
	    for (int i = 0; i < targetAgents.Length; i++)
	    {
	        targetAgents[i].gameObject.GetComponent<TargetMovement_Controller>().runSimulation = true;
	        targetAgents[i].gameObject.GetComponent<TargetMovement_Controller>().ActivateTarget();
	    }
	}

	public void DestroyTargets()
	{
		//Destroy Target Agents to clear scene and prepare for next trial

		for (int i = 0; i < targetAgents.Length; i++)
		{
			// Destroys only the Rigidbody's GameObject; its parent goes when targetHerd is
			// destroyed below.
			Destroy(targetAgents[i].gameObject);
		}

		targetAgents = null;

		Destroy(targetHerd.gameObject);
	}

	public Vector3 SetRandomTargetPosition()
	{
	    //Set initial x-z position to be in one of the four quadrants in testing scene enclosure
		Vector3 targetPosition = new Vector3(UnityEngine.Random.Range(minInitialPosition.x, maxInitialPosition.x), 0f, UnityEngine.Random.Range(minInitialPosition.z, maxInitialPosition.z));
		if (UnityEngine.Random.Range(-1f, 1f) < 0f) 
		{
			targetPosition.x = targetPosition.x * -1f;
		}

		if (UnityEngine.Random.Range(-1f, 1f) < 0f) 
		{
			targetPosition.z = targetPosition.z * -1f;
		}

		return targetPosition;
	}


	public void SetupObstacles(int numObstacles)
	{
	    Obstacles = new GameObject();
	    Obstacles.gameObject.name = "Obstacles";
	    trObstacles = new Transform[numObstacles];
	    GameObject obstacle;

		for (int i = 0; i < numObstacles; i++)
		{
			if (useIniDataFile) 
			{
			    // In ini mode obstacles are placed at y = 1, while random placement uses y = 0.
			    obstacle = Instantiate(obstaclePrefab, new Vector3(inidataReader.obstacleSettings[i].xpos, 1, inidataReader.obstacleSettings[i].zpos), Quaternion.identity);
			} 
			else 
			{
			    obstacle = Instantiate(obstaclePrefab, SetRandomObstaclePosition(), Quaternion.identity);
			}
			trObstacles[i] = obstacle.transform;
			// Parenting every obstacle under one object lets DestroyObstacles remove that whole
			// group.
			trObstacles[i].parent = Obstacles.transform;
		}
	}

	public void DestroyObstacles()
	{
		for (int i = 0; i < trObstacles.Length; i++)
		{
		  Destroy(trObstacles[i].gameObject);
		}

		trObstacles = null;

		Destroy(Obstacles.gameObject);
	}

	public Vector3 SetRandomObstaclePosition()
	{
	    //Set initial x-z position to be in one of the four quadrants in testing scene enclosure
	    Vector3 obPosition = new Vector3(UnityEngine.Random.Range(minInitialPosition.x, maxInitialPosition.x), 0f, UnityEngine.Random.Range(minInitialPosition.z, maxInitialPosition.z));
	    if (UnityEngine.Random.Range(-1f, 1f) < 0f) 
	    {
	        obPosition.x = obPosition.x * -1f;
	    }

		if (UnityEngine.Random.Range(-1f, 1f) < 0f) 
		{
			obPosition.z = obPosition.z * -1f;
		}

	    return obPosition;
	}


	public void HerdContainedCheck()
	{
	    int contained = 0;

	    for (int i = 0; i < numberTargetAgents; i++)
	    {
	        // Each target's controller decides containment; the manager only counts the flags.
	        if (targetAgents[i].GetComponent<TargetMovement_Controller>().targetContained)
	        {
	            contained++;
	        }
	    }

	    // With zero targets, 0 >= 0 holds, so such a trial ends as a success on its first checked
	    // step.
	    if (contained >= numberTargetAgents)   //check if all targets are contained
	    {
	        // Clearing the flag here means StopTrial's own recording check is skipped, so
	        // StopDataRecording runs once.
	        if (recordingData) 
	        {
	            recordingData = false;
	            GetComponent<DataRecorder>().StopDataRecording();
	        }
	        StopTrial(true);
	    }  

	}

	void InitializeDataFile()
	{
	    SetFileHeader();
	    string dataFileName = "";
        // The name has the form FirstPersonHerding_<sessionID>_trialIdentifier<two-digit
        // trial>_<yyyyMMdd>_<HHmmss>; for example, trial 3 gives "trialIdentifier03".
        dataFileName = "FirstPersonHerding_" + sessionID + "_trialIdentifier" + trialIdentifier.ToString("00") + "_" + DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + "_" +
	        DateTime.Now.Hour.ToString("00") + DateTime.Now.Minute.ToString("00") + DateTime.Now.Second.ToString("00");

	    GetComponent<DataRecorder>().InitializeDataRecording(dataFileName, dataFilePath + "/", fileHeader);
	}

	void SetFileHeader()
	{
	    // Add appended elements for each new figure object added to scene (i.e. more targets, more obstacles, more herders, etc)

	    string herderAgentJointPosString = "";
	    if (herderAgents.Length > 0) 
	    {
	        for (int h = 0; h < herderAgents.Length; h++)
	        {
	            // Seven columns per herder: position x, y, z, then rotation quaternion x, y, z, w.
	            herderAgentJointPosString = herderAgentJointPosString + "hA" + h + "x," + "hA" + h + "y," + "hA" + h + "z," + "hA" + h + "xq," + "hA" + h + "yq," + "hA" + h + "zq," + "hA" + h + "wq,";
	        }
	    }

	    string targetJointPosString = "";
	    if (numberTargetAgents > 0) 
	    {
	        for (int t = 0; t < targetAgents.Length; t++)
	        {
	            // Twelve columns per target: seven pose values, three velocity components, then
	            // the contained and running flags; for example, t0x through t0run.
	            targetJointPosString = targetJointPosString + "t" + t + "x," + "t" + t + "y," + "t" + t + "z," + "t" + t + "xq," + "t" + t + "yq," + "t" + t + "zq," + "t" + t + "wq,";
	            targetJointPosString = targetJointPosString + "t" + t + "xv," + "t" + t + "yv," + "t" + t + "zv,";
	            targetJointPosString = targetJointPosString + "t" + t + "ct,";
	            targetJointPosString = targetJointPosString + "t" + t + "run,";
	        }
	    }

	    string obstacleJointPosString = "";
	    if (numberObstacles > 0) 
	    {
	        for (int ob = 0; ob < trObstacles.Length; ob++)
	        {
	            // Three position columns per obstacle.
	            obstacleJointPosString = obstacleJointPosString + "ob" + ob + "x," + "ob" + ob + "y," + "ob" + ob + "z,";
	        }
	    }

	    string CZString = "cZxpos," + "cZy," + "cZz,";

	    string timeString = "time";
	    //Header string for trial data
	    fileHeader = herderAgentJointPosString + targetJointPosString + obstacleJointPosString + CZString + timeString;
	}

	/// <summary>
	/// Numbers are formatted with InvariantCulture, so decimals always use '.' and never clash with
	/// the comma separators; the bool flags are written as True or False.
	/// </summary>
	string GetDataString()
	{

	    string herderAgentJointPosString = "";
	    if (herderAgents.Length > 0) {
	        for (int h = 0; h < herderAgents.Length; h++)
	        {
	            herderAgentJointPosString = herderAgentJointPosString +
	                herderAgents[h].transform.position.x.ToString(CultureInfo.InvariantCulture) + "," +
	                herderAgents[h].transform.position.y.ToString(CultureInfo.InvariantCulture) + "," +
	                herderAgents[h].transform.position.z.ToString(CultureInfo.InvariantCulture) + "," +
	                herderAgents[h].transform.rotation.x.ToString(CultureInfo.InvariantCulture) + "," +
	                herderAgents[h].transform.rotation.y.ToString(CultureInfo.InvariantCulture) + "," +
	                herderAgents[h].transform.rotation.z.ToString(CultureInfo.InvariantCulture) + "," +
	                herderAgents[h].transform.rotation.w.ToString(CultureInfo.InvariantCulture) + ",";
	        }
	    }

	    string targetJointPosString = "";
	    if (numberTargetAgents > 0)
	    {
	        for (int t = 0; t < targetAgents.Length; t++)
	        {
	            targetJointPosString = targetJointPosString +
	                targetAgents[t].transform.position.x.ToString(CultureInfo.InvariantCulture) + "," +
	                targetAgents[t].transform.position.y.ToString(CultureInfo.InvariantCulture) + "," +
	                targetAgents[t].transform.position.z.ToString(CultureInfo.InvariantCulture) + "," +
	                targetAgents[t].transform.rotation.x.ToString(CultureInfo.InvariantCulture) + "," +
	                targetAgents[t].transform.rotation.y.ToString(CultureInfo.InvariantCulture) + "," +
	                targetAgents[t].transform.rotation.z.ToString(CultureInfo.InvariantCulture) + "," +
	                targetAgents[t].transform.rotation.w.ToString(CultureInfo.InvariantCulture) + "," +
	                targetAgents[t].GetComponent<Rigidbody>().velocity.x.ToString(CultureInfo.InvariantCulture) + "," +
	                targetAgents[t].GetComponent<Rigidbody>().velocity.y.ToString(CultureInfo.InvariantCulture) + "," +
	                targetAgents[t].GetComponent<Rigidbody>().velocity.z.ToString(CultureInfo.InvariantCulture) + "," +
	                targetAgents[t].GetComponent<TargetMovement_Controller>().targetContained + "," +
	                targetAgents[t].GetComponent<TargetMovement_Controller>().targetRunning + "," +
	                "";
	        }
	    }

	    string obstacleJointPosString = "";
	    if (numberObstacles > 0) {
	        for (int ob = 0; ob < trObstacles.Length; ob++)
	        {
	            obstacleJointPosString = obstacleJointPosString +
	                trObstacles[ob].transform.position.x.ToString(CultureInfo.InvariantCulture) + "," +
	                trObstacles[ob].transform.position.y.ToString(CultureInfo.InvariantCulture) + "," +
	                trObstacles[ob].transform.position.z.ToString(CultureInfo.InvariantCulture) + "," +
	            "";
	        }
	    }

	    string CZString = "";
	    CZString = containmentZone.transform.position.x.ToString(CultureInfo.InvariantCulture) + "," +
	        containmentZone.transform.position.y.ToString(CultureInfo.InvariantCulture) + "," +
	        containmentZone.transform.position.z.ToString(CultureInfo.InvariantCulture) + ",";

	    // Scaled time since the scene loaded, so it keeps counting across trials rather than
	    // restarting each trial.
	    string timeString = Time.timeSinceLevelLoad.ToString(CultureInfo.InvariantCulture);

	    return herderAgentJointPosString + targetJointPosString + obstacleJointPosString + CZString + timeString;
	}

}
