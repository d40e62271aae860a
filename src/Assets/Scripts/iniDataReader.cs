/*
 * Loads a comma-separated trial settings file from iniData under Application.dataPath and keeps
 * its lines. On request it parses one line into trial counts, player and agent herder start poses,
 * and target and obstacle positions. When agents exist it also reads 16 heading-model parameters.
 * ImportIniData must run before GetIniData, which indexes the stored lines. Column order is fixed,
 * and counts read early decide how many later columns are consumed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Globalization;

public class iniDataReader : MonoBehaviour
{
    private string filePath;
    public iniTrialInfo trialInfo;
    public List<iniHerderSettings> herderPlayerSettings;
    public List<iniHerderSettings> herderAgentSettings;
    public List<iniTargetSettings> targetSettings;
    public List<iniObstacleSettings> obstacleSettings;
    public iniModelSettings modelSettings;
    private string[] iniFileLines;
    private bool iniDataImported;

    public int ImportIniData(string iniFileName)
    {
        trialInfo = new iniTrialInfo();
        modelSettings = new iniModelSettings();

        int fileLines = 0;
        filePath = "iniData/" + iniFileName;
        try
        {
            string[] paths = new string[2];
            paths[0] = Application.dataPath; paths[1] = filePath;

            string fullIniTxtContents;

            using (StreamReader reader = new StreamReader(string.Join("/", paths)))
            {
                fullIniTxtContents = reader.ReadToEnd();
            }

            iniFileLines = fullIniTxtContents.Split('\n');
            iniDataImported = true;

            fileLines = iniFileLines.Length - 1;
            if (iniFileLines[fileLines].Length < 2)
            {
                fileLines--;
            }
        }
        catch
        {
            Debug.Log("!! ini file could not be read/found !!");
            // A failed read leaves iniFileLines as it was.
            iniDataImported = false;
        }
        return fileLines;
    }

    /// <summary>
    /// Parses with a running column index: 7 trial fields, 3 per player, 3 per agent, 2 per target,
    /// 2 per obstacle, then 16 model values. For example, 1 player, 2 agents, 3 targets and no
    /// obstacles need 7+3+6+6+16 = 38 columns, and fewer throw IndexOutOfRangeException.
    /// </summary>
    public void GetIniData(int lineNum)
    {
        string[] lineData = iniFileLines[lineNum].Split(',');
        int varCount = 0;
        trialInfo = new iniTrialInfo();
        trialInfo.trialID = lineData[varCount]; varCount++;
        trialInfo.cond_info = lineData[varCount]; varCount++;
        // Counts use int.Parse under the current culture, while positions and model values use the
        // invariant culture.
        trialInfo.trial_length = int.Parse(lineData[varCount]); varCount++;
        trialInfo.num_players = int.Parse(lineData[varCount]); varCount++;
        trialInfo.num_herderagents = int.Parse(lineData[varCount]); varCount++;
        trialInfo.num_targets = int.Parse(lineData[varCount]); varCount++;
        trialInfo.num_obstacles = int.Parse(lineData[varCount]); varCount++;

        herderPlayerSettings = new List<iniHerderSettings>(trialInfo.num_players);
        for (int i = 0; i < trialInfo.num_players; i++)
        {
            iniHerderSettings r = new iniHerderSettings();
            r.xpos = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            r.zpos = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            r.heading_angle = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            herderPlayerSettings.Add(r);
        }

        herderAgentSettings = new List<iniHerderSettings>(trialInfo.num_herderagents);
        for (int i = 0; i < trialInfo.num_herderagents; i++)
        {
            iniHerderSettings r = new iniHerderSettings();
            r.xpos = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            r.zpos = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            r.heading_angle = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            herderAgentSettings.Add(r);
        }

        targetSettings = new List<iniTargetSettings>(trialInfo.num_targets);
        for (int i = 0; i < trialInfo.num_targets; i++)
        {
            iniTargetSettings t = new iniTargetSettings();
            t.xpos = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            t.zpos = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            targetSettings.Add(t);
        }

        obstacleSettings = new List<iniObstacleSettings>(trialInfo.num_obstacles);
        for (int i = 0; i < trialInfo.num_obstacles; i++)
        {
            iniObstacleSettings o = new iniObstacleSettings();
            o.xpos = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            o.zpos = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            obstacleSettings.Add(o);
        }

        // Model parameters are read only when agents exist; otherwise modelSettings keeps what
        // ImportIniData or an earlier line set.
        if (trialInfo.num_herderagents > 0)
        {
            modelSettings = new iniModelSettings();
            modelSettings.offSet = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            modelSettings.stopping_distance = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            modelSettings.b = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            modelSettings.k_g = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            modelSettings.c1_g = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            modelSettings.c2_g = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            modelSettings.k_t = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            modelSettings.c3_t = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            modelSettings.c4_t = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            modelSettings.c5_t = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            modelSettings.k_c = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            modelSettings.c6_c = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            modelSettings.c7_c = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            modelSettings.k_o = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            modelSettings.c8_o = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
            modelSettings.c9_o = float.Parse(lineData[varCount], CultureInfo.InvariantCulture); varCount++;
        }
    }
}

/// <summary>
/// Defaults hold until GetIniData replaces this instance.
/// </summary>
public class iniTrialInfo
{
    public string trialID = "1";
    public string cond_info = "999";
    public int trial_length = 60;
    public int num_players = 1;
    public int num_herderagents = 0;
    public int num_targets = 1;
    public int num_obstacles = 0;
}

/// <summary>
/// Start pose of one herder (x and z position plus heading angle), used for both players and
/// agents.
/// </summary>
public class iniHerderSettings
{
    public float xpos;
    public float zpos;
    public float heading_angle;
}

public class iniTargetSettings
{
    public float xpos;
    public float zpos;
}

public class iniObstacleSettings
{
    public float xpos;
    public float zpos;
}

/// <summary>
/// Defaults for the heading model in Herder_DMPController, declared in the order GetIniData reads
/// them. k_g, c1_g and c2_g shape the goal term, and k_t, c3_t and c4_t the current-target term.
/// k_c, c6_c and c7_c shape containment, and k_o, c8_o and c9_o obstacles, other targets and
/// herders.
/// </summary>
public class iniModelSettings
{
    public float offSet = 8.5f;
    public float stopping_distance = 20f;
    public float b = 3.5f;
    public float k_g = 43.4f;
    public float c1_g = 0.1f;
    public float c2_g = 0.4f;
    public float k_t = 176.4f;
    public float c3_t = 1.25f;
    public float c4_t = 0.05f;
    public float c5_t = 0.6f;
    public float k_c = 176.4f;
    public float c6_c = 0.64f;
    public float c7_c = 0.15f;
    public float k_o = 176.4f;
    public float c8_o = 0.64f;
    public float c9_o = 0.15f;
}
