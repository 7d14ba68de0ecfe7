/*
 * Controls one networked player in the colours game. Only the owning client reads input. It moves
 * a Rigidbody2D, plays the jump sound, and flips the sprite on every client through buffered RPCs.
 * Pressing Return sends Guess to all clients. Each client then checks its own
 * ColorsWinningTextManager: an active win system means a win, otherwise a red X. Update gathers
 * input, and FixedUpdate applies the movement and the ground check.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using UnityEngine.SceneManagement;

namespace TheGreatParty
{
    public class ColorsPlayerScript : MonoBehaviourPun
    {
        public float moveSpeed;
        public float jumpForce;
        public Transform groundCheck;
        public float groundCheckRadius;
        public LayerMask collisionLayers;
        public Rigidbody2D rb;
        public Animator animator;
        public SpriteRenderer spriteRenderer;
        public GameObject playerCamera;
        public Text playerNameText;
        public Text isGuessedText;
        public AudioClip jump;
        public AudioSource jumpAudioSource;
        /// <summary>
        /// Set in Update when a jump is accepted. FixedUpdate applies the force and clears the
        /// flag.
        /// </summary>
        [SerializeField]
        bool isJumping;
        /// <summary>
        /// Written in FixedUpdate and read in Update, so it lags by at most one physics step.
        /// </summary>
        bool isGrounded;
        /// <summary>
        /// Together with isFinished, this limits each player to one guess.
        /// </summary>
        bool isGuessed;
        bool isFinished;
        float horizontalMovement;
        Vector3 velocity = Vector3.zero;

        /// <summary>
        /// For the owner, this registers the object with the win manager and turns on its camera.
        /// Remote copies show their owner's name in cyan.
        /// </summary>
        void Awake()
        {
            if (photonView.IsMine)
            {
                ColorsWinningTextManager.Instance.LocalPlayer = this.gameObject;
                playerCamera.SetActive(true);
                playerNameText.text = PhotonNetwork.NickName;
            }
            else
            {
                playerNameText.text = photonView.Owner.NickName;
                playerNameText.color = Color.cyan;
            }
        }

        /// <summary>
        /// The scene must contain an object tagged jumpAudioSource that has an AudioSource.
        /// </summary>
        void Start()
        {
            animator = GetComponent<Animator>();
            GameObject audioObject = GameObject.FindWithTag("jumpAudioSource");
            jumpAudioSource = audioObject.GetComponent<AudioSource>();

            if (!animator)
            {
                Debug.LogError("PlayerAnimatorManager is Missing Animator Component", this);
            }
        }

        /// <summary>
        /// Without an Animator, nothing runs, not even input.
        /// </summary>
        void Update()
        {
            if (!animator)
            {
                return;
            }

            if (photonView.IsMine)
            {
                CheckInput();
                ColorsScript();
            }
        }

        /// <summary>
        /// Runs on every client for the guessing player's object. A green result passes the name to
        /// ChangeWinnerName, where only the master announces it. isGuessed is set in both branches,
        /// so the player cannot guess again.
        /// </summary>
        [PunRPC]
        void Guess()
        {
            if (ColorsWinningTextManager.Instance.GetIsWinActive() == true)
            {
                isGuessedText.color = Color.green;
                ColorsWinningTextManager.Instance.ChangeWinnerName(photonView.Owner.NickName);
                isFinished = true;
            }
            else
            {
                isGuessedText.color = Color.red;
                isGuessedText.text = "X";

            }
            isGuessed = true;
        }

        /// <summary>
        /// Return is checked with GetKey, so holding it sends Guess repeatedly until isGuessed or
        /// isFinished stops it.
        /// </summary>
        void ColorsScript()
        {
            if (Input.GetKey(KeyCode.Return))
            {
                if (!isGuessed && !isFinished)
                {
                    photonView.RPC("Guess", RpcTarget.AllBuffered);
                }
            }
            // Once the shared countdown reaches zero, no further guesses are possible.
            if(ColorsWinningTextManager.Instance.GetCurrentTime() <= 0)
            {
                isFinished = true;
                isGuessed = true;
            }
        }

        void CheckInput()
        {
            // The result is used as a velocity in MovePlayer. For example, with moveSpeed 300,
            // fixedDeltaTime 0.02 and full stick, the target is 6 units per second.
            horizontalMovement = Input.GetAxis("Horizontal") * moveSpeed * Time.fixedDeltaTime;

            if (isGrounded)
            {
                animator.SetBool("IsGrounded", true);
            }
            else
            {
                animator.SetBool("IsGrounded", false);
            }

            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.Q) || Input.GetKey(KeyCode.D) || Input.GetKey("left") || Input.GetKey("right"))
            {
                animator.SetBool("IsRunning", true);
            }
            else
            {
                animator.SetBool("IsRunning", false);
            }

            // The sound plays right away, but the force is applied in the next FixedUpdate.
            if (Input.GetButtonDown("Jump") && isGrounded == true)
            {
                isJumping = true;
                jumpAudioSource.PlayOneShot(jump, 0.7f);
            }

            // Q is tested with GetKey, so holding Q sends FlipTrue on every frame.
            if (Input.GetKeyDown(KeyCode.A) || Input.GetKey(KeyCode.Q) || Input.GetKeyDown("left"))
            {
                photonView.RPC("FlipTrue", RpcTarget.AllBuffered);
            }
            if (Input.GetKeyDown(KeyCode.D) || Input.GetKeyDown("right"))
            {
                photonView.RPC("FlipFalse", RpcTarget.AllBuffered);
            }
        }

        [PunRPC]
        void FlipTrue()
        {
            spriteRenderer.flipX = true;
        }

        [PunRPC]
        void FlipFalse()
        {
            spriteRenderer.flipX = false;
        }

        void FixedUpdate()
        {
            // The player counts as grounded when any collider on collisionLayers overlaps the
            // check circle.
            isGrounded = Physics2D.OverlapCircle(groundCheck.position, groundCheckRadius, collisionLayers);

            MovePlayer(horizontalMovement);
        }

        void MovePlayer(float _horizontalMovement)
        {
            // Only x is smoothed toward the target, over about 0.05 s; y keeps its current value.
            // The velocity field holds SmoothDamp's state from one call to the next.
            Vector3 targetVelocity = new Vector2(_horizontalMovement, rb.velocity.y);
            rb.velocity = Vector3.SmoothDamp(rb.velocity, targetVelocity, ref velocity, .05f);

            if (isJumping)
            {
                // AddForce uses the default force mode and is applied for one physics step only.
                rb.AddForce(new Vector2(0f, jumpForce));
                isJumping = false;
            }
        }

        /// <summary>
        /// Draws the ground-check circle in the editor so groundCheckRadius can be tuned.
        /// </summary>
        void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(groundCheck.position, groundCheckRadius);
        }
    }
}
