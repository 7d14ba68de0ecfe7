/*
 * Keeps the end-of-round state for the colours game on each client. Every client runs its own
 * countdown, and players read it through GetCurrentTime. ChangeWinnerName records the first winner
 * it receives. On the master it broadcasts PrintWin and, five seconds later, reloads the Room
 * scene. If the time runs out first, the master sends PrintLose instead, which also returns to the
 * Room.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using UnityEngine.SceneManagement;

namespace TheGreatParty
{
    public class ColorsWinningTextManager : MonoBehaviourPun
    {
        /// <summary>
        /// Set in Awake. Players are spawned in Start, after scene objects have woken, so their
        /// Awake finds it set.
        /// </summary>
        public static ColorsWinningTextManager Instance;
        public float startingTime = 10f;
        [HideInInspector]
        public GameObject LocalPlayer;
        public string winnerName = "Nobody Win...";
        /// <summary>
        /// Guards ChangeWinnerName so that only the first call takes effect.
        /// </summary>
        bool isGuessed = false;
        bool isFinished = false;
        bool isWinActive = false;
        private float currentTime;

        public Text finalTimer;
        public GameObject winSystem;

        void Awake() 
        {
            Instance = this;
        }

        private void Start()
        {       
            currentTime = startingTime;
        }

        void Update() 
        {
            EndCountdown();
        }

        /// <summary>
        /// Mirrors winSystem.activeSelf. The field is kept up to date only when this method is
        /// called.
        /// </summary>
        public bool GetIsWinActive()
        {
            if(winSystem.activeSelf == true)
            {
                isWinActive = true; 
            }
            else
            {
                isWinActive = false;
            }

            return isWinActive;

        }

        public float GetCurrentTime()
        {
            return currentTime;
        }

        /// <summary>
        /// Called only on the master. LoadLevel then brings the other clients along.
        /// </summary>
        IEnumerator ReturnToRoom()
        {
            //attendre 5 secondes
            yield return new WaitForSeconds(5);
            PhotonNetwork.LoadLevel("Room");

        }

        /// <summary>
        /// Setting isFinished here stops EndCountdown from also sending PrintLose.
        /// </summary>
        [PunRPC]
        void PrintWin()
        {
            finalTimer.text = winnerName;
            finalTimer.gameObject.SetActive(true);
            isFinished = true;
        }


        public void ChangeWinnerName(string str)
        {
            // Every client keeps the first winner it hears of; the master alone shows it to all and loads the Room.
            if (isFinished == false && isGuessed == false)
            {
                isGuessed = true;
                winnerName = str + " Win !!";
                if (PhotonNetwork.IsMasterClient)
                {
                    GetComponent<PhotonView>().RPC("PrintWin", RpcTarget.AllBuffered);
                    StartCoroutine(ReturnToRoom());
                }
            }
        }

        [PunRPC]
        void PrintLose()
        {
            finalTimer.text = ("Nobody Win...");
            finalTimer.gameObject.SetActive(true);
            isFinished = true;
            if (PhotonNetwork.IsMasterClient)
            {
                StartCoroutine(ReturnToRoom());
            }
        }

        /// <summary>
        /// The countdown runs on every client, but only the master sends PrintLose. That RPC sets
        /// isFinished, which stops further sends.
        /// </summary>
        void EndCountdown()
        {
            currentTime -= 1 * Time.deltaTime;
            if (currentTime <= 0 && isFinished == false && PhotonNetwork.IsMasterClient)
            {
                GetComponent<PhotonView>().RPC("PrintLose", RpcTarget.AllBuffered);
            }
        }
    }
}
