using UnityEngine;
using System.Collections;

/// <summary>
/// A door made of two panels that open and close together with one sound.
/// </summary>
public class ShedDoor : Door {

	// Our left door.
	[SerializeField] Door leftDoor;

	// Our right door.
	[SerializeField] Door rightDoor;

	// To open the doors.
	public override IEnumerator Open() {
		if(!isOpening) {
			isOpening = true;

			// If we're closing, wait for us to finish.
			while(isClosing) { yield return null; }
			
			// Weeeee!
			PlayAudioClip(sfxOpen);
			
			StartCoroutine(leftDoor.Open(defaultOpenTime));
			// Only the right panel is awaited. Both use the same time, so they finish together.
			yield return StartCoroutine(rightDoor.Open(defaultOpenTime));
			
			isOpening = false;
			isOpen = true;
		}
	}

	// To close the doors.
	public override IEnumerator Close() {
		if(!isClosing) {
			isClosing = true;
			
			// If we're opening, wait for us to finish.
			while(isOpening) { yield return null; }
			
			StartCoroutine(leftDoor.Close(defaultCloseTime));
			StartCoroutine(rightDoor.Close(defaultCloseTime));
			// The close sound starts 0.125 s after the panels begin moving.
			yield return new WaitForSeconds(0.125f);

			// Ka-chunk!
			PlayAudioClip(sfxClose);
			yield return StartCoroutine(WaitForSoundToFinish());
			
			isClosing = false;
			isOpen = false;
		}
	}
	
	// Doors open state.
	public override void OpenState() {
		// Acts only on a change of state, so repeated calls don't reset the panels.
		if(!isOpen) {
			leftDoor.OpenState();
			rightDoor.OpenState();
			
			isOpen = true;
		}
	}
	
	// Doors closed state.
	public override void ClosedState() {
		if(isOpen) {
			leftDoor.ClosedState();
			rightDoor.ClosedState();
			
			isOpen = false;
		}
	}
}
