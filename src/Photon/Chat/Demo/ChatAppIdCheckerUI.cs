using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine.UI;

namespace Photon.Chat.Demo
{
    /// <summary>
    /// Simple check to check if App Id is set if you forget to specify.
    /// </summary>
    /// <seealso cref="UnityEngine.MonoBehaviour" />
    [ExecuteInEditMode]
    public class ChatAppIdCheckerUI : MonoBehaviour {

        /// <summary>
        /// The description
        /// </summary>
        public Text Description;

        /// <summary>
        /// Updates this instance.
        /// </summary>
        public void Update()
        {
            if (string.IsNullOrEmpty(Photon.Pun.PhotonNetwork.PhotonServerSettings.AppSettings.AppIdChat))
            {
                if (Description != null)
                {
                    Description.text = "<Color=Red>WARNING:</Color>\nPlease setup a Chat AppId in the PhotonServerSettings file.";
                }
            }
            else {
                if (Description != null)
                {
                    Description.text = string.Empty ;
                }
            }
        }

    }
}
