/*
 * Runs a room chat over Photon: a submitted message goes by RPC to every client, the sender
 * included, and each client appends the sender's nickname and text to its own history text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Photon.Pun;
using Photon.Realtime;


public class ChatController : MonoBehaviourPunCallbacks
{
    private PhotonView phView;
    // Start is called before the first frame update
    void Start()
    {
        phView = this.GetComponent<PhotonView>();
    }

    public void OnChatSubmit(TextMeshProUGUI messageIn)
    {
        phView.RPC("SendChat", RpcTarget.All, PhotonNetwork.LocalPlayer, messageIn.text);
    
        // reset chat input to empty string
        chatInput.text = "";
    }

    [PunRPC]
    private void SendChat(Player sender, string message)
    {
        chatHistoryText.text = chatHistoryText.text + "\n" + sender.NickName + ": " + message;
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        // Called locally, not by RPC, since each remaining client gets its own left-room callback
        // and adds the notice itself.
        SendChat(otherPlayer, "DISCONNECTED");
    }

    public Text chatHistoryText;
    public TMP_InputField chatInput;
    public Button chatSubmitButton;

}
