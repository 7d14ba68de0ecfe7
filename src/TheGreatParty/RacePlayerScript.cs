/*
 * Controls one networked racer. Only the owner reads input. The owner must press the arrows in a
 * repeating up, right, down, left order. Each correct key moves the player 0.2 units along x and
 * shows the next arrow. Any other arrow plays an error sound. When x reaches RaceManager's end
 * position, a Finish RPC tells all clients, and the owner sets its "Finish" property, which
 * RaceManager polls.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using UnityEngine.SceneManagement;

namespace TheGreatParty
{
    public class RacePlayerScript : MonoBehaviourPun
    {
        /// <summary>
        /// The expected key: 1 is up, 2 is right, 3 is down, 4 is left.
        /// </summary>
        int clickDirection = 1;
        public Rigidbody2D rb;
        public Animator animator;
        public SpriteRenderer spriteRenderer;
        public GameObject playerCamera;
        public Text playerNameText;
        public GameObject arrowUp;
        public GameObject arrowRight;
        public GameObject arrowDown;
        public GameObject arrowLeft;
        /// <summary>
        /// Reused for every Finish call and sent as this player's custom properties.
        /// </summary>
        private Hashtable playerProperties = new Hashtable();
        public AudioClip wrongKey;
        private AudioSource wrongKeyAudioSource;

        void Awake()
        {
            if (photonView.IsMine)
            {
                RaceManager.Instance.LocalPlayer = this.gameObject;
                playerCamera.SetActive(true);
                playerNameText.text = PhotonNetwork.NickName;
            }
            else
            {
                playerNameText.text = photonView.Owner.NickName;
                playerNameText.color = Color.cyan;
            }
        }

        void Start()
        {
            animator = GetComponent<Animator>();
            GameObject audioObject = GameObject.FindWithTag("wrongKeyAudioSource");
            wrongKeyAudioSource = audioObject.GetComponent<AudioSource>();

            if (!animator)
            {
                Debug.LogError("PlayerAnimatorManager is Missing Animator Component", this);
            }

            // Only the owner sees the arrow prompts. Remote copies leave them hidden.
            if (photonView.IsMine)
            {
                arrowUp.SetActive(true);
            }
        }

        void Update()
        {
            if (!animator)
            {
                return;
            }

            if (photonView.IsMine)
            {
                CheckInput();
            }
        }
        void CheckInput()
        {

            // The four step checks below are separate ifs, not else-ifs. A later check can fire in
            // the same frame after an earlier one has changed clickDirection.
            Vector3 currentPosition = transform.position;

            // The check uses the expected key from before any step this frame. A correct key never
            // sounds, and any other arrow does.
            if (((clickDirection != 1) && (Input.GetKeyDown("up") == true)) ||
            ((clickDirection != 2) && (Input.GetKeyDown("right") == true)) ||
            ((clickDirection != 3) && (Input.GetKeyDown("down") == true)) ||
            ((clickDirection != 4) && (Input.GetKeyDown("left") == true)))
            {
                wrongKeyAudioSource.PlayOneShot(wrongKey, 0.7f);
            }

            if ((clickDirection == 1) && (Input.GetKeyDown("up") == true))
            {
                currentPosition.x += 0.2f;
                transform.position = currentPosition;
                animator.SetInteger("AnimState", 2);
                clickDirection = 2;
                arrowUp.SetActive(false);
                arrowRight.SetActive(true);

                // The finish check follows every step. Once past the line, each further correct
                // key sends Finish again.
                if (transform.position.x >= RaceManager.Instance.getEndPositionX())
                {
                    GetComponent<PhotonView>().RPC("Finish", RpcTarget.AllBuffered);
                }
            }
            if ((clickDirection == 2) && (Input.GetKeyDown("right") == true))
            {
                currentPosition.x += 0.2f;
                transform.position = currentPosition;
                animator.SetInteger("AnimState", 3);
                clickDirection = 3;
                arrowRight.SetActive(false);
                arrowDown.SetActive(true);
                if (transform.position.x >= RaceManager.Instance.getEndPositionX())
                {
                    GetComponent<PhotonView>().RPC("Finish", RpcTarget.AllBuffered);
                }
            }
            if ((clickDirection == 3) && (Input.GetKeyDown("down") == true))
            {
                currentPosition.x += 0.2f;
                transform.position = currentPosition;
                animator.SetInteger("AnimState", 4);
                clickDirection = 4;
                arrowDown.SetActive(false);
                arrowLeft.SetActive(true);
                if (transform.position.x >= RaceManager.Instance.getEndPositionX())
                {
                    GetComponent<PhotonView>().RPC("Finish", RpcTarget.AllBuffered);
                }
            }
            if ((clickDirection == 4) && (Input.GetKeyDown("left") == true))
            {
                currentPosition.x += 0.2f;
                transform.position = currentPosition;
                animator.SetInteger("AnimState", 1);
                clickDirection = 1;
                arrowLeft.SetActive(false);
                arrowUp.SetActive(true);
                if (transform.position.x >= RaceManager.Instance.getEndPositionX())
                {
                    GetComponent<PhotonView>().RPC("Finish", RpcTarget.AllBuffered);
                }
            }
        }

        /// <summary>
        /// Runs on every client for this racer. Only the owner writes the flag to its own Photon
        /// player, because LocalPlayer on other clients is a different player.
        /// </summary>
        [PunRPC]
        void Finish()
        {
            if (playerProperties.ContainsKey("Finish") == false)
            {
                playerProperties.Add("Finish", true);
            }

            playerProperties["Finish"] = true;

            if (this.photonView.IsMine)
            {
                PhotonNetwork.LocalPlayer.SetCustomProperties(playerProperties);
            }
        }
    }
}
