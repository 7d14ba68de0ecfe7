/*
 * Shows one chat channel's text: ShowChannel looks the name up in chatClient and writes all of
 * that channel's lines into CurrentChannelText, remembering it as selected; an empty name does
 * nothing, and an unknown one is only logged.
 */
namespace Photon.Chat.Demo
{
    using UnityEngine;
    using UnityEngine.UI;


    /// <summary>The chat example's GUI: shows the messages of the selected channel.</summary>
    public class ChatGui : MonoBehaviour
    {
        public ChatClient chatClient;
        public Text CurrentChannelText;
        private string selectedChannelName;


        public void ShowChannel(string channelName)
        {
            if (string.IsNullOrEmpty(channelName))
            {
                return;
            }

            ChatChannel channel;
            if (!this.chatClient.TryGetChannel(channelName, out channel))
            {
                Debug.Log("ShowChannel failed to find channel: " + channelName);
                return;
            }

            this.selectedChannelName = channelName;
            this.CurrentChannelText.text = channel.ToStringMessages();
        }
    }
}
