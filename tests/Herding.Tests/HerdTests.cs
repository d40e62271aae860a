using System.Linq;
using UnityEngine;
using Xunit;

public class HerdTests : SceneTest
{
    [Fact]
    public void HerdIsPlacedApartShownMovedAndCheckedAsCollected()
    {
        Herd_Functions herd = Scenes.BuildHerd(4);
        GameObject pen = Scenes.Make("Pen", null, 10f, 10f);
        pen.transform.localScale = new Vector3(6f, 1f, 6f);
        EngineLoop.Step();
        Rigidbody[] animals = herd.herd.GetComponentsInChildren<Rigidbody>();

        // Placing the animals leaves them hidden: none are active, the centre of mass is zero and
        // nothing is collected.
        herd.SetRandomAnimalPositions(new Vector3(-20f, 0f, -20f), new Vector3(20f, 0f, 20f), 3f);
        Assert.Equal(0, herd.NumberOfActiveAnimals());
        Assert.Equal(Vector3.zero, herd.GetHerdCOM());
        Assert.False(herd.HerdCollected_InCom(5f));
        Assert.All(animals, a => Assert.InRange(a.position.x, -20f, 20f));
        // Every pair ends up at least the minimum gap of 3 apart.
        Assert.True(animals.All(a => animals.All(b => a == b || Vector3.Distance(a.position, b.position) >= 3f)));

        herd.DisplayAllAnimals(true);
        Vector3 sum = animals.Aggregate(Vector3.zero, (s, a) => s + a.position);
        Assert.Equal(4, herd.NumberOfActiveAnimals());
        // Compared as text with two decimals, which absorbs rounding in the summed positions.
        Assert.Equal((sum / 4f).ToString(), herd.GetHerdCOM().ToString());

        for (int i = 0; i < 4; i++)
            herd.MoveAnimalToLocation(i, new Vector3(9f + i % 2, 5f, 9f + i / 2));
        // (9, 9), (10, 9), (9, 10) and (10, 10) average to (9.5, 9.5). The y comes back 0 although
        // they were placed at 5.
        Assert.Equal(new Vector3(9.5f, 0f, 9.5f), herd.GetHerdCOM());
        Assert.True(herd.HerdCollected_InCom(5f));
        Assert.True(herd.HerdCollected_InTarget(pen));

        herd.MoveAnimalToRandomLocation(0, new Vector3(30f, 0f, 30f), 10f, 15f);
        Assert.False(herd.HerdCollected_InTarget(pen));
        herd.DisplayAnimal(0, false);
        Assert.Equal(3, herd.NumberOfActiveAnimals());
        // A hidden animal is parked at y = 100 and drops out of the counts, so the rest count as
        // collected again.
        Assert.Equal(100f, animals[0].position.y);
        Assert.True(herd.HerdCollected_InTarget(pen));
        Assert.True(herd.HerdCollected_InCom(5f));
    }

    [Fact]
    public void SandboxLogsTheSpheresAnglesAroundTheOrigin()
    {
        Scenes.BuildSandbox(new Vector3(3f, 0f, 4f), new Vector3(-4f, 0f, 3f));

        EngineLoop.Step();

        // gDir is B - A = (-7, 0, -1). Diff is 90 because the two positions are perpendicular
        // (3·-4 + 4·3 = 0).
        Assert.Equal(new[] { "A: 143.1301", "B: -126.8699", "Diff: 90", "gDir: (-7.00, 0.00, -1.00)    gAngle: 1.7126935" }, log.ToString().Split('\n', System.StringSplitOptions.RemoveEmptyEntries));
    }
}
