using System.Collections;
using Devdog.General2;
using UnityEngine;
using UnityEngine.Networking;

namespace TormeTec
{
    [RequireComponent(typeof(CharacterController))]
    [RequireComponent(typeof(AudioSource))]
    public partial class MovementController : NetworkBehaviour, IPlayerInputCallbacks
    {
        // Public Data Members
        [SerializeField] public Camera playerCamera;
        [SerializeField] public UnityStandardAssets.Characters.FirstPerson.MouseLook mouseLook;
        public AudioClip[] sandFootstepsSounds;
        public AudioClip[] hardSurfaceFootstepsSounds;
        public AudioClip[] gravelFootstepsSounds;
        public AudioClip[] waterFootstepsSounds;
        public AudioClip[] sprintingBreathSounds;
        [Header("Jumping Sounds")]
        public AudioClip jumpSound;
        public AudioClip landSandSound;
        public AudioClip landHardSurfaceSound;
        public AudioClip landWaterSplashSound;
        [Header("Seeker Alert Noise")]
        public NoiseLevel walkingNoise;
        public NoiseLevel sprintingNoise;
        public NoiseLevel gravelNoise;
        public NoiseLevel landingNoise;

        // Non-Public Data Members
        private CharacterController characterController;
        private PlayerController player;
        private Transform terrainContainer;
        private AudioSource audioSource;
        private bool standingOnSand; // Standing on sand or another surface?
        private bool inWater;
        /// <summary>
        /// This is a counter rather than a bool, so overlapping gravel patches can each add and
        /// remove themselves without cancelling each other. Gravel counts as active while the value
        /// is above zero.
        /// </summary>
        [HideInInspector] public int inGravelPatch; // More than one patch of gravel can be on top of each other, and the player can also enter multiple gravel patches at once.

        // Input
        private bool inputBlocked;
        private float inputX;
        private float inputZ;
        private bool inputJump;
        private bool inputSprint;
        private bool sprintToggle; // "Should I always sprint?"
        private bool inputCrouch;
        private bool crouchToggle; // "Should I always crouch?"
        private bool flyingToggle;

        // Jumping
        private bool canJump; // Can jump again?
        private bool jumpPending; // "Should I jump next time I touch the ground?"
        private float jumpPendingTimeLeft;
        /// <summary>
        /// This is measured in seconds of physics time, and it is counted down in FixedUpdate.
        /// </summary>
        private float doJumpWindowTime = 0.3f; // How long to wait after someone presses jump before they touch the ground. If they land within this window, they will jump regardless.
        private bool doJump; // "Next time FixedUpdate is called, do I need to do a jump?"

        // Movement
        private bool startFalling; // Hit our head on the ceiling? No longer stay on the ground. Fall.
        private CollisionFlags collisionFlags; // Where are we primarily colliding?
        private Vector3 movement;
        private Vector3 currentPosition;
        private bool isMoving;
        private bool isStrafing;
        private bool isSprinting;
        private bool isCrouching;
        private float stickToGroundForce = 10.0f; // Force exerted on CharacterController to stay on the ground. This is because if it's too small, it might detect it isn't on the ground and will mess up jump/fall state.
        private bool wasGrounded;
        private bool isJumping;
        private bool isFalling;
        private bool justLanded;
        private bool justJumped;
        private float fallStartY; // The Y position of the player when they started falling, or jumping. Used to calculate fall damage.
        private bool onlyStickToGroundMovement; // Special scenario in MoveController() to keep the player attached to the ground, for example when they move onto high terrain.
        [SerializeField] [Header("Movement Speed")] private float crouchSpeed = 1.35f;
        [SerializeField] private float runSpeed = 5.0f;
        [SerializeField] private float sprintSpeed = 10.0f;
        [SerializeField] private float jumpSpeed = 3.0f;
        [SerializeField] private float moveWhileJumpingSpeed = 3.0f;
        public Vector3 Movement { get { return movement; } } // Overall movement (x and z only).
        [Header("Footstep Sounds")]
        public float timeBetweenFootsteps = 0.5f;
        public float timeBetweenFootstepsCrouching = 0.65f;
        public float timeBetweenFootstepsSprinting = 0.35f;
        public float sandFootstepsVolume = 0.1f;
        public float hardSurfaceFootstepsVolume = 0.1f;
        public float gravelFootstepsVolume = 0.1f;
        public float waterFootstepsVolume = 0.1f;
        private Coroutine playFootstepsCoroutine;
        private int footstepsSeekerAlertCount;
        private int lastSandFootstepSoundIndex;
        private int lastHardSurfaceFootstepSoundIndex;
        private int lastGravelFootstepSoundIndex;
        private int lastWaterFootstepSoundIndex;
        [Header("Sprinting Breathing")]
        public float timeBetweenSprintingBreaths = 0.5f;
        public float sprintingBreathVolume = 0.1f;
        private Coroutine sprintingBreathCoroutine;
        private int nextSprintingBreathIndex;

