/*
 * Holds items placed at a prop. Each frame the following items are pulled in a chain toward the
 * prop, and each one is deactivated once the distance returned by UpdateFollow drops below 0.001.
 * Items can be handed back to the player or dropped at the prop's position. Both Take overloads
 * pass their result through Solidify.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PropInventory : MonoBehaviour
{
    public List<InventoryItem> m_items = new List<InventoryItem>();

    private void Update()
    {
        GameObject objectToFollow = gameObject;
        foreach (var item in m_items)
        {
            // Inactive items are skipped, so the next active item follows the previous active one.
            if (item.FollowsPlayer == true && item.isActiveAndEnabled)
            {
                var distance = item.UpdateFollow(objectToFollow, false);

                if(distance < 0.001)
                {
                    item.gameObject.SetActive(false);
                }

                objectToFollow = item.gameObject;
            }
        }
    }

    public void Place(InventoryItem item)
    {
        m_items.Add(item);
    }

    public bool Remove(InventoryItem item)
    {
        return m_items.Remove(item);
    }

    public InventoryItem Take(InventoryItem item)
    {
        // Finds the first item with the same Key.
        InventoryItem ret = m_items.Find(i => i.Key == item.Key);
        Remove(item);

        return Solidify(ret);
    }

    public InventoryItem Take()
    {
        InventoryItem ret = m_items.FirstOrDefault();
        if (ret != null)
        {
            m_items.RemoveAt(0);
        }
        return Solidify(ret);
    }

    /// <summary>
    /// Returns scene objects as they are; an item whose GameObject is not in a valid scene is
    /// replaced by an instantiated copy. Null stays null.
    /// </summary>
    InventoryItem Solidify(InventoryItem ret)
    {
        if (ret == null)
        {
            return null;
        }
        else if(ret.gameObject.scene.IsValid())
        {
            return ret;
        }
        else
        {
            return Instantiate(ret);
        }
    }

    public void ReturnItemToPlayer(InventoryItem item, PlayerController player)
    {
        // Places the item at the prop, reactivates it, and adds it to the player's inventory.
        InventoryItem noteObject = Take(item);
        noteObject.gameObject.transform.position = this.gameObject.transform.position;
        noteObject.gameObject.SetActive(true);
        player.Inventory.PickUp(noteObject);
    }

    public void ReturnAllItemsToPlayer(PlayerController player)
    {
        // Each pass removes m_items[0] through Take, so the list shrinks until it is empty.
        while(m_items.Count > 0)
        {
            ReturnItemToPlayer(m_items[0], player);
        }
    }

    public void Drop()
    {
        // Empties the list, reactivating each item at the prop; Note items also show visual
        // feedback.
        while (m_items.Count > 0)
        {
            var notePickup = Take();
            notePickup.gameObject.transform.position = this.gameObject.transform.position;
            notePickup.gameObject.SetActive(true);

            Note note = notePickup.GetComponent<Note>();
            if(note != null)
            {
                note.ShowVisualFeedback();
            }
        }
    }

    public bool HasItem(InventoryItem item)
    {
        if (item == null)
        {
            return false;
        }
        // A null item gives false; otherwise items are matched by Key.
        return Items.Any(i => i.Key == item.Key);
    }

    public List<InventoryItem> Items => m_items;
}
