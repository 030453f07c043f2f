/*
 * Opens a configured URL, or a prefilled support email through a mailto link. The subject is the
 * product name, and the body includes the device model and OS version.
 */
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System;
using UnityEngine.SocialPlatforms;

public class OpenLink : MonoBehaviour
{
	public string URL;

	public void OpenURL()
	{
		Application.OpenURL(URL);
	}

	public void SendMail()
	{
		string email = "support@lumo-games.example";
	    string subject = Application.productName;
	    string body = "So sorry to hear you’re having a problem with Lumo.\n" +
	    	"Please fill out the following details:\n" +
	    	"\nSummary of problem:\n" +
	    	"Device: " + SystemInfo.deviceModel + "\n" +
	    	"OS Version:  " + SystemInfo.operatingSystem + "\n" +
	    	"\n" +
	    	"Thanks again!";
	    Application.OpenURL("mailto:" + EscapeURL(email) + "?subject=" + EscapeURL(subject) + "&body=" + EscapeURL(body));
	}
	private string EscapeURL (string url)
	{
	    // EscapeURL encodes spaces as '+', so each one is swapped for %20 to suit mailto fields.
	    return WWW.EscapeURL(url).Replace("+","%20");
	}
}
