/*
 * Fills the name field with the saved name from PlayerPrefs and copies that name to the Photon
 * nickname. Edits made through SetPlayerName update both the nickname and the saved preference.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

namespace TheGreatParty
{
    /// <summary>
    /// Guarantees that the InputField looked up in Start exists.
    /// </summary>
    [RequireComponent(typeof(InputField))]
    public class PlayerNameInputField : MonoBehaviour
    {
        #region Private Constants
        // Enregistre les préférences du joueur.
        const string playerNamePrefKey = "PlayerName";
        #endregion

        #region MonoBehaviour CallBacks
        void Start()
        {
            string defaultName = string.Empty;
            InputField _inputField = GetComponent<InputField>();

            if (_inputField != null)
            {
                if (PlayerPrefs.HasKey(playerNamePrefKey))
                {
                    defaultName = PlayerPrefs.GetString(playerNamePrefKey);
                    _inputField.text = defaultName;
                }
            }

            // If no name was saved, the nickname is set to the empty string.
            PhotonNetwork.NickName = defaultName;
        }
        #endregion

        #region Public Methods

        // récupère le nom dans un champs de texte
        public void SetPlayerName(string value)
        {
            // An empty or null value is rejected. The previous nickname and saved name are kept.
            if (string.IsNullOrEmpty(value))
            {
                Debug.LogError("Player Name is null or empty");
                return;
            }
            PhotonNetwork.NickName = value;

            PlayerPrefs.SetString(playerNamePrefKey, value);
        }
        #endregion
    }
}
