/*
 * Drives the share dialogs of a running Session by typed commands and checks both the scene
 * (through Look) and the .jsonl records the share, Sketchfab and Facebook services write under
 * Session.ServicesData. Each test first creates a Session with a services settings string, then
 * writes a fresh install GUID. Accounts are connected beforehand by opening the share service's
 * OAuth pages for that GUID, as a browser would. The record files are never cleared between tests,
 * so lookups either filter by the GUID or count the lines first and look only past that count.
 * Social.Instance and SocialMediaManager.instance hold the program's account and queue state that
 * the waits poll.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using Syrevex;
using Xunit;

// The share jobs against the stand-in services: the accounts the share service knows, sharing through its
// queue, Sketchfab (in-app login, OAuth web view, e-mail and API token) and Facebook.
public class ShareTests
{
	const string ApiToken = "0123456789abcdef0123456789abcdef";
	/// <summary>
	/// Email, password and API token, joined by colons; the same email and password are typed at
	/// the in-app login, and the token is what the connection must hold afterwards.
	/// </summary>
	const string Account = "SKETCHFAB_ACCOUNT=me@example.com:secret:" + ApiToken;
	const string ShareApi = "https://api.scanshare.example/v1/sense/";

	// A session whose install GUID is known before the program first calls the share service.
	static Session Start(out string guid, string settings = Account)
	{
		var s = new Session(settings: settings);
		guid = Guid.NewGuid().ToString();
		// The file is written before any frame has run through Until or Frames, so the program
		// sees this GUID rather than one of its own.
		File.WriteAllText(s.Pdp + "\\system\\SenseInstall.txt", guid);
		return s;
	}

	// Scans the cube and waits for the editor.
	static void ToEditor(Session s)
	{
		s.ToScanner();
		s.Send("send scanner StartScanSelected");
		// The complete button appearing shows the scan has started; the mesh is done once the wait
		// panel has gone.
		s.Until(() => Session.Find("completeScanButton") != null, what: "the scan");
		s.Send("send scanner CompleteScanSelected");
		s.Until(() => Session.Find("modalWaitPanel") == null, what: "the mesh");
	}

	// A page opened as the browser would, following redirects; returns the address it ends on.
	static string Open(string url)
	{
		// HttpWebRequest follows redirects by default, so ResponseUri is the last address in the
		// chain; a test can check where a login page sent the browser.
		var request = (HttpWebRequest)WebRequest.Create(url);
		using (var response = request.GetResponse())
			return response.ResponseUri.AbsoluteUri;
	}

	/// <summary>
	/// "(inactive)" does not contain "(active)", so a hidden object reads false.
	/// </summary>
	static bool Active(Session s, string obj) { return s.Look(obj).Contains("(active)"); }
	/// <summary>
	/// Picks the newest line for this test's GUID among lines left by earlier tests; throws
	/// InvalidOperationException if no line has the GUID.
	/// </summary>
	static string Last(string file, string guid) { return Session.Recorded(file).Last(l => l.Contains(guid)); }
	/// <summary>
	/// Empty until the program has queued the zip; callers poll it with Until.
	/// </summary>
	static string QueuedUpload() { return Social.Instance.data["queue"]["data"]["id"].Value; }
	static string LastModel() { return Session.Recorded("sketchfab/models.jsonl").Last(); }
	/// <summary>
	/// Splits on the first `"uid": "` and keeps the next 32 characters; for `{"uid": "&lt;32
	/// chars&gt;", ...}` that is the model's id. Throws if the record has no uid.
	/// </summary>
	static string Uid(string model) { return model.Split(new[] { "\"uid\": \"" }, 0)[1].Substring(0, 32); }
	/// <summary>
	/// Same format as the Session constructor writes: each space becomes a line, so Account + "
	/// SKETCHFAB_DENY=1" gives two settings; no value can hold a space.
	/// </summary>
	static void Settings(string settings) { File.WriteAllText(Session.ServicesData + "/settings.env", settings.Replace(' ', '\n') + "\n"); }

	[Fact]
	public void ShowsTheConnectedAccountsAndLogsOutOfEverything()
	{
		string guid;
		using (var s = Start(out guid, "CUBIFY_ACCOUNT=cubeuser:pw")) {
			// %20 decodes to a space, which is why the Facebook user shows as "Fay Book".
			Open(ShareApi + "social.facebook.oauth/" + guid + "?username=Fay%20Book");
			Open(ShareApi + "social.sketchfab.oauth/" + guid + "?username=sketchy");
			// The Cubify account is connected by posting its login form rather than through an
			// OAuth page.
			using (var web = new WebClient())
				web.UploadValues(ShareApi + "cubify.login/" + guid, new NameValueCollection { { "username", "cubeuser" }, { "password", "pw" } });
			s.ToScanner();
			// Facebook's entry is non-null only once the program has fetched the connected
			// accounts.
			s.Until(() => Social.Instance.data["connected"]["facebook"] != null, what: "the accounts");
			Assert.Contains("cubeuser", s.Look("CubifyUser"));
			Assert.Contains("sketchy", s.Look("SketchfabUser"));
			Assert.Contains("Fay Book", s.Look("FacebookUser"));
			Assert.True(Active(s, "FacebookLogout") && !Active(s, "FacebookSignon"));

			// One logout button disconnects every service, so all three sign-on buttons must show
			// again and the record names "all".
			s.Send("send SocialDialog SocialLogoutButton");
			s.Until(() => Active(s, "FacebookSignon"), what: "the logout");
			Assert.True(Active(s, "SketchfabSignon") && Active(s, "CubifySignon") && !Active(s, "CubifyLogout"));
			Assert.DoesNotContain("sketchy", s.Look("SketchfabUser"));
			Assert.Contains("\"service\": \"all\"", Last("share/logouts.jsonl", guid));
		}
	}

	// Up to the Facebook post dialog: the zip queued, the model's name and description given.
	static void ShareToPostDialog(Session s, string guid)
	{
		Open(ShareApi + "social.facebook.oauth/" + guid + "?username=Fay");
		Open(ShareApi + "social.sketchfab.oauth/" + guid + "?username=me");
		ToEditor(s);
		s.Until(() => Social.Instance.data["connected"]["sketchfab"] != null, what: "the accounts");
		s.Send("send SocialDialog SketchFabFBPLaunch");
		Assert.True(Active(s, "SketchFabUploadPrompt"));
		// The zip is queued while the prompt is open; typing and pressing upload before the id
		// exists would leave the post without an upload.
		s.Until(() => QueuedUpload() != "", what: "the queue upload");
		s.Send("type SketchFabFBUploadFileNameText My cube");
		s.Send("type SketchFabFBDescriptionText A small cube");
		s.Send("send SocialDialog SketchFabFBUploadButton");
		Assert.True(Active(s, "SketchFabFacebookPost"));
		// The post field starts with a default message, which the test then replaces.
		Assert.Contains("UIInput.value: Check out the 3D scan I just created.\n", s.Look("FacebookPostMessageText"));
		s.Send("type FacebookPostMessageText Look at my cube");
	}

	[Fact]
	public void SharesToSketchfabAndFacebookThroughTheQueue()
	{
		string guid;
		using (var s = Start(out guid)) {
			ShareToPostDialog(s, guid);
			s.Send("send SocialDialog SketchFabFBPostButton");
			s.Until(() => Active(s, "SocialMessageBar"), what: "the message bar");
			Assert.Contains("posted to Facebook and Sketchfab", s.Look("SocialMessageText"));
			// After a successful post the message field is emptied.
			Assert.Contains("UIInput.value: \n", s.Look("FacebookPostMessageText"));
			string post = Last("share/posts.jsonl", guid);
			Assert.Contains("\"upload\": \"" + QueuedUpload() + "\"", post);
			Assert.Contains("\"message\": \"Look at my cube\"", post);
			Assert.Contains("\"file_name\": \"My cube\"", post);
			Assert.Contains("\"error\": null", post);
			// The service keeps each upload under its queue id; a zip starts with the "PK"
			// signature and stores entry names as plain text, so file.obj can be found in it.
			string zip = Session.ServicesData + "/share/uploads/" + QueuedUpload() + "/file.zip";
			Assert.StartsWith("PK", File.ReadAllText(zip));
			Assert.Contains("file.obj", File.ReadAllText(zip));
		}
	}

	[Fact]
	public void ARefusedPostShowsTheErrorBar()
	{
		string guid;
		using (var s = Start(out guid)) {
			ShareToPostDialog(s, guid);
			// Facebook is disconnected for this GUID after the dialog is shown, so the post is
			// refused and the error bar and the recorded error appear.
			Open("https://api.vendor.example/v1/sense/social.fblogout/" + guid);
			s.Send("send SocialDialog SketchFabFBPostButton");
			s.Until(() => Active(s, "SocialMessageBar"), what: "the message bar");
			Assert.Contains("An error occurred uploading your model", s.Look("SocialMessageText"));
			Assert.Contains("facebook not connected", Last("share/posts.jsonl", guid));
		}
	}

	[Fact]
	public void SharesToSketchfabOnlyAfterTheInAppLogin()
	{
		string guid;
		using (var s = Start(out guid)) {
			ToEditor(s);
			s.Send("send SocialDialog SketchFabOnlyPrompt");
			Assert.True(Active(s, "SketchFabOnlyPrompt"));
			s.Until(() => QueuedUpload() != "", what: "the queue upload");
			s.Send("send SocialDialog SketchFabOnlySignup");
			s.Send("type SketchFabOnlyUsername me@example.com");
			s.Send("type SketchFabOnlyPassword secret");
			s.Send("send SocialDialog SketchFabOnlyUpload");
			// The upload screen shows again once the in-app login has succeeded.
			s.Until(() => Active(s, "SketchFabOnlyUpload"), what: "the login");
			s.Until(() => Social.Instance.data["connected"]["sketchfab"] != null, what: "the accounts");
			Assert.Contains("me@example.com", s.Look("SketchfabUser"));
			s.Send("type SketchFabOnlyTitle My cube");
			s.Send("send SocialDialog SketchFabOnlyConfirm");
			s.Until(() => Active(s, "SocialMessageBar"), what: "the message bar");
			Assert.Contains("posted to Sketchfab!", s.Look("SocialMessageText"));
			string post = Last("share/posts.jsonl", guid);
			Assert.Contains("\"sketchfabonly\": \"1\"", post);
			Assert.Contains("\"type\": \"SKETCHFABONLY\"", post);
			Assert.Contains("\"error\": null", post);
		}
	}

	[Fact]
	public void AWrongSketchfabPasswordShowsTheLoginError()
	{
		string guid;
		using (var s = Start(out guid)) {
			s.ToScanner();
			s.Send("send SocialDialog SocialLogInSketchfab");
			s.Send("type SketchFabUsername me@example.com");
			s.Send("type SketchFabPassword wrong");
			s.Send("send SocialDialog SketchFabFBPromptShareButton");
			s.Until(() => Active(s, "LoginError"), what: "the login error");
			Assert.True(Active(s, "SketchFabLoginDialog"));
			// Not filtered by GUID; this is the last login any test recorded.
			Assert.Contains("\"ok\": false", Session.Recorded("sketchfab/logins.jsonl").Last());
		}
	}

	[Fact]
	public void LogsInToSketchfabInTheWebViewUploadsAndSharesOnFacebook()
	{
		string guid;
		using (var s = Start(out guid, Account + " SKETCHFAB_PENDING_POLLS=1")) {
			ToEditor(s);
			s.Send("send meshEditor OnConnectToSketchfab");
			// One frame runs between the connect and share commands, as WebViewShare does.
			s.Frames(1);
			Assert.False(Active(s, "sketchfabLogoutButton"));
			s.Send("send meshEditor OnShare");
			s.Until(() => Active(s, "facebookUploadDialog"), what: "the Sketchfab login");
			var connection = SocialMediaManager.instance.GetSketchfabConnection();
			Assert.True(connection.IsConnected());
			// The token came from the SKETCHFAB_ACCOUNT setting through the web-view login.
			Assert.Equal(ApiToken, connection.apiToken);

			s.Send("type fileNameInputBox My cube");
			s.Send("send facebookUploadDialog OnUploadModel");
			// The model's pending label shows before the Facebook share finishes.
			s.Until(() => Active(s, "label_UploadPending"), what: "the upload");
			s.Until(() => Active(s, "finishShareDialog"), what: "the Facebook share");
			string model = LastModel();
			Assert.Contains("\"name\": \"My cube\"", model);
			// No description was typed, so the model's name is used as its description.
			Assert.Contains("\"description\": \"My cube\"", model);
			string shared = Session.Recorded("facebook/shares.jsonl").Last();
			Assert.Contains("\"model_known\": true, \"shared\": true", shared);
			// The Facebook share record must point at the model just uploaded.
			Assert.Contains(Uid(model), shared);

			s.Send("send meshEditor OnCloseShareFinishDialog");
			s.Send("send meshEditor OnClearCache");
			// Clearing the cache disconnects Sketchfab and removes the token from the saved
			// SketchfabData.xml.
			Assert.False(connection.IsConnected());
			Assert.DoesNotContain(ApiToken, File.ReadAllText(s.Pdp + "/system/SketchfabData.xml"));
		}
	}

	// The share button, then the start dialog's share button.
	static void WebViewShare(Session s)
	{
		s.Send("send meshEditor OnConnectToSketchfab");
		s.Frames(1);
		s.Send("send meshEditor OnShare");
	}

	[Fact]
	public void EachStepOfTheWebViewShareCanBeCancelled()
	{
		string guid;
		using (var s = Start(out guid, Account + " SKETCHFAB_DENY=1")) {
			ToEditor(s);
			s.Send("send meshEditor OnConnectToSketchfab");
			s.Frames(1);
			s.Send("send meshEditor OnCancelShare");
			Assert.False(Active(s, "startShareDialog"));

			// Sketchfab denies access: the login view closes.
			int tokens = Session.Recorded("sketchfab/tokens.jsonl").Count;
			WebViewShare(s);
			s.Until(() => Session.Recorded("sketchfab/tokens.jsonl").Skip(tokens).Any(l => l.Contains("access_denied")) && !Active(s, "sketchfabAuthDialog"), what: "the denial");
			Assert.False(Active(s, "facebookUploadDialog"));

			// Settings rewritten mid-session, so later steps of this test run under the new value.
			Settings(Account + " SKETCHFAB_PENDING_POLLS=50");
			WebViewShare(s);
			s.Until(() => Active(s, "facebookUploadDialog"), what: "the Sketchfab login");
			s.Send("send facebookUploadDialog OnUploadModelCancel");
			Assert.False(Active(s, "facebookUploadDialog"));

			// Cancelled while Sketchfab processes the model: the polling stops.
			WebViewShare(s);
			s.Until(() => Active(s, "facebookUploadDialog"), what: "the upload dialog");
			int models = Session.Recorded("sketchfab/models.jsonl").Count;
			s.Send("type fileNameInputBox My cube");
			s.Send("send facebookUploadDialog OnUploadModel");
			s.Until(() => Session.Recorded("sketchfab/models.jsonl").Count > models && Active(s, "label_UploadPending"), what: "the upload");
			s.Send("send meshEditor OnCancelUpload");
			Assert.False(Active(s, "facebookUploadDialog"));
			string uid = Uid(LastModel());
			// The model file is read before and after 400 frames; equal contents show that no
			// further request changed it.
			string polls = File.ReadAllText(Session.ServicesData + "/sketchfab/models/" + uid + "/model.json");
			s.Frames(400);
			Assert.Equal(polls, File.ReadAllText(Session.ServicesData + "/sketchfab/models/" + uid + "/model.json"));

			// Facebook's share dialog cancelled: it closes, nothing shared.
			Settings(Account + " FACEBOOK_CANCEL=1");
			WebViewShare(s);
			s.Until(() => Active(s, "facebookUploadDialog"), what: "the upload dialog");
			s.Send("send facebookUploadDialog OnUploadModel");
			s.Until(() => Active(s, "facebookShareDialog"), what: "the Facebook share");
			s.Until(() => !Active(s, "facebookShareDialog"), what: "the Facebook cancel");
			// The share record says not shared, and the finish dialog never opens.
			Assert.Contains("\"shared\": false", Session.Recorded("facebook/shares.jsonl").Last());
			Assert.False(Active(s, "finishShareDialog"));
		}
	}

	[Fact]
	public void UploadsWithAnEmailAndApiTokenThroughTheOutsideProgram()
	{
		string guid;
		using (var s = Start(out guid)) {
			ToEditor(s);
			s.Send("send meshEditor OnSketchfabUpload");
			s.Send("type SketchFabEMail me@example.com");
			s.Send("type SketchFabAPIToken " + ApiToken);
			s.Send("send meshEditor SaveSketchfabLogin");
			Assert.False(Active(s, "SketchFabLoginDialog"));
			// A valid email and token close the dialog and mark the API login valid in the saved
			// settings.
			Assert.True(s.Scan.senseInfo.settingsInfo.user_api_valid);

			s.Send("send meshEditor OnSketchfabUpload");
			// The zip is written to temp/cubify before the name, description and tags are typed.
			s.Until(() => File.Exists(s.Pdp + "/temp/cubify/file.zip"), what: "the zip");
			s.Send("type ModelName My cube");
			s.Send("type ModelDescription A small cube");
			s.Send("type ModelTags cube");
			s.Send("send meshEditor DoSketchfabUpload");
			Assert.False(Active(s, "SketchFabUpload"));
			s.Until(() => Active(s, "SketchFabSuccessMsg"), what: "the upload");
			string model = LastModel();
			Assert.Contains("\"name\": \"My cube\", \"description\": \"A small cube\", \"tags\": \"cube\"", model);
			// The uid of the uploaded model is also stored in SketchfabInfo.xml.
			Assert.Contains("<ModelUID>" + Uid(model) + "</ModelUID>",
				File.ReadAllText(s.Pdp + "/system/SketchfabInfo.xml"));
		}
	}

	[Fact]
	public void ChecksTheEmailAndTokenAndLetsTheOutsideProgramVerify()
	{
		string guid;
		using (var s = Start(out guid)) {
			s.ToScanner();
			s.Send("send meshEditor OnSketchfabUpload");
			Assert.True(Active(s, "SketchFabLoginDialog"));
			// An email with no dot after the @ fails the local check (warn1) and no request is
			// sent.
			s.Send("type SketchFabEMail me@example");
			s.Send("type SketchFabAPIToken " + ApiToken);
			s.Send("send meshEditor SaveSketchfabLogin");
			Assert.True(Active(s, "sketchfab_warn1"));
			s.Send("type SketchFabEMail me@example.com");
			// A token one character short (31) also fails locally with warn1.
			s.Send("type SketchFabAPIToken " + ApiToken.Substring(1));
			s.Send("send meshEditor SaveSketchfabLogin");
			Assert.True(Active(s, "sketchfab_warn1"));
			// Right length, wrong value: every 0 becomes 1, so the check passes locally but the
			// service rejects it with warn2, and SketchfabInfo.xml records the account as
			// unverified.
			s.Send("type SketchFabAPIToken " + ApiToken.Replace('0', '1'));
			s.Send("send meshEditor SaveSketchfabLogin");
			Assert.True(Active(s, "sketchfab_warn2") && Active(s, "SketchFabLoginDialog"));
			Assert.Contains("<AccountVerified>No</AccountVerified>", File.ReadAllText(s.Pdp + "/system/SketchfabInfo.xml"));
		}
	}

	// Opens the browser with a button and waits until it has ended and the program has asked the share
	// service again; whileOpen runs meanwhile.
	static void ThroughBrowser(Session s, string button, Action whileOpen = null)
	{
		// The old reply object is kept so the wait can tell, by reference, that a new reply has
		// replaced it, even if its contents are the same.
		var before = Social.Instance.data["connected"];
		s.Send("send SocialDialog " + button);
		Assert.True(Social.Instance.BrowserActive);
		if (whileOpen != null) whileOpen();
		s.Until(() => !Social.Instance.BrowserActive && !ReferenceEquals(Social.Instance.data["connected"], before), what: "the browser");
	}

	// SenseBrowser.exe can't run here (no WPF under Mono): it ends at once, with exit code 1. The program shows
	// what the share service then says: the account is connected once the browser's page was reached.
	[Fact]
	public void ConnectsToFacebookThroughTheBrowserPages()
	{
		string guid;
		using (var s = Start(out guid)) {
			s.ToScanner();
			ThroughBrowser(s, "SocialLogInFacebook");
			// The first pass opens no page, so Facebook stays signed off and no post dialog opens.
			Assert.True(Active(s, "FacebookSignon") && !Active(s, "SketchFabFacebookPost"));

			ThroughBrowser(s, "SocialLogInFacebook", () => {
				string page = ShareApi + "social.facebook.oauth/" + guid;
				// A plain GET shows the sign-in page; adding a username completes the login and
				// redirects to an address containing "success".
				Assert.Contains("Sign in to facebook", new WebClient().DownloadString(page));
				Assert.Contains("success", Open(page + "?username=Fay"));
			});
			Assert.True(Active(s, "FacebookLogout"));
			Assert.Contains("Fay", s.Look("FacebookUser"));
		}
	}
}
