/*
 * Loads the scene named in m_scenetoswitchto when a collider tagged Player enters this object's
 * trigger.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneSwitcher : MonoBehaviour
{
    [SerializeField]
    private string m_scenetoswitchto;

    private void SwitchScene()
    {    
        SceneManager.LoadScene(m_scenetoswitchto);
    }

    public void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            SwitchScene();
        }
    }
}
