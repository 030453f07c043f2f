using UnityEngine;
using UnityEngine.UI;

namespace MibeMex.Tools
{
	/// <summary>
	/// The video's play/pause button: its image shows the pause icon while playing, the play icon
	/// otherwise.
	/// </summary>
	[RequireComponent(typeof(RawImage))]
	public class PlayPauseButton : MonoBehaviour
	{
		public Texture playIcon;
		public Texture pauseIcon;

		public void OnPlay()
		{
			GetComponent<RawImage>().texture = pauseIcon;
		}

		public void OnPause()
		{
			GetComponent<RawImage>().texture = playIcon;
		}
	}
}
