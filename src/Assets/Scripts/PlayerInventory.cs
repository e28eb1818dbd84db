/*
 * Keeps the player's carried items in order. Each frame the following items form a trail: the
 * first follows the player, and each later one follows the previous follower. Take() removes and
 * returns the front item, or null if the list is empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class PlayerInventory : MonoBehaviour
{
    /// <summary>
    /// Raises change notifications when items are added or removed.
    /// </summary>
    public ObservableCollection<InventoryItem> m_items;

    void Awake()
    {
        m_items = new ObservableCollection<InventoryItem>(new List<InventoryItem>());
    }

    void Update()
    {
        GameObject objectToFollow = gameObject;
        foreach(var item in m_items)
        {
            if (item.FollowsPlayer)
            {
                item.UpdateFollow(objectToFollow, true);
                objectToFollow = item.gameObject;
            }
        }
    }

    public void PickUp(InventoryItem item)
    {
        m_items.Add(item);
    }

    public bool Remove(InventoryItem item)
    {
        return m_items.Remove(item);
    }

    public InventoryItem Take()
    {
        InventoryItem ret = m_items.FirstOrDefault();
        if (ret != null)
        {
            m_items.RemoveAt(0);
        }
        return ret;
    }

    public InventoryItem Take(InventoryItem item)
    {
        // Matches by Key rather than by reference.
        InventoryItem ret = m_items.FirstOrDefault(i => i.Key == item.Key);
        Remove(item);
        return ret;
    }

    public bool HasItem(InventoryItem item)
    {
        if (item == null)
        {
            return false;
        }
        // A null item gives false; otherwise any item with an equal Key counts.
        return Items.Any(i => i.Key == item.Key);
    }

    public ObservableCollection<InventoryItem> Items => m_items;
}