        // Stamina
        private float staminaRechargeDelayRemaining;

        // Range
        public float jumpVolume = 0.1f;
        public float landSandVolume = 0.1f;
        public float landHardSurfaceVolume = 0.1f;
        public float landWaterSplashVolume = 0.1f;

        private void Start()
        {
            // Components and mouse look are set up only for the local player. Every other message
            // also returns early for remote players, so these references stay unset on those
            // players.
            if (!isLocalPlayer) { return; }

            audioSource = GetComponent<AudioSource>();
            player = GetComponent<PlayerController>();
            characterController = GetComponent<CharacterController>();
            mouseLook.Init(transform, playerCamera.transform);
            // This requires an object named "Terrain" in the scene. The player is re-parented to
            // it whenever they stand on something that is not an airship.
            terrainContainer = GameObject.Find("Terrain").transform;
        }

        /// <summary>
        /// Gets player inputs from input system.
        /// </summary>
        private void UpdateInputs()
        {
            inputX = Input.GetAxis("Horizontal");
            inputZ = Input.GetAxis("Vertical");
            inputJump = Input.GetButtonDown("Jump");

            // Sprinting
            if (Input.GetButtonDown("Toggle Sprint"))
            {
                sprintToggle = !sprintToggle;
                if (sprintToggle) { player.ShowLogItem("Always sprinting toggled on"); }
                else { player.ShowLogItem("Always sprinting toggled off"); }
            }
            inputSprint = sprintToggle || Input.GetButton("Sprint");

            // Crouching
            if (Input.GetButtonDown("Toggle Crouch"))
            {
                crouchToggle = !crouchToggle;
                if (crouchToggle) { player.ShowLogItem("Always crouching toggled on"); }
                else { player.ShowLogItem("Always crouching toggled off"); }
            }
            inputCrouch = crouchToggle || Input.GetButton("Crouch");

            // Fly in the air if in God Mode
            if (player.godMode && Input.GetKeyDown(KeyCode.X)) { flyingToggle = !flyingToggle; }
        }

        private void Update()
        {
            if (!isLocalPlayer) { return; }
            // While input is blocked, the input values keep whatever SetInputActive last reset
            // them to. FixedUpdate still moves the player with that zero input, so gravity and
            // falling continue.
            if (inputBlocked) { return; } // Inputs haven't been passed to this script.
            if (player.IsDead) { return; }
            if (DsGameSettings.settings.paused) { return; } // Game is paused.

            UpdateInputs();
            RotateView();

            // Jump! But we wait until the next physics update, as we are in Update() as opposed to FixedUpdate()
            // We have a small window where we remember if they want to jump, in case they impact the ground a little early.
            if (inputJump)
            {
                // canJump is set true only in Land() and set false by Jump() and Fall(), so a
                // press in mid-air becomes a pending jump instead.
                if (canJump)
                {
                    doJump = true; // We are touching the ground, so jump when FixedUpdate() is next called.
                }
                else
                {
                    // Remember that the player wants to jump even though they are not on the ground. This gives a small window to allow them to land.
                    jumpPending = true;
                    jumpPendingTimeLeft = doJumpWindowTime; // If the player touches the ground within this window, they will jump regardless.
                }
            }
            // Otherwise, if they haven't pressed jump this frame but they have pressed jump previously, see if they've now touched the ground - if they have, jump.
            else if (jumpPending)
            {
                // The pending jump turns into doJump as soon as Land() sets canJump. It is then
                // carried out in the next MovePlayer() call while grounded.
                if (canJump) { doJump = true; }
            }
        }

