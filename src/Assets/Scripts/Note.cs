using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// A collectible whose MusicKey names the track that fades in while it is held. It flares on pickup
/// and can hurt enemies through attackCollider.
/// </summary>
public class Note : MonoBehaviour
{

    [SerializeField] string musicKey;
    Animator animator;
    public AudioSource sfxPickup;

    // Use this info to visually boost the note when picked up
    SpriteRenderer spriteRenderer;

    // Attack Collider used to damage enemies when it hits them
    public Collider2D attackCollider;

    private void Awake()
    {
        animator = GetComponent<Animator>();
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    private void Start()
    {
        animator.StartPlayback();
        // A random speed per note keeps their animations out of step.
        animator.speed = Random.Range(0.8f, 1.2f);
        attackCollider.enabled = false;
    }

    // Make the note flare
    // Set the layer order to 10 so it goes over any other notes
    // Overall, it should expand and glow and fade out
    IEnumerator VisualFeedback()
    {
        float journey = 0;
        Vector3 origin = transform.localScale;
        Vector3 target = new Vector3(origin.x * 2, origin.y * 2);
        // Needs a Light2D on an active child, which takes the sprite's colour.
        Light2D light = GetComponentInChildren<Light2D>();
        light.color = spriteRenderer.color;
        light.enabled = true;
        AnimationCurve animationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        int originalSortingOrder = spriteRenderer.sortingOrder;
        spriteRenderer.sortingOrder = 10;

        float duration = 0.25f; // seconds
        // Two phases of 0.25 s each. Scale goes to double and the light to 1.5, then both come
        // back, about 0.5 s in total.
        while(journey <= duration)
        {
            journey += Time.deltaTime;
            // The clamp makes the last frame land exactly on the end value even when journey
            // overshoots.
            float percent = Mathf.Clamp01(journey / duration);
            float curvePercent = animationCurve.Evaluate(percent);
            transform.localScale = Vector3.LerpUnclamped(origin, target, curvePercent);
            light.intensity = curvePercent * 1.5f;

            yield return null;
        }
        journey = 0;
        duration = 0.25f; // seconds
        while (journey <= duration)
        {
            journey += Time.deltaTime;
            float percent = Mathf.Clamp01(journey / duration);
            float curvePercent = animationCurve.Evaluate(percent);
            transform.localScale = Vector3.LerpUnclamped(target, origin, curvePercent);
            light.intensity = (1 - curvePercent) * 1.5f;

            yield return null;
        }

        spriteRenderer.sortingOrder = originalSortingOrder;
        light.enabled = false;
    }

    /// <summary>
    /// Enable the pickup collider for the prop component to interact with
    /// </summary>
    public void EnablePickup()
    {
        foreach(Collider2D col in GetComponents<Collider2D>())
        {
            // Only trigger colliders are toggled, and solid colliders stay as they are.
            if (col.isTrigger)
                col.enabled = true;
        }
    }

    /// <summary>
    /// Disable the pickup collider for the prop component to interact with
    /// </summary>
    public void DisablePickup()
    {
        foreach (Collider2D col in GetComponents<Collider2D>())
        {
            if (col.isTrigger)
                col.enabled = false;
        }
    }

    /// <summary>
    /// For easy calling in the Animator
    /// </summary>
    public void ShowVisualFeedback()
    {
        StartCoroutine(VisualFeedback());
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        // Fires on every physics step while the player overlaps, so DisablePickup at the end is
        // what stops repeat pickups.
        if (collision.CompareTag("Player"))
        {
            sfxPickup.Play();
            attackCollider.enabled = false;
            StartCoroutine(VisualFeedback());
            // Needs a PlayerInventory somewhere in the scene.
            FindObjectOfType<PlayerInventory>().PickUp(GetComponent<InventoryItem>());
            DisablePickup();
        }
    }

    public string MusicKey => musicKey;
}
