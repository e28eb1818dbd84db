/*
 * Marks an object the player can use. Interact forwards the call to every IPlayerInteractable
 * component on the same object. SetPlayerInRange toggles an outline shader flag on all child
 * renderers.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

public class PlayerInteractable : MonoBehaviour
{
    /// <summary>
    /// The one collider that PlayerController accepts as this object's interaction trigger.
    /// </summary>
    public Collider2D interactableCollider;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void Interact(PlayerController player)
    {
        var components = GetComponents<IPlayerInteractable>();
        foreach(IPlayerInteractable component in components)
        {
            component.OnPlayerInteract(player);
        }
    }

    internal void SetPlayerInRange(bool playerInRange)
    {
        var renderers = gameObject.GetComponentsInChildren<Renderer>();
        foreach (var currentRenderer in renderers)
        {
            if (currentRenderer.sharedMaterial != null)
            {
                // Accessing .material gives each renderer its own material instance, so the flag
                // changes only this object.
                currentRenderer.material.SetInt("_OutlineEnabled", playerInRange ? 1 : 0);
            }
        }
    }
}

public interface IPlayerInteractable
{
    void OnPlayerInteract(PlayerController player);
}
