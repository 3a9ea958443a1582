/*
 * Moves a slider meter toward a target value over a fixed transition time. The meter is hidden
 * while it rests empty or full and shown when the value moves away from either end. Update must be
 * called every frame with the current and maximum values.
 */
using UnityEngine;

public class MeterGUI
{
	public UISlider meter;
	float fullValue;
	float targetValue;
	float meterValue;
	float lerpStep;
	float lerpTime;
	float lastUpdateTime;
	
	public MeterGUI(UISlider slider, float transitionTime) {
		if(slider == null) Error.Log("Missing reference to slider GUI");
		
		meter = slider;
		lerpTime = transitionTime;
	}
	
	public void Init(float maxValue, float curValue) {
		targetValue = curValue;
		meterValue = curValue;
		
		meter.sliderValue = curValue/maxValue;
		if(curValue <= 0 || curValue >= maxValue) Show(false);
	}
	
	public void Update(float maxValue, float curValue) {
		
		if(targetValue != curValue) {
			targetValue = curValue;
			// Rate per second that covers the gap in lerpTime seconds: from 100 to 50 with
			// lerpTime 0.5 gives -100, so after 0.1 s the meter reads 90.
			lerpStep = (targetValue-meterValue)/lerpTime;
			
			// The meter reappears only when it starts moving away from full or empty, where Init
			// or a finished move hid it.
			if(meterValue >= maxValue && lerpStep < 0) Show(true);
			else if(meterValue <= 0 && lerpStep > 0) Show(true);
		}
		
		if(meterValue != targetValue) {
			meterValue += lerpStep * (Time.time-lastUpdateTime);
			
			// An overshoot in either direction is clamped back to the target.
			if(lerpStep < 0 && meterValue <= targetValue) { 
				meterValue = targetValue;
				if(meterValue <= 0) Show (false);
			}
			else if (lerpStep >= 0 && meterValue >= targetValue) {
				meterValue = targetValue; 
				if(meterValue >= maxValue) Show (false);
			}
			
			meter.sliderValue = meterValue/maxValue;
		}

		lastUpdateTime = Time.time;
		
		Util.Billboard(meter.transform);
	}
	
	void Show(bool show) {
		meter.gameObject.SetActive(show);
	}
}
