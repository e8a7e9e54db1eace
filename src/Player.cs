/*
 * Drives a 2D player character each frame. Update reads the keyboard into a single State value.
 * StateActions turns that state into velocity and passes the displacement to Controller2D.Move.
 * Animations then mirrors the state and jump count into Animator parameters. Attack and spawnSword
 * run as coroutines that share the coroutineAllowed flag, so neither can start while the other
 * runs, and each returns the state to Idle when it ends. takeDamage starts a hit window, tracked
 * by timeSinceHit, that gives invincibility, slows Time.timeScale and lowers the music until
 * Update restores them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Player : MonoBehaviour
{
    [Header("Movement")]
    public float jumpHeight = 4;
    public float timeToJumpApex = .4f;
	public float runSpeed = 13;
	public float groundDamping = 20;
	public float inAirDamping = 20;


    [Header("Other")]
    private State state;
    private bool faceRight = true;
    private bool invisible = false;

    private Rigidbody2D rb;
    private Controller2D controller;
    private Animator ani;
    private CameraController cameraController;
    private BGMusicController bgMusicController;
    public GameObject hitSidewayPS;
    private ParticleSystem iFramePS;
    public Transform sword;
    public float hp;
    private BoxCollider2D bc;

    /// <summary>
    /// Units per second. Update zeroes y on every grounded frame so that gravity does not build up
    /// on the ground.
    /// </summary>
    private Vector3 velocity;
    private float jumpVelocity;
    private float gravity;
    private float velocityXSmoothing;
    private bool prevIsGrounded = true;

    [Header("Attacking")]
	public float attackRange;
	public float hitDamage;
	public LayerMask enemyLayer;
	/// <summary>
	/// Colliders already damaged in the current swing, so each enemy takes hitDamage only once per
	/// attack.
	/// </summary>
	private List<Collider2D> enemiesHit;
	private bool coroutineAllowed;
    public int swordSpawns;
    private bool swordSpawned;

    [Header("Audio")]
    public AudioSource runAud;
    public AudioSource slashAud;
    public AudioSource jumpStartAud;
    public AudioSource jumpLandAud;
    public AudioSource gotHitAud;
    private float hitVol = 0.1f;

    [Header("Time Slow & Vignette")]
    private float timeSinceHit;
    public float hitSlowDuration;
    public float hitSlow;
    public float iframeTime;

    [HideInInspector]
    public float horizontalMove;

    /// <summary>
    /// 0 on the ground, 1 after the first jump and 2 after the double jump. It drives both the jump
    /// physics and the jump animations.
    /// </summary>
    private int jumps;
    
    
    void Start()
    {
        timeSinceHit = Mathf.Infinity;
        coroutineAllowed = true;
        enemiesHit = new List<Collider2D>();
        // From h = g·t²/2 at the apex. With jumpHeight 4 and timeToJumpApex 0.4, gravity = -8 /
        // 0.16 = -50 and jumpVelocity = 50 * 0.4 = 20, so the jump peaks 4 units up after 0.4 s.
        gravity = -(2 * jumpHeight) / Mathf.Pow(timeToJumpApex, 2);
        jumpVelocity = Mathf.Abs(gravity) * timeToJumpApex;
        ani = GetComponent<Animator>();
        rb = GetComponent<Rigidbody2D>();
        bc = GetComponent<BoxCollider2D>();
        controller = GetComponent<Controller2D>();
        // Both lookups need objects tagged MainCamera and BackgroundMusic that carry these
        // components; otherwise Start throws a null reference.
        cameraController = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<CameraController>();
        bgMusicController = GameObject.FindGameObjectWithTag("BackgroundMusic").GetComponent<BGMusicController>();
        iFramePS = GetComponent<ParticleSystem>();
        jumps = 0;
        state = State.Idle;
        swordSpawned = false;
    }

    void Update()
    {   
        Debug.Log(state);
        horizontalMove = Input.GetAxisRaw("Horizontal");

        if (controller.CollidingWithEnemy()) {
            takeDamage(5);
        }

        // PassReqs also excludes Attack and Cast, so this block, including the jump reset, waits
        // until a grounded swing or cast has finished.
        if (PassReqs(true, false, false)) { // if grounded, jumps reset 
            velocity.y = 0;

            if (jumps > 0) {
                jumps = 0;
                state = State.Idle;
            }
            // Checks whether Up is held rather than just pressed, so holding it on landing jumps
            // again at once. StateActions still applies the impulse only while jumps is 0.
            if (Input.GetKey(KeyCode.UpArrow)) {
                state = State.Jump;
                JumpStart();
            } else {
                if ((Input.GetKey(KeyCode.LeftArrow) || (Input.GetKey(KeyCode.RightArrow)))) {
                    state = State.Run;
                } else if (state == State.Run) {
                    state = State.Idle;
                }
            }
        } 

        // Only a fresh press with exactly one jump used starts the double jump; after that jumps
        // is 2 and further presses do nothing.
        if (Input.GetKeyDown(KeyCode.UpArrow) && jumps == 1) {
            state = State.DoubleJump;
        }  

        if (Input.GetKey(KeyCode.LeftControl) && PassReqs(true, false, false)) {
            state = State.Crouch;
        } else if (state == State.Crouch) {
            state = State.Idle;
        }

        if (Input.GetKey(KeyCode.Z) && (jumps < 1)) {
            state = State.Attack;
        }

        // The cast is allowed only from Idle or Run. Because spawnSword sets swordSpawned and
        // nothing here clears it, only one cast happens per scene load.
        if (Input.GetKeyDown(KeyCode.X) && (!swordSpawned) && (state == State.Idle || state == State.Run)) {
            if (coroutineAllowed) {
                state = State.Cast;
                StartCoroutine(spawnSword());
            }
        }

        if (Input.GetKeyDown(KeyCode.R)) {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        if (Input.GetKeyDown(KeyCode.V)) {
            takeDamage(1);
        }

        // Landing is a false-to-true change in isGrounded. The landing sound is skipped during the
        // hit slowdown.
        if (!prevIsGrounded && controller.collisions.isGrounded && timeSinceHit > hitSlowDuration) {
            JumpLand();
        } 
        prevIsGrounded = controller.collisions.isGrounded;

        // Uses unscaled time so the slowdown lasts hitSlowDuration real seconds even while
        // timeScale is hitSlow.
        timeSinceHit += Time.unscaledDeltaTime;
        if (timeSinceHit > hitSlowDuration) {
            Time.timeScale = 1;
            bgMusicController.fadeVol(hitVol, bgMusicController.startingVol, 0.1f);
        }

        // StateActions runs after the input checks, so this frame's final state drives movement.
        // Animations runs last so it sees the updated jump count.
        StateActions();
        Animations();   
    }

    /// <summary>
    /// Returns true only when grounding matches isGrounded, the state is Attack exactly when
    /// isAttacking is set, and the state is Cast exactly when isCasting is set. For example, (true,
    /// false, false) while grounded in Run gives true, and in Attack gives false.
    /// </summary>
    bool PassReqs(bool isGrounded, bool isAttacking, bool isCasting) {
        if (controller.collisions.isGrounded != isGrounded) {
            return false;
        } else if (((state != State.Attack) && isAttacking) || state == State.Attack && !isAttacking) {
            return false;
        } else if (((state != State.Cast) && isCasting) || state == State.Cast && !isCasting) {
            return false;
        } else return true;
    }

    void Animations() {
        if (state == State.Run) {
            ani.SetFloat("Speed", 1);
        } else {
            ani.SetFloat("Speed", 0);
        }
        if (state == State.Attack) {
            ani.SetBool("Attacking", true);
        } else {
            ani.SetBool("Attacking", false);
        }
        if (state == State.Crouch) {
            ani.SetBool("Crouch", true);
        } else {
            ani.SetBool("Crouch", false);
        }
        if (state == State.Cast) {
            ani.SetBool("Cast", true);
        } else {
            ani.SetBool("Cast", false);
        }

        if (jumps == 0) {
            ani.SetBool("Jump", false);
            ani.SetBool("Sword Jump", false);
        } 
        if (jumps == 1) {
            ani.SetBool("Jump", true);
        }
        // During the double jump, Sword Jump shows while rising; once velocity.y turns negative,
        // the plain Jump pose takes over.
        if (jumps == 2) {
            if (velocity.y < 0) {
                ani.SetBool("Jump", true);
                ani.SetBool("Sword Jump", false);
            }

            else ani.SetBool("Sword Jump", true);
        }
    }

    void StateActions() {
        // Gated on jumps, so the impulse is applied once even though the state stays Jump for
        // several frames.
        if (state == State.Jump) {
            if (jumps == 0) {
                velocity.y = jumpVelocity;    
                jumps++;
            }

        } 
        if (state == State.DoubleJump) {
            if (jumps == 1) {
               // The second jump is 80% of the first (20 * 0.8 = 16 with the defaults) and
               // replaces any downward speed.
               velocity.y = (jumpVelocity * 0.8f); 
               jumps++;
            }
        }
        if (state == State.Attack) {
            if (coroutineAllowed) {
                StartCoroutine(Attack());
            }
        } 
        // Crouching makes the sprite 40% opaque and sets invisible; every other state restores
        // full opacity.
        if (state == State.Crouch) {
            Color tempColor = GetComponent<SpriteRenderer>().color;
            tempColor.a = 0.4f;
            GetComponent<SpriteRenderer>().color = tempColor;
            invisible = true;
        } else {
            Color tempColor = GetComponent<SpriteRenderer>().color;
            tempColor.a = 1f;
            GetComponent<SpriteRenderer>().color = tempColor;
            invisible = false;
        }

        // Attacking, casting or crouching stop horizontal motion at once instead of smoothing it
        // down.
        if ((state != State.Attack) && (state != State.Cast) && (state != State.Crouch)) {
            if (horizontalMove != 0 && timeSinceHit > hitSlowDuration) { // players face acording to controls unless they are hit 
                if (horizontalMove > 0) {
                    faceRight = true;
                } else {
                    faceRight = false;
                }
            } 
            
            Flip();

            var targetVelocityX = horizontalMove * runSpeed;
            // SmoothDamp's smoothTime is 1 / damping, so larger damping values reach runSpeed sooner.
            velocity.x = Mathf.SmoothDamp(velocity.x, targetVelocityX, ref velocityXSmoothing, 1 / ((controller.collisions.isGrounded) ? groundDamping : inAirDamping));
        } else {
            velocity.x = 0;
        }
        velocity.y += gravity * Time.deltaTime;

        // Move takes a displacement, so the velocity is scaled by this frame's deltaTime.
        controller.Move(velocity * Time.deltaTime);
    }

    /// <summary>
    /// Runs for about 0.35 s of scaled time. It samples a circle of attackRange centred 0.8 units
    /// toward the facing side and deals damage only between 0.1 and 0.2 s. Each collider on
    /// enemyLayer needs an Enemy component.
    /// </summary>
    IEnumerator Attack()
	{
		coroutineAllowed = false;
		enemiesHit.Clear();
		float t = 0;

		float sign = Mathf.Sign(transform.localScale.x);

		while (t < 0.35f)
		{
			Collider2D[] enemyCollider = Physics2D.OverlapCircleAll(transform.position + new Vector3(sign * 0.8f, 0), attackRange, enemyLayer);

			if (t > 0.1 && t < 0.2)
			{
				for (int i = 0; i < enemyCollider.Length; i++)
				{
					if (!enemiesHit.Contains(enemyCollider[i]))
					{
						enemyCollider[i].GetComponent<Enemy>().TakeDamage(hitDamage);
						enemiesHit.Add(enemyCollider[i]);
					}
				}
			}
			t += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
        state = State.Idle;
		coroutineAllowed = true;
	}

    /// <summary>
    /// After a 0.5 s cast delay, spawns swordSpawns copies at one point 1.3 units in front. It then
    /// holds Cast for another 0.15 s before input can act again.
    /// </summary>
    IEnumerator spawnSword () {
        coroutineAllowed = false;
        yield return new WaitForSeconds(0.5f);
        swordSpawned = true;
        float sign = Mathf.Sign(transform.localScale.x);
        for (int i = 0; i < swordSpawns; i++) {
            Instantiate(sword, transform.position + new Vector3(1.3f * sign, 0, 0), Quaternion.identity);
        }
        yield return new WaitForSeconds(0.15f);
        coroutineAllowed = true;
        state = State.Idle;
    }

    public void takeDamage(float damage) {
        // Hits within iframeTime of the last accepted hit are ignored entirely. An accepted hit
        // resets timeSinceHit, which starts both the invincibility window and the slowdown.
        if (timeSinceHit > iframeTime) {
            gotHitAud.Play();
            timeSinceHit = 0;
            bgMusicController.setFading(false);
            bgMusicController.setVolume(hitVol);
            cameraController.shake(0.15f, 0.2f);
            // Two bursts rotated 180° apart about x, so the particles spray to both sides.
            Instantiate(hitSidewayPS, this.transform.position, Quaternion.Euler(0, 90, 0));
            Instantiate(hitSidewayPS, this.transform.position, Quaternion.Euler(180, 90, 0));
            iFramePS.Play();
            Time.timeScale = hitSlow;
            hp -= damage;
            Debug.Log("Player Damage Taken: " + damage);
            if (hp <= 0) state = State.Dead;
        }
    }

    /// <summary>
    /// Negates localScale.x whenever its sign disagrees with faceRight, which mirrors the object
    /// and its children while keeping the scale's magnitude.
    /// </summary>
    void Flip() {
        var tempLocalScale = transform.localScale;

        if ((faceRight && tempLocalScale.x < 0) || (!faceRight && tempLocalScale.x > 0)) { // if facing opposite way (left and scale is normal or as left right and scale is flipped)
            tempLocalScale.x *= -1; // flip the scale (flip everything in x)
        }
        transform.localScale = tempLocalScale;
    }

    public State GetState()
    {
        return state;
    }

    public bool GetFaceRight()
    {
        return faceRight;
    }

    public bool GetInvisible() {
        return invisible;
    }

    private void OnDrawGizmosSelected() // only draws when selected (when click the object in the game to look at it, gives player an idea of how far they are going to attack)
	{
		Gizmos.color = Color.red;
		float sign = Mathf.Sign(transform.localScale.x);
		Gizmos.DrawWireSphere(transform.position + new Vector3(sign * 0.8f, 0), attackRange);
	}

    public void Footstep() {
        // A random ±5% pitch keeps repeated footsteps from sounding identical.
        runAud.pitch = 1 + Random.Range(-0.05f, 0.05f);
        runAud.Play();
    }

    public void Slash() {
        // The ground slash is pitched 5–10% low at volume 0.25, while JumpSlash is pitched 15–20%
        // high and plays quieter.
        slashAud.pitch = 1 + Random.Range(-0.1f, -0.05f);
        slashAud.volume = 0.25f;
        slashAud.Play();
    }

    public void JumpSlash() {
        slashAud.pitch = 1 + Random.Range(0.15f, 0.2f);
        slashAud.volume = 0.15f;
        slashAud.Play();
    }

    public void JumpStart() {
        jumpStartAud.Play();
    }

    public void JumpLand() {
        jumpLandAud.pitch = 1 + Random.Range(0.05f, 0.15f);
        jumpLandAud.Play();
    }

    public enum State
	{
		Idle,
		Run,
        Crouch,
        Attack,
        Jump,
        DoubleJump,
        Cast,
        Hit,
        Dead
	}
}
