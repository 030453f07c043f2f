/*
 * Fills the attached Text with the product name, the application version and the text of the
 * "version" resource.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIVersion : MonoBehaviour {
	Text text;
	void Awake () {
		text = GetComponent<Text>();
		TextAsset input = Resources.Load<TextAsset>("version");
		string read = input.text;


		text.text = string.Format("{0} version: {1} ({2})",Application.productName,Application.version,read); 
	}
	

}
