/*
 * Labels a chat channel entry with its name and, when it is clicked, asks the scene's ChatGui to
 * show that channel.
 */
namespace Photon.Chat.Demo
{
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;


    /// <summary>A basic channel selector for the chat example.</summary>
    public class ChannelSelector : MonoBehaviour, IPointerClickHandler
    {
        public string Channel;


        public void SetChannel(string channel)
        {
            Channel = channel;

            Text txt = this.GetComponentInChildren<Text>();
            txt.text = Channel;
        }


        public void OnPointerClick(PointerEventData eventData)
        {
            // The scene is searched on every click; with no ChatGui present this returns null and
            // the next line throws.
            ChatGui chatNewComponent = FindObjectOfType<ChatGui>();
            chatNewComponent.ShowChannel(Channel);
        }
    }
}
