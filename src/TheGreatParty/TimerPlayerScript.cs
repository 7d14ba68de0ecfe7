using UnityEngine;
using Photon.Pun;
using UnityEngine.UI;
using Photon.Realtime;

namespace TheGreatParty
{
    /// <summary>
    /// Networked player. Input and timer logic run only on the owning client; the RPCs copy facing
    /// and timer text to every client's copy.
    /// </summary>
    public class TimerPlayerScript : MonoBehaviourPun
    {
        //Movements base variables
        public float moveSpeed,
            jumpForce;

        //Components
        public Transform groundCheck;
        public float groundCheckRadius;
        public LayerMask collisionLayers;
        public Rigidbody2D rb;
        public Animator animator;
        public SpriteRenderer spriteRenderer;


        //Display
        public GameObject playerCamera;
        public Text playerNameText;
        public Text countdownText;

        //Timer
        Vector3 velocity = Vector3.zero;
        public float startingTime = 10f;
        bool isGuessed = false;
        bool isFinished = false;

        //Sounds
        public AudioClip jump; //Son du jump
        AudioSource jumpAudioSource; //Source audio du jump

        public AudioClip end; //Son de la fin
        AudioSource endAudioSource; //Source audio de la fin
        /// <summary>
        /// Once set, the end music is not started again by this player object.
        /// </summary>
        bool isEndMusic = false;
        static int endMusicTime;

        public AudioClip music;//Son de la musique
        AudioSource audioSource;//Source audio de la musique

        //private
        [SerializeField]
        private bool isJumping,
            isGrounded;
        private float horizontalMovement;


        private void Awake()
        {
            // Only the owner's camera is enabled, so each client views through its own character.
            if (photonView.IsMine)
            {
                // WinningTextManager must already have woken for Instance to be set.
                WinningTextManager.Instance.LocalPlayer = this.gameObject;
                //Random Time to sleep the countdown music, drawn once a round for every player on this client
                endMusicTime = Random.Range(8, 16);
                playerCamera.SetActive(true);
                playerNameText.text = PhotonNetwork.NickName;
            }
            else
            {
                // Remote copies show their owner's nickname in cyan to tell them apart from the
                // local player.
                playerNameText.text = photonView.Owner.NickName;
                playerNameText.color = Color.cyan;
            }

            
        }


        // Start is called before the first frame update
        void Start()
        {
            animator = GetComponent<Animator>();


            //Jump audio source
            GameObject jumpAudioObject = GameObject.FindWithTag("jumpAudioSource");
            // Each tagged object must exist in the scene, otherwise FindWithTag returns null and Start throws
            // here.
            jumpAudioSource = jumpAudioObject.GetComponent<AudioSource>();

            //End audio source
            GameObject endAudioObject = GameObject.FindWithTag("endAudioSource");
            endAudioSource = endAudioObject.GetComponent<AudioSource>();

            //on recupere manuellement le gameObject audioSource
            GameObject audioObject = GameObject.FindWithTag("audioSource");
            audioSource = audioObject.GetComponent<AudioSource>();

            if (!animator)
            {
                Debug.LogError("PlayerAnimatorManager is Missing Animator Component", this);
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Without an Animator, input and timer handling are skipped even on the owning client.
            if (!animator)
            {
                return;
            }

            if (photonView.IsMine)
            {
                CheckInput();
                TimerScript();
            }
        }

        //Call the method to display countdown on players binded on it
        [PunRPC]
        void TimerCountdown()
        {
            //Format time with 1 decimal at the end
            countdownText.text = WinningTextManager.Instance.GetCurrentTime().ToString("0.0");

            //If current time is lower or equal to random time, start the countdown music
            if (WinningTextManager.Instance.GetCurrentTime() <= endMusicTime && !isEndMusic)
            {
                //We cant see the countdown isn't in real time but okay we have the music :')
                countdownText.gameObject.SetActive(false);

                //Mute the background music
                audioSource.Pause();

                //Play the end music at the start of countdown music
                endAudioSource.PlayOneShot(end, 0.7f);

                //Intialize isEndMusic (all players give response at last the final music will start and stop at the same time)
                isEndMusic = true;
            }
        }

        //Method called on RPC to update the timer for guess winning color name and bind player then.
        [PunRPC]
        void PlayerUpdateTimer()
        {
            // Runs on every client's copy of this player. ChangeWinnerName overwrites any earlier
            // name, so the last call a client receives decides what PrintWin shows there.
            countdownText.color = Color.green;

            //Make the text visible
            countdownText.gameObject.SetActive(true);

            //Prevent other players to guess winning name
            isGuessed = true;

            //Bind the player and his nickname to the timer variable
            WinningTextManager.Instance.ChangeWinnerName(photonView.Owner.NickName);
        }

        //Method called on RPC to update the timer when the player can't find winning color name before end of timer 
        [PunRPC]
        void PlayerFinishedTimer()
        {
            // Sent only by an owner whose player had not guessed when the local time reached zero.
            countdownText.color = Color.red;
            countdownText.text = "Too Late.";
            countdownText.gameObject.SetActive(true);
        }

        //Method to Check timer players and display countdown or update timer
        void TimerScript()
        {
            //As long as nobody guessed and the timer is running, display the countdown
            if (!isGuessed && !isFinished)
            {
                // Sent every frame while running. Each receiver formats the time from its own
                // WinningTextManager, not the sender's.
                photonView.RPC("TimerCountdown", RpcTarget.All);
            }

            //If the player guess - Return is the winning input
            if (Input.GetKey(KeyCode.Return) && !isGuessed && !isFinished)
            {
                // Return counts only while neither flag is set. isGuessed is set by this RPC
                // itself.
                photonView.RPC("PlayerUpdateTimer", RpcTarget.All);
            }

            //If the game is over
            if (WinningTextManager.Instance.GetCurrentTime() <= 0)
            {
                // This check repeats every frame once time is up. isFinished stops further
                // countdown and guess RPCs.
                if(!isGuessed)
                {
                    photonView.RPC("PlayerFinishedTimer", RpcTarget.All);
                }
                isFinished = true;
            }
        }

        //On check input And set animation If we Are Running
        private void CheckInput()
        {
            // Scaled by fixedDeltaTime though read in Update, so the result does not depend on
            // frame rate. For example, moveSpeed 500 at a 0.02 s step gives 10 at full axis.
            horizontalMovement = Input.GetAxis("Horizontal") * moveSpeed * Time.fixedDeltaTime;


            //Grounded is check in FixedUpdate Call the value with animator.SetBool to fire back the animation
            if (isGrounded)
            {
                animator.SetBool("IsGrounded", true);
            }
            else
            {
                //Sometimes we are "In Air" but grounded to true because we check in FixUpdate, so we need an else
                animator.SetBool("IsGrounded", false);
            }

            //If Q or A or D or |<--| or |-->| Input then is running = true
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.Q) || Input.GetKey(KeyCode.D) || Input.GetKey("left") || Input.GetKey("right"))
            {
                animator.SetBool("IsRunning", true);
            }
            else
            {
                animator.SetBool("IsRunning", false);
            }

