/*
 * One entry in the file gallery. It forwards its click, delete and edit actions to the GalleryView
 * set through SetEventHandler, and it reports its file name from its label text. Selection only
 * toggles a highlight background object.
 */
using UnityEngine;
using UnitySense;

namespace UnitySense
{
	public class FileLabel : MonoBehaviour {
		
		private GalleryView mGallery;
		public UILabel uiLabelComponent;
		public GameObject mHighlightBkgObject = null;
		
		public void Awake(){
		}
		
		public void SetEventHandler(GalleryView gallery){
			mGallery = gallery;
		}
		
		/// <summary>
		/// SetEventHandler must have run first; GalleryView calls it when it creates each label.
		/// </summary>
		public void OnClick () {
			mGallery.OnSelect(this);
		}	
		
		public void OnDeleteSelected(){
			mGallery.OnDeleteSelected(this);		
		}
		
		public void OnEditSelcted(){
			mGallery.OnEditSelected(this);
		}
		
		public void Select()
		{
			// Same effect as ShowHighlight, and UnSelect matches HideHighlight.
			mHighlightBkgObject.SetActive(true);
		}
		
		public void UnSelect()
		{
			mHighlightBkgObject.SetActive(false);
		}
		
		public string GetFilename(){
			return uiLabelComponent.text;
		}
		
		public void HideHighlight(){
			mHighlightBkgObject.SetActive(false);
		}
		
		public void ShowHighlight(){
			mHighlightBkgObject.SetActive(true);
		}
	}
}
