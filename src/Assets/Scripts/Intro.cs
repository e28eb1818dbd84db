/*
 * Plays the intro video, then loads the "TutorialLevel" scene when playback reaches its end. On
 * WebGL it points the player at Intro.m4v in streaming assets and starts it explicitly.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class Intro : MonoBehaviour
{
    VideoPlayer vp;
    // Start is called before the first frame update
    void Start()
    {
        vp = GetComponent<VideoPlayer>();
        vp.loopPointReached += Vp_loopPointReached;
        if (Application.platform == RuntimePlatform.WebGLPlayer)
        {
            vp.url = System.IO.Path.Combine(Application.streamingAssetsPath, "Intro.m4v");
            vp.Play();
        }
    }

    private void Vp_loopPointReached(VideoPlayer source)
    {
        SceneManager.LoadScene("TutorialLevel");
    }
}