        private void FixedUpdate()
        {
            if (!isLocalPlayer) { return; }
            if (DsGameSettings.settings.paused) { return; }

            // Land: start of fall time, no more jumping.
            if (!wasGrounded && characterController.isGrounded)
            {
                Land();
            }
            // Fall: on ledge, end of jump.
            if (wasGrounded && !characterController.isGrounded && !isJumping && !isFalling)
            {
                Fall();
            }

            // Crouch code is handled here even though it requires a raycast, because Character Controller height doesn't change in Update(), which means it causes console errors with BoxCast otherwise.
            // It also means that crouching can become a bit weird if done when jumping on the ground for example when the character controller is partially raised.
            if (inputCrouch)
            {
                if (!isCrouching)
                {
                    isCrouching = true;
                    player.Crouch();
                }
            }
            else
            {
                if (isCrouching && player.CanStand())
                {
                    isCrouching = false;
                    player.Stand();
                }
            }

            // This records the grounded state from before the move. The next step compares it with
            // the result of that move.
            wasGrounded = characterController.isGrounded;

            MovePlayer();

            // Update pending jump time, if set.
            if (jumpPending && jumpPendingTimeLeft > 0.0f)
            {
                jumpPendingTimeLeft -= Time.fixedDeltaTime;
                if (jumpPendingTimeLeft <= 0.0f)
                {
                    jumpPending = false; // Player probably hit a wall and is falling now. Cancel jump.
                }
            }

            // Stamina
            if (isSprinting && player.StaminaActive)
            {
                player.SetStamina(player.Stamina - (player.staminaLossPerSecond * Time.fixedDeltaTime));
                // The recharge delay starts only when stamina is exactly zero, so this relies on
                // stamina being held at zero rather than going negative.
                if (player.Stamina == 0) // Out of stamina, so wait a while before allowing recharge.
                {
                    staminaRechargeDelayRemaining = player.staminaDelayBeforeRecharge;
                }
            }
            // Otherwise, handle delay to recharge after running out of stamina.
            else if (staminaRechargeDelayRemaining > 0)
            {
                staminaRechargeDelayRemaining = Mathf.Max(0, staminaRechargeDelayRemaining - Time.fixedDeltaTime);
            }
            // Otherwise, recharge stamina if it's below 100.
            else if (player.Stamina < player.maxStamina)
            {
                player.SetStamina(player.Stamina + (player.staminaGainPerSecond * Time.fixedDeltaTime));
            }
        }

