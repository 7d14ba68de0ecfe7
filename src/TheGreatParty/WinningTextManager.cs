using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;

namespace TheGreatParty
{
    /// <summary>
    /// Scene singleton for the countdown and winner text. Each client starts its own countdown in
    /// Start, so the time is not synced over the network.
    /// </summary>
    public class WinningTextManager : MonoBehaviourPun
    {
        //Class Variables
        public static WinningTextManager Instance;
        public Text finalTimer;
        public float startingTime = 10f;
        float currentTime;
        float guessedTime;
        public string winnerName = "Nobody Win...";
        bool isGuessed = false;
        bool isFinished = false;
        bool stopGame = false;

        [HideInInspector]
        public GameObject LocalPlayer;


        private void Awake()
        {
            Instance = this;
        }


        // Start is called before the first frame update
        void Start()
        {
            currentTime = startingTime;
        }

        // Update is called once per frame
        public void Update()
        {
            // Once time reaches zero, PrintWin is sent every frame. stopGame makes the five-second
            // return to the lobby start only once per client.
            Countdown();
        }

        //Return the actual timer
        public float GetCurrentTime()
        {
            return currentTime;
        }

        //Method for update the final string when a players guessed
        public void ChangeWinnerName(string str)
        {
            // For example, nickname "P1" gives "P1 Win !!".
            winnerName = str + " Win !!";
        }

        //Method called on Rpc to update the timer and print win name if a players gived it !
        [PunRPC]
        void PrintWin()
        {
            // Shows the default "Nobody Win..." if ChangeWinnerName was never called on this
            // client.
            finalTimer.text = winnerName;
            finalTimer.gameObject.SetActive(true);
        }

        //Wait for 5 sec the end of the game and reload a room to return to lobby
        IEnumerator ReturnToRoom()
        {
            yield return new WaitForSeconds(5);
            PhotonNetwork.LoadLevel("Room");
        }

        //Method for update the actual timer
        void Countdown()
        {
            //Update the timer
            currentTime -= 1 * Time.deltaTime;

            //When the timer reach 0 seconds
            if (currentTime <= 0)
            {
                //RPC to print win for all players
                this.GetComponent<PhotonView>().RPC("PrintWin", RpcTarget.All);

                //We just avoid to update this one. Else every player will update this one.
                if (!stopGame)
                {
                    //Wait 5 seconds
                    StartCoroutine(ReturnToRoom());

                    //We just avoid to update this one. Else every player will update this one.
                    stopGame = true;
                }
            }
        }


    }

    
}