            //If Space on keyboard = jump
            if (Input.GetButtonDown("Jump") && isGrounded == true)
            {
                //We can initialize and if True in Fixupdate is gonna Force Jump
                isJumping = true;

                //Wait until animation ends on idle and play jump song
                jumpAudioSource.PlayOneShot(jump, 0.7f);
            }

            //Flip with RPC
            if (Input.GetKeyDown(KeyCode.A) || Input.GetKey(KeyCode.Q) || Input.GetKeyDown("left"))
            {
                // Q uses GetKey, so holding it sends this RPC every frame. A and left arrow send
                // it once per press.
                photonView.RPC("FlipTrue", RpcTarget.All);
            }

            //Flip with RPC
            if (Input.GetKeyDown(KeyCode.D) || Input.GetKeyDown("right"))
            {
                photonView.RPC("FlipFalse", RpcTarget.All);
            }
        }

        //Method called with RPC to update the flip for all players
        [PunRPC]
        void FlipTrue()
        {
            spriteRenderer.flipX = true;
        }

        //Method called with RPC to update the flip for all players
        [PunRPC]
        void FlipFalse()
        {
            spriteRenderer.flipX = false;
        }


        //FixedUpdate is more reliable for physics for Player, Collision...
        private void FixedUpdate()
        {
            // Refreshed only at the physics rate. Update reads the last stored value.
            isGrounded = Physics2D.OverlapCircle(groundCheck.position, groundCheckRadius, collisionLayers);
            MovePlayer(horizontalMovement);
        }

        //Method for Add movement, Jump force and set Gravity less if player in air - JumpForce = to overcome the Gravity
        private void MovePlayer(float _horizontalMovement)
        {
            //Set velocity on x axis and keep actual velocity
            // Move the character by finding the target velocity
            Vector3 targetVelocity = new Vector2(_horizontalMovement, rb.velocity.y);
            // And then smoothing it out and applying it to the character
            rb.velocity = Vector3.SmoothDamp(rb.velocity, targetVelocity, ref velocity, 0.05f);


            // The impulse is applied on the next physics step and the flag is cleared, so one
            // press gives one jump.
            if (isJumping == true)
            {
                rb.AddForce(new Vector2(0f, jumpForce));
                isJumping = false;
            }
        }

        //Method for check collision on ground - ground check Is a childobject of the player
        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            // Draws the same circle FixedUpdate tests, so the radius can be tuned in the Scene
            // view.
            Gizmos.DrawWireSphere(groundCheck.position, groundCheckRadius);
        }
    }

    
}
