using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

namespace TheGreatParty
{
    /// <summary>
    /// Connects to Photon, then joins a random room or creates one, and sends the first player into
    /// the Room scene.
    /// </summary>
    public class Launcher : MonoBehaviourPunCallbacks
    {
        #region Private Serializable Fields
        [Tooltip("The maximum number of players per room. When a room is full, it can't be joined by new players, and so new room will be created")]
        [SerializeField]
        private byte maxPlayersPerRoom = 5;

        [Tooltip("The Ui Panel to let the user enter name, connect and play")]
        [SerializeField]
        private GameObject controlPanel;
        [Tooltip("The UI Label to inform the user that the connection is in progress")]
        [SerializeField]
        private GameObject progressLabel;
        #endregion


        #region Private Fields
        /// <summary>
        /// Set only when Connect starts a connection, so OnConnectedToMaster joins a room only
        /// after a click.
        /// </summary>
        bool isConnecting;
        string gameVersion = "1";
        public AudioClip click;
        public AudioSource clickAudioSource;
        #endregion


        #region MonoBehaviour CallBacks
        void Awake()
        {
            // #Critical
            // this makes sure we can use PhotonNetwork.LoadLevel() on the master client and all clients in the same room sync their level automatically
            PhotonNetwork.AutomaticallySyncScene = true;
        }

        void Start()
        {
            progressLabel.SetActive(false);
            controlPanel.SetActive(true);
        }
        #endregion


        #region Public Methods

        // Fonction appelée à l'appuie sur le bouton New Game pour lancer la connection
        public void Connect()
        {
            progressLabel.SetActive(true);
            controlPanel.SetActive(false);
            //on s'assure que l'on est connecté à Photon
            if (PhotonNetwork.IsConnected)
            {
                //notre loader essaye de rejoindre une room existante s'il y a en a une disponible
                PhotonNetwork.JoinRandomRoom();
            }
            else
            {
                // sinon on se connecte au paramètres prédéfinis par Photon
                isConnecting = PhotonNetwork.ConnectUsingSettings();
                // on se synchronise sur la version du jeu afin de grouper tous les joueurs dans une même room (même si cette version du jeu aura toujours la même valeur ("1" dans notre cas, utile seulement s'il y avait eu plusieurs versions du jeu pour les mises à jour par exemple)) 
                PhotonNetwork.GameVersion = gameVersion;
            }
        }

        public void PlayClickSound()
        {
            clickAudioSource.PlayOneShot(click, 0.7f);
        }

        #endregion


        #region MonoBehaviourPunCallbacks Callbacks

        public override void OnConnectedToMaster()
        {
            Debug.Log("PUN Basics Tutorial/Launcher: OnConnectedToMaster() was called by PUN");

            if (isConnecting)
            {
                PhotonNetwork.JoinRandomRoom();
                // Cleared so a later OnConnectedToMaster, such as after leaving a room, does not
                // join a room again.
                isConnecting = false;
            }
        }

        public override void OnDisconnected(DisconnectCause cause)
        {
            Debug.LogWarningFormat("PUN Basics Tutorial/Launcher: OnDisconnected() was called by PUN with reason {0}", cause);
            // Puts the name and play controls back so the player can try again.
            progressLabel.SetActive(false);
            controlPanel.SetActive(true);
            isConnecting = false;
        }

        public override void OnJoinRandomFailed(short returnCode, string message)
        {
            Debug.Log("PUN Basics Tutorial/Launcher:OnJoinRandomFailed() was called by PUN. No random room available, so we create one.\nCalling: PhotonNetwork.CreateRoom");
            // A null name lets the server choose one, and the room is capped at maxPlayersPerRoom.
            PhotonNetwork.CreateRoom(null, new RoomOptions { MaxPlayers = maxPlayersPerRoom });
        }

        public override void OnJoinedRoom()
        {
            Debug.Log("PUN Basics Tutorial/Launcher: OnJoinedRoom() called by PUN. Now this client is in a room.");
            // Only the first player loads Room. Those who join later get the scene through
            // AutomaticallySyncScene.
            if (PhotonNetwork.CurrentRoom.PlayerCount == 1)
            {
                Debug.Log("We load the Room");
                PhotonNetwork.LoadLevel("Room");
            }
        }
        #endregion
    }
}
