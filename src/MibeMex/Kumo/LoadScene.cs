/*
 * Reload restarts the game by loading the active scene again under its own name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MibeMex.Kumo
{
    public class LoadScene : MonoBehaviour
    {
        public void Reload()
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
    }
}