        private void MovePlayer()
        {
            // This flag must be cleared before every move, or a player who stood still once would
            // keep being snapped back after they start walking.
            onlyStickToGroundMovement = false; // Reset every fixed update, only set it back for the two cases of Bug 1017: Fell onto high terrain, and 100% jumped on high terrain.

            Vector3 input = new Vector3(inputX, 0f, inputZ);
            // Input is converted to world space along the player's own right and forward axes, so
            // the movement follows the mouse-look yaw.
            Vector3 forwardRight = input.x * transform.right + input.z * transform.forward;
            // Normalise movement vector
            if (forwardRight.magnitude > 1f) { forwardRight.Normalize(); }

            if (!isJumping && !isFalling) // When jumping, you don't get to control your movement (sonic style).
            {
                float movementSpeed;
                if (isCrouching)
                {
                    movementSpeed = crouchSpeed;
                }
                else
                {
                    // Sprint can change every FixedUpdate during a jump, so we handle it separately below.
                    if (inputSprint && player.Stamina > 0) { movementSpeed = sprintSpeed; } else { movementSpeed = runSpeed; }
                }

                movement.x = forwardRight.x * movementSpeed;
                movement.z = forwardRight.z * movementSpeed;
            }
            else // Jumping or falling
            {
                // Change direction, but in a restricted manner.
                if (forwardRight.x == 0 && movement.x != 0 // No key being pressed but still moving
                    || Mathf.Sign(movement.x) != Mathf.Sign(forwardRight.x) // Current x is different direction to new x
                    || Mathf.Abs(movement.x) < Mathf.Abs(forwardRight.x * moveWhileJumpingSpeed)) // Or below max changeable x
                {
                    // Lerp with the fixed timestep as its factor moves only about 2% of the way to
                    // the target each step at 50 Hz, so mid-air steering is gradual. The velocity
                    // is never raised above moveWhileJumpingSpeed, but a faster take-off speed is
                    // kept until the input opposes it or is released.
                    movement.x = Mathf.Lerp(movement.x, forwardRight.x * moveWhileJumpingSpeed, Time.fixedDeltaTime);
                }

                if (forwardRight.z == 0 && movement.z != 0 // No key being pressed but still moving
                    || Mathf.Sign(movement.z) != Mathf.Sign(forwardRight.z) // Current z is different direction to new z
                    || Mathf.Abs(movement.z) < Mathf.Abs(forwardRight.z * moveWhileJumpingSpeed)) // Or below max changeable z
                {
                    movement.z = Mathf.Lerp(movement.z, forwardRight.z * moveWhileJumpingSpeed, Time.fixedDeltaTime);
                }
            }

            if (characterController.isGrounded)
            {
                if (doJump)
                {
                    Jump();
                }
                else
                {
                    // Exert force on the ground.
                    // Bug 1017: Also, since CharacterController doesn't actually exert any real force, maintaining this force ensures the CharacterController can still move up onto ramps and hills outside of its walking angle.
                    movement.y = -stickToGroundForce;

                    // Additionally, if they are totally stationary on the ground, don't go anywhere.
                    // This stops their position from being constantly updated 50x per physics update, which means they won't 100% fall off terrain on the way down from a tree or something.
                    if (movement.x == 0 && movement.z == 0)
                    {
                        // This is set only when the player is grounded, not jumping and has no
                        // horizontal movement, so the snap-back further down applies only to a
                        // player standing still.
                        onlyStickToGroundMovement = true;
                    }
                }
            }
            else // Falling, so apply gravity.
            {
                // Gravity is added to the whole vector, but only its Y component is non-zero. In
                // flying mode it is skipped, so height changes only through the flying keys below.
                if (!flyingToggle) { movement += Physics.gravity * Time.fixedDeltaTime; }
                // A jump turns into a fall at its apex. This records fallStartY at the highest
                // point, so fall damage and landing sounds are measured from there rather than
                // from the take-off height.
                if (isJumping && movement.y < 0)
                {
                    Fall();
                }
            }

            // Update flying toggle
            // High speed movement
            if (flyingToggle)
            {
                if (Input.GetKey(KeyCode.Space))
                {
                    movement.y = jumpSpeed;
                }
                else if (Input.GetKey(KeyCode.LeftControl))
                {
                    movement.y = -jumpSpeed;
                }
                else
                {
                    movement.y = 0;
                }
            }

            // The position is saved in local space because the player is parented to the terrain
            // container or to an airship, so the check stays valid while the parent moves.
            if (onlyStickToGroundMovement) { currentPosition = transform.localPosition; } // Save position for checking if it changes
            // The move is scaled by the fixed timestep, so movement is in units per second. For
            // example, with a run speed of 5 and a 0.02 s step, the player moves 0.1 units per
            // physics step.
            collisionFlags = characterController.Move(movement * Time.fixedDeltaTime);
            if (onlyStickToGroundMovement)
            {
                // Comparing only the height means a step that moved the player up onto higher
                // terrain keeps its new position, while a stationary step with no change in height
                // is snapped back to the saved local position.
                if (currentPosition.y == transform.localPosition.y) // Check if position changed, if not, reset so it doesn't 
                { // The problem is this resets to the old position if even the height changes, so if the player was very close to moving up to new terrain (defeating the character controller slope limit), but not actually moving, it resets its position back. That's why we check above.
                    transform.localPosition = currentPosition;
                }
            }

            // Set moving or sprinting
            SetMoving(movement.z != 0 || movement.x != 0);
            SetSprinting(isMoving && inputSprint && (!player.StaminaActive || player.Stamina > 0));
        }

        /// <summary>
        /// Reset the player back to their original position.
        /// </summary>
        public void ResetAfterDeath()
        {
            mouseLook.Init(transform, playerCamera.transform);
        }

