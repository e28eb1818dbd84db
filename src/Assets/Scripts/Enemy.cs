/*
 * Runs a 2D enemy that patrols waypoints, chases and charges the player inside its aggro trigger,
 * and takes damage from fast-moving notes. Update picks a movement direction, with the last known
 * player position overriding the waypoint, then runs charge timers and feeds the animator.
 * FixedUpdate moves the rigidbody along that direction except during a charge, when the AddForce
 * push carries it. Note collisions cost HP and trigger a blinking invulnerability window; at zero
 * HP a Death trigger fires, and DeathAnimationFinished then drops the held items and deactivates
 * the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Enemy : MonoBehaviour
{
    // Pathfinding
    public Transform[] Waypoints;
    /// <summary>
    /// Index into Waypoints; it advances on arrival and wraps back to 0.
    /// </summary>
    int nextWaypoint = 0;

    // AI
    public CircleCollider2D AggroZone;
    public float moveSpeed = 1.2f;

    // Physics components
    Rigidbody2D rb;
    SpriteRenderer spriteRenderer;

    // Animation
    Animator animator;

    Vector2 movement;

    // AI Charge State
    bool isPlayerAggro;
    Vector2 lastKnownPlayerPosition;

    public float chargeForce = 509f;
    public float chargeDuration = 2f;
    public float ChargeCooldown = 6f;
    /// <summary>
    /// The first charge comes after 5 s of aggro, rather than the full cooldown.
    /// </summary>
    float chargeCooldownLeft = 5f;
    bool isInCharge = false;
    float chargeTimeLeft;

    bool isInvulnerable = false;

    public int HP = 2;
    public float ScaleAggroZoneWhenSeen = 1.5f;

    public AudioSource sfxHit, sfxDie;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        animator = GetComponent<Animator>();
    }

    private void Update()
    {
        #region Waypoint pathfinding
        if (Waypoints.Length > 0)
        {
            // Arrival means within 0.1 units of the waypoint.
            if (Vector2.Distance(Waypoints[nextWaypoint].position, rb.position) < 0.1)
            {
                nextWaypoint++;
            }

            // Wraps after the increment so the index stays valid; with 3 waypoints, index 2
            // reached becomes 3, then 0.
            if (nextWaypoint > Waypoints.Length - 1)
            {
                nextWaypoint = 0;
            }

            Vector2 target = Waypoints[nextWaypoint].position;
            movement = target - rb.position;
        }

        #endregion

        #region Player Chase pathfinding
        if (isPlayerAggro)
        {
            // While aggro, this overrides the patrol direction computed above.
            movement = lastKnownPlayerPosition - rb.position;

            chargeCooldownLeft -= Time.deltaTime;
            if (chargeCooldownLeft < 0)
            {
                // The cooldown keeps counting during the charge, so adding chargeDuration leaves 6
                // s of rest after each 2 s charge: 8 s between charge starts.
                chargeCooldownLeft = ChargeCooldown + chargeDuration;
                chargeTimeLeft = chargeDuration;
                isInCharge = true;
                // The push is applied once, when the charge starts; FixedUpdate then leaves the
                // rigidbody to physics until chargeTimeLeft runs out.
                rb.AddForce(movement.normalized * chargeForce);
                Debug.Log(movement.normalized * 1000);
                Debug.Log("Charge!!");
            }

        }
        #endregion

        #region Charge
        if (isInCharge)
        {
            chargeTimeLeft -= Time.deltaTime;
            if (chargeTimeLeft < 0)
            {
                isInCharge = false;
                Debug.Log("Charge over");
            }
        }
        #endregion

        // Normalises only when longer than 1, so near the target it slows; a target 0.5 units away
        // yields half speed.
        if (movement.sqrMagnitude > 1)
        {
            movement = movement.normalized;
        }

        animator.SetFloat("Horizontal", movement.x);
        animator.SetFloat("Vertical", movement.y - 0.1f);
        animator.SetFloat("Speed", movement.sqrMagnitude);
        // Flips the sprite when moving right.
        spriteRenderer.flipX = movement.x > 0;
    }

    private void FixedUpdate()
    {
        // Skipping MovePosition during a charge keeps it from overriding the force-driven motion.
        if (!isInCharge)
        {
            rb.MovePosition(rb.position + movement * moveSpeed * Time.fixedDeltaTime);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            isPlayerAggro = true;
            // Grows the zone while the player is seen and divides it back on exit; a radius of 2
            // becomes 3, then 2 again.
            AggroZone.radius *= ScaleAggroZoneWhenSeen;
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        // The position is frozen during a charge, so the charge and the chase that follows aim at
        // where the player was before it began.
        if (collision.CompareTag("Player") && !isInCharge)
        {
            lastKnownPlayerPosition = collision.gameObject.transform.position;
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            isPlayerAggro = false;
            AggroZone.radius /= ScaleAggroZoneWhenSeen;
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        Note note = collision.gameObject.GetComponent<Note>();
        // HP > 0 stops further hits once the death animation has started.
        if (note != null && !isInvulnerable && HP > 0)
        {
            // If the note has no Rigidbody2D, the null-lifted comparison is false and no damage is
            // taken; otherwise its speed must exceed 5.
            if (note.GetComponent<Rigidbody2D>()?.velocity.magnitude > 5)
            {
                HP--;
                sfxHit.Play();
                if (HP == 0)
                {
                    animator.SetTrigger("Death");
                    sfxDie.Play();
                }
                else
                {
                    StartCoroutine(Invulnerable());
                }
            }
        }
    }

    /// <summary>
    /// 4 blinks of 0.1 s faded plus 0.1 s restored give 0.8 s of invulnerability.
    /// </summary>
    IEnumerator Invulnerable()
    {
        int numBlinks = 4;
        float blinkDuration = 0.1f;
        float blinkAlpha = 0.25f;
        isInvulnerable = true;
        Color origColor = spriteRenderer.color;
        while(numBlinks > 0)
        {
            // Only alpha changes; the colour saved before the loop is restored after each blink.
            spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, blinkAlpha);
            yield return new WaitForSeconds(blinkDuration);
            spriteRenderer.color = origColor;
            yield return new WaitForSeconds(blinkDuration);
            numBlinks--;
        }
        isInvulnerable = false;
    }

    public void DeathAnimationFinished()
    {
        Debug.Log("Enemy died");
        // Requires a PropInventory on this object.
        GetComponent<PropInventory>().Drop();
        gameObject.SetActive(false);
    }
}
