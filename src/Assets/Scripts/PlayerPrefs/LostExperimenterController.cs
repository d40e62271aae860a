using UnityEngine;
using Photon.Pun;

public class LostExperimenterController : MonoBehaviourPunCallbacks
{
    public GameObject lostExperimenterPanel;

    public override void OnMasterClientSwitched(Photon.Realtime.Player newMasterClient)
    {
        // Display the lost experimenter panel
        lostExperimenterPanel.SetActive(true);
    }

    public void OnExitButtonClicked()
    {
        // Switch all players to the thank-you scene
        photonView.RPC("ExitToThankYouScene", RpcTarget.All);
    }
    [PunRPC]
    private void ExitToThankYouScene()
    {
        // Transition to a different scene using NetworkManager
        NetworkManager.instance.ChangeScene("ThankYou_Scene");
    }
}
