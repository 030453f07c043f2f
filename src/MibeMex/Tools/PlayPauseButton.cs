using UnityEngine;

namespace MibeMex.Tools
{
	/// <summary>
	/// The video's play/pause button: shows the pause icon while playing, the play icon otherwise.
	/// </summary>
	public class PlayPauseButton : MonoBehaviour
	{
		public GameObject playIcon;
		public GameObject pauseIcon;

		public void OnPlay()
		{
			playIcon.SetActive(false);
			pauseIcon.SetActive(true);
		}

		public void OnPause()
		{
			playIcon.SetActive(true);
			pauseIcon.SetActive(false);
		}
	}
}
