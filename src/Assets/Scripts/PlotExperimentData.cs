/*
 * Loads recorded trial CSV files and draws each herder's path as a line in the scene.
 * InitializeSessionData lists a session's CSV files into the shared filePaths and fills the trial
 * dropdown. The import methods read one file, or the same trial from every session, into the
 * shared iniFileLines and call PlotData. GetInitialStateOfHerder reads that same array, so an
 * import must run first. Each herder's data is a block of seven comma-separated columns.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;
using System.Globalization;

public class PlotExperimentData : MonoBehaviour
{
    private string filePath;
    private string[] iniFileLines;
    private int numLines;
    /// <summary>
    /// Rows skipped at the start and at the end of each trial file when plotting; the initial
    /// herder state is also read from row startOffSet.
    /// </summary>
    private int startOffSet = 250;
    private int endOffSet = 250;
    private int numberHerders;
    private List<string> filePaths = new List<string>();
    private List<LineRenderer> Line = new List<LineRenderer>();
    
    public GameObject PlotLinesParentObject;
    private Material lineMaterial;

    // Start is called before the first frame update
    void Start()
    {
        lineMaterial = new Material(Shader.Find("Sprites/Default"));
    }

    public void InitializeSessionData(string expFolder, string sessionID)
    {
        string dirPath = Application.dataPath + "/ExperimentData/" + expFolder + "/" + sessionID + "/ExperimentData/";

        int trialID = 1;

        // The current selection is read before the options are cleared so it can be restored
        // afterwards.
        int trialIndexToLoad = SimulationManager.instance.trialDropdown.value;

        // Clear previous trial data
        SimulationManager.instance.trialDropdown.ClearOptions();

        // Populate the dropdown options with trial indices
        SimulationManager.instance.trialDropdown.options.Add(new UnityEngine.UI.Dropdown.OptionData("All Trials"));

        FileInfo[] files = new DirectoryInfo(dirPath).GetFiles("*.csv");
        // Ordinal name order decides which file each trial number maps to; for example 10.csv
        // sorts before 2.csv.
        Array.Sort(files, (a, b) => string.CompareOrdinal(a.Name, b.Name));
        filePaths.Clear();

        foreach (FileInfo file in files)
        {
            filePaths.Add(file.ToString());
            // Option 0 is All Trials, so dropdown option n matches filePaths[n-1].
            SimulationManager.instance.trialDropdown.options.Add(new UnityEngine.UI.Dropdown.OptionData(trialID.ToString()));
            trialID += 1;
        }

        SimulationManager.instance.trialDropdown.RefreshShownValue();

        // trialID ends at the file count plus one, which equals the option count. With 3 files the
        // options are All Trials, 1, 2 and 3, so a previous value of 3 is kept while 4 is not.
        if (trialIndexToLoad < trialID)
        {
            SimulationManager.instance.trialDropdown.value = trialIndexToLoad;
        }
        
    }

    public void ImportTrialDataAllSessions(int trialIndex, int numHerders)
    {
        for (int i = 0; i < Line.Count; i++)
        {
            Destroy(Line[i].gameObject);
        }

        Line.Clear();

        numberHerders = numHerders;

        int numSessions = SimulationManager.instance.sessionIDs.Count;

        for (int i = 0; i < numSessions; i++)
        {
            string expFolder = SimulationManager.instance.experimentFolder;
            string sessionID = SimulationManager.instance.sessionIDs[i];
            // Rebuilds filePaths and the dropdown for this session before picking the same trial
            // index. Lines from every session build up in the scene, since the old lines were
            // destroyed only once, above.
            InitializeSessionData(expFolder, sessionID);
            // trialIndex must be below this session's file count; this lookup sits outside the
            // try.
            filePath = filePaths[trialIndex];

            try
            {
                using (StreamReader iniFileReader = new StreamReader(filePath))
                {
                    string fileText = iniFileReader.ReadToEnd();
                    
                    iniFileLines = fileText.Split('\n');

                    numLines = iniFileLines.Length;

                    // Plot trial data in scene
                    PlotData();

                }

            }
            catch
            {
                // Any exception in reading or parsing, including inside PlotData, is logged here
                // and the loop goes on to the next session.
                Debug.Log("!! Data file could not be read/found !!");
            }
        }
    }

    public void ImportTrialData(int trialIndex, int numHerders)
    {
        for (int i = 0; i < Line.Count; i++)
        {
            Destroy(Line[i].gameObject);
        }

        Line.Clear();

        numberHerders = numHerders;

        // Uses filePaths from the last InitializeSessionData call, so that call must come first.
        filePath = filePaths[trialIndex];

        try
        {
            using (StreamReader iniFileReader = new StreamReader(filePath))
            {
                string fileText = iniFileReader.ReadToEnd();
                
                iniFileLines = fileText.Split('\n');

                numLines = iniFileLines.Length;

                // Plot trial data in scene
                PlotData();
            }
            
        }
        catch
        {
            Debug.Log("!! Data file could not be read/found !!");
        }

    }

    public void PlotData()
    {
        int pos_count = 0;
        Vector3 linePos;

        int dataStart_col = 0; // First column to start reading trial data

        // Each herder gets its own LineRenderer under PlotLinesParentObject; the first is drawn
        // red and the rest blue.
        for (int i = 0; i < numberHerders; i++)
        {         
            // Instantiate a new LineRenderer to plot herder trajectory
            GameObject go = new GameObject();
            LineRenderer _line = go.AddComponent<LineRenderer>();
            go.transform.SetParent(PlotLinesParentObject.transform);
            _line.material = lineMaterial;

            if (i == 0) // Set colors
            {
                _line.startColor = Color.red;
                _line.endColor = Color.red;
            }
            else
            {
                _line.startColor = Color.blue;
                _line.endColor = Color.blue;
            }

            _line.startWidth = 0.05f;
            _line.endWidth = 0.05f;

            // Add game object to list for deletion later
            Line.Add(_line);

            // Rows startOffSet up to numLines - endOffSet - 1 are plotted: a 1000-line file plots
            // rows 250 to 749, and a file of 500 lines or fewer draws no points.
            for(int t = startOffSet; t < numLines - endOffSet; t++)
            {
                string[] readLine = iniFileLines[t].Split(',');

                if (t == startOffSet) // If first iteration - create trajectory start point
                {
                    // The first row is set as two equal points so the line starts with a valid
                    // pair; with 500 rows the line ends with 501 points.
                    _line.positionCount = 2;
                    linePos = new Vector3(float.Parse(readLine[dataStart_col], CultureInfo.InvariantCulture), 0.05f, float.Parse(readLine[2 + dataStart_col], CultureInfo.InvariantCulture));
                    
                    _line.SetPosition(0, linePos);
                    _line.SetPosition(1, linePos);

                    pos_count = 2;
                }
                else
                {
                    _line.positionCount += 1;
                    linePos = new Vector3(float.Parse(readLine[dataStart_col], CultureInfo.InvariantCulture), 0.05f, float.Parse(readLine[2 + dataStart_col], CultureInfo.InvariantCulture));
                    _line.SetPosition(pos_count, linePos);
    
                    pos_count += 1;
                }

            }

            // Each herder's block is seven columns wide, with x in its first column and z in its
            // third, so herder 1 reads columns 7 and 9. The height is fixed at 0.05.
            dataStart_col += 7;
        }
    }

    // Function returns initial positions and orientation of all herders
    // Used for instantiating hearders in the correct locations in historical trials
    public InitialHerderInfo[] GetInitialStateOfHerder()
    {
        // numberHerders and iniFileLines come from the last import call.
        InitialHerderInfo[] initialHerderStates = new InitialHerderInfo[numberHerders];

        int dataStart_col = 0;

        string[] HerderPos_readLine = iniFileLines[startOffSet].Split(',');
        // Row startOffSet + 5 supplies a second position and the rotation, read from block columns
        // 3 to 6 in Unity's x, y, z, w order.
        string[] HerderRot_readLine = iniFileLines[startOffSet+5].Split(',');
   
        for (int i = 0; i < numberHerders; i++)
        {
            // Herder Position
            Vector3 initPosition = new Vector3(float.Parse(HerderPos_readLine[dataStart_col], CultureInfo.InvariantCulture), 0.05f, float.Parse(HerderPos_readLine[2 + dataStart_col], CultureInfo.InvariantCulture));

            // Herder Raw Position
            Vector3 initRawPosition = new Vector3(float.Parse(HerderRot_readLine[dataStart_col], CultureInfo.InvariantCulture), 0.05f, float.Parse(HerderRot_readLine[2 + dataStart_col], CultureInfo.InvariantCulture));

            // Herder Rotation
            Quaternion initRotation = new Quaternion(float.Parse(HerderRot_readLine[3 + dataStart_col], CultureInfo.InvariantCulture), float.Parse(HerderRot_readLine[4 + dataStart_col], CultureInfo.InvariantCulture), float.Parse(HerderRot_readLine[5 + dataStart_col], CultureInfo.InvariantCulture), float.Parse(HerderRot_readLine[6 + dataStart_col], CultureInfo.InvariantCulture));
            Vector3 direction = initRawPosition - initPosition;
            // Heading in radians, signed about the up axis, from the displacement between the two
            // rows to this object's forward direction.
            float angle = Mathf.Deg2Rad * Vector3.SignedAngle(direction, transform.forward, Vector3.up);

            // Create herder info
            initialHerderStates[i] = new InitialHerderInfo(initPosition, initRotation, angle);

            dataStart_col += 7;
        }

        return initialHerderStates;
    
    }

    /// <summary>
    /// Plain record of one herder's starting position, rotation and heading angle.
    /// </summary>
    [SerializeField]
    public class InitialHerderInfo
    {
        public Vector3 initialPosition;
        public Quaternion initialRotation;
        public float initialHeadingAngle;

        public InitialHerderInfo(Vector3 initialPosition, Quaternion initialRotation, float initialHeadingAngle)
        {
            this.initialPosition = initialPosition;
            this.initialRotation = initialRotation;   
            this.initialHeadingAngle = initialHeadingAngle;   
        }

    }
}
