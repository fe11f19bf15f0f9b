using UnityEngine;
using System.IO;
using System.Collections;
using Syrevex;

namespace UnitySense
{
	public class GalleryView : MonoBehaviour {
		
		public FileBrowser mBrowse = null;
		
		public GameObject mFileLabelTemplate;
		public Transform mScrollViewObject;
		public UIPanel uiScrollViewPanel;
		private GameObject[] mFileLabels;
		
		private FileLabel mSelectedFileLabel;
		private bool mIsSaveMode = false;
		
		public GameObject mModalPanel;
		
		public GameObject galleryLayer;		
		
		//  UI variables -------------------
		public UIScrollView mUIScrollViewScriptObject;
		public UIInput saveInputBox;

		//  Coroutine variables -------------------
		public bool positionInitialized = false; 
	

		public delegate void OnOpenFileEvent(string fileName); 
		public delegate void OnSaveFileEvent(string fileName, int units); 
		public delegate void OnDeleteFileEvent(string fileName); 
		
		
		private OnOpenFileEvent FileOpenCallBackFunction;
		private OnSaveFileEvent FileSaveCallBackFunction;
		private OnDeleteFileEvent FileDeleteCallBackFunction;

		private int savedScreenWidth;
		private int savedScreenHeight;
		private float adjustedDPI;
		public UISprite scrollbarBackgndSprite;
		private float scaleFactor = 1.0f;
		
		void Awake(){	
			// Load the file list
			string myRoot = DirectoryMapper.GetDocumentsFolder();
        	string extension = DirectoryMapper.GetSenseDocumentExtensionPath();
        	string fileRoot = myRoot + extension;
        	mBrowse = new FileBrowser( fileRoot );
		}
		

		void Update () {
	        if (  savedScreenWidth != Screen.width || savedScreenHeight != Screen.height )
			{
				// send a message to child UI elements that the
				// screen dimensions have changed. The most
				// likely place for this is the file open/save dialog
				savedScreenWidth = Screen.width;
				savedScreenHeight = Screen.height;
				
				if( positionInitialized == true && mFileLabels != null && mFileLabels.Length > 0 && mFileLabels[0] != null )
				{
					StartCoroutine(Reposition());
				}
			}
			
			//set to active if it is not already set
			if (mUIScrollViewScriptObject!=null && positionInitialized == false)
			{
				mUIScrollViewScriptObject.ResetPosition();
				positionInitialized = true;
			}
			
			// dumb hack to get the scrollbar to appear, sometimes it doesn't..
			// sometimes the list initializes before these values are set correctly
			// so we making sure here so it renders correctly
			if(scrollbarBackgndSprite.color.a == 0f)
            {
           		Color alpha = scrollbarBackgndSprite.color;
            	alpha.a = 255f;
            	scrollbarBackgndSprite.color = alpha;
            }
		} // Update
		
		
		public void OnClick () 
		{
			UnSelectAllLabels();
		}

		void Start(){
			savedScreenWidth = Screen.width;
			savedScreenHeight = Screen.height;
		}
		
		public void SetOpenFileCallBack(OnOpenFileEvent callbackFunction)
		{
			FileOpenCallBackFunction = callbackFunction;
		}
		
		public void SetSaveFileCallBack(OnSaveFileEvent callbackFunction)
		{
			FileSaveCallBackFunction = callbackFunction;
		}
		
		public void SetDeleteFileCallBack(OnDeleteFileEvent callbackFunction)
		{
			FileDeleteCallBackFunction = callbackFunction;
		}
		
		private void LogFiles()
		{
			DirectoryInfo[] dirList = mBrowse.getDirectoryList();
			foreach( DirectoryInfo nextDir in dirList )
			{

			}
			
			FileInfo[] fileList;
			fileList  = mBrowse.getFileList("*");
			foreach( FileInfo nextFile in fileList )
			{

			}
		}
		

		public void ShowFileOpenDialog () {
			mIsSaveMode = false;
			
			// The repopulation doesn't have a fence check when it comes back, so we will run it
			StartCoroutine(PopulateFileList());			

			galleryLayer.SetActive(true);
		}
		
