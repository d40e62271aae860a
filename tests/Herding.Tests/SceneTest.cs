using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test loads a fresh scene over its own asset folder, which holds the shipped ini file.
public abstract class SceneTest : IDisposable
{
    /// <summary>
    /// Each test gets a fresh folder, so files written by one test never meet another.
    /// </summary>
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "herding-" + Guid.NewGuid().ToString("N"));
    readonly TextWriter console = Console.Out;
    /// <summary>
    /// Console and culture are captured here and restored in Dispose, since tests change both.
    /// </summary>
    readonly CultureInfo culture = CultureInfo.CurrentCulture;
    // A machine whose locale writes decimal commas
    protected static readonly CultureInfo decimalComma = new CultureInfo("de-DE");
    protected readonly StringWriter log = new StringWriter();

    protected SceneTest()
    {
        EngineLoop.Reset();
        // A fixed seed makes random placements repeat between runs.
        UnityEngine.Random.InitState(7);
        string repo = AppContext.BaseDirectory;
        // Walks up from the build output until it reaches the folder that holds
        // src/Assets/iniData.
        while (!Directory.Exists(Path.Combine(repo, "src", "Assets", "iniData")))
            repo = Path.GetDirectoryName(repo);
        Directory.CreateDirectory(Path.Combine(dataPath, "iniData"));
        File.Copy(Path.Combine(repo, "src", "Assets", "iniData", "iniSimExperimentC.csv"), Path.Combine(dataPath, "iniData", "iniSimExperimentC.csv"));
        Application.dataPath = dataPath;
        Console.SetOut(log);
    }

    // Steps until the condition holds; returns the time it held at
    protected static float StepUntil(Func<bool> condition, float maxSeconds = 60f)
    {
        // The check comes before each step, so a condition that already holds returns at once
        // without stepping.
        float end = Time.time + maxSeconds;
        while (!condition())
        {
            Assert.True(Time.time < end, "condition not met in time");
            EngineLoop.Step();
        }
        return Time.time;
    }

    public void Dispose()
    {
        Console.SetOut(console);
        CultureInfo.CurrentCulture = culture;
        EngineLoop.Reset();
        Directory.Delete(dataPath, true);
    }
}
