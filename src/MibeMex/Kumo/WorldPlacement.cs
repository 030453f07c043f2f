using System.Collections;
using UnityEngine;
using MibeMex.Utils;

namespace MibeMex.Kumo
{
    /// <summary>
    /// The scene's world manager: once every object has started it merges the global lines, sets up the
    /// camera's backgrounds and marks the world as loaded. It hides the characters that are not selected.
    /// </summary>
    public class WorldPlacement : MonoBehaviour
    {
        public static WorldPlacement instance;
        public static bool isAllLoaded;

        [SerializeField]
        private CharacterPlacement.ECharacter selectedCharacter;

        void Awake()
        {
            instance = this;
            isAllLoaded = false;
        }

        void Start()
        {
            StartCoroutine(Load());
        }

        private IEnumerator Load()
        {
            // Every object of the scene has run its Start before the next frame.
            yield return null;

            if (Line._globalLine != null)
            {
                foreach (Line line in Line._globalLine.ToArray())
                    line.TryMerge();
            }

            CameraPosition cameraPosition = FindObjectOfType<CameraPosition>();
            if (cameraPosition != null)
                cameraPosition.SetupBackground();

            isAllLoaded = true;
        }

        void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
                isAllLoaded = false;
            }
        }

        public void AddCharacter(CharacterPlacement.ECharacter character, GameObject characterObject)
        {
            if (character != selectedCharacter)
                characterObject.SetActive(false);
        }
    }
}