		public void OnDeleteSelected( FileLabel selectedLabel ){
			if(FileDeleteCallBackFunction!=null) FileDeleteCallBackFunction( selectedLabel.GetFilename());
		}
		
		public void OnEditSelected( FileLabel selectedLabel ){
			if(FileOpenCallBackFunction!=null)
			{
				FileOpenCallBackFunction( selectedLabel.GetFilename());
				string bareName = Path.GetFileNameWithoutExtension(selectedLabel.GetFilename());
				saveInputBox.value = bareName;
			}
			CloseViewer();	
		}		
		
		public void UnSelectAllLabels(){
			FileLabel fileLabel = null;
			
			if ( mFileLabels != null )
			{			
				for( int i = 0; i < mFileLabels.Length; ++i )
				{
		 			fileLabel = (FileLabel)mFileLabels[i].GetComponent("FileLabel");
		   			fileLabel.UnSelect();
				}
			}			
		}
		
		
		public void OnSelect( FileLabel selectedLabel ){
			if ( selectedLabel != null ){
				mSelectedFileLabel = selectedLabel;
				UnSelectAllLabels();
				selectedLabel.Select();				
			}			
		}
		
		public void ShowFileSaveDialog () {
			mIsSaveMode = true;
			
			//necessary to get the 'saveFile' input dialog to appear dialog each time
			ToggleInputFieldVisability();
			
			// The repopulation doesn't have a fence check when it comes back, so we will run it
			StartCoroutine(PopulateFileList());			

			galleryLayer.SetActive(true);
		}
		
		public void cleanListState(){
			
			// Remove the old FileLabel Objects
	        if( mSelectedFileLabel )
			{
				mSelectedFileLabel.HideHighlight();	        					
				mSelectedFileLabel = null;
			}
			
			if ( mFileLabels != null )
			{
				for( int i = 0; i < mFileLabels.Length; ++i )
				{			
					Destroy( mFileLabels[i] );
				}
			}		
			
			if( mFileLabels != null ) 
				System.Array.Clear( mFileLabels, 0, mFileLabels.Length );
			
			SetSaveInputField( string.Empty );
		}
		
		
		private IEnumerator PopulateFileList(){
			//magic values
			int startY = 220;
			int startX = -400;
			int deltaY = -340;
			int deltaX = 400;
			int currentY = 20;
			int currentX = -260;
			int currentRow = 0;
			int currentColumn = 0;
			
			//  Used because the first time the UIScrollView is opened, we get wrong data
			//  Take a couple of extra frames to get valid data
			yield return null;
			yield return null;

			scaleFactor = 1.0f;
			DisplayMetrics wMetrics = DisplayMetricsFactory.GetDisplayMetrics();
			
			adjustedDPI = wMetrics.GetPhyscialScreenDPI();

			//UnitySense always seems to report 1.0 so we are going
			// to adjust via the 	physicalDPI of the screen
			if( adjustedDPI <= 192 ) //  1920x1200
			{
				adjustedDPI = 192;
				scaleFactor = 1.0f;
			}
			else if ( adjustedDPI <= 216 ) // 2164x1200  2160x1200
			{
				adjustedDPI = 216;
				scaleFactor = 1.125f;
			}
			else if ( adjustedDPI <= 240 ) //  2560x1440
			{
				adjustedDPI = 240;
				scaleFactor = 1.25f;
			}
			else //  2560 x 1600
			{
				adjustedDPI = 288;
				scaleFactor = 1.50f;
			}			
			// As SenseApp Log in, the sketchfab is on panel, at this point, the height of uiWidget of uiScrollViewPanel is different;
			// so that we should call reposition when the PopulateFileList function is call;
			Vector2 panelSize = uiScrollViewPanel.GetViewSize();

			//new item bounds calcuation
			UISprite itemSprite = mFileLabelTemplate.GetComponent<UISprite>();
			Bounds itemBounds   = itemSprite.CalculateBounds();
			
			
			//calculate new margins and strides
			float xMargin = itemBounds.size.x * 0.025f;
			float yMargin = xMargin;
			
			//calculate new maximum number of columns per row
			int columnCount = (int)(panelSize.x / (xMargin + itemBounds.size.x + xMargin));
			if(columnCount<1) columnCount=1;
			
			//calculate new delta X
			deltaX = (int)(xMargin + itemBounds.size.x + xMargin);

			//calculate new startX
			int excessX  = (int)panelSize.x - (deltaX*columnCount);
			startX  = (excessX/2) + (int)xMargin + (int)(panelSize.x / -2) + (deltaX/2);
			
			deltaY = (int)(yMargin + itemBounds.size.y + yMargin)*-1;
			startY = (int)(panelSize.y/2)-(int)itemBounds.extents.y-(int)yMargin;
			
		
			//get rid of existing elements
			cleanListState();
			
	        FileInfo[] fileArray = mBrowse.getFileList("*.obj");
			
			// position the labels
			currentY = startY;
			mFileLabels = new GameObject[fileArray.Length];
			
			currentX = startX;
			for (int i = 0;i < fileArray.Length; ++i)
			{
				currentY = (deltaY * currentRow) + startY;
				CreateGalleryElement( fileArray[i].Name , currentX, currentY, i );
				currentColumn++;
				
				if( currentColumn >= columnCount )
				{
					currentColumn = 0;
					currentRow++;
				}
				
				//Move Right
				currentX = (currentColumn * deltaX) + startX;
			}
			
			positionInitialized = false;
			}
		
