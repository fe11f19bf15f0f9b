/*
 * Downloads a URL to a local file with WebClient and mirrors its progress and completion events
 * into properties for polling. isDone becomes true when the download ends, whether it succeeded,
 * failed or was cancelled.
 */
using System;
using UnityEngine;
using System.Net;
using System.Security;

namespace Secure.Net
{
public class WWWDownload  
{
	WebClient client;

	/// <summary>
	/// Initialize makes sure WWW's certificate callback is installed before the download starts;
	/// file is the local destination path.
	/// </summary>
	public WWWDownload( string url, string file )
	{
		 Secure.Net.WWW.Initialize();

		client = new WebClient ();
		client.DownloadFileCompleted   += new System.ComponentModel.AsyncCompletedEventHandler( Completed );
		client.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler( Progress );
		client.DownloadFileAsync(new System.Uri(url), file, this );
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
		// A cancelled download sets only Cancelled and leaves error null, so a caller should check
		// Cancelled before treating a null error as success.
		if (e.Error != null && !e.Cancelled) {
			this.error = e.Error.Message;
		}
		if (e.Cancelled)
			this.Cancelled = true;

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




}
}
