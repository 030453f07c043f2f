/*
 * Registers its object with WorldPlacement under a character name at Start. Once the object is
 * disabled, it enables one list of objects and disables another, skipping null entries.
 */
using UnityEngine;

namespace MibeMex.Kumo
{
    public class CharacterPlacement : MonoBehaviour
    {
        public enum ECharacter
        {
            Pango,
            Renard,
            Cochon,
            Lapin,
            Ecureuil
        }

        public ECharacter characterName;
        public GameObject[] toEnableIfCharacterNotSelected;
        public GameObject[] toDisableIfCharacterNotSelected;

        void Start()
        {
            if (WorldPlacement.instance)
            {
                WorldPlacement.instance.AddCharacter(characterName, gameObject);
            }
            else
                Debug.Log("WorldPlacement not found, can't disable character");
        }

        private void OnDisable()
        {
            foreach (var go in toEnableIfCharacterNotSelected)
            {
                if (go != null)
                    go.SetActive(true);
            }
            foreach (var go in toDisableIfCharacterNotSelected)
            {
                if (go != null)
                    go.SetActive(false);
            }
        }
    }
}
