/*
 * Fades named audio tracks up and down as notes enter or leave the player's inventory, and on
 * request for global tracks. Awake subscribes to the inventory's collection-changed event. Added
 * items that carry a Note fade their tracks to 0.25, removed ones fade to 0, and a reset silences
 * this object's AudioSources at once. Each string-keyed coroutine finds every Tracks entry with
 * that key and starts a per-source coroutine, which steps the volume by a fixed amount each frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BetterAudioManager : MonoBehaviour
{
    /// <summary>
    /// Pairs a lookup key with the AudioSource it controls; several entries may share a key, and
    /// all of them are faded together.
    /// </summary>
    [System.Serializable]
    public struct NamedTrack
    {
        public string key;
        public AudioSource audioSource;
    }

    public NamedTrack[] Tracks;
    void Awake()
    {
        // A PlayerInventory must already exist in the scene when this object wakes, because the
        // subscription dereferences the search result directly.
        FindObjectOfType<PlayerInventory>().Items.CollectionChanged
                += OnInventoryChanged;
    }

    public void OnInventoryChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Items without a Note component are ignored in both the add and remove branches.
        if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
        {
            foreach (InventoryItem item in e.NewItems)
            {
                Note note = item.GetComponent<Note>();
                if (note != null)
                {
                    // At 0.01 per frame, a silent track reaches 0.25 in about 25 frames.
                    StartCoroutine(IncreaseTrackVolume(note.MusicKey, 0.25f, 0.01f));
                }
            }
        } else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
        {
            foreach (InventoryItem item in e.OldItems)
            {
                Note note = item.GetComponent<Note>();
                if (note != null)
                {
                    // Fading out is five times faster: from 0.25 at 0.05 per frame takes about 5
                    // frames.
                    StartCoroutine(DecreaseTrackVolume(note.MusicKey, 0, 0.05f));
                }
            }
        }
        else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
        {
            // Reset carries no item list, so volumes are zeroed instantly, with no fade; only
            // AudioSources on this GameObject are touched, not necessarily every source in Tracks.
            foreach (AudioSource a in gameObject.GetComponents<AudioSource>())
            {
                a.volume = 0;
            }
        }
    }

    public void PlayGlobally(string key)
    {
        // Global playback targets 0.5, louder than the 0.25 used for a picked-up note.
        StartCoroutine(IncreaseTrackVolume(key, 0.5f, 0.01f));
    }

    public void StopPlayingGlobally(string key)
    {
        StartCoroutine(DecreaseTrackVolume(key, 0f, 0.05f));
    }

    /// <summary>
    /// Fans out to the AudioSource overload; this coroutine ends after one frame while the
    /// per-source fades run independently.
    /// </summary>
    IEnumerator IncreaseTrackVolume(string key, float amounttoincreaseto, float speedofincrease)
    {

        foreach (NamedTrack track in Tracks.Where(t => t.key == key))
        {
            StartCoroutine(IncreaseTrackVolume(track.audioSource, amounttoincreaseto, speedofincrease));
        }
        yield return null;
    }

    /// <summary>
    /// Starts from the current volume; if it is already at or above the target, the loop never
    /// runs, and it may stop slightly above the target after the last step.
    /// </summary>
    IEnumerator IncreaseTrackVolume(AudioSource track, float amounttoincreaseto, float speedofincrease)
    {
        Debug.Log("Increasing Volume");
        while (track.volume < amounttoincreaseto)
        {
            track.volume += speedofincrease;
            yield return null;
        }
    }

    IEnumerator DecreaseTrackVolume(string key, float amounttodecreaseto, float speedofdecrease)
    {
        foreach (NamedTrack track in Tracks.Where(t => t.key == key))
        {
            StartCoroutine(DecreaseTrackVolume(track.audioSource, amounttodecreaseto, speedofdecrease));
        }
        yield return null;
    }

    /// <summary>
    /// Stops once the volume is no longer above the target, so the last step may land at or just
    /// below it.
    /// </summary>
    IEnumerator DecreaseTrackVolume(AudioSource track, float amounttodecreaseto, float speedofdecrease)
    {
        Debug.Log("Decreasing Volume");
        while (track.volume > amounttodecreaseto)
        {
            track.volume -= speedofdecrease;
            yield return null;
        }
    }
}
