using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;
using Photon.Realtime;
using Xunit;

public class NetworkTests : SceneTest
{
    readonly Scenes.NetworkScene scene;

    public NetworkTests()
    {
        // xUnit constructs the class once per test, so each test gets a fresh network scene.
        scene = Scenes.BuildNetwork();
    }

    [Fact]
    public void PlayerMovesWithTheKeysAndTurnsWithTheMouseOnceActive()
    {
        EngineLoop.Step();
        Input.SetKey(KeyCode.W, true);
        EngineLoop.Run(1f);
        // Before the experiment starts the keys do nothing, and the player stays at its spawn
        // point.
        Assert.Equal(new Vector3(0f, 0f, -30f), scene.player.transform.position);

        Scenes.StartExperiment(scene);
        Input.SetAxis("Mouse X", 90f);
        EngineLoop.Step();
        // Only one step sees the mouse movement, and that step turns the player by 90°.
        Input.SetAxis("Mouse X", 0f);
        Input.SetKey(KeyCode.D, true);
        EngineLoop.Run(1f);

        Vector3 position = scene.player.transform.position;
        Assert.Equal(90f, scene.player.transform.eulerAngles.y, 3);
        Assert.Equal((5.1f, -35f), (position.x, position.z), new Near());
    }

    [Fact]
    public void ChatSendsTheLineToEveryoneAndClearsTheInput()
    {
        EngineLoop.Step();
        scene.chat.chatInput.text = "Hello";
        scene.chatMessage.text = "Hello";

        scene.chat.OnChatSubmit(scene.chatMessage);

        // Each line is prefixed with a newline and this player's name, Participant.
        Assert.Equal("\nParticipant: Hello", scene.chat.chatHistoryText.text);
        Assert.Equal("", scene.chat.chatInput.text);
    }

    [Fact]
    public void ChatSaysWhoDisconnected()
    {
        Player observer = PhotonNetwork.AddPlayer("Observer");
        EngineLoop.Step();

        PhotonNetwork.RemovePlayer(observer);

        // A leaving player is announced in the chat by its nickname.
        Assert.Equal("\nObserver: DISCONNECTED", scene.chat.chatHistoryText.text);
    }

    [Fact]
    public void LostExperimenterPanelShowsWhenTheMasterLeavesAndExitEndsTheExperiment()
    {
        EngineLoop.Step();

        PhotonNetwork.RemovePlayer(scene.experimenter);
        Assert.True(scene.lostExperimenter.lostExperimenterPanel.activeSelf);
        // With the experimenter gone, this player becomes master.
        Assert.True(PhotonNetwork.IsMasterClient);

        scene.lostExperimenter.OnExitButtonClicked();
        Assert.Equal("ThankYou_Scene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void LostExperimenterPanelStaysHiddenWhenAnotherPlayerLeaves()
    {
        Player observer = PhotonNetwork.AddPlayer("Observer");
        EngineLoop.Step();

        PhotonNetwork.RemovePlayer(observer);

        Assert.False(scene.lostExperimenter.lostExperimenterPanel.activeSelf);
        // The experimenter stays master, so this player does not take over.
        Assert.False(PhotonNetwork.IsMasterClient);
    }

    class Near : System.Collections.Generic.IEqualityComparer<(float, float)>
    {
        /// <summary>
        /// Both parts must be within 0.01. The hash is constant so that close pairs always reach
        /// Equals.
        /// </summary>
        public bool Equals((float, float) a, (float, float) b) => Mathf.Abs(a.Item1 - b.Item1) < 0.01f && Mathf.Abs(a.Item2 - b.Item2) < 0.01f;
        public int GetHashCode((float, float) value) => 0;
    }
}
