/*
 * Opens the configured URL when its Button is clicked, first asking ParentalCheckManager when one
 * exists. It logs an analytics event with the URL and the check result whether or not the check
 * passes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Analytics;
using System.Collections.Generic;

namespace MibeMex.Tools
{
    public class AdsLink : MonoBehaviour
    {
        [SerializeField]
        private string urlGoogle;

        [SerializeField]
        private string urlIOS;

        [SerializeField]
        private string urlAmazon;

        private string url;

        private ParentalCheckManager parentalControl;

        void Awake()
        {
            this.url = urlGoogle;
            // The instance is read only once here, so if no manager exists at Awake, clicks skip
            // the check.
            this.parentalControl = ParentalCheckManager.Instance;
            Button comp = this.GetComponent<Button>();
            if(comp != null)
            {
                comp.onClick.AddListener(this.OnTouch);
            }
        }

        public void OnTouch()
        {
            if(this.parentalControl != null)
            {
                this.parentalControl.NewControl(this.OnControlPass);
            }
            else
            {
                this.OnControlPass(true);
            }
        }

        private void OnControlPass(bool pass)
        {
            
            // The event's single key is the URL and its value is the pass result, so each URL is
            // reported under its own key.
            Analytics.CustomEvent("unity.confirmClickApp", new Dictionary<string, object>
            {
                {this.url, pass}
            });
            if(pass)
                Application.OpenURL(this.url);
        }
    }
}
