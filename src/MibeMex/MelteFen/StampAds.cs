/*
 * Waits, through GameActions.WaitUntil, for mainFrame to be set, then hooks the button's click to
 * show mainFrame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MibeMex.MelteFen
{
    public class StampAds : MonoBehaviour
    {
        [HideInInspector]
        public GameObject               mainFrame;

        void Awake ()
        {
            StartCoroutine(GameActions.WaitUntil(new WaitUntil(() => mainFrame), MainFrameLoaded));
        }

        void MainFrameLoaded()
        {
            Button btn = GetComponent<Button>();
            if (btn)
            {
                btn.onClick.AddListener(OnTouch);
            }
        }

        void OnTouch()
        {
            mainFrame.SetActive(true);
        }
    }
}
