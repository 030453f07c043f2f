/*
 * Sets up a spawned object at Start. It attaches the LineFollower to the Line whose object is
 * named lineName. It chooses through shared static state whether to reverse that follower, and
 * gives the Spawner this object as fakeRoot and the parent as root. ChangeAnimationExitTime fires
 * the animator's loop trigger half of the time.
 */
using UnityEngine;
using MibeMex.Utils;

namespace MibeMex.Kumo
{
    public class Hen : MonoBehaviour
    {
       

        public string lineName;
        /// <summary>
        /// Shared by every Hen, so each spawn's chance of switching depends on the spawns before
        /// it.
        /// </summary>
        static float flipChance = 0.5f;
        static bool _direction;

        private Animator _animator;
        void Start()
        {
            LineFollower follower = GetComponent<LineFollower>();

            if (follower != null)
            {
                // Find gives null when no line has that name; _allLine exists only once some Line
                // has run Awake.
                follower.line = Line._allLine.Find(f => f.gameObject.name == lineName);
                follower.Attached();

                // A switch resets the chance to 0.66, and no switch raises it by a tenth, for
                // example 0.5 to 0.55 to 0.605, so long runs in one direction get less likely.
                if (Random.value <= flipChance)
            {
                flipChance = 0.66f;
                _direction = !_direction;
                }
                else {
                    flipChance += flipChance / 10f;
                }
                // _direction is static, so after a switch every following Hen is reversed until
                // the next switch.
                if (_direction) {
                    follower.rendererToReverse = gameObject;
                    follower.Rotate();
                }

            }
            
            Spawner spawner =GetComponent<Spawner>(); 
            if(spawner != null)
            {
                spawner.fakeRoot = gameObject;
                spawner.root = transform.parent.gameObject;
            }

            _animator = GetComponent<Animator>();
        }

        public void ChangeAnimationExitTime()
        {
            if (_animator != null && Random.value > 0.5f)
            {
                _animator.SetTrigger("loop");
            }
            
        }

    }
}
