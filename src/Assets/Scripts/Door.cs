/*
 * Drives an Animator "isLocked" bool from the state of the door's locks. CheckLocks opens the door
 * only when every listed lock reports unlocked, and otherwise closes it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Door : MonoBehaviour
{
    [SerializeField] private List<Lock> locks;
    public IEnumerable<Lock> Locks => locks;

    private Animator m_myanimator;

    // Start is called before the first frame update
    void Start()
    {
        m_myanimator = GetComponent<Animator>();
    }

    public void CheckLocks()
    {
        // All returns true for an empty list, so a door with no locks opens on its first check.
        if (locks.All((l) => l.IsUnlocked))
        {
            Open();
        }
        else
        {
            Close();
        }
    }

    public void Open()
    {
        m_myanimator.SetBool("isLocked", false);
    }

    public void Close()
    {
        m_myanimator.SetBool("isLocked", true);
    }
}