		//create prefab
		public void CreateGalleryElement( string elementLabel, int xPosition, int yPosition, int elementIndex )
		{
			// Create elements based on the template
			mFileLabels[elementIndex] = NGUITools.AddChild(mScrollViewObject.gameObject, mFileLabelTemplate);
			mFileLabels[elementIndex].SetActive(true);
			mFileLabels[elementIndex].transform.localPosition = new Vector3((float)xPosition, (float)yPosition, 0.0f);
			
			// write some text
			UILabel myLabel;
			FileLabel myFileLabel;
			
			//Thumbnail Texture for this object
			UITexture myObjectTexture;
			
			//load our thumbnails
			string thumbnailName = Syrevex.Utilities.GetThumbnailPath(elementLabel);
			Texture2D myTexture = Syrevex.Utilities.LoadUnityCroppedThumbnailTexture(thumbnailName, (int)(200*scaleFactor), (int)(200*scaleFactor));
			
			if (myTexture == null)
			{
				if(elementLabel=="New Scan")
				{
				myTexture = Syrevex.Utilities.GetNewScanThumbnailTexture();
				}
				else
				{
				myTexture = Syrevex.Utilities.GetDefaultThumbnailTexture();
				}
			}
			
			if( mFileLabels[elementIndex] )
			{
				myLabel       = mFileLabels[elementIndex].transform.Find("FileNameLabel").GetComponent<UILabel>();
				//adds a child with the prefab of a thumbnail
				myObjectTexture = mFileLabels[elementIndex].transform.Find("ThumbnailTexture").GetComponent<UITexture>();
				myObjectTexture.mainTexture = myTexture;
				
				myFileLabel = mFileLabels[elementIndex].GetComponent<FileLabel>();
				if( myFileLabel )
				{
					myFileLabel.SetEventHandler(this);
				}
			
				if( myLabel )
				{
					myLabel.text = elementLabel;
				}				
			}
		}
		