        public void SetInWater(bool inWater)
        {
            this.inWater = inWater;

            // If they hit the water while falling, play the splash sound.
            if (isFalling) { audioSource.PlayOneShot(landWaterSplashSound, landWaterSplashVolume); }
        }

        /// <summary>
        /// Rotate the player's movement and mouse look.
        /// </summary>
        private void RotateView()
        {
            mouseLook.LookRotation(transform, playerCamera.transform);
        }

        private void OnControllerColliderHit(ControllerColliderHit hit)
        {
            // This uses the flags from the last Move call. Move raises this callback during that
            // same call, so the flags can still be from the previous step.
            if ((collisionFlags & CollisionFlags.Below) != 0) // Hitting the ground.
            {
                // Terrain is where the footstep sound should be a sand sound
                if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Terrain")) { standingOnSand = true; }
                else { standingOnSand = false; }

                // Falling
                if (justLanded && !inWater)
                {
                    // The landing height is measured from fallStartY, which Fall() records at the
                    // apex of a jump or at the edge where the player started falling.
                    if (fallStartY - transform.position.y >= 0.35f) // 0.35 is the smallest fall height they can fall without it making the sound. This stops it from making the sound when just walking down a little slope in some terrain or something.
                    {
                        if (standingOnSand) { audioSource.PlayOneShot(landSandSound, landSandVolume); }
                        else { audioSource.PlayOneShot(landHardSurfaceSound, landHardSurfaceVolume); }
                    }
                }

                // Air ship
                Transform collidedAirship = DsGameHelper.FindAirshipParent(hit.transform);
                if (collidedAirship != null)
                {
                    // Change parent to the base object to allow for multiple airships
                    if (collidedAirship != transform.parent)
                    {
                        transform.SetParent(collidedAirship, true);
                        mouseLook.Init(transform, playerCamera.transform);
                        player.SetOnGround(false);
                    }

                    // Land() sets justLanded on the first grounded physics step. The first ground
                    // collision after that reports the landing once, and justLanded is cleared
                    // below.
                    if (justLanded)
                    {
                        player.Land(justJumped, fallStartY - transform.position.y);
                    }
                }
                // Terrain
                else
                {
                    // Change parent
                    if (transform.parent != terrainContainer)
                    {
                        transform.SetParent(terrainContainer, true);
                        mouseLook.Init(transform, playerCamera.transform);
                        player.SetOnGround(true);
                    }

                    if (justLanded)
                    {
                        player.Land(justJumped, fallStartY - transform.position.y);
                    }
                }

                if (justLanded)
                {
                    justLanded = false;
                    justJumped = false;
                }
            }
            else if ((collisionFlags & CollisionFlags.Above) != 0) // Hitting the ceiling!
            {
                // Hitting a ceiling ends the upward motion by setting the vertical speed to zero,
                // and falling starts from the current height.
                if (isJumping)
                {
                    // Stop going up, as they hit something above them.
                    Fall();
                }
            }
        }

        /// <summary>
        /// Jump the player up.
        /// </summary>
        private void Jump()
        {
            // In flying mode Jump and Fall do nothing, so isJumping and isFalling stay false and
            // ground movement speeds apply while in the air.
            if (flyingToggle) { return; }

            movement.y = jumpSpeed;
            fallStartY = transform.position.y;
            isJumping = true;
            canJump = false;
            doJump = false;
            jumpPending = false;
            justJumped = true;

            // Alert seekers, if the player is on sand. Note that they are usually also making a footstep sound (handled by PlayFootsteps()) whenever grounded.
            if (standingOnSand)
            {
                if (isSprinting) { player.seekerAlertSystem.Server_RegisterNoise(transform.position, sprintingNoise); }
                else { player.seekerAlertSystem.Server_RegisterNoise(transform.position, walkingNoise); }
            }
        }

        /// <summary>
        /// Stop jumping. Player hit the ceiling.
        /// </summary>
        private void Fall()
        {
            if (flyingToggle) { return; }

            movement.y = 0;
            fallStartY = transform.position.y;
            isFalling = true;
            isJumping = false;
            canJump = false;
            doJump = false;
        }

