/*
 * At Start, spawns this player's TimerPlayer over the network at a random spawn point; Range
 * excludes its upper bound, so with two points the index is 0 or 1.
 */
using UnityEngine;
using Photon.Pun;

namespace TheGreatParty
{
    public class TimerManager : MonoBehaviour
    {
        public GameObject playerPrefabs;
        public Transform[] spawnPoints;

        void Start()
        {
            int random = UnityEngine.Random.Range(0, spawnPoints.Length);
            Transform spawnPoint = spawnPoints[random];
            PhotonNetwork.Instantiate(playerPrefabs.name, spawnPoint.position, Quaternion.identity, 0);
        }
    }
}
