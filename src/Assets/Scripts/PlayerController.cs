/*
 * Reads input every frame to drive movement, animation, interaction and a hold-and-release throw
 * of the first carried item. Update stores the input vector, and FixedUpdate turns it into physics
 * movement. Pressing Interact calls Interact on each nearby PlayerInteractable, nearest first.
 * Fire takes an item on press, pulls it toward the player while held, and launches it along the
 * last facing direction on release. Touching an Enemy plays a hit sound and starts a short
 * blinking invulnerability window.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    public float moveSpeed = 5f;

    public PlayerInventory Inventory => GetComponent<PlayerInventory>();

    private Rigidbody2D rb;
    private Collider2D playerCollider;
    private SpriteRenderer spriteRenderer;
    private Animator animator;
    /// <summary>
    /// Last non-zero input direction, kept at unit length; it starts as up (0,1), so a throw before
    /// any movement goes upward.
    /// </summary>
    private Vector2 orientation;

    /// <summary>
    /// Raw axis input written in Update and read by FixedUpdate.
    /// </summary>
    private Vector2 movement;

    /// <summary>
    /// Item taken when Fire is pressed, pulled in while Fire is held, and cleared on release; null
    /// means there is nothing to throw.
    /// </summary>
    private InventoryItem fireContainer;

    /// <summary>
    /// True for the whole Invulnerable coroutine; enemy contacts during that time are ignored.
    /// </summary>
    private bool isInvulnerable = false;

    public AudioSource sfxHit;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        // Fetched as a BoxCollider2D; the interaction overlap and distance sort both measure from
        // this collider.
        playerCollider = GetComponent<BoxCollider2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        animator = GetComponent<Animator>();
        orientation = new Vector2(0, 1);
    }

    void Update()
    {
        // Input
        movement.x = Input.GetAxisRaw("Horizontal");
        movement.y = Input.GetAxisRaw("Vertical");

        // Updated only for non-zero input, so the facing is kept when the player stops, and
        // normalizing a zero vector is never needed.
        if(movement.sqrMagnitude > 0)
        {
            orientation = movement.normalized;
        }

        // Animation

        animator.SetFloat("Horizontal", movement.x);
        animator.SetFloat("Vertical", movement.y);
        // Squared magnitude, so it is 0 when idle and 2 for a full diagonal such as (1,1).
        animator.SetFloat("Speed", movement.sqrMagnitude);

        // Idle input has x = 0, so the sprite unflips when the player stops.
        spriteRenderer.flipX = movement.x < 0f;

        // Interact
        if (Input.GetButtonDown("Interact"))
        {
            ContactFilter2D playerInteractionContactFilter = new ContactFilter2D();
            // Without useTriggers the overlap would skip the trigger colliders that mark
            // interactables.
            playerInteractionContactFilter.useTriggers = true;

            List<Collider2D> interactables = new List<Collider2D>();
            playerCollider.OverlapCollider(playerInteractionContactFilter, interactables);
            interactables.RemoveAll((c) => !c.isTrigger);
            // Keeps only the collider that its nearest parent PlayerInteractable names as
            // interactableCollider, so each interactable appears at most once and other triggers
            // under it are dropped.
            interactables.RemoveAll((c) =>
            {
                PlayerInteractable interactable = c.gameObject.GetComponentInParent<PlayerInteractable>();
                if(interactable == null)
                {
                    return true;
                }
                if(interactable.interactableCollider != c)
                {
                    return true;
                }
                return false;
            });
            // Sorts ascending by distance to the player collider; distances are recomputed on
            // every comparison.
            interactables.Sort((c1, c2) => c1.Distance(playerCollider).distance.CompareTo(c2.Distance(playerCollider).distance));
            // Every remaining interactable is triggered, not only the nearest one.
            interactables.ForEach((c) =>
            {
                c.gameObject.GetComponentInParent<PlayerInteractable>().Interact(this);
            });
        }

        // Fire
        if (Input.GetButtonDown("Fire"))
        {
            // Takes the front inventory item; sortingOrder 10 draws it above other objects while
            // it is pulled in.
            fireContainer = Inventory.Take();
            if (fireContainer != null)
            {
                Note note = fireContainer.GetComponent<Note>();
                if(note != null)
                {
                    Renderer renderer = note.GetComponent<Renderer>();
                    renderer.sortingOrder = 10;
                }
            }
            else
            {
                Debug.Log("No notes to use for ammo");
            }
        }
        if (Input.GetButton("Fire") && fireContainer != null)
        {
            Note note = fireContainer.GetComponent<Note>();
            if (note != null)
            {
                // Moves 10 units per second toward the player, about 0.167 units per frame at 60
                // fps.
                note.transform.position = Vector2.MoveTowards(note.transform.position, transform.position, 10 * Time.deltaTime);
            }
        }
        if (Input.GetButtonUp("Fire"))
        {
            if (fireContainer != null)
            {
                Note note = fireContainer.GetComponent<Note>();
                if (note != null)
                {
                    // Snaps to the player and zeroes the existing velocity and spin, so the launch
                    // force along orientation is the only motion.
                    note.transform.position = transform.position;

                    Renderer renderer = note.GetComponent<Renderer>();
                    renderer.sortingOrder = 0;

                    Rigidbody2D noteRb = note.GetComponent<Rigidbody2D>();
                    noteRb.velocity = new Vector2(0, 0);
                    noteRb.angularVelocity = 0;
                    noteRb.AddForce(orientation * 1000);
                    note.attackCollider.enabled = true;
                    // Pickup is enabled only after 0.3 seconds.
                    StartCoroutine(SetNotePickupabilityTrue(note));
                    StartCoroutine(NoteIsFlyingThroughTheAir(note));
                }
                fireContainer = null;
            }
            else
            {
                Debug.Log("No notes to use for ammo");
            }
        }
    }

    private IEnumerator SetNotePickupabilityTrue(Note note)
    {
        yield return new WaitForSeconds(0.3f);
        note.EnablePickup();
    }

    /// <summary>
    /// Lights the note: intensity eases from 0 to 1.5 over 0.1 s, then back to 0 over 0.5 s, and
    /// the light is switched off. The Clamp01 call makes the last frame of each loop reach exactly
    /// 1.5 or 0.
    /// </summary>
    private IEnumerator NoteIsFlyingThroughTheAir(Note note)
    {
        var light = note.GetComponentInChildren<UnityEngine.Experimental.Rendering.Universal.Light2D>();
        float flyingTime = 0;
        light.enabled = true;

        AnimationCurve curve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        float flyingDuration = 0.1f;
        while (flyingTime <= flyingDuration)
        {
            flyingTime += Time.deltaTime;
            float lerpValue = Mathf.Clamp01(flyingTime / flyingDuration);
            float curveValue = curve.Evaluate(lerpValue);
            light.intensity = curveValue * 1.5f;

            yield return null;
        }
        flyingTime = 0;
        flyingDuration = 0.5f;

        while (flyingTime <= flyingDuration)
        {
            flyingTime += Time.deltaTime;
            float lerpValue = Mathf.Clamp01(flyingTime / flyingDuration);
            float curveValue = curve.Evaluate(lerpValue);
            light.intensity = (1 - curveValue) * 1.5f;

            yield return null;
        }

        light.enabled = false;
    }
    /// <summary>
    /// Turns off collision for each contact's collider pair, and it stays off after this contact
    /// ends.
    /// </summary>
    void ignoreCollision(Collision2D collision)
    {
        List<ContactPoint2D> contacts = new List<ContactPoint2D>();
        collision.GetContacts(contacts);
        foreach (var contact in contacts)
        {
            if (contact.collider != null && contact.otherCollider != null)
            {
                Physics2D.IgnoreCollision(contact.collider, contact.otherCollider);
            }
        }
    }
    void OnCollisionEnter2D(Collision2D collision)
    {
        // Objects tagged InventoryItem stop colliding with the player after the first touch.
        if (collision.gameObject.tag == "InventoryItem")
        {
            ignoreCollision(collision);
        }

        if(collision.gameObject.GetComponent<Enemy>() != null && !isInvulnerable)
        {
            sfxHit.Play();
            StartCoroutine(Invulnerable());
        }
    }

    /// <summary>
    /// Four blinks of 0.1 s at alpha 0.25 followed by 0.1 s at the original color, so
    /// invulnerability lasts about 0.8 s.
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
            spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, blinkAlpha);
            yield return new WaitForSeconds(blinkDuration);
            spriteRenderer.color = origColor;
            yield return new WaitForSeconds(blinkDuration);
            numBlinks--;
        }
        isInvulnerable = false;
    }

    void OnTriggerEnter2D(Collider2D collision)
    {

        // Looks on the trigger's own object, not its parents as the Interact lookup does.
        PlayerInteractable playerInteractable = collision.gameObject.GetComponent<PlayerInteractable>();
        if(playerInteractable != null)
        {
            playerInteractable.SetPlayerInRange(true);
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        PlayerInteractable playerInteractable = collision.gameObject.GetComponent<PlayerInteractable>();
        if (playerInteractable != null)
        {
            playerInteractable.SetPlayerInRange(false);
        }
    }

    /// <summary>
    /// Example: moveSpeed 5 with a 0.02 s step moves 0.1 units per step along each full axis.
    /// </summary>
    void FixedUpdate()
    {
        // Movement
        rb.MovePosition(rb.position + movement * moveSpeed * Time.fixedDeltaTime);
    }
}
