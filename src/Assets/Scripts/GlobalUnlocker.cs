/*
 * Acts as an interactable pedestal that globally unlocks every Lock in the scene needing the same
 * item. When empty and the player holds that item, it takes the item into its PropInventory, shows
 * the unlock sprite, flags the matching locks as globally unlocked and starts the global track.
 * Interacting again returns the items and reverses each of these steps.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GlobalUnlocker : MonoBehaviour, IPlayerInteractable
{
    private BetterAudioManager m_betteraudiomanager;

    [SerializeField] private string m_globalTrackKey;


    private PropInventory inventory;

    [SerializeField] private InventoryItem m_requiredinventoryitem;
    [SerializeField] private GameObject m_unlocksprite;

    private Animator m_animator;
    /// <summary>
    /// True for any held item, not just the required one.
    /// </summary>
    private bool HasNote => inventory.Items.Count > 0;

    void Start()
    {
        inventory = GetComponent<PropInventory>();
        m_betteraudiomanager = FindObjectOfType<BetterAudioManager>();
        m_animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Recomputed on each access by searching the scene; the == used here is InventoryItem's
    /// operator, which compares Key, so different objects with equal keys match.
    /// </summary>
    private IEnumerable<Lock> UnlockableLocks =>
        new List<Lock>(FindObjectsOfType<Lock>()).FindAll((l) => l.RequiredItem == m_requiredinventoryitem);

    private void UnlockGlobalDoors()
    {
        Debug.Log("UnlockGlobalDoors");
        foreach (Lock @lock in UnlockableLocks)
        {
            @lock.IsGlobalUnlocked = true;
        }
        // Requires a BetterAudioManager in the scene at Start.
        m_betteraudiomanager.PlayGlobally(m_globalTrackKey);
        m_animator.SetBool("Global", true);
    }

    private void LockGlobalDoors()
    {
        Debug.Log("LockGlobalDoors");
        foreach (Lock @lock in UnlockableLocks)
        {
            @lock.IsGlobalUnlocked = false;
        }
        m_betteraudiomanager.StopPlayingGlobally(m_globalTrackKey);
        m_animator.SetBool("Global", false);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Once a note touches this object, collisions between the contacting collider pairs are
        // ignored from then on, so the note passes through.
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

    public void OnPlayerInteract(PlayerController player)
    {
        if (!HasNote)
        {
            if (player.Inventory.HasItem(m_requiredinventoryitem))
            {
                Debug.Log("Starting global unlock with " + m_requiredinventoryitem.name);
                // The item leaves the player's inventory first, and the returned item is then
                // placed here.
                inventory.Place(player.Inventory.Take(m_requiredinventoryitem));
                m_unlocksprite.SetActive(true);
                UnlockGlobalDoors();
            } else
            {
                Debug.Log("Can't globalunlock, missing " + m_requiredinventoryitem.name);
            }
        }
        else
        {
            Debug.Log("Locking all doors, grabbing " + m_requiredinventoryitem.name);
            // Returns every held item, not only the required one.
            inventory.ReturnAllItemsToPlayer(player);
            m_unlocksprite.SetActive(false);
            LockGlobalDoors();
        }
    }
}
