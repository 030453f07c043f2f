/*
 * Reloads only on a second Cancel or Escape press. Start hides the object of Tools.Exit.Instance.
 * A press more than three seconds after the last accepted one fires the animator's Pressed trigger
 * and records the time, and a press within those three seconds calls loadScene.Reload.
 */
using UnityEngine;

namespace MibeMex.Kumo
{
    public class EscapeKey : MonoBehaviour
    {
        public LoadScene loadScene;
        public Animator animator;
        /// <summary>
        /// Starting at negative infinity makes the very first press take the trigger branch.
        /// </summary>
        private float lastExit = float.NegativeInfinity;

        private void Start()
        {
            Tools.Exit.Instance.gameObject.SetActive(false);
        }
        // Update is called once per frame
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetButtonDown("Cancel"))
            {
                if (lastExit + 3f < Time.time)
                {
                    animator.SetTrigger("Pressed");
                    lastExit = Time.time;
                }
                else
                {
                    Debug.Log("Reload");
                    loadScene.Reload();
                }
            }


        }
    }
}
