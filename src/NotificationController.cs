/*
 * Stacks short text notifications. Each new label appears at the start position and pushes every
 * visible label up by labelHeight, then waits, fades out and goes into a pool for reuse.
 * currentLabels holds the labels still visible and pooledLabels those ready for reuse; WaitAndFade
 * moves each label from the first list to the second.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NotificationController : GUIController {
	const float fadeTime = .5f;
	const float labelHeight = 50;
	
	public GameObject startPosition;
	public GameObject notificationTextPrefab;
	public float secondsUntilFade = 1.0f;

	List<UI_NotificationLabel> currentLabels = new List<UI_NotificationLabel>();
	List<UI_NotificationLabel> pooledLabels = new List<UI_NotificationLabel>();
	
	public void ShowNotification (string text, Color color) {
		ShowNotification(text, color, secondsUntilFade);
	}

	public void ShowNotification (string text, Color color, float waitTime) {
		if(!gameObject.activeInHierarchy) Show(true);
		
		foreach(UI_NotificationLabel label in currentLabels) {
			// With labels at 0 and 50, they move to 50 and 100 and the new label takes 0.
			label.transform.localPosition += new Vector3(0, labelHeight, 0);
		}
				
		UI_NotificationLabel newLabel;
		
		if(pooledLabels.Count > 0) {
			// A pooled label keeps the parent and transform it was created with; only its text,
			// position and both alphas are reset.
			newLabel = pooledLabels[0];
			newLabel.label.text = text;
			newLabel.transform.localPosition = Vector3.zero;
			newLabel.label.alpha = 1.0f;
			newLabel.background.alpha = 1.0f;
			pooledLabels.RemoveAt(0);
		}
		else {
			newLabel = CreateNewLabel(text);
		}
		
		currentLabels.Add(newLabel);
		
		StartCoroutine(WaitAndFade(newLabel, waitTime));  
	}
	
	UI_NotificationLabel CreateNewLabel(string text) {
		
		GameObject notificationObj = Instantiate(notificationTextPrefab) as GameObject;
		
		notificationObj.transform.parent = startPosition.transform;
		notificationObj.transform.localPosition = Vector3.zero;
		notificationObj.transform.localRotation = notificationTextPrefab.transform.localRotation;
		notificationObj.transform.localScale = notificationTextPrefab.transform.localScale;
		
		UI_NotificationLabel notificationText = notificationObj.GetComponent<UI_NotificationLabel>();
		
		notificationText.label.text = text;
		
		return notificationText;
		
	}
		
	IEnumerator WaitAndFade(UI_NotificationLabel label, float waitTime) {
		//optional wait time
		yield return new WaitForSeconds(waitTime);
		
		// fade away over time 
		float alphaPerSec = 2.0f;
		
		// At 2 alpha per second, a label fades from full to zero in about half a second.
		while (label.label.alpha > 0) {
			label.label.alpha -= alphaPerSec * Time.deltaTime;
			label.background.alpha -= alphaPerSec * Time.deltaTime;
			yield return null;
		}
		
		//clean up and pool it
		label.label.alpha = 0;
		label.background.alpha = 0;
		
		currentLabels.Remove(label);
		pooledLabels.Add(label);
	}
}
