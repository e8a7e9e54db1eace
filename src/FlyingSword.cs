/*
 * Drives a companion sword as a state machine. Each frame, Update checks the current State and
 * either acts directly (the Idle search, firing a shot, dash damage, spin damage ticks) or starts
 * that state's coroutine (SpawnIn, TurnSword, Gather or PerformSpin). The coroutines, ShootSword
 * and CheckStopSword move the state on, so the normal cycle is Spawn → Idle → Shoot → Stop → Turn
 * → Idle. Pressing C diverts it to Gather → Spin → Turn. The shared coroutineAllowed flag stops
 * Update from launching a second coroutine while one runs, and the shared field t is the timer
 * each coroutine steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlyingSword : MonoBehaviour
{

    enum State {Idle, Spawn, Shoot, Stop, Turn, Gather, Spin};

    State state;

    Rigidbody2D rb;

    GameObject player;
    Player playerController;
    TrailRenderer tr;

    public ParticleSystem burstPS;
    public ParticleSystem spinPS;

    GameObject[] enemies;
    public LayerMask enemyLayer;

    public float shootDamage;
    public float spinDamage;
    public float swordSpeed;
    public float floatSpeed;
    public float amplitude;
    public float aggroRange;
    float timeElapsed;

    public float shootAttackRange;
    /// <summary>
    /// True from the moment a shot is fired until CheckStopSword halts the dash; the Stop state
    /// deals contact damage only while it is true.
    /// </summary>
    bool shootAttackDelay;

    public float spinAttackRange;
    public float maxSpinAttack;
    int spinAttackCnt;
    /// <summary>
    /// Seconds between spin damage ticks, set in Start to spinTime / maxSpinAttack; e.g. spinTime 1
    /// and maxSpinAttack 5 give a tick every 0.2 s, so up to 5 ticks land during one spin.
    /// </summary>
    float spinAttackDelay;
    float timeBtwAttack;

    GameObject enemy;
    Vector3 enemyPos;

    /// <summary>
    /// startPos and startDistToTarg are recorded by ShootSword so CheckStopSword can tell when the
    /// sword has flown past the target point.
    /// </summary>
    Vector3 startPos;
    float startDistToTarg;
    float distTrav;
    float rotationZ;

    /// <summary>
    /// Colliders already damaged by the current dash, so an enemy is hit at most once per shot; the
    /// list is cleared when the dash ends or a gather begins.
    /// </summary>
    List<Collider2D> enemiesHit;

    public float turnSpeed;
    /// <summary>
    /// Set to 3 or 4 because the integer Random.Range excludes its maximum; it is how far past the
    /// target the dash must carry before stopping.
    /// </summary>
    float turnDist;
    bool clockwise;
    /// <summary>
    /// Its first four children are the control points of the Bezier curve that TurnSword follows;
    /// UpdateRoute moves and rotates it before each turn.
    /// </summary>
    public Transform route;
    /// <summary>
    /// Each coroutine clears this on entry and sets it back when done, so Update starts a state's
    /// coroutine only once per entry into that state.
    /// </summary>
    bool coroutineAllowed;

    /// <summary>
    /// SpawnIn does not reset this timer, so it relies on the 0 set in Start.
    /// </summary>
    float t;

    public float spinTime;
    // Start is called before the first frame update
    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        tr = GetComponent<TrailRenderer>();
        enemiesHit = new List<Collider2D>();
        enemies = GameObject.FindGameObjectsWithTag("Enemy");
        t = 0f;
        timeElapsed = 0f;
        spinAttackDelay = spinTime / maxSpinAttack;
        coroutineAllowed = true;
        player = GameObject.FindGameObjectWithTag("Player");
        playerController = player.GetComponent<Player>();
        state = State.Spawn;
    }

    // Update is called once per frame
    void Update()
    {   
        timeElapsed += Time.deltaTime;

        ToggleCrouchInvis();

        if (state == State.Spawn) {
            if (coroutineAllowed) {
                StartCoroutine(SpawnIn());
            }
        }
        else {
            if (state == State.Idle) {
                // With no target, the sword hovers and searches every frame. Setting
                // coroutineAllowed here also covers TurnSword's early exit, which returns to Idle
                // without restoring the flag.
                if (enemy == null) {
                    rb.velocity = new Vector3(0f, 0f, 0f);
                    transform.rotation = Quaternion.Euler(0f, 0f, 0f);
                    // Adds amplitude * sin(floatSpeed * time) to y on every frame, so the sword
                    // bobs up and down.
                    transform.position = new Vector2(transform.position.x, transform.position.y + amplitude * Mathf.Sin(floatSpeed * Time.time));
                    enemy = FindClosestEnemy();
                    coroutineAllowed = true;
                }
                else {
                    state = State.Shoot;
                }
            }

            if (state == State.Shoot) {
                // The target position is captured once, so the dash flies at this point even if
                // the enemy then moves.
                enemyPos = enemy.transform.position;
                shootAttackDelay = true;
                ShootSword(enemyPos);
            }

            if (state == State.Stop) {
                CheckStopSword(enemyPos);
                if (shootAttackDelay) {
                    // Every enemyLayer collider within shootAttackRange takes shootDamage, once
                    // per collider because of enemiesHit.
                    Collider2D[] enemies = Physics2D.OverlapCircleAll(transform.position, shootAttackRange, enemyLayer);

                    for (int i = 0; i < enemies.Length; i++)
                    {
                        if (!enemiesHit.Contains(enemies[i])) {
                            enemies[i].GetComponent<Enemy>().TakeDamage(shootDamage);
                            enemiesHit.Add(enemies[i]);
                        }
                    }
                }
            }

            if (state == State.Turn) {
                if (coroutineAllowed) {
                    StartCoroutine(TurnSword());
                }
            }

            if (state == State.Gather) {
                if (coroutineAllowed) {
                    StartCoroutine(Gather());
                }
                // This is reset on every gathering frame so the first Spin frame pushes it past
                // the delay and the first tick lands at once.
                timeBtwAttack = spinAttackDelay;
                spinAttackCnt = 0;
            }

            if (state == State.Spin) {
                if (coroutineAllowed) {
                    StartCoroutine(PerformSpin(spinTime));
                }
                // Spin ticks ignore enemiesHit, so the same enemy can take spinDamage on every
                // tick.
                if (timeBtwAttack > spinAttackDelay && spinAttackCnt < maxSpinAttack) {
                    Collider2D[] enemies = Physics2D.OverlapCircleAll(transform.position, spinAttackRange, enemyLayer);

                    for (int i = 0; i < enemies.Length; i++)
                    {
                        enemies[i].GetComponent<Enemy>().TakeDamage(spinDamage);
                    }
                    timeBtwAttack = 0f;
                    spinAttackCnt++;
                }
                timeBtwAttack += Time.deltaTime;
            }

            // C interrupts Idle, Shoot, Stop or Turn. A running TurnSword sees the new state and
            // releases coroutineAllowed so that Gather can start.
            if (Input.GetKeyDown(KeyCode.C) && state != State.Gather && state != State.Spin && state != State.Spawn) {
                enemiesHit.Clear();
                state = State.Gather;
            }
        }
        
    }

    void FixedUpdate()
    {
        
    }

    /// <summary>
    /// Picks a point 3 or 4 units above the player and -5 to 4 across, faces it and flies toward it
    /// for 0.1 s. It then levels out, pauses 0.2 s and hands over to Idle.
    /// </summary>
    IEnumerator SpawnIn() {
        coroutineAllowed = false;

        Vector3 randomPos = new Vector3(player.transform.position.x + Random.Range(-5, 5), player.transform.position.y + Random.Range(3, 5), player.transform.position.z);

        Vector3 difference = randomPos - transform.position;

        //find the angle in degrees
        rotationZ = Mathf.Atan2(difference.y, difference.x) * Mathf.Rad2Deg;
        //change this angle to the z rotation of the sword
        transform.rotation = Quaternion.Euler(0f, 0f, rotationZ - 90f);

        while (t < 0.1) {
            t += Time.deltaTime;
            
            transform.position = Vector3.MoveTowards(transform.position, randomPos, swordSpeed * Time.deltaTime);

            yield return new WaitForFixedUpdate();
        }
        transform.rotation = Quaternion.Euler(0f, 0f, 0f);

        yield return new WaitForSeconds(0.2f);
        state = State.Idle;
        coroutineAllowed = true;
    }

    /// <summary>
    /// Stops the sword and aims at a point 4 units to the side the player faces. After a 0.2 s
    /// pause with a burst effect, it flies there for 0.5 s and then switches to Spin.
    /// </summary>
    IEnumerator Gather() {
        coroutineAllowed = false;
        rb.velocity = new Vector3(0f, 0f, 0f);

        Vector3 targetPos;

        if (playerController.GetFaceRight()) {
            targetPos = player.transform.position + new Vector3(4f, 0f, 0f);
        }
        else {
            targetPos = player.transform.position + new Vector3(-4f, 0f, 0f);
        }

        Vector3 difference = targetPos - transform.position;

        //find the angle in degrees
        float rotationZ = Mathf.Atan2(difference.y, difference.x) * Mathf.Rad2Deg;
        //change this angle to the z rotation of the sword
        transform.rotation = Quaternion.Euler(0f, 0f, rotationZ - 90f);

        yield return new WaitForSeconds(0.2f);
        burstPS.Play();

        t=0f;

        while (t < 0.5f) {
            t += Time.deltaTime;
            
            transform.position = Vector3.MoveTowards(transform.position, targetPos, swordSpeed * Time.deltaTime);

            yield return new WaitForFixedUpdate();
        }
        state = State.Spin;
        coroutineAllowed = true;
    }

    /// <summary>
    /// Spins at 2000 degrees per second in a random direction for spinTime seconds, while Update
    /// deals the damage. It then dashes for 0.3 s toward a point offset by -6..5 in x and -2..4 in
    /// y, picks a new target and goes to Turn.
    /// </summary>
    IEnumerator PerformSpin(float spinTime) {
        coroutineAllowed = false;

        // This local choice does not change the clockwise field that TurnSword reads.
        bool clockwise = Random.value > 0.5f;

        t = 0f;

        while (t < spinTime) {
            t += Time.deltaTime;

            spinPS.Play();

            if (clockwise) {
                transform.rotation = Quaternion.Euler(0f, 0f, transform.eulerAngles.z - 2000f * Time.deltaTime);
            }
            else {
                transform.rotation = Quaternion.Euler(0f, 0f, transform.eulerAngles.z + 2000f * Time.deltaTime);
            }          

            yield return new WaitForFixedUpdate();
        }

        t = 0f;
        burstPS.Play();

        Vector3 randomPos = new Vector3(transform.position.x + Random.Range(-6, 6), transform.position.y + Random.Range(-2, 5), transform.position.z);
        
        Vector3 difference = randomPos - transform.position;
        //find the angle in degrees
        rotationZ = Mathf.Atan2(difference.y, difference.x) * Mathf.Rad2Deg;
        //change this angle to the z rotation of the sword
        transform.rotation = Quaternion.Euler(0f, 0f, rotationZ - 90f);
        
        while (t < 0.3) {
            t += Time.deltaTime;
            
            transform.position = Vector3.MoveTowards(transform.position, randomPos, swordSpeed * Time.deltaTime);

            yield return new WaitForFixedUpdate();
        }

        // The result may be null; TurnSword then falls back to Idle if a fresh search also finds
        // nothing.
        enemy = FindClosestEnemy();
        state = State.Turn;
        coroutineAllowed = true;
    }

    /// <summary>
    /// Faces the target, sets a constant velocity of swordSpeed toward it and records where the
    /// dash started. It also picks turnDist and the turn direction for the next TurnSword.
    /// </summary>
    void ShootSword(Vector3 targetPos) {
        Vector3 difference = targetPos - transform.position;
        Vector2 direction = difference / difference.magnitude;
        direction.Normalize();
        //find the angle in degrees
        rotationZ = Mathf.Atan2(difference.y, difference.x) * Mathf.Rad2Deg;
        //change this angle to the z rotation of the sword
        transform.rotation = Quaternion.Euler(0f, 0f, rotationZ - 90f);

        turnDist = Random.Range(3, 5);

        clockwise = Random.value > 0.5f;
        burstPS.Play();
        rb.velocity = direction * swordSpeed;
        state = State.Stop;
        startDistToTarg = difference.magnitude;
        startPos = transform.position;
    }

    /// <summary>
    /// Ends the dash once the sword has travelled farther than its starting distance to the target
    /// and is more than turnDist from it. E.g. a target 6 units away with turnDist 4 stops a
    /// straight dash about 10 units from its start.
    /// </summary>
    void CheckStopSword(Vector3 targetPos) {
        distTrav = (startPos - transform.position).magnitude;
        
        float distToTarg = (transform.position - targetPos).magnitude;
        if (distTrav > startDistToTarg && distToTarg > turnDist) {
            enemiesHit.Clear();
            rb.velocity = new Vector3(0f, 0f, 0f);
            shootAttackDelay = false;
            state = State.Turn;
        } 
    }

    

    /// <summary>
    /// Moves the sword along the route's cubic Bezier curve, rotating it 3.8 * turnSpeed degrees
    /// per step, then returns to Idle. t grows by turnSpeed per second, so a turnSpeed of 2
    /// finishes the curve in 0.5 s.
    /// </summary>
    IEnumerator TurnSword() {
        coroutineAllowed = false;
        UpdateRoute();

        Vector2 p0 = route.GetChild(0).position;
        Vector2 p1 = route.GetChild(1).position;
        Vector2 p2 = route.GetChild(2).position;
        Vector2 p3 = route.GetChild(3).position;         

        t=0f;

        while (t < 1f) {
            // A C press aborts the turn, and the flag is restored so Update can start Gather.
            if (state == State.Gather) {
                coroutineAllowed = true;
                yield break;
            }

            if (enemy == null && FindClosestEnemy() == null) {
                state = State.Idle;
                yield break;
            }

            t += Time.deltaTime * turnSpeed;

            // This is the cubic Bezier form, which starts at p0 when t is 0 and ends at p3 when t
            // is 1.
            Vector3 swordPos = Mathf.Pow((1 - t), 3) * p0 + 3 * (Mathf.Pow(1 - t, 2)) * t * p1 + 3 * (1 - t) * (Mathf.Pow(t, 2)) * p2 + Mathf.Pow(t, 3) * p3;

            transform.position = swordPos;

            if (clockwise) {
                transform.rotation = Quaternion.Euler(0f, 0f, transform.eulerAngles.z - 3.8f * turnSpeed);
            }
            else {
                transform.rotation = Quaternion.Euler(0f, 0f, transform.eulerAngles.z + 3.8f * turnSpeed);
            }
            yield return new WaitForFixedUpdate();
        }

        state = State.Idle;
        coroutineAllowed = true;
    }

    /// <summary>
    /// Anchors the route at the sword and sets the last two control points for a left- or
    /// right-hand curve. It then rotates the route by rotationZ, the last aiming angle, so the
    /// curve follows on from the dash.
    /// </summary>
    void UpdateRoute() {
        // This is the quaternion's z component, sin(angle/2) for a pure z rotation, so |z| < 0.7
        // means the sword is turned less than about 89 degrees from upright.
        float swordRot = transform.rotation.z;
        route.position = transform.position;
        if (clockwise) {
            route.GetChild(2).localPosition = new Vector3(-3.86f, -2.53f, 0f);
            route.GetChild(3).localPosition = new Vector3(-2.17f, 0.99f, 0f);
        }
        else {
            route.GetChild(2).localPosition = new Vector3(1.44f, -3.84f, 0f);
            route.GetChild(3).localPosition = new Vector3(2.57f, -0.39f, 0f);
        }

        if (swordRot < 0.7 && swordRot > -0.7) {
            route.rotation = Quaternion.Euler(0f, 0f, rotationZ - 250f);
        }
        else {
            route.rotation = Quaternion.Euler(0f, 0f, rotationZ + 110f);
        }
    }

    /// <summary>
    /// Rescans every object tagged Enemy on each call. It returns null when none exist, since
    /// minDist stays infinite, or when the nearest is beyond aggroRange.
    /// </summary>
    GameObject FindClosestEnemy() {
        enemies = GameObject.FindGameObjectsWithTag("Enemy");

        float minDist = float.PositiveInfinity;
        GameObject closestEnemy = null;
        for (int i = 0; i < enemies.Length; i++)
        {
            
            Vector3 difference = enemies[i].transform.position - transform.position;
            if (difference.magnitude < minDist) {
                minDist = difference.magnitude;
                closestEnemy = enemies[i];
            }
        }
        if (minDist > aggroRange) {
            return null;
        }

        return closestEnemy;
    }

    /// <summary>
    /// Drops the sword to 0.4 alpha while the player crouches and back to 1 otherwise, keeping its
    /// colour channels.
    /// </summary>
    void ToggleCrouchInvis() {
        Color color = GetComponent<SpriteRenderer>().color;
        if (playerController.GetState() == Player.State.Crouch) {
            color.a = 0.4f;
            GetComponent<SpriteRenderer>().color = color;
        }
        else {
            color.a = 1f;
            GetComponent<SpriteRenderer>().color = color;
        }
    }

    /// <summary>
    /// Shows, in the editor, the radius of the attack for the current state.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        if (state == State.Spin) {
            Gizmos.DrawWireSphere(transform.position, spinAttackRange);
        }
        
        else {
            Gizmos.DrawWireSphere(transform.position, shootAttackRange);
        }
    }
    
}
