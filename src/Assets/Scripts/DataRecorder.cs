/*
 * Appends comma-separated rows to a file: InitializeDataRecording opens it and writes a header,
 * SaveData adds rows, and StopDataRecording or destruction closes it. The recordData flag gates
 * each call, so rows sent before opening or after closing are dropped.
 */
using UnityEngine;
using System.IO;

public class DataRecorder : MonoBehaviour
{
    private string filePath;
    private StreamWriter fs;
    private bool recordData = false;

    public void InitializeDataRecording(string fileName, string path, string header = "Trial,Time,X,Z,TargetCalled,correctTarget,pauseState,keyPressed")
    {
        if (recordData == false)
        {
            fileName += ".csv";

            // Plain concatenation, so path needs its own trailing separator, e.g. "logs/" +
            // "run1.csv".
            filePath = path + fileName;

            // Append mode, so reusing a name adds another header below earlier rows.
            fs = new StreamWriter(filePath, true);

            fs.WriteLine(header);

            recordData = true;
        }
    }

    public void StopDataRecording()
    {
        if (recordData)
        {
            fs.Close();
            recordData = false;
        }

    }

    public void SaveData(string dataString)
    {
        if (recordData)
        {
            fs.WriteLine(dataString);

            // Flushing per row keeps written rows on disk even if the writer is never closed.
            fs.Flush();
        }
    }

    private void OnDestroy()
    {
        if (recordData)
        {
            fs.Close();
            recordData = false;
        }
    }


    private int BoolToInt(bool state)
    {
        if (state)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }
}
