/*
 * Runs one round of the colours game on each client. Every client spawns its own networked player
 * at a random spawn point. Only the master client draws the random times and runs the countdown.
 * As the remaining time passes each drawn value, the master sends buffered RPCs to all clients
 * that show and then hide the green screen and the three baits. Showing the green screen also
 * enables winSystem. The player scripts read winSystem to decide whether a guess wins.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine.SceneManagement;

namespace TheGreatParty
{
    public class ColorsManager : MonoBehaviourPunCallbacks
    {
        /// <summary>
        /// Length of the round in seconds. The drawn times only take effect if the countdown
        /// actually passes through them, so this should be at least their lowest value.
        /// </summary>
        public float startingTime = 10f;
        public GameObject playerPrefabs;
        public Transform[] spawnPoints;
        public GameObject greenScreen;
        public GameObject bait1;
        public GameObject bait2;
        public GameObject bait3;
        public GameObject winSystem;

        /// <summary>
        /// Seconds left on the master's countdown. On other clients it is set in Start but never
        /// decreases.
        /// </summary>
        private float currentTime;
        /// <summary>
        /// These four values are drawn only on the master. They stay 0 on other clients, which
        /// never call Countdown.
        /// </summary>
        private int randomGreenScreen;
        private int randomBait1;
        private int randomBait2;
        private int randomBait3;

        /// <summary>
        /// Called by Photon once this client has left the room. It returns the client to the
        /// Launcher scene.
        /// </summary>
        public override void OnLeftRoom()
        {
            SceneManager.LoadScene("Launcher");
        }

        public void LeaveRoom()
        {
            PhotonNetwork.LeaveRoom();
        }

        /// <summary>
        /// Only the master may change scenes. PhotonNetwork.LoadLevel then moves the other clients,
        /// because Launcher turns on scene syncing.
        /// </summary>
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
        /// Runs on every client, so each client creates exactly one player object of its own.
        /// </summary>
        void Start()
        {
            int random = UnityEngine.Random.Range(0, spawnPoints.Length);
            Transform spawnPoint = spawnPoints[random];
            PhotonNetwork.Instantiate(playerPrefabs.name, spawnPoint.position, Quaternion.identity, 0);
            currentTime = startingTime;
            if (PhotonNetwork.IsMasterClient)
            {
                // Random.Range with int arguments excludes the upper bound. The green screen time
                // is therefore between 10 and 44, and each bait time between 10 and 54.
                randomGreenScreen = UnityEngine.Random.Range(10, 45);
                randomBait1 = UnityEngine.Random.Range(10, 55);
                randomBait2 = UnityEngine.Random.Range(10, 55);
                randomBait3 = UnityEngine.Random.Range(10, 55);
            }
        }

        /// <summary>
        /// Only the master drives the timeline. The other clients only react to the RPCs it sends.
        /// </summary>
        public void Update()
        {
            if (PhotonNetwork.IsMasterClient)
            {
                Countdown();
            }
        }

        /// <summary>
        /// Sent as AllBuffered, so players who join later also see the screen appear. winSystem is
        /// enabled here and is not disabled anywhere in this class.
        /// </summary>
        [PunRPC]
        void printGreenScreen()
        {
            greenScreen.gameObject.SetActive(true);
            winSystem.gameObject.SetActive(true);
        }


        [PunRPC]
        void removeGreenScreen()
        {
            greenScreen.gameObject.SetActive(false);
        }

        [PunRPC]
        void printBait1()
        {
            bait1.gameObject.SetActive(true);
        }


        [PunRPC]
        void removeBait1()
        {
            bait1.gameObject.SetActive(false);
        }

        [PunRPC]
        void printBait2()
        {
            bait2.gameObject.SetActive(true);
        }

        [PunRPC]
        void removeBait2()
        {
            bait2.gameObject.SetActive(false);
        }

        [PunRPC]
        void printBait3()
        {
            bait3.gameObject.SetActive(true);
        }

        [PunRPC]
        void removeBait3()
        {
            bait3.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows each element while the time left is within its drawn value r and r-1, and hides it
        /// while the time is within r-1 and r-2. For example, with r = 30 the element is shown from
        /// 30 s down to 29 s and hidden from 29 s down to 28 s. The RPC is sent again on every
        /// frame that falls inside a window.
        /// </summary>
        void Countdown()
        {
            currentTime -= 1 * Time.deltaTime;
            // At exactly r-1 both the show check and the hide check are true. The show RPC is sent
            // first in that frame.
            if (currentTime <= randomGreenScreen && currentTime >= (randomGreenScreen - 1))
            {
                GetComponent<PhotonView>().RPC("printGreenScreen", RpcTarget.AllBuffered);
            }
            if (currentTime <= randomBait1 && currentTime >= (randomBait1 - 1))
            {
                GetComponent<PhotonView>().RPC("printBait1", RpcTarget.AllBuffered);
            }
            if (currentTime <= randomBait2 && currentTime >= (randomBait2 - 1))
            {
                GetComponent<PhotonView>().RPC("printBait2", RpcTarget.AllBuffered);
            }
            if (currentTime <= randomBait3 && currentTime >= (randomBait3 - 1))
            {
                GetComponent<PhotonView>().RPC("printBait3", RpcTarget.AllBuffered);
            }
            if (currentTime <= (randomGreenScreen - 1) && currentTime >= (randomGreenScreen - 2))
            {
                GetComponent<PhotonView>().RPC("removeGreenScreen", RpcTarget.AllBuffered);
            }
            if (currentTime <= (randomBait1 - 1) && currentTime >= (randomBait1 - 2))
            {
                GetComponent<PhotonView>().RPC("removeBait1", RpcTarget.AllBuffered);
            }
            if (currentTime <= (randomBait2 - 1) && currentTime >= (randomBait2 - 2))
            {
                GetComponent<PhotonView>().RPC("removeBait2", RpcTarget.AllBuffered);
            }
            if (currentTime <= (randomBait3 - 1) && currentTime >= (randomBait3 - 2))
            {
                GetComponent<PhotonView>().RPC("removeBait3", RpcTarget.AllBuffered);
            }
        }

        /// <summary>
        /// Only logs the event; the master has nothing to set up for a new player.
        /// </summary>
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
