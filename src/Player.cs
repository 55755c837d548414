/*
 * Drives a 2D platformer character on a Rigidbody2D and tracks its health and hunger.
 * PlayerController calls Move once per frame, which stores input in doJump, doCrouch and
 * moveDirection. FixedUpdate then runs three overlap passes (ground, stairs, triggers) and picks
 * jump, ladder, swim or normal gravity. It also applies horizontal velocity, clears the stored
 * move, and tracks falls for damage. Burning, starving, void and healing damage run as repeating
 * Invoke timers on TickDamage and TickHealing, gated by the isTaking… and isHealing flags, and
 * CheckHunger decides which hunger timer runs. Health changes raise the static OnTakenDamage
 * event, and KillPlayer and RespawnPlayer toggle isDead and justDied and fire EventManager events.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Player : MonoBehaviour
{
    /// <summary>
    /// Force for the next jump: Awake seeds it with m_JumpForce, and FixedUpdate switches it to
    /// stairJumpForce when a stair block is in the way and back to m_JumpForce otherwise.
    /// </summary>
    private float curJumpForce = 0;

    [SerializeField]
    private bool m_AirControl = false;                         // Whether or not a player can steer while jumping;
    [SerializeField]
    private LayerMask m_WhatIsGround;
    [SerializeField]
    private LayerMask m_WhatIsStandingIn;

    [SerializeField]
    private float m_MaxSpeed = 10f;                    // The fastest the player can travel in the x axis.
    [SerializeField]
    private float m_JumpForce = 150f;                  // Amount of force added when the player jumps
    [SerializeField]
    private float stairJumpForce = 50f;                // How much the player auto jumps when on stairs
    [SerializeField]
    private float autoJumpDetectionDistance = 0.1f;    // How far away will the detector be

    /// <summary>
    /// Upward force added per physics step while jump is held on a ladder, scaled by 1 + onLadder /
    /// 2.5: a plain ladder (1) gives 50 × 1.4 = 70 and a Diamond ladder (5) gives 50 × 3 = 150.
    /// </summary>
    [SerializeField]
    private float climbSpeed = 50f;
    /// <summary>
    /// Gravity scale used on a ladder, scaled the same way as climbSpeed: tier 1 gives 6 × 1.4 =
    /// 8.4 and tier 2 gives 6 × 1.8 = 10.8.
    /// </summary>
    [SerializeField]
    private float ladderFallSpeed = 6f;
    private float swimSpeed = 50f;
    /// <summary>
    /// 0 when no ladder overlaps the ground capsule, otherwise the ladder tier read from the
    /// collider's name; reset to 0 at the start of every FixedUpdate.
    /// </summary>
    private int onLadder = 0;

    [Range(0, 1)]
    [SerializeField]
    private float m_CrouchSpeed = .36f;                // Amount of maxSpeed applied to crouching movement. 1 = 100%

    [Header("Character Settings")]
    [Range(0f, 1000f)]
    [SerializeField]
    private float currentPlayerHealth;
    [Range(0f, 10f)]
    [SerializeField]
    private float currentPlayerHunger;
    [Range(0f, 10f)]
    [SerializeField]
    private float hungerDamageThreshold;
    [Range(0f, 10f)]
    [SerializeField]
    private float hungerHealingThreshold;
    [Range(0f, 10f)]
    [SerializeField]
    private float hungerHealingAmount;
    [Range(0f, 10f)]
    [SerializeField]
    private float hungerUsePerHealTick;
    [SerializeField]
    private float maxPlayerHealth = 10f;
    private float maxPlayerHunger = 10f;

    [SerializeField]
    private LayerMask attackingBlockingMask;
    [SerializeField]
    private float hungerDamageTickRate;
    [SerializeField]
    private float hungerHealingTickRate;

    //GameObject spawning
    [SerializeField]
    private Vector2 spawnPosition;

    /// <summary>
    /// Raised with health after the change by TakeDamage, and with 0 damage by HealPlayer and
    /// LoadStats, so listeners can redraw health on any change.
    /// </summary>
    public delegate void TakenDamageEvent(TakenDamageEventArgs args);
    public static event TakenDamageEvent OnTakenDamage;
    public delegate void PlayerRespawnEvent(object sender);
    /// <summary>
    /// Raised by RespawnPlayer with this component as sender, before position and isDead are reset.
    /// </summary>
    public static event PlayerRespawnEvent OnPlayerRespawn;
    /// <summary>
    /// Receives every hunger UI refresh; UseHunger, AddHunger, CanEat and LoadStats all dereference
    /// it.
    /// </summary>
    public HungerManager hungerManager;
    private PlayerController playerController;

    /// <summary>
    /// Set once the airborne player descends faster than 1 unit per second, and cleared on landing
    /// after the fall damage check.
    /// </summary>
    private bool isFalling = false;

    // Where the player is after a jump
    private Vector3 peakJumpPos;
    /// <summary>
    /// Copied from the transform of the last solid ground collider, so fall height is measured to
    /// that block's origin.
    /// </summary>
    private Vector3 landPosition;     //Where the player lands after a fall from a great height    

    [SerializeField] public static float yKillDepth = -10f;
    private Transform m_GroundCheck;    // A position marking where to check if the player is grounded.
    private Transform stairCheck;       // A position marking where to check if player is on stairs
    /// <summary>
    /// Size of the horizontal capsule cast at GroundCheck by the first and third overlap passes.
    /// </summary>
    [SerializeField]
    private Vector2 capsuleSize;
    /// <summary>
    /// Size of the horizontal capsule cast at StairCheck to detect stair blocks.
    /// </summary>
    [SerializeField]
    private Vector2 stairCapsuleSize;

    private bool m_Grounded;            // Whether or not the player is grounded.
    private bool stairGrounded;         // Whether or not stairs are detected under player

    private Transform m_CeilingCheck;   // A position marking where to check for ceilings
    const float k_CeilingRadius = .01f; // Radius of the overlap circle to determine if the player can stand up

    public Animator m_Anim;            // Reference to the player's animator component.
    private Rigidbody2D m_Rigidbody2D;
    private bool doJump = false;
    private bool doCrouch = false;
    private float moveDirection = 0f;
    private bool m_FacingRight = true;  // For determining which way the player is currently facing.

    private float halfheight;

    /// <summary>
    /// Alternates between 1 and 2 in PlayFootStepSound so every second step plays at a lower pitch.
    /// </summary>
    private int footnum = 1;

    //Health - Damage
    private bool isTakingTickDamage = false;
    /// <summary>
    /// Set while the starving TickDamage timer runs; CheckHunger and CancelBurnDamage clear it.
    /// </summary>
    private bool isTakingHungerDamage = false;
    /// <summary>
    /// Set for the five seconds of a lava burn so repeated lava contact does not stack burn timers.
    /// </summary>
    private bool isTakingBurnDamage = false;
    /// <summary>
    /// Set while the TickHealing timer runs, so CheckHunger starts only one healing timer.
    /// </summary>
    private bool isHealing = false;
    /// <summary>
    /// True only for the current physics step, after a WaterBlock is found by an overlap pass.
    /// </summary>
    private bool inWater = false;
    /// <summary>
    /// Blocks damage, healing, fall tracking and new damage timers; set by KillPlayer and cleared
    /// by RespawnPlayer.
    /// </summary>
    public bool isDead = false;

    // Singleton
    public static Player instance;

    /// <summary>
    /// Default spawn that ResetSpawnPoint restores; Awake sets it to (0.5, 13).
    /// </summary>
    private Vector2 originalSpawnPoint;

    //Audio
    public AudioSource footStepsAS;
    /// <summary>
    /// Indexed by AssignCorrectFootAudio: 0 for dirt and plants, 1 soft, 2 stone, 3 wood and 4
    /// metal.
    /// </summary>
    public AudioClip[] playerFootsteps = new AudioClip[4];
    private AudioClip footStepAudio;
    public AudioSource eatingAS;
    public GameObject toolHolder;
    public AudioSource attackingAS;
    /// <summary>
    /// Set when starving damage stops at 1 health, which keeps CheckHunger from restarting starving
    /// damage until TickHealing raises health above 1.
    /// </summary>
    private bool almostDead = false;
    /// <summary>
    /// While set, TakeDamage ignores all hits; KillPlayer sets it and RespawnPlayer clears it one
    /// second later, giving a short grace period after respawn.
    /// </summary>
    private bool justDied = false;

    public Animator damageAnim;

    public float CurrentPlayerHunger
    {
        get
        {
            return currentPlayerHunger;
        }
        set
        {
            currentPlayerHunger = value;
        }
    }

    /// <summary>
    /// Shared buffers for the NonAlloc physics queries, so each query returns at most 10 results;
    /// they are cleared before each query so the loops can stop at the first null entry.
    /// </summary>
    private Collider2D[] colliders;
    private RaycastHit2D[] hits;

    void Awake()
    {
        // Registers this component as the static singleton.
        instance = this;

        // Setting up references.
        stairCheck = transform.Find("StairCheck");
        // Child objects named StairCheck, GroundCheck and CeilingCheck must exist, because
        // FixedUpdate and Move read their positions every step.
        m_GroundCheck = transform.Find("GroundCheck");
        m_CeilingCheck = transform.Find("CeilingCheck");
        m_Anim = GetComponent<Animator>();
        m_Rigidbody2D = GetComponent<Rigidbody2D>();
        curJumpForce = m_JumpForce;
        originalSpawnPoint = new Vector2(0.5f, 13f);

        playerController = GetComponent<PlayerController>();

        // Other systems move the spawn point through these events; LevelLoaded restores saved
        // health and hunger through LoadStats.
        EventManager.StartListeningWithParam("SetPlayerSpawn", SetSpawnPoint);
        EventManager.StartListening("ResetPlayerSpawn", ResetSpawnPoint);
        EventManager.StartListening("LevelLoaded", LoadStats);

        // Buffers sized once here and reused by FixedUpdate and the block-touch checks.
        colliders = new Collider2D[10];
        hits = new RaycastHit2D[10];
    }

    /// <summary>
    /// Runs the physics step in a fixed order: reset per-step flags, overlap passes, a crouch edge
    /// guard, auto jump, then exactly one of jump, ladder, water or normal gravity, then horizontal
    /// velocity, fall tracking and the kill depth check. Movement is skipped while the skin change
    /// window is open, but doCrouch is still cleared.
    /// </summary>
    void FixedUpdate()
    {
        // The overlap passes only ever set these flags to true, so they must start false every
        // step.
        m_Grounded = false;
        onLadder = 0;
        inWater = false;
        stairGrounded = false;

        //Regular ground collisions - 0
        //Ladder - 1, Stone Ladder - 2, Iron Ladder - 3, Gold Ladder - 4, Diamond Ladder - 5

        System.Array.Clear(colliders, 0, colliders.Length);
        // First pass: solid contacts set grounding, landing position and footstep clip, while the
        // tag switch below also runs for trigger colliders, so liquids and ladders are found here
        // too.
        Physics2D.OverlapCapsuleNonAlloc(m_GroundCheck.position, capsuleSize, CapsuleDirection2D.Horizontal, 0, colliders, m_WhatIsGround);

        for (var i = 0; i < colliders.Length; i++)
        {
            if (colliders[i] == null)
                break;

            if (colliders[i].gameObject != gameObject && !colliders[i].isTrigger)
            {
                m_Grounded = true;
                // With several solid contacts, the last one in buffer order decides landPosition
                // and the footstep clip.
                landPosition = colliders[i].transform.position;
                AssignCorrectFootAudio(colliders[i].tag);
            }

            switch (colliders[i].tag)
            {
                case "LIQUID":
                    // Touching liquid moves the fall start to this block, so a later landing
                    // measures fall height from the liquid and not from where the fall began.
                    peakJumpPos = colliders[i].transform.position;

                    if (colliders[i].name == "LavaBlock")
                    {
                        if (!isTakingBurnDamage && !isDead)
                        {
                            isTakingBurnDamage = true;
                            // Ticks at 0, 0.75, 1.5 … 4.5 s, which is seven hits of 1 before the
                            // five-second CancelBurnDamage ends the burn.
                            InvokeRepeating("TickDamage", 0, 0.75f);
                            // isTakingBurnDamage stays set until the burn ends or water puts it
                            // out, so lava contact meanwhile does not start a second burn.
                            Invoke("CancelBurnDamage", 5);
                        }
                    }
                    else if (colliders[i].name == "WaterBlock")
                    {
                        // Water puts out an active burn at once.
                        inWater = true;
                        if (isTakingBurnDamage)
                        {
                            CancelBurnDamage();
                        }
                    }
                    break;
                default:
                    if (colliders[i].name.Contains("Ladder"))
                    {
                        // Grabbing a ladder also resets the fall start, so letting go only counts
                        // height below the ladder block.
                        peakJumpPos = colliders[i].transform.position;

                        if (colliders[i].name.Contains("Stone"))
                        {
                            onLadder = 2;
                        }
                        else if (colliders[i].name.Contains("Iron"))
                        {
                            onLadder = 3;
                        }
                        else if (colliders[i].name.Contains("Gold"))
                        {
                            onLadder = 4;
                        }
                        else if (colliders[i].name.Contains("Diamond"))
                        {
                            onLadder = 5;
                        }
                        else
                        {
                            onLadder = 1;
                        }
                    }
                    break;
            }
        }

        //Stair block collision to detect stairs
        System.Array.Clear(colliders, 0, colliders.Length);
        // Second pass: only solid colliders whose name contains "Stair" set stairGrounded, which
        // Move treats as ground for the animator and the fall check treats as landed.
        Physics2D.OverlapCapsuleNonAlloc(stairCheck.position, stairCapsuleSize, CapsuleDirection2D.Horizontal, 0, colliders, m_WhatIsGround);

        for (var i = 0; i < colliders.Length; i++)
        {
            if (colliders[i] == null)
                break;

            if (colliders[i].gameObject != gameObject && !colliders[i].isTrigger && colliders[i].name.Contains("Stair"))
            {
                stairGrounded = true;
            }
        }

        //Trigger block collision check to check for being inside blocks( ladders/liquids ....)
        //Useful for liquids or when a player clips the side of a block or into it standing
        System.Array.Clear(colliders, 0, colliders.Length);
        // Third pass repeats the ground capsule but handles only triggers; the onLadder == 0 guard
        // keeps a tier already found in the first pass.
        Physics2D.OverlapCapsuleNonAlloc(m_GroundCheck.position, capsuleSize, CapsuleDirection2D.Horizontal, 0, colliders, m_WhatIsGround);

        for (var i = 0; i < colliders.Length; i++)
        {
            if (colliders[i] == null)
                break;

            if (colliders[i].gameObject != gameObject && colliders[i].isTrigger)
            {
                switch (colliders[i].tag)
                {
                    case "LIQUID":
                        peakJumpPos = colliders[i].transform.position;

                        if (colliders[i].name == "LavaBlock")
                        {
                            if (!isTakingBurnDamage && !isDead)
                            {
                                isTakingBurnDamage = true;
                                InvokeRepeating("TickDamage", 0, 0.75f);
                                Invoke("CancelBurnDamage", 5);
                            }
                        }
                        else if (colliders[i].name == "WaterBlock")
                        {
                            inWater = true;
                            if (isTakingBurnDamage)
                            {
                                CancelBurnDamage();
                            }
                        }
                        break;
                    default:
                        if (onLadder == 0 && colliders[i].name.Contains("Ladder"))
                        {
                            peakJumpPos = colliders[i].transform.position;

                            if (colliders[i].name.Contains("Stone"))
                            {
                                onLadder = 2;
                            }
                            else if (colliders[i].name.Contains("Iron"))
                            {
                                onLadder = 3;
                            }
                            else if (colliders[i].name.Contains("Gold"))
                            {
                                onLadder = 4;
                            }
                            else if (colliders[i].name.Contains("Diamond"))
                            {
                                onLadder = 5;
                            }
                            else
                            {
                                onLadder = 1;
                            }
                        }
                        break;
                }
            }
        }

        if (!SkinManager.instance.skinChangeWindowActive)
        {
            // While crouching on the ground, rays 0.4 units to each side look for a front block
            // below; with none on a side, movement toward that side is cancelled, so crouching
            // stops the player at ledges.
            if (m_Grounded && m_Anim.GetBool("Crouch"))
            {
                if (IsPlayerAtEdge(new Vector3(0.4f, -halfheight, 0)))
                {
                    if (moveDirection > 0)
                    {
                        moveDirection = 0;
                    }
                }
                if (IsPlayerAtEdge(new Vector3(-0.4f, -halfheight)))
                {
                    if (moveDirection < 0)
                    {
                        moveDirection = 0;
                    }
                }
            }

            //Auto Jump
            if (moveDirection < 0)
            {
                // Moving left: a stair block in reach always triggers a hop with stairJumpForce,
                // and any other blocking block hops with full force only when autoJump is on. With
                // nothing in the way the force returns to m_JumpForce.
                string blockBlocking = IsPlayerTouchingBlockLeft();
                if (blockBlocking != null)
                {
                    if (blockBlocking.Contains("Stair"))
                    {
                        doJump = true;
                        curJumpForce = stairJumpForce;
                    }
                    else if (playerController.autoJump == true)
                    {
                        doJump = true;
                        curJumpForce = m_JumpForce;
                    }
                }
                else
                {
                    curJumpForce = m_JumpForce;
                }
            }
            else if (moveDirection > 0)
            {
                // Mirror of the left-hand auto jump for rightward movement.
                string blockBlocking = IsPlayerTouchingBlockRight();
                if (blockBlocking != null)
                {
                    if (blockBlocking.Contains("Stair"))
                    {
                        doJump = true;
                        curJumpForce = stairJumpForce;
                    }
                    else if (playerController.autoJump == true)
                    {
                        doJump = true;
                        curJumpForce = m_JumpForce;
                    }
                }
                else
                {
                    curJumpForce = m_JumpForce;
                }
            }

            // A jump needs both a physical ground contact and the animator's Ground flag, which
            // Move also sets from stair contact; each jump costs 0.02 hunger.
            if (m_Grounded && doJump && m_Anim.GetBool("Ground"))
            {
                // Add a vertical force to the player.
                UseHunger(0.02f);
                // Clearing grounding here keeps the landing branch below from running in the same
                // step unless a stair is also detected.
                m_Grounded = false;
                m_Rigidbody2D.AddForce(new Vector2(0f, curJumpForce));
                doJump = false;
            }
            else if (onLadder != 0)
            {
                // On a ladder velocity is zeroed every step, so vertical motion comes only from
                // this step's gravity and force. Crouching holds the player still with gravity 0,
                // and jumping while crouched restores ladder gravity before pushing up.
                if (m_Anim.GetBool("Crouch"))
                {
                    m_Rigidbody2D.gravityScale = 0;
                    m_Rigidbody2D.velocity = Vector2.zero;
                    if (doJump)
                    {
                        // onLadder / 2.5f is float division: tier 2 (Stone) gives 1.8, so gravity
                        // 10.8 and force 90 with the defaults.
                        m_Rigidbody2D.gravityScale = ladderFallSpeed * (1 + (onLadder / 2.5f));
                        m_Rigidbody2D.AddForce(new Vector2(0f, climbSpeed * (1 + (onLadder / 2.5f))));
                    }
                }
                else
                {
                    m_Rigidbody2D.gravityScale = ladderFallSpeed * (1 + (onLadder / 2.5f));
                    m_Rigidbody2D.velocity = Vector2.zero;
                    if (doJump)
                    {
                        m_Rigidbody2D.AddForce(new Vector2(0f, climbSpeed * (1 + (onLadder / 2.5f))));
                    }
                }
            }
            else if (inWater)
            {
                // In water, crouch floats in place with gravity 0; otherwise velocity is zeroed
                // and gravity is 2, and each held-jump step adds swimSpeed upward.
                if (doCrouch)
                {
                    m_Rigidbody2D.gravityScale = 0;
                    m_Rigidbody2D.velocity = Vector2.zero;
                }
                else
                {
                    m_Rigidbody2D.velocity = Vector2.zero;
                    m_Rigidbody2D.gravityScale = 2;
                    if (doJump)
                    {
                        m_Rigidbody2D.AddForce(new Vector2(0, swimSpeed));
                    }
                }
            }
            else
            {
                // Normal gravity applies when not jumping, not on a ladder and not in water.
                m_Rigidbody2D.gravityScale = 4;
            }

            //Hunger usage on walking
            if (moveDirection > 0 || moveDirection < 0)
            {
                // Any horizontal input costs 0.0001 hunger per physics step.
                UseHunger(0.0001f);
            }

            // Move the character
            m_Rigidbody2D.velocity = new Vector2(moveDirection * m_MaxSpeed, m_Rigidbody2D.velocity.y);
            moveDirection = 0;

            if (!m_Grounded && !stairGrounded)
            {
                // A fall starts on a downward speed beyond 1 unit per second, and the position at
                // that moment becomes the height the fall is measured from.
                if (m_Rigidbody2D.velocity.y < -1f && !isFalling && !isDead)
                {
                    isFalling = true;
                    peakJumpPos = gameObject.transform.position;
                }
            }
            else
            {
                if (isFalling)
                {
                    // Worked case: peak y 12.3 and landing block y 4 give 8.3, truncated to 8
                    // blocks, so more than 5 deals 8 / 2 = 4 damage by integer division. A 5.9
                    // drop truncates to 5 and deals nothing.
                    Vector3 distance = peakJumpPos - landPosition;
                    int blocksFallen = (int)distance.y;

                    if (blocksFallen > 5)
                    {
                        TakeDamage(blocksFallen / 2, new Vector3(gameObject.transform.position.x, gameObject.transform.position.y - halfheight, 0));
                    }

                    // Every landing after a tracked fall plays a footstep.
                    PlayerWalkingSound();
                    isFalling = false;
                }
            }

            // The kill depth is offset by the lighting controller's bottom value. Below it the
            // player takes 1 damage every 0.5 s until death, and isTakingTickDamage is only
            // cleared on respawn or when a burn's end cancels the ticks.
            if (gameObject.transform.position.y <= yKillDepth + LightController.instance.bottomMaxPub && !isTakingTickDamage)
            {
                if (!isDead)
                {
                    isTakingTickDamage = true;
                    InvokeRepeating("TickDamage", 0, .5f);
                }
            }
        }
        // Cleared every step, so water floating only continues while Move keeps passing crouch.
        doCrouch = false;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.K) && !isDead)
        {
        }
    }


    /// Burning/Tick Damage
    private void CancelBurnDamage()
    {
        // Invoked five seconds after a lava burn starts, or at once when water is entered during a
        // burn. CancelInvoke by name stops every TickDamage schedule on this component.
        CancelInvoke("TickDamage");
        isTakingBurnDamage = false;
        // That cancel ends starving and void damage too, so they start again if hunger or depth
        // still call for them.
        isTakingHungerDamage = false;
        isTakingTickDamage = false;
        CheckHunger();
    }

    /// Hunger Methods
    private void SetSpawnPoint(Vector2 newSpawnPos, int layer)
    {
        // Handler for the SetPlayerSpawn event; RespawnDelay later respawns the player at this
        // position.
        spawnPosition = newSpawnPos;
    }
    private void ResetSpawnPoint()
    {
        // Handler for ResetPlayerSpawn, which returns the spawn to the default set in Awake.
        spawnPosition = originalSpawnPoint;
    }

    /// <summary>
    /// Repeating tick started by CheckHunger: it spends hunger, then heals, and stops itself once
    /// HealPlayer returns true (full health or unable to heal). Example: health 9.5 healing 1
    /// clamps to 10, returns true and ends the timer. Spending hunger also runs CheckHunger, which
    /// cancels healing once hunger drops between the two thresholds.
    /// </summary>
    private void TickHealing()
    {
        UseHunger(hungerUsePerHealTick);
        if (HealPlayer(hungerHealingAmount))
        {
            CancelInvoke("TickHealing");
            isHealing = false;
        }
        // Once health is back above 1, starving damage may start again.
        if (almostDead && currentPlayerHealth > 1)
        {
            almostDead = false;
        }
    }
    /// <summary>
    /// Shared callback for the burn, starving and void timers, dealing 1 damage per call from a
    /// point below the player's centre.
    /// </summary>
    public void TickDamage()
    {
        if (!isDead)
        {
            if (isTakingHungerDamage)
            {
                // While starving is active this branch handles every TickDamage call, including
                // burn and void ticks. At 1 health or less it cancels all TickDamage schedules
                // instead of hitting, so starving alone never kills.
                if (currentPlayerHealth <= 1)
                {
                    CancelTickDamage();
                    almostDead = true;
                }
                else
                {
                    TakeDamage(1, new Vector3(gameObject.transform.position.x, gameObject.transform.position.y - halfheight, 0));
                }
            }
            else
            {
                TakeDamage(1, new Vector3(gameObject.transform.position.x, gameObject.transform.position.y - halfheight, 0));
            }
        }
        else
        {
            // A timer that fires after death stops all TickDamage schedules.
            CancelTickDamage();
        }
    }
    public void CancelTickDamage()
    {
        CancelInvoke("TickDamage");
    }

    /// <summary>
    /// Drains hunger only while it is above zero, then refreshes the UI and re-runs CheckHunger. At
    /// exactly 0 it does nothing, and a negative value is only reset to 0.
    /// </summary>
    public void UseHunger(float energyUsed)
    {
        if (currentPlayerHunger > 0)
        {
            Mathf.Clamp(currentPlayerHunger -= energyUsed, 0f, 10f);
            // Floors hunger at 0, for example 0.01 − 0.02 becomes 0.
            if (currentPlayerHunger < 0)
            {
                currentPlayerHunger = 0;
            }
            hungerManager.UpdateHungerUI(currentPlayerHunger);
            CheckHunger();
        }
        else if (currentPlayerHunger < 0)
        {
            currentPlayerHunger = 0;
        }
    }
    /// <summary>
    /// Picks one of three hunger bands. With thresholds 2 and 8, hunger 1.5 starts starving, hunger
    /// 9 with health 7 starts healing, and hunger 5 cancels both. The starving band does not cancel
    /// an active heal timer, and the healing band does not cancel active starving.
    /// </summary>
    private void CheckHunger()
    {
        if (currentPlayerHunger <= hungerDamageThreshold)
        {
            if (!isTakingHungerDamage && !almostDead)
            {
                isTakingHungerDamage = true;
                // Unlike the burn and void timers, the first starving tick waits one full
                // interval.
                InvokeRepeating("TickDamage", hungerDamageTickRate, hungerDamageTickRate);
            }
        }
        else if (currentPlayerHunger >= hungerHealingThreshold && currentPlayerHealth < maxPlayerHealth && !isDead)
        {
            if (!isHealing)
            {
                isHealing = true;
                InvokeRepeating("TickHealing", hungerHealingTickRate, hungerHealingTickRate);
            }
        }
        else
        {
            if (isTakingHungerDamage)
            {
                // Cancelling by name also stops any running burn or void ticks.
                CancelInvoke("TickDamage");
                isTakingHungerDamage = false;
            }

            if (isHealing)
            {
                CancelInvoke("TickHealing");
                isHealing = false;
            }
        }
    }

    /// <summary>
    /// Checks whether the player can eat or not by checking if their hunger is full or not
    /// </summary>
    /// <param name="foodAmount">Amount the food causes the player to eat</param>
    /// <returns>Can they eat or not</returns>
    public bool CanEat(float foodAmount)
    {
        // With the default max of 10, eating is allowed while hunger is below 9.5; foodAmount is
        // not checked, and AddHunger clamps any excess.
        if (currentPlayerHunger < maxPlayerHunger - 0.5f) // Can possibly leave some overfill when eating - for max items
        {
            return true;
        }
        else
        {
            // A refused bite still re-runs CheckHunger and refreshes the hunger UI.
            CheckHunger();
            hungerManager.UpdateHungerUI(currentPlayerHunger);
            return false;
        }
    }

    /// <summary>
    /// Adds food and clamps to max, for example hunger 8 plus food 4 gives 10. It always returns
    /// true, and the CheckHunger call may start healing.
    /// </summary>
    public bool AddHunger(float foodAmount)
    {
        //Clamping hunger to a max amount
        if (currentPlayerHunger + foodAmount > maxPlayerHunger)
        {
            currentPlayerHunger = maxPlayerHunger;
        }
        else
        {
            currentPlayerHunger += foodAmount;
        }

        CheckHunger();
        hungerManager.UpdateHungerUI(currentPlayerHunger);
        return true;
    }

    /// Damage/Healing with UI Updates
    public void TakeDamage(float damageAmount, Vector3 damageCauserPos)
    {
        // Ignored while dead or in the one-second grace after respawn. Otherwise it pushes the
        // player away from the source: a source 3 units to the left gives a normalized x of 1 and
        // a force of (2500, 500). The push is skipped while falling, or when the source sits on
        // the player's position, because normalising a zero vector gives NaN.
        if (!isDead && !justDied)
        {
            Vector3 damageCauserPosV3 = new Vector3(damageCauserPos.x, damageCauserPos.y, 0);

            Vector3 normalDirection = gameObject.transform.position - damageCauserPosV3;
            float normalDirectionMagnitude = normalDirection.magnitude;
            Vector3 normalDirectionNormalized = normalDirection / normalDirectionMagnitude;

            if (!isFalling && !float.IsNaN(normalDirectionNormalized.x))
            {
                m_Rigidbody2D.AddForce(new Vector2(normalDirectionNormalized.x, .2f) * 2500);
            }

            currentPlayerHealth -= damageAmount;
            Mathf.Clamp(currentPlayerHealth, 0f, 10f);

            // Re-running CheckHunger lets healing start now that health is below max.
            CheckHunger();
            damageAnim.Play("DamageScreen", 0);
            // Each hit also vibrates the device.
            Handheld.Vibrate();

            if (OnTakenDamage != null)
            {
                OnTakenDamage(new TakenDamageEventArgs(currentPlayerHealth, damageAmount));
            }

            if (currentPlayerHealth <= 0f)
            {
                KillPlayer();
            }
        }
    }

    /// <summary>
    /// Returns true when health reaches max or no heal is possible (already full or dead), and
    /// false while health is still below max. Examples: 9.5 + 1 clamps to 10 and returns true; 7 +
    /// 1 gives 8 and returns false. TickHealing stops on true.
    /// </summary>
    public bool HealPlayer(float healAmount)
    {
        if (currentPlayerHealth < maxPlayerHealth && !isDead)
        {
            if (currentPlayerHealth + healAmount > maxPlayerHealth)
            {
                currentPlayerHealth = maxPlayerHealth;
                if (OnTakenDamage != null)
                {
                    OnTakenDamage(new TakenDamageEventArgs(currentPlayerHealth, 0));
                }
                return true; //fully healed
            }
            else
            {
                currentPlayerHealth += healAmount;
                if (OnTakenDamage != null)
                {
                    OnTakenDamage(new TakenDamageEventArgs(currentPlayerHealth, 0));
                }
                return false; //constantly need checking to see if your healed
            }
        }
        return true;
    }

    private void KillPlayer()
    {
        // OpenInventory toggles, so an open inventory is closed before input is disabled.
        if (playerController.isInventoryOpen())
        {
            playerController.OpenInventory();
        }

        // Temporarily Diabling the player script and Setting is dead
        playerController.enabled = false;
        isDead = true;
        justDied = true;
        // Stops all TickDamage timers. A running heal timer ends on its next tick because
        // HealPlayer returns true while dead.
        CancelTickDamage();

        EventManager.TriggerEvent("PlayerDead");
        EventManager.TriggerEventWithStringFloat("Tracking", "Deaths", 1);
        // The SaveGame event reaches PlayerController.SaveGame, so the save holds health at or
        // below 0. LoadStats then kills the player again when that save is loaded.
        EventManager.TriggerEvent("SaveGame");
    }

    private void ClearJustDied()
    {
        // Ends the post-respawn damage grace started by RespawnPlayer.
        justDied = false;
    }

    public void RespawnDelay()
    {
        // Respawns at the spawn point last set by SetPlayerSpawn or ResetPlayerSpawn.
        RespawnPlayer(spawnPosition);
    }

    public void RespawnPlayer(Vector2 respawnLocation)
    {
        // Restores full health and at least half hunger, for example hunger 3 becomes 5. Both
        // respawn events fire while isDead is still true and before the player is moved, so
        // listeners see the old position.
        playerController.enabled = true;
        currentPlayerHealth = maxPlayerHealth;
        if (currentPlayerHunger < (maxPlayerHunger / 2))
        {
            currentPlayerHunger = maxPlayerHunger / 2;
        }
        Invoke("ClearJustDied", 1f);
        EventManager.TriggerEvent("PlayerRespawned");

        if (OnPlayerRespawn != null)
        {
            OnPlayerRespawn(this);
        }

        // Reset the health and position to a new spawn
        isTakingTickDamage = false;
        isDead = false;
        gameObject.transform.position = respawnLocation;
        m_Rigidbody2D.velocity = Vector2.zero;

        //Clear Inventory
        playerController.InventoryRef.ClearInventorys();
        playerController.SaveGame();
        playerController.RefreshSelectedSlot();
    }

    /// End Health/Hunger Methods

    public void Move(float move, bool crouch, bool jump)
    {
        // If crouching, check to see if the character can stand up
        if (!crouch && m_Anim.GetBool("Crouch"))
        {
            // If the character has a ceiling preventing them from standing up, keep them crouching
            Collider2D ceilingCollider = Physics2D.OverlapCircle(m_CeilingCheck.position, k_CeilingRadius, m_WhatIsGround);
            // Only a solid ceiling keeps the player crouched; trigger blocks such as ladders or
            // liquid overhead do not.
            if (ceilingCollider != null)
            {
                if (!ceilingCollider.isTrigger)
                {
                    crouch = true;
                }
            }
        }

        // Move only records input; FixedUpdate acts on it and then clears moveDirection.
        doJump = jump;
        doCrouch = crouch;

        // Set whether or not the character is crouching in the animator
        m_Anim.SetBool("Crouch", crouch);

        //only control the player if grounded or airControl is turned on
        if (m_Grounded || m_AirControl)
        {
            // Reduce the speed if crouching by the crouchSpeed multiplier
            move = (crouch ? move * m_CrouchSpeed : move);

            // If the input is moving the player right and the player is facing left...
            if (move > 0 && !m_FacingRight)
            {
                // ... flip the player.
                Flip();
            }
            // Otherwise if the input is moving the player left and the player is facing right...
            else if (move < 0 && m_FacingRight)
            {
                // ... flip the player.
                Flip();
            }

            // Without ground or air control, moveDirection stays 0, so FixedUpdate sets horizontal
            // velocity to 0 and the airborne player cannot steer.
            moveDirection = move;
        }

        // Speed uses the crouch-scaled input even when it was not applied, so crouching at full
        // input reports 0.36.
        m_Anim.SetFloat("Speed", Mathf.Abs(move));

        //detects stair so it just thinks it's grounded
        if (stairGrounded)
        {
            // Stair contact counts as ground for the animator, and FixedUpdate reads this Ground
            // flag to allow jumps.
            m_Anim.SetBool("Ground", stairGrounded);
        }
        else
        {
            m_Anim.SetBool("Ground", m_Grounded);
        }

        m_Anim.SetFloat("vSpeed", m_Rigidbody2D.velocity.y);
    }


    /// <summary>
    /// Mirrors the player by negating its x scale, which also mirrors all child objects.
    /// </summary>
    public void Flip()
    {
        // Switch the way the player is labelled as facing
        m_FacingRight = !m_FacingRight;

        // Multiply the player's x local scale by -1
        Vector3 theScale = transform.localScale;
        theScale.x *= -1;
        transform.localScale = theScale;
    }

    /// <summary>
    /// Casts 2 units down from the player's position plus playerSide, against front blocks only,
    /// and returns true when nothing is hit.
    /// </summary>
    private bool IsPlayerAtEdge(Vector3 playerSide)
    {
        //Player edge check for not walking of edges
        Debug.DrawRay(transform.position + playerSide, -Vector2.up * 1.25f, Color.green);

        if (Physics2D.Raycast(transform.position + playerSide, -Vector2.up, 2, 1 << (int)LayerTypes.FRONT_BLOCK).collider == null)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Casts a short ray left at foot height. For the first solid hit that is not a dropped item, a
    /// second ray checks at head height. The lower block's name is returned when the head ray hits
    /// nothing, or hits a trigger or a dropped item. Null is returned when no solid block is at
    /// foot height or when every head-height hit is solid, so a wall two blocks high is not hopped.
    /// </summary>
    private string IsPlayerTouchingBlockLeft()
    {
        Vector3 rayCastDownAdjustment = new Vector3(-0.3f, -0.999f);
        System.Array.Clear(hits, 0, hits.Length);
        Physics2D.RaycastNonAlloc(transform.position + rayCastDownAdjustment, Vector2.left, hits, autoJumpDetectionDistance, 1 << (int)LayerTypes.FRONT_BLOCK);

        for (var i = 0; i < hits.Length; i++)
        {
            if (hits[i].collider == null)
                break;

            if (!hits[i].collider.isTrigger && hits[i].collider.tag != "BaseDropObject")
            {
                Vector3 rayCastDigAdjustment = new Vector3(-0.3f, +0.5f);

                RaycastHit2D[] hitsDig = Physics2D.RaycastAll(transform.position + rayCastDigAdjustment, Vector2.left, autoJumpDetectionDistance, 1 << (int)LayerTypes.FRONT_BLOCK);

                if (hitsDig.Length > 0)
                {
                    for (var k = 0; k < hitsDig.Length; k++)
                    {
                        if (hitsDig[k].collider == null || (hitsDig[k].collider.isTrigger || hitsDig[k].collider.tag == "BaseDropObject"))
                        {
                            return hits[i].collider.name;
                        }
                    }
                }
                else
                {
                    return hits[i].collider.name;
                }
            }
        }
        return null;
    }
    private string IsPlayerTouchingBlockRight()
    {
        // Mirror of IsPlayerTouchingBlockLeft; -Vector2.left points right.
        Vector3 rayCastDownAdjustment = new Vector3(0.3f, -0.999f);
        System.Array.Clear(hits, 0, hits.Length);
        Physics2D.RaycastNonAlloc(transform.position + rayCastDownAdjustment, -Vector2.left, hits, autoJumpDetectionDistance, 1 << (int)LayerTypes.FRONT_BLOCK);

        for (var i = 0; i < hits.Length; i++)
        {
            if (hits[i].collider == null)
                break;

            if (!hits[i].collider.isTrigger && hits[i].collider.tag != "BaseDropObject")
            {
                Vector3 rayCastDigAdjustment = new Vector3(0.3f, +0.5f);

                RaycastHit2D[] hitsDig = Physics2D.RaycastAll(transform.position + rayCastDigAdjustment, -Vector2.left, autoJumpDetectionDistance, 1 << (int)LayerTypes.FRONT_BLOCK);

                if (hitsDig.Length > 0)
                {
                    for (var k = 0; k < hitsDig.Length; k++)
                    {
                        if (hitsDig[k].collider == null || (hitsDig[k].collider.isTrigger || hitsDig[k].collider.tag == "BaseDropObject"))
                        {
                            return hits[i].collider.name;
                        }
                    }
                }
                else
                {
                    return hits[i].collider.name;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Tools and weapons deal their damage value and anything else deals 1. The attack happens only
    /// when at least one mob is in reach: it plays the attack animation on layer 4, wears the held
    /// tool, costs 0.1 hunger and damages every mob found. The return value tells PlayerController
    /// whether the tap was used as an attack.
    /// </summary>
    public bool Attack(ItemBase itemInHand)
    {
        float playerDamage = 0;
        if (itemInHand.itemType == ItemTypes.WEAPONS || itemInHand.itemType == ItemTypes.Tool)
        {
            //Get tool out
            ToolBase toolInHand = itemInHand as ToolBase;
            playerDamage = toolInHand.damage;
        }
        else
        {
            playerDamage = 1;
        }

        if (EnemiesWithinRange().Count > 0)
        {
            m_Anim.Play("CharacterAttackAnimation", 4);
            playerController.DamageCurrentTool();
            UseHunger(0.1f);
            foreach (var mob in EnemiesWithinRange())
            {
                mob.TakeDamage(playerDamage, transform.position, true);
                // The attack sound restarts once for each mob hit.
                attackingAS.Play();
            }
            return true;
        }
        return false;
    }

    private List<BaseMob> EnemiesWithinRange()
    {
        // Mob interaction colliders within radius 9 are children of a BaseMob object. A mob with
        // several such colliders is added once thanks to the Contains check.
        Collider2D[] col = Physics2D.OverlapCircleAll(transform.position, 9, LayerMask.GetMask("MobInteraction"));
        List<BaseMob> enemiesInRange = new List<BaseMob>();

        if (col.Length > 0)
        {
            for (int i = 0; i < col.Length; i++)
            {
                if (!col[i].transform.parent.GetComponent<BaseMob>().isDead)
                {
                    Vector2 normalDirection = col[i].gameObject.transform.parent.position - transform.position;
                    float normalDirectionMagnitude = normalDirection.magnitude;
                    Vector2 normalDirectionNormalized = normalDirection / normalDirectionMagnitude;

                    Vector2 playerMidPoint = new Vector2(transform.position.x, transform.position.y + halfheight);

                    //Player has RayCast toward Mob to see if it is in range (check with between and below)
                    RaycastHit2D rayCheck2D = Physics2D.Raycast(playerMidPoint, normalDirectionNormalized, 2, attackingBlockingMask);

                    if (rayCheck2D && rayCheck2D.collider.gameObject.layer == 11 && rayCheck2D.collider.gameObject != col[i].gameObject)
                    {
                        if (!enemiesInRange.Contains(col[i].transform.parent.GetComponent<BaseMob>()))
                        {
                            enemiesInRange.Add(col[i].transform.parent.GetComponent<BaseMob>());
                        }
                    }
                }
            }
        }

        return enemiesInRange;
    }

    private void AssignCorrectFootAudio(string tag)
    {
        // An unknown tag keeps the previous footstep clip.
        switch (tag)
        {
            case "DIRT":
                footStepAudio = playerFootsteps[0];
                break;
            case "SOFT":
                footStepAudio = playerFootsteps[1];
                break;
            case "STONE":
                footStepAudio = playerFootsteps[2];
                break;
            case "WOOD":
                footStepAudio = playerFootsteps[3];
                break;
            case "METAL":
                footStepAudio = playerFootsteps[4];
                break;
            case "PLANTS":
                footStepAudio = playerFootsteps[0];
                break;
        }
    }

    private void PlayFootStepSound()
    {
        float stepPitch = 1f;

        // Calls alternate: footnum 1 plays at pitch 1 and becomes 2, then footnum 2 plays at a
        // random pitch between 0.75 and 0.85 and resets to 1.
        if (footnum == 2)
        {
            footnum = 1;
            stepPitch -= Random.Range(0.15f, 0.25f);
        }
        else
        {
            footnum++;
        }

        footStepsAS.clip = footStepAudio;
        footStepsAS.pitch = stepPitch;
        footStepsAS.Play();
    }
    public void PlayerWalkingSound()
    {
        footStepsAS.volume = 0.8f;
        PlayFootStepSound();
    }

    public void PlayerSneakingSound()
    {
        footStepsAS.volume = 0.5f;
        PlayFootStepSound();
    }

    public void SaveStats()
    {
        // Called by PlayerController.SaveGame before GameManager writes the save to disk.
        GameManager.instance.savedList.playerSave.hunger = currentPlayerHunger;
        GameManager.instance.savedList.playerSave.health = currentPlayerHealth;

    }

    private void LoadStats()
    {
        // Handler for LevelLoaded. A save with both values at 0 is treated as new and starts at 10
        // and 10; otherwise negative hunger is floored to 0 and health is taken as saved.
        if (GameManager.instance.savedList.playerSave.hunger == 0 && GameManager.instance.savedList.playerSave.health == 0)
        {
            currentPlayerHealth = 10;
            currentPlayerHunger = 10;
        }
        else
        {
            if (GameManager.instance.savedList.playerSave.hunger < 0)
            {
                currentPlayerHunger = 0;
            }
            else
            {
                currentPlayerHunger = GameManager.instance.savedList.playerSave.hunger;
            }
            currentPlayerHealth = GameManager.instance.savedList.playerSave.health;
        }

        if (currentPlayerHealth <= 0)
        {
            // A save made at death still holds health at or below 0, so the player is killed again
            // on load.
            KillPlayer();
        }

        hungerManager.UpdateHungerUI(currentPlayerHunger);

        if (OnTakenDamage != null)
        {
            OnTakenDamage(new TakenDamageEventArgs(currentPlayerHealth, 0));
        }
    }
}

/// <summary>
/// Event data for OnTakenDamage; note that the constructor takes health first and damage second,
/// and heals and loads pass 0 damage.
/// </summary>
public class TakenDamageEventArgs : System.EventArgs
{
    public float damageTaken { get; private set; }
    public float healthRemaining { get; private set; }

    public TakenDamageEventArgs(float healthRemaining, float damageTaken)
    {
        this.healthRemaining = healthRemaining;
        this.damageTaken = damageTaken;
    }
}
