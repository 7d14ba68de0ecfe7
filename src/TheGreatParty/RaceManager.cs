/*
 * Runs a race on each client. Every client spawns its own player at the single spawn point. Each
 * frame, every client scans all players' custom properties for a "Finish" flag set to true. The
 * first player found with the flag is declared the winner: the win sound plays, PrintWin shows the
 * name, and the Room scene loads after five seconds. RacePlayerScript sets the flag when a player
 * passes endPosition.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine.SceneManagement;

namespace TheGreatParty
{
    public class RaceManager : MonoBehaviourPunCallbacks
    {
        /// <summary>
        /// Set in Awake and read by RacePlayerScript to register the local player and find the
        /// finish line.
        /// </summary>
        public static RaceManager Instance;
        [HideInInspector]
        public GameObject LocalPlayer;
        public GameObject playerPrefabs;
        public Transform spawnPoint;
        public Text winnerText;
        public GameObject winCanvas;
        bool endGame = false;
        /// <summary>
        /// Switched off by the first winner found, so the scan and the win effects run only once
        /// per client.
        /// </summary>
        bool searchWinner = true;
        public Transform endPosition;
        public AudioClip win;
        private string winnerName;
        private AudioSource winAudioSource;

        public override void OnLeftRoom()
        {
            SceneManager.LoadScene("Launcher");
        }

        public void LeaveRoom()
        {
            PhotonNetwork.LeaveRoom();
        }

        public void LoadGame(string _gameScene)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                Debug.LogError("PhotonNetwork : Trying to Load a level but we are not the master Client");
                return;
            }
            Debug.LogFormat("PhotonNetwork : Loading Game : {0}", _gameScene);
            PhotonNetwork.LoadLevel(_gameScene);
        }

        /// <summary>
        /// The x position that a player must reach for the race to end.
        /// </summary>
        public float getEndPositionX()
        {
            return endPosition.transform.position.x;
        }

        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            PhotonNetwork.Instantiate(playerPrefabs.name, spawnPoint.position, Quaternion.identity, 0);
            // The scene must contain an object tagged winAudioSource that has an AudioSource.
            GameObject audioObject = GameObject.FindWithTag("winAudioSource");
            winAudioSource = audioObject.GetComponent<AudioSource>();
        }

        void Update()
        {
            if (endGame == false)
            {
                CheckEnd();
            }

        }

        IEnumerator ReturnToRoom()
        {
            //attendre 5 secondes
            yield return new WaitForSeconds(5);
            PhotonNetwork.LoadLevel("Room");

        }

        /// <summary>
        /// Shows winnerName as this client last set it in CheckEnd.
        /// </summary>
        [PunRPC]
        void PrintWin()
        {
            winnerText.text = winnerName;
            winCanvas.SetActive(true);
        }

        /// <summary>
        /// Players are checked in PlayerList order, so if two have finished, the earlier one in the
        /// list wins. RoomManager resets "Finish" to false whenever the Room scene starts.
        /// </summary>
        void CheckEnd()
        {
            if (searchWinner == true)
            {
                foreach (Player p in PhotonNetwork.PlayerList)
                {
                    if (p.CustomProperties.ContainsKey("Finish") == true)
                    {
                        // The stored value must be a bool, or this cast throws.
                        if ((bool)p.CustomProperties["Finish"] == true)
                        {
                            winAudioSource.PlayOneShot(win, 0.7f);
                            winnerName = p.NickName + " WIN THE GAME !! GG";
                            searchWinner = false;
                            GetComponent<PhotonView>().RPC("PrintWin", RpcTarget.AllBuffered);
                            StartCoroutine(ReturnToRoom());
                            break;
                        }
                    }
                }
            }
        }

        public override void OnPlayerEnteredRoom(Player other)
        {
            Debug.LogFormat("OnPlayerEnteredRoom() {0}", other.NickName);
            // appliqué si l'on est le masterclient

            if (PhotonNetwork.IsMasterClient)
            {
                Debug.LogFormat("OnPlayerEnteredRoom IsMasterClient {0}", PhotonNetwork.IsMasterClient);
            }
        }

        public override void OnPlayerLeftRoom(Player other)
        {
            Debug.LogFormat("OnPlayerLeftRoom() {0}", other.NickName);
            // appliqué si l'on est le masterclient

            if (PhotonNetwork.IsMasterClient)
            {
                Debug.LogFormat("OnPlayerLeftRoom IsMasterClient {0}", PhotonNetwork.IsMasterClient);
            }
        }
    }
}
