/*
 * Sends one analytics event as an HTTPS GET through WebClient and keeps the reply, progress and
 * any error in properties for polling; Completed sets isDone last.
 */
using System;
using UnityEngine;
using System.Net;
using System.Security;

namespace Secure.Net
{
public class WWWAnalytics
{

	WebClient client;

    public string RequestResponse;
    public string InstallGUID;

    public string sessionGUID = string.Empty;
    public string installGUID = string.Empty;

	/// <summary>
	/// userAction is escaped into the event parameter, while systemURI is appended unescaped, so it
	/// must already be valid query text. Initialize runs first so that the HTTPS call goes through
	/// WWW's certificate callback.
	/// </summary>
	public WWWAnalytics( string userAction, string systemURI )
    {
		 Secure.Net.WWW.Initialize();
		
		string analyticsParms = "?event=" + Uri.EscapeUriString(userAction)+systemURI;
		
		string analyticsURI  = "https://" + "api.analytics-host.example" + "/v1/sense/analytics.event" +analyticsParms;

		client = new WebClient ();
		client.DownloadStringCompleted += new DownloadStringCompletedEventHandler( Completed );
		client.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler( Progress );
		client.DownloadStringAsync(new System.Uri(analyticsURI),RequestResponse);
	}

	public bool isDone
	{
		get;
		private set;
	}

	public long BytesReceived
	{
		get;
		private set;
	}

	public long TotalBytesToReceive
	{
		get;
		private set;
	}

	public int ProgressPercentage
	{
		get;
		private set;
	}

	public bool Cancelled
	{
		get;
		private set;
	}

	public string error
	{
		get;
		private set; 
	}

	private void Completed(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
	{
		if (e.Error != null) {
			this.error = e.Error.Message;
			System.Console.Write (e.Error.Message);
		}
		// Result is read only when there was neither an error nor a cancellation, since
		// DownloadStringCompletedEventArgs.Result throws in either case.
		if (e.Cancelled)
        {
            this.Cancelled = true;
            System.Console.Write("Canceled");
        }
		else if (e.Error == null)
			RequestResponse = ((DownloadStringCompletedEventArgs)e).Result;
		System.Console.WriteLine(RequestResponse);
		this.isDone = true;
	}


	private void Progress( object sender, System.Net.DownloadProgressChangedEventArgs e )
	{
		// TotalBytesToReceive is -1 when the server sends no length.
		this.BytesReceived = e.BytesReceived;
		this.ProgressPercentage = e.ProgressPercentage;
		this.TotalBytesToReceive = e.TotalBytesToReceive;
	}

	public void Cancel()
	{
		client.CancelAsync();
	}



};
}