		/**
		 * Reposition the thumbnails in the gallery
		 */
		private IEnumerator Reposition()
		{
			//used for layout
			int startY = 220;
			int startX = -400;
			int deltaY = -340;
			int deltaX = 400;
			int currentY = 20;
			int currentX = -260;
			int currentRow = 0;
			int currentColumn = 0;
		
			//wait a frame for the update to take effect
			yield return null;
			yield return null;
			
			Vector2 panelSize = uiScrollViewPanel.GetViewSize();
			
			UISprite itemSprite = mFileLabelTemplate.GetComponent<UISprite>();
			Bounds itemBounds   = itemSprite.CalculateBounds();
			
			//calculate new margins and strides
			float xMargin = itemBounds.size.x * 0.025f;
			float yMargin = xMargin;
			
			Debug.Log("xMargin = " + xMargin);
			//calculate new maximum number of columns per row
			int columnCount = (int)(panelSize.x / (xMargin + itemBounds.size.x + xMargin));
			if(columnCount<1) columnCount=1;
			
			//calculate new delta X
			deltaX = (int)(xMargin + itemBounds.size.x + xMargin);

			//calculate new startX
			int excessX  = (int)panelSize.x - (deltaX*columnCount);
			startX  = (excessX/2) + (int)xMargin + (int)(panelSize.x / -2) + (deltaX/2);
			
			deltaY = (int)(yMargin + itemBounds.size.y + yMargin)*-1;
			startY = (int)(panelSize.y/2)-(int)itemBounds.extents.y-(int)yMargin;
			
			currentY = startY;
			currentX = startX;
			for (int i = 0;i < mFileLabels.Length; ++i)
			{
				currentY = (deltaY * currentRow) + startY;
			    mFileLabels[i].transform.localPosition = new Vector3((float)currentX, (float)currentY, 0.0f);
					
				currentColumn++;
				if(currentColumn >= columnCount)
				{
					currentColumn = 0;
					currentRow++;
				}
				
				//Move Right
				currentX = (currentColumn * deltaX) + startX;
			}
			
			uiScrollViewPanel.Invalidate(true);
		}
		
		
		public void WriteTestFiles()
		{
			FileStream stream = null;
			
			for( int i = 1; i < 15; ++i )
			{
				try
				{
					stream = new FileStream(Application.persistentDataPath + "\\samplefile" + i.ToString()+ ".txt", FileMode.Create);
					
				}
				catch(IOException e)
				{
					Debug.Log(e.ToString());
				}			
		
				if( stream != null )
					stream.Close();			
			}
		}
		
		
		public void OnFileSelect(FileLabel selectedFileLabel)
		{
			if( mSelectedFileLabel )
			{
				mSelectedFileLabel.HideHighlight();	        					
			}

			if( selectedFileLabel )
			{
				mSelectedFileLabel = selectedFileLabel;
				mSelectedFileLabel.ShowHighlight();
			}

			if( mIsSaveMode )
			{
				SetSaveInputField(mSelectedFileLabel.GetFilename());
			}
			else
			{
				OnOpen();
			}
		}
		
		
		public void SetSaveInputField( string filename )
		{
			Transform saveDialogInputField = transform.Find("ButtonBar/SaveControls/SaveFileInputField");
			
			if(saveDialogInputField)
			{
				UIInput saveFileInputField = saveDialogInputField.GetComponent<UIInput>();
				
				if( saveFileInputField )
				{
					saveFileInputField.value = filename;
				}
			}
		}
		
		/**
		 * Hack to get the 'saveFile' input box to display the default text in the box each time
		 */
		public void ToggleInputFieldVisability()
		{		
			Transform saveDialogInputField = transform.Find("ButtonBar/SaveControls/SaveFileInputField");

			
			if( saveDialogInputField )
			{
				//doing this to get the input box to reset on each show the input box in Gallery
				saveDialogInputField.gameObject.SetActive(false);
				saveDialogInputField.gameObject.SetActive(true);
			}
		}
		
		public void OnCancel()
		{
			CloseViewer();
		}
		
		public void OnSave()
		{
			//I am trying to dodge side effects by querying for whatever is 
			//put into the input box
			//hopefully getting rid of side effects
			Transform saveDialogInputField = transform.Find("ButtonBar/SaveControls/SaveFileInputField");
		
			if(saveDialogInputField)
			{
				UIInput saveFileInputField = saveDialogInputField.GetComponent<UIInput>();
				
				if( saveFileInputField )
				{
					if ( FileSaveCallBackFunction != null){
						FileSaveCallBackFunction( saveFileInputField.value, 1 );
					}
				}
			}
			
			CloseViewer();
		}
			
		public void OnOpen(){
			if(FileOpenCallBackFunction!=null) FileOpenCallBackFunction( mSelectedFileLabel.GetFilename());	
				
			CloseViewer();
		}

		/**
		 * Resets some stuff so that if a new gallery dialog is shown we can 
		 * position correctly, and button presses from previouse dialogs
		 * don't carry over into new ones
		 */
		public void CloseViewer()
		{
			// Remove the old FileLabel Objects
			cleanListState();
			
			galleryLayer.SetActive(false);					
			
		}
		
		private void OnEnable() {
		}
		
		private void OnDisable() {
		}
	}
}
