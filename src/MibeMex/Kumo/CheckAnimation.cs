/*
 * Turns animator states into a win. At Start, each link hands its linker the hashes of its valid
 * state names and a callback to UpdateAnimators. The check wins once every linked animator reports
 * a win state, and winning resolves the consequences. A static count of pending global wins ends
 * Victory when it reaches zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MibeMex.Utils;

namespace MibeMex.Kumo
{
    public class CheckAnimation : MonoBehaviour
    {
        [System.Serializable]
        public struct AnimatorLink
        {
            public AnimatorLinker linker;
            public string[] validAnimation;
            [NonSerialized]
            public int id;
        }

        /// <summary>
        /// Shared by every instance with usedByGlobalWin: three such checks count 3, and only the
        /// win that brings the count to 0 calls Victory.End. A check destroyed before winning
        /// lowers the count without ending.
        /// </summary>
        private static int wintoBeDone = 0;

        public AnimatorLink[] animatorsToCheck;
        public Consequence[] toTrigger;
        public bool triggerOnlyOnce = true;
        public bool usedByGlobalWin = false;
        private bool wasTrigger = false;
        /// <summary>
        /// True while this check's links are registered with their linkers.
        /// </summary>
        private bool linked = false;

        void Start()
        {
            if (usedByGlobalWin)
            {
                wintoBeDone++;
            }

            for (int i = 0; i < animatorsToCheck.Length; i++)
            {
                List<int> hashes = new List<int>();
                foreach (var validAnimation in animatorsToCheck[i].validAnimation)
                {
                    hashes.Add(Animator.StringToHash(validAnimation));
                }

                if (animatorsToCheck[i].linker != null)
                    animatorsToCheck[i].id = animatorsToCheck[i].linker.LinkCheckAnimation(hashes.ToArray(), UpdateAnimators);
            }
            linked = true;
        }

        void OnDestroy ()
        {
            if (usedByGlobalWin && !wasTrigger)
            {
                wintoBeDone--;
            }
            // Drops its links too, so the linkers that outlive it stop calling this check.
            if (linked)
            {
                foreach (var an in animatorsToCheck)
                {
                    if (an.linker != null)
                        an.linker.UnLinkCheckAnimation(an.id);
                }
            }
        }

        public void UpdateAnimators()
        {
            for (int i = 0; i < animatorsToCheck.Length; i++)
            {
                // Every linked animator has to be in a valid state; the first one that is not ends
                // the check. An entry with no linker has nothing to check.
                if (animatorsToCheck[i].linker != null && !animatorsToCheck[i].linker.IsInWinState(animatorsToCheck[i].id))
                    return;
            }
            Win();
        }

        [ContextMenu("Force Win")]
        public void Win ()
        {
            foreach (var action in toTrigger)
            {
                action.Resolve();
            }

            // Unlinking stops further callbacks. Without it, each return to a valid state resolves
            // the consequences again, while wasTrigger keeps the global count from dropping twice.
            if (triggerOnlyOnce)
            {
                // Cleared so OnDestroy does not unlink a second time.
                linked = false;
                foreach (var an in animatorsToCheck)
                {
                    if (an.linker != null)
                        an.linker.UnLinkCheckAnimation(an.id);
                }
            }

            if (usedByGlobalWin && !wasTrigger)
            {
                wasTrigger = true;
                wintoBeDone--;

                if (wintoBeDone == 0)
                    Victory.End();
            }
        }

        [ContextMenu("Force Win De Super Fort")]
        public void SuperWin()
        {
            foreach (var action in toTrigger)
            {
                action.Resolve();
            }

            if (triggerOnlyOnce)
            {
                linked = false;
                foreach (var an in animatorsToCheck)
                {
                    if (an.linker != null)
                        an.linker.UnLinkCheckAnimation(an.id);
                }
            }

            // Forces each linked animator into its first valid state, so any linked entry needs at
            // least one name.
            foreach (var an in animatorsToCheck)
            {
                if (an.linker != null)
                    an.linker.animator.Play(an.validAnimation[0]);
            }

            if (usedByGlobalWin && !wasTrigger)
            {
                wintoBeDone--;
                wasTrigger = true;

                if (wintoBeDone == 0)
                    Victory.End();
            }
        }
    }
}
