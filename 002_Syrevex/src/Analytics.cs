using UnityEngine;
using System.IO;

public class Analytics : MonoBehaviour 
{
	// just a helper variable 
	private bool bInitialized = false;
	public Secure.Net.WWWAnalytics analytics;
	private static Analytics instance = null;
	
	public string sessionGUID = string.Empty;
	public string installGUID = string.Empty;
	
	public static Analytics Instance
	{
       	get { return instance; }
	}
	
	//Uniqus the user every time the application runs, used for stats 
	//but data we might not want to store so written to 2 places before we
	//send out. (Once for when app runs, once for when user has an install.)
	public void SetGUID()
	{
		if(sessionGUID == string.Empty)
		{
			sessionGUID = System.Guid.NewGuid().ToString();
		}
	
		if(installGUID == string.Empty)
		{
			string installFile  = Application.persistentDataPath + "\\system\\SenseInstall.txt";
            if( File.Exists(installFile) ){
		        
				installGUID = File.ReadAllText(installFile);
			}
			else
			{
		        installGUID = System.Guid.NewGuid().ToString();
				File.WriteAllText(installFile, installGUID);
				Send("Install:New");
			}
		}
	}
	
	void Awake () {
	  	//if an instance exists and it isn't this	
		if (instance != null && instance != this) {
			DestroyObject(gameObject);
	    	return;
		} 
		else if(instance != null){
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
		SetGUID();
	}
	
	public static void Send(string strEventName)
	{
		if(instance != null){
			instance.newEvent(strEventName);
		}
	}
	
	public void initSettings()
	{
		if(bInitialized == true)
			return;
		
		bInitialized = true;
	}

	public void newEvent(string strEventName )
	{	
		initSettings();
	
		string strCommonModifiers = "&build=1.0.0&version=unitysense&session="+ sessionGUID + "&GUID=" + installGUID;
		analytics = new Secure.Net.WWWAnalytics (strEventName, strCommonModifiers);
	}
	
}
