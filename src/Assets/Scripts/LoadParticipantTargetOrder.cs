/*
 * Reads one trial's row from a per-session target-policy CSV under ExperimentData/TSPolicies and
 * returns that row's target order as an int array. TargetOrderInfo only sizes and holds the array;
 * its trial id is parsed but not returned.
 */
using System;
using System.IO;
using System.Globalization;
using UnityEngine;
using Photon.Pun;

public class LoadParticipantTargetOrder : MonoBehaviour
{
    public int[] GetParticipantTargetOrderData(string expFolder, string sessionID, int trialID)
    {
        string iniTxtContents;

        using (StreamReader reader = new StreamReader(Application.dataPath + "/ExperimentData/TSPolicies/" + expFolder + "/" + expFolder + "_ActualTargetPolicy_" + sessionID + ".csv"))
        {
            iniTxtContents = reader.ReadToEnd();
        }

        string[] file_lines = iniTxtContents.Split('\n');

        // trialID indexes the lines split on '\n' starting from zero, so a header row would be
        // index 0.
        string[] TargetOrderData = file_lines[trialID].Split(',');

        // ExperimentB rows hold 1 herder × 3 targets in columns 1–3, parsed as invariant-culture
        // floats and truncated, so "2.0" becomes 2.
        if (expFolder == "ExperimentB")
        {
            TargetOrderInfo trialTargetOrder = new TargetOrderInfo((int)float.Parse(TargetOrderData[0], CultureInfo.InvariantCulture), 1, 3);

            trialTargetOrder.targetOrder[0] = (int)float.Parse(TargetOrderData[1], CultureInfo.InvariantCulture);
            trialTargetOrder.targetOrder[1] = (int)float.Parse(TargetOrderData[2], CultureInfo.InvariantCulture);
            trialTargetOrder.targetOrder[2] = (int)float.Parse(TargetOrderData[3], CultureInfo.InvariantCulture);
            return trialTargetOrder.targetOrder;
        }
        else
        {
            // Other experiments hold 2 × 5 = 10 entries in columns 2–11, read with int.Parse under
            // the current culture, so decimal text there throws; column 1 is skipped.
            TargetOrderInfo trialTargetOrder = new TargetOrderInfo((int)float.Parse(TargetOrderData[0], CultureInfo.InvariantCulture), 2, 5);

            trialTargetOrder.targetOrder[0] = int.Parse(TargetOrderData[2]);
            trialTargetOrder.targetOrder[1] = int.Parse(TargetOrderData[3]);
            trialTargetOrder.targetOrder[2] = int.Parse(TargetOrderData[4]);
            trialTargetOrder.targetOrder[3] = int.Parse(TargetOrderData[5]);
            trialTargetOrder.targetOrder[4] = int.Parse(TargetOrderData[6]);
            trialTargetOrder.targetOrder[5] = int.Parse(TargetOrderData[7]);
            trialTargetOrder.targetOrder[6] = int.Parse(TargetOrderData[8]);
            trialTargetOrder.targetOrder[7] = int.Parse(TargetOrderData[9]);
            trialTargetOrder.targetOrder[8] = int.Parse(TargetOrderData[10]);
            trialTargetOrder.targetOrder[9] = int.Parse(TargetOrderData[11]);
            return trialTargetOrder.targetOrder;
        }
    }
}

public class TargetOrderInfo
{
    public int trialID;
    public int num_herders;
    public int num_targets;
    public int[] targetOrder;

    /// <summary>
    /// One slot per herder-target pair, so 2 herders and 5 targets give 10.
    /// </summary>
    public TargetOrderInfo(int trialID, int num_herders, int num_targets)
    {
        this.trialID = trialID;
        this.num_herders = num_herders;
        this.num_targets = num_targets;
        this.targetOrder = new int[num_herders * num_targets];

    }
}
