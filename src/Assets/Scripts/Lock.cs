/*
 * Works as a lock slot that accepts its required item from the player. Unlocking lights its child
 * Light2Ds in the sprite's colour, shows the slot indicator and asks the owning Door to recheck.
 * While the global flag is set by GlobalUnlocker, interaction is ignored. Setting that flag true
 * returns any slotted item to the player and lights the lock; setting it false turns it dark.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

public class Lock : MonoBehaviour, IPlayerInteractable
{

    [SerializeField] private GameObject m_noteslotindicator;

    [SerializeField] InventoryItem requiredInventoryItem;
    [SerializeField] bool isLocalUnlocked;
    [SerializeField] bool isGlobalUnlocked;
    private SpriteRenderer m_spriterenderer;

    private PropInventory inventory;

    /// <summary>
    /// Resolved on each access by searching all doors, inactive ones included, for the first that
    /// lists this lock; CheckLocks calls need such a door to exist.
    /// </summary>
    private Door Door => FindObjectsOfType<Door>(true)
        .Where(d => d.Locks.Contains(this))
        .FirstOrDefault();
    
    // Start is called before the first frame update
    void Start()
    {
        m_spriterenderer = GetComponent<SpriteRenderer>();
        inventory = GetComponent<PropInventory>();
    }

    void LightOn()
    {
        // includeInactive is true so that lights deactivated by LightOff are found again.
        Light2D[] lights = GetComponentsInChildren<Light2D>(true);

        foreach(Light2D light in lights)
        {
            light.color = m_spriterenderer.color;
            light.gameObject.SetActive(true);
        }
    }

    void LightOff()
    {
        Light2D[] lights = GetComponentsInChildren<Light2D>(true);

        foreach (Light2D light in lights)
        {
            light.gameObject.SetActive(false);
        }
    }

    public void OnPlayerInteract(PlayerController player)
    {
        // While globally unlocked, interaction does nothing, so the slotted item can't be taken
        // out here.
        if (!isGlobalUnlocked)
        {
            if (!isLocalUnlocked)
            {
                if (player.Inventory.HasItem(requiredInventoryItem))
                {
                    Debug.Log("Unlocking door with " + requiredInventoryItem.name);
                    inventory.Place(player.Inventory.Take(requiredInventoryItem));
                    isLocalUnlocked = true;
                    LightOn();
                    // Runs after isLocalUnlocked is set so the door sees the new state through
                    // IsUnlocked.
                    Door.CheckLocks();
                    m_noteslotindicator.SetActive(true);
                }
                else
                {
                    Debug.Log("Can't unlock door, missing " + requiredInventoryItem.name);
                }
            }
            else
            {
                Debug.Log("Locking door, grabbing " + requiredInventoryItem.name);
                inventory.ReturnAllItemsToPlayer(player);
                isLocalUnlocked = false;
                LightOff();
                Door.CheckLocks();
                m_noteslotindicator.SetActive(false);
            }
        }
    }

    private void LockGlobal()
    {
        // The setter assigns isGlobalUnlocked before calling this, so the door check already sees
        // the lock as no longer globally unlocked.
        Door.CheckLocks();
        LightOff();
        m_noteslotindicator.SetActive(false);
        isLocalUnlocked = false;
    }

    private void UnlockGlobal()
    {
        // Any item slotted locally goes back to the player, since the global unlock replaces it;
        // clearing isLocalUnlocked afterwards doesn't close the door because IsUnlocked is already
        // true via the global flag.
        inventory.ReturnAllItemsToPlayer(FindObjectOfType<PlayerController>());
        Door.CheckLocks();
        LightOn();
        m_noteslotindicator.SetActive(true);
        isLocalUnlocked = false;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Same pass-through handling for notes as on the global pedestal.
        if (collision.gameObject.GetComponent<Note>() != null)
        {
            List<ContactPoint2D> contacts = new List<ContactPoint2D>();
            collision.GetContacts(contacts);
            foreach (ContactPoint2D contact in contacts)
            {
                if (contact.collider != null && contact.otherCollider != null)
                {
                    Physics2D.IgnoreCollision(contact.collider, contact.otherCollider);
                }
            }
        }
    }

    public InventoryItem RequiredItem => requiredInventoryItem;
    public bool IsGlobalUnlocked 
    {
        get => isGlobalUnlocked;
        set
        {
            isGlobalUnlocked = value;
            if (value)
            {
                UnlockGlobal();
            } else
            {
                LockGlobal();
            }
        }
    }

    /// <summary>
    /// The lock counts as open if either source unlocks it.
    /// </summary>
    public bool IsUnlocked => IsGlobalUnlocked || isLocalUnlocked;
}
