using System;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using UnityEngine.SceneManagement;

namespace TheGreatParty
{
    public class RoomManager : MonoBehaviourPunCallbacks // Monobehaviour est une classe unity pour appeler le script directement sur un gameObject de la scene, PunCallbacks est une classe permettant de connecter et d'inter-agir avec les autres joueurs automatiquement, et utilise ses fonctions (à appeller seulement si l'on veut overridder les fonctions contenues dans le PunCallBacks)
    {
        public GameObject playerPrefabs;
        public Transform[] spawnPoints;
        public GameObject playShooter;
        public GameObject playTimer;
        public GameObject playColors;
        public GameObject playRace;
        public AudioClip click;
        public AudioSource clickAudioSource;

        #region MonoBehaviourPunCallbacks Callbacks

        // Maintient le joueur hors de la room
        public override void OnLeftRoom()
        {
            // The Launcher's isConnecting is false here, so reaching the master server again does
            // not join a room on its own.
            SceneManager.LoadScene("Launcher");
        }

        public void LeaveRoom()
        {
            PhotonNetwork.LeaveRoom();
        }

        // permet de changer de mode via les boutons
        public void LoadGame(string _gameScene)
        {
            // Vérification du masterclient
            if (!PhotonNetwork.IsMasterClient)
            {
                Debug.LogError("PhotonNetwork : Trying to Load a level but we are not the master Client");
                return;
            }
            Debug.LogFormat("PhotonNetwork : Loading Game : {0}", _gameScene);
            PhotonNetwork.LoadLevel(_gameScene);
        }

        public void PlayClickSound()
        {
            clickAudioSource.PlayOneShot(click, 0.7f);
        }

        #endregion

        void Start()
        {
            // Random.Range(int, int) leaves out its upper bound, so the index is always valid as
            // long as spawnPoints has at least one entry.
            int random = UnityEngine.Random.Range(0, spawnPoints.Length);
            Transform spawnPoint = spawnPoints[random];
            PhotonNetwork.Instantiate(playerPrefabs.name, spawnPoint.position, Quaternion.identity, 0);
            // Back from a race, this player's finish flag is cleared so that the next race starts open
            PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { { "Finish", false } });
        }

        // Active les boutons pour le masterclient s'il y a au moins deux joueurs, et les désactive sinon
        void Update()
        {
            // This is checked every frame, so the buttons follow changes of master and players
            // joining or leaving.
            if (PhotonNetwork.IsMasterClient && PhotonNetwork.CurrentRoom.PlayerCount >= 2)
            {
                playShooter.SetActive(true);
                playTimer.SetActive(true);
                playColors.SetActive(true);
                playRace.SetActive(true);
            }
            else
            {
                playShooter.SetActive(false);
                playTimer.SetActive(false);
                playColors.SetActive(false);
                playRace.SetActive(false);
            }
        }

        //Photon functions

        public override void OnPlayerEnteredRoom(Player other)
        {
            Debug.LogFormat("OnPlayerEnteredRoom() {0}", other.NickName);
            if (PhotonNetwork.IsMasterClient)
            {
                Debug.LogFormat("OnPlayerEnteredRoom IsMasterClient {0}", PhotonNetwork.IsMasterClient);
            }
        }

        public override void OnPlayerLeftRoom(Player other)
        {
            Debug.LogFormat("OnPlayerLeftRoom() {0}", other.NickName);
            if (PhotonNetwork.IsMasterClient)
            {
                Debug.LogFormat("OnPlayerLeftRoom IsMasterClient {0}", PhotonNetwork.IsMasterClient);
            }
        }

    } 
}