        /// <summary>
        /// The player has landed. Do the appropriate things.
        /// </summary>
        private void Land()
        {
            movement.y = 0;
            justLanded = true;
            isFalling = false;
            isJumping = false;
            canJump = true;

            // This is positive when the player ends lower than where the fall started. Landing
            // higher up gives a negative value, so no noise or damage is applied.
            float fallHeight = fallStartY - transform.position.y;

            // Alert seekers
            if (fallHeight >= player.FallHeightSeekerCanHear) { player.seekerAlertSystem.Server_RegisterNoise(transform.position, landingNoise); }

            // Take fall damage
            if (fallHeight >= player.FallDamageHeight) { player.Server_TakeFallDamage(fallHeight); }
        }

        /// <summary>
        /// Check if the player is moving or not. If this changed the player's state, update the gun sway and the gun's animator parameters.
        /// </summary>
        /// <param name="value"></param>
        private void SetMoving(bool value)
        {
            // Start/stop footsteps sound
            // Only play footsteps if on solid ground and moving
            if (!value || isJumping || isFalling)
            {
                if (playFootstepsCoroutine != null)
                {
                    StopCoroutine(playFootstepsCoroutine);
                    playFootstepsCoroutine = null;
                }
            }
            // Otherwise if the footsteps are not yet playing, start them
            else if (playFootstepsCoroutine == null)
            {
                playFootstepsCoroutine = StartCoroutine(PlayFootsteps());
            }

            // Return early if the state hasn't changed
            if (isMoving == value) { return; }

            isMoving = value;

            // Handle running animation
            if (player.CurrentTool != null && player.heldMountPoint.childCount > 0)
            {
                Animator anim = player.heldMountPoint.GetChild(0).GetComponent<Animator>();
                if (anim != null) { anim.SetBool("IsRunning", value); }
            }
        }

        /// <summary>
        /// Check if the player is sprinting or not. If this changed the player's state, update the gun sway.
        /// </summary>
        /// <param name="value"></param>
        private void SetSprinting(bool value)
        {
            // Return early if the state hasn't changed
            if (isSprinting == value) { return; }

            isSprinting = value;

            // Start/stop sprinting breath sound
            if (isSprinting)
            {
                // The breath coroutine restarts each time sprinting begins. Its sound index
                // carries over, so the breaths continue the cycle instead of starting it again.
                sprintingBreathCoroutine = StartCoroutine(SprintingBreath());
            }
            else
            {
                if (sprintingBreathCoroutine != null)
                {
                    StopCoroutine(sprintingBreathCoroutine);
                }
            }
        }

