/*
 * Sets the image color of three preset buttons to opaque white, which leaves their sprites
 * untinted.
 */
using UnityEngine;
using UnityEngine.UI;

public class resetColorMapPresets : MonoBehaviour {
	public Button presetbtn1;
	public Button presetbtn2;
	public Button presetbtn3;

	public void resetColor() {
		presetbtn1.image.color = new Color(1, 1, 1, 1);

		presetbtn2.image.color = new Color(1, 1, 1, 1);

		presetbtn3.image.color = new Color(1, 1, 1, 1);
	}
}
