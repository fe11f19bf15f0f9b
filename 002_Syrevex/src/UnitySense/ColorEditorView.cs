/*
 * Drives mesh brightness and contrast from two UI sliders on top of the ColorMeshEditor base.
 * Start finds the message bar and the sliders, centres both sliders and then runs the base start.
 * Update hooks the slider change events on its first frame. Each slider change converts the slider
 * value and raises a pending flag. The mesh is updated only when the left mouse button is
 * released, so a drag applies one final value instead of one per change.
 */
using System;
using UnityEngine;
using Syrevex;

namespace UnitySense
{
	public class ColorEditorView : ColorMeshEditor
	{
		public ApplicationMsgBar msgBar;
		
		public UISlider brighnessSliderScript;
		public UISlider contrastSliderScript;
		
		private Boolean changeBrightness = false;
		private Boolean changeContrast = false;
		
		public float brightness = 0;
		public float contrast = 0;
		
		private bool initialized = false;
		
		public override void Start(){
			GameObject p = GameObject.Find("MessageBar");
    		if(p!=null){
        		msgBar = p.GetComponent<ApplicationMsgBar>();
        		if(msgBar!=null){
        			msgBar.SetTip("Tip_8");
        		}
    		}
			
			GameObject brightnessObject = transform.Find("BrightnessSlider").gameObject;
			if(brightnessObject!=null){
				brighnessSliderScript = brightnessObject.transform.GetComponent<UISlider>();
			}
			
			GameObject contrastObject = transform.Find("ContrastSlider").gameObject;
			if(contrastObject!=null){
				contrastSliderScript = contrastObject.transform.GetComponent<UISlider>();
			}
			
			//reset slider to 50%, which is zero change to brightness/contrast
			SetBrightnessSlider(0.5f);
			// Both reset calls raise the pending flags, so the first left-button release after
			// start pushes zero brightness and zero contrast to the mesh.
			SetContrastSlider(0.5f);
			
			base.Start();
		}
		
		
		override public void SetModalWaitPanel( GameObject waitPanel)
		{
			//not used
		}
		
		void Update() {
			if( initialized == false )
			{
				initialized = true;
				
				// The handlers are hooked on the first frame, not in Start; the slider resets in
				// Start reach them only through their direct calls.
				EventDelegate.Set( brighnessSliderScript.onChange,  OnChangeBrightness );
				EventDelegate.Set( contrastSliderScript.onChange,  OnChangeContrast );
			}
			
            // A pending change waits for a left-button release and is then applied once, with the
            // latest converted value.
            if(changeBrightness && Input.GetMouseButtonUp(0)){
            	changeBrightness = false;
            	SetMeshBrightness(brightness);
            }
   
            if(changeContrast && Input.GetMouseButtonUp(0)){
            	changeContrast = false;
            	SetMeshContrast(contrast);
            }
            
		}
		
		override public void Apply() {
			base.Apply();
			if(msgBar!=null){
        		msgBar.SetTip("Tip_10");
    		}
		}
		
		public void SetBrightnessSlider(float brightnessValue){
			brighnessSliderScript.value = brightnessValue;
			OnChangeBrightness();
		}
		
		public void SetContrastSlider(float contrastValue){
			contrastSliderScript.value = contrastValue;
			OnChangeContrast();
		}
		
		public void OnChangeBrightness(){
			//convert to -1.0 to 1.0
			brightness = 2.0f*brighnessSliderScript.value - 1.0f;
			changeBrightness = true;
			
		}
		
		public void OnChangeContrast(){
			//convert to -1.0 to 1.0
			contrast = 2.0f*contrastSliderScript.value - 1.0f;
			changeContrast = true;			
		}
	}
}
