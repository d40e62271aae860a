using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SimulationManager : MonoBehaviour
{
    public static SimulationManager instance;
    public Dropdown trialDropdown;
    public List<string> sessionIDs = new List<string>();
    public string experimentFolder;
    public PlotExperimentData plotExperimentData;
    public int numberHerders = 2;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        // List the trials of the first session in the dropdown
        plotExperimentData.InitializeSessionData(experimentFolder, sessionIDs[0]);
    }

    // Called when the trial dropdown's value changes; option 0 is "All Trials"
    public void OnTrialSelected(int option)
    {
        if (option > 0)
        {
            plotExperimentData.ImportTrialDataAllSessions(option - 1, numberHerders);
        }
    }
}