        /// <summary>
        /// Play footsteps sounds depending on which surface the player is on and whether or not they are sprinting.
        /// </summary>
        /// <returns></returns>
        private IEnumerator PlayFootsteps()
        {
            // Each loop waits first and then plays a sound, so a very short movement makes no
            // footstep at all.
            float volumeScale = 1;
            while (true)
            {
                // Wait before playing more footsteps
                if (isCrouching) { yield return new WaitForSeconds(timeBetweenFootstepsCrouching); }
                else if (isSprinting) { yield return new WaitForSeconds(timeBetweenFootstepsSprinting); }
                else { yield return new WaitForSeconds(timeBetweenFootsteps); }

                // Determine volume
                if (isCrouching) { volumeScale = 0.25f; }
                else if (isSprinting)
                {
                    volumeScale = 1.5f;

                    // Alert seekers
                    // Only alert every 3 footsteps when sprinting (equivalent to walking alert occurences when walking)
                    // Multiple gravel patches could be overlapping in the same area, e.g. near the docking bay / airship, so we don't add an extra seeker alert for each one (the loudest one will alert the seekers anyway)
                    if (standingOnSand && inGravelPatch == 0)
                    {
                        // The counter is shared between walking and sprinting. With a 0.35 s
                        // sprint step, one alert every 3 steps gives about one alert per 1.05 s.
                        footstepsSeekerAlertCount = (footstepsSeekerAlertCount + 1) % 3;
                        if (footstepsSeekerAlertCount == 0) { player.seekerAlertSystem.Server_RegisterNoise(transform.position, sprintingNoise); }
                    }

                    player.Sprint();
                }
                else
                {
                    volumeScale = 1;

                    // Alert seekers
                    // Multiple gravel patches could be overlapping in the same area, e.g. near the docking bay / airship, so we don't add an extra seeker alert for each one (the loudest one will alert the seekers anyway)
                    if (standingOnSand && inGravelPatch == 0)
                    {
                        footstepsSeekerAlertCount = (footstepsSeekerAlertCount + 1) % 3;
                        if (footstepsSeekerAlertCount == 0) { player.seekerAlertSystem.Server_RegisterNoise(transform.position, walkingNoise); }
                    }
                }

                // Determine footsteps sound
                if (inWater)
                {
                    lastWaterFootstepSoundIndex = GetFootstepSoundIndex(waterFootstepsSounds.Length, lastWaterFootstepSoundIndex);
                    AudioClip clip = waterFootstepsSounds[lastWaterFootstepSoundIndex];
                    audioSource.PlayOneShot(clip, waterFootstepsVolume * volumeScale);
                }
                else if (inGravelPatch > 0)
                {
                    // Alert seekers
                    player.seekerAlertSystem.Server_RegisterNoise(transform.position, gravelNoise);

                    // Play sound
                    lastGravelFootstepSoundIndex = GetFootstepSoundIndex(gravelFootstepsSounds.Length, lastGravelFootstepSoundIndex);
                    AudioClip clip = gravelFootstepsSounds[lastGravelFootstepSoundIndex];
                    audioSource.PlayOneShot(clip, gravelFootstepsVolume * volumeScale);
                }
                else if (standingOnSand)
                {
                    lastSandFootstepSoundIndex = GetFootstepSoundIndex(sandFootstepsSounds.Length, lastSandFootstepSoundIndex);
                    AudioClip clip = sandFootstepsSounds[lastSandFootstepSoundIndex];
                    audioSource.PlayOneShot(clip, sandFootstepsVolume * volumeScale);
                }
                else
                {
                    lastHardSurfaceFootstepSoundIndex = GetFootstepSoundIndex(hardSurfaceFootstepsSounds.Length, lastHardSurfaceFootstepSoundIndex);
                    AudioClip clip = hardSurfaceFootstepsSounds[lastHardSurfaceFootstepSoundIndex];
                    audioSource.PlayOneShot(clip, hardSurfaceFootstepsVolume * volumeScale);
                }
            }
        }

        /// <summary>
        /// Determines which footstep sound to use for the one-shot audio clip.
        /// </summary>
        /// <param name="length">The length of the footstep sounds array.</param>
        /// <param name="lastIndex">The last index used in the array.</param>
        private int GetFootstepSoundIndex(int length, int lastIndex)
        {
            // For two or more clips, the loop picks a random index until it differs from the last
            // one. This means the same clip never plays twice in a row.
            if (length == 0) { return -1; }
            if (length == 1) { return 0; }

            // Return the next index with randomness
            int index = lastIndex;
            // If lastIndex is outside 0 to length-1, the first random pick is always accepted.
            while (index == lastIndex) { index = Random.Range(0, length); }
            return index;
        }

        /// <summary>
        /// Plays breathing sounds while the player is sprinting.
        /// </summary>
        private IEnumerator SprintingBreath()
        {
            while (true)
            {
                yield return new WaitForSeconds(timeBetweenSprintingBreaths);

                // Play a breath sound
                audioSource.PlayOneShot(sprintingBreathSounds[nextSprintingBreathIndex], sprintingBreathVolume);

                // Prepare the next breath sound
                nextSprintingBreathIndex = (nextSprintingBreathIndex + 1) % sprintingBreathSounds.Length;
            }
        }

        /// <summary>
        /// Sets whether or not the player's inputs are blocked. If true, they can't use the movement keys to move around.
        /// </summary>
        public void SetInputActive(bool active)
        {
            inputBlocked = !active;

            // Reset input
            if (inputBlocked)
            {
                // Clearing the inputs stops the player from continuing to move with the last held
                // direction while Update is skipped.
                inputX = 0f;
                inputZ = 0f;
                inputSprint = false;
                inputJump = false;
            }
        }

        /// <summary>
        /// Method needed to support UNET versioning of network info across builds.
        /// </summary>
        private void UNetVersion()
        {
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            return false;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
        }
    }
}
