/*
 * Drives the running program through a Session, sending its text commands (send names an object
 * and a message, type puts text into a field) and waiting with Until for interface objects to
 * appear or disappear, then checks what the service side wrote through Session.Recorded. Model
 * builds every scan-based case: settings first, an optional gallavo.dat token file, then a scan
 * completed into the editor with a mesh present. The login, upload, form and order helpers only
 * send commands in the order the dialogs need, so each caller waits for the result it expects.
 * Recorded is static and not tied to one session, so Events and Stored keep only lines holding
 * this install's GUID, and the queue cases also pick their records by a fresh customer name.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

// Cubify login and upload from the mesh editor's share toolbar; the GallaVo order form (3DSprint) and its
// offline upload queue.
public class CubifyTests
{
	/// <summary>
	/// Each setting names an account as name:password; the login helpers type exactly these
	/// credentials, so the right-password cases fail if one side changes without the other.
	/// </summary>
	const string Cubify = "CUBIFY_ACCOUNT=user:password", Sprint = "THREEDSPRINT_ACCOUNT=shop@example.com:secret";

	/// <summary>
	/// True while Session.Find returns the object; the tests also use its negation to tell that a
	/// dialog has closed.
	/// </summary>
	static bool Active(string name) { return Session.Find(name) != null; }

	// The scanner, a scan of the cube, then the mesh editor with the model.
	static Session Model(string settings, string gallavo = null)
	{
		var s = new Session(settings: settings);
		// Null writes no token file at all, while an empty string writes an empty one; either way
		// it is in place before ToScanner.
		if (gallavo != null)
			File.WriteAllText(s.Pdp + "/gallavo.dat", gallavo);
		s.ToScanner();
		s.Send("send scanner StartScanSelected");
		s.Until(() => Active("completeScanButton"), what: "the scan");
		s.Frames(30);
		s.Send("send scanner CompleteScanSelected");
		// Waits for the wait panel to close and for the mesh to exist, since the upload and order
		// steps that follow use the model.
		s.Until(() => !Active("modalWaitPanel") && s.Scan.GetUnityMesh() != null, what: "the model");
		return s;
	}

	// The analytics events the service recorded for this install.
	static string[] Events(string part)
	{
		// The part is matched anywhere in the line, so "Login:" catches both the failed and the
		// successful login event.
		string guid = Analytics.Instance.installGUID;
		return Session.Recorded("analytics.jsonl").Where(l => l.Contains(guid) && l.Contains(part)).ToArray();
	}

	/// <summary>
	/// The same install filter as Events, over any recorded file, with no second match.
	/// </summary>
	static string[] Stored(string file) { return Session.Recorded(file).Where(l => l.Contains(Analytics.Instance.installGUID)).ToArray(); }

	static void CubifyLogin(Session s, string password)
	{
		// Without a login this first message opens the login dialog; the two frames let it appear
		// before its fields are typed into.
		s.Send("send meshEditor OnConnectToCubify");
		s.Frames(2);
		s.Send("type cubifyLoginDialog/userName user");
		s.Send("type cubifyLoginDialog/password " + password);
		s.Send("send cubifyLoginDialog CubifyLoginRequest");
	}

	// Logged in, the share toolbar's Cubify button again opens the upload form; the upload starts.
	static void CubifyUpload(Session s)
	{
		CubifyLogin(s, "password");
		// The dialog closing marks a successful login; only after it does the second
		// OnConnectToCubify open the upload form instead.
		s.Until(() => !Active("cubifyLoginDialog"), what: "the login");
		s.Send("send meshEditor OnConnectToCubify");
		s.Frames(2);
		s.Send("type cubifyUploadDialog/fileName Cube");
		s.Send("type cubifyUploadDialog/description A cube");
		s.Send("send cubifyUploadDialog CubifyUploadRequest");
	}

	[Fact]
	public void CubifyLoginShowsTheErrorForAWrongPasswordAndClosesForTheRightOne()
	{
		using (var s = Model(Cubify)) {
			CubifyLogin(s, "wrong");
			// A wrong password keeps the dialog open with its error, so the same dialog is retyped
			// and sent again.
			s.Until(() => Active("cubifyLoginDialog/ErrorMessage"), what: "the error");
			s.Send("type cubifyLoginDialog/password password");
			s.Send("send cubifyLoginDialog CubifyLoginRequest");
			s.Until(() => !Active("cubifyLoginDialog"), what: "the login");
			// Waits for both login events; they can be recorded after the dialog has already
			// closed.
			s.Until(() => Events("Login:").Length == 2, what: "the analytics");
			var logins = Stored("cubify/logins.jsonl");
			// Attempts are stored in order: the first record is the failed one, the second the
			// successful one.
			Assert.Equal(2, logins.Length);
			Assert.Contains("\"ok\": false", logins[0]);
			Assert.Contains("\"ok\": true", logins[1]);
			Assert.Contains("Login:Failed", Events("Login:")[0]);
		}
	}

	[Fact]
	public void CubifyUploadSendsTheModelZipAndShowsTheCompletion()
	{
		using (var s = Model(Cubify)) {
			CubifyUpload(s);
			// Checked straight after the request with no wait, so the progress interface must
			// already be shown.
			Assert.True(Active("cubifyUploadProgressInterface"));
			s.Until(() => Active("cubifyUploadCompleteDialog"), what: "the upload");
			Assert.False(Active("cubifyUploadDialog"));
			var up = Stored("cubify/uploads.jsonl").Single();
			Assert.Contains("\"name\": \"Cube\", \"description\": \"A cube\", \"code\": \"200\"", up);
			// The stored path must end in the zip's name, and the file it names under ServicesData
			// must hold data.
			string path = Regex.Match(up, "\"path\": \"([^\"]+)\"").Groups[1].Value;
			Assert.EndsWith("test1234.zip", path);
			Assert.True(new FileInfo(Session.ServicesData + "/" + path).Length > 0);
			s.Until(() => Events("Upload:Success").Length == 1, what: "the analytics");
		}
	}

	[Fact]
	public void CubifyUploadFailureReturnsToTheForm()
	{
		// The extra setting makes the service answer 500, which the upload record below must
		// carry.
		using (var s = Model(Cubify + " CUBIFY_FAIL=1")) {
			CubifyUpload(s);
			s.Until(() => Active("cubifyUploadInterface"), what: "the form");
			Assert.False(Active("cubifyUploadProgressInterface"));
			Assert.False(Active("cubifyUploadCompleteDialog"));
			Assert.Contains("\"code\": \"500\"", Stored("cubify/uploads.jsonl").Single());
			s.Until(() => Events("Upload:Failed").Length == 1, what: "the analytics");
		}
	}

	[Fact]
	public void CubifyUploadCancelReturnsToTheFormAndIgnoresTheAnswer()
	{
		using (var s = Model(Cubify)) {
			CubifyUpload(s);
			// Sent at once, before an answer can arrive; the form must be back immediately.
			s.Send("send cubifyUploadDialog OnCubifyUploadCancel");
			Assert.True(Active("cubifyUploadInterface"));
			// Ninety frames give the upload's answer time to come; it must bring back neither the
			// progress interface nor the completion dialog, and no success event may be recorded.
			s.Frames(90);
			Assert.False(Active("cubifyUploadProgressInterface"));
			Assert.False(Active("cubifyUploadCompleteDialog"));
			s.Until(() => Events("Upload:Cancel").Length == 1, what: "the analytics");
			Assert.Empty(Events("Upload:Success"));
		}
	}

	static void GallaVoLogin(Session s, string password)
	{
		s.Send("send GallaVo DialogLogin");
		s.Send("type GallaVo/TDSprintEmail shop@example.com");
		s.Send("type GallaVo/TDSprintPassword " + password);
		s.Send("send GallaVo Login");
	}

	static void FillForm1(Session s, string name)
	{
		// Each entry is a field name followed by its text; Zip is left out so the required-field
		// case can check its absence, and Order types it before saving.
		foreach (var f in new[] { "CustomerNumber C42", "FullName " + name, "Address 1 Road", "City Town", "State ST", "Phone 555",
			"EmailAddress ann@example.com", "HelmetSize M", "CurrentBike Vespa", "NameBadge Ann" })
			s.Send("type GallaVo/" + f);
	}

	// Form 1, the four choices of form 2, submit.
	static void Order(Session s, string name)
	{
		s.Send("send GallaVo DialogLogin");
		FillForm1(s, name);
		s.Send("type GallaVo/Zip 12345");
		s.Send("send GallaVo DialogForm1Save");
		// One button per question of form 2; the queued order is expected to hold Street, Touring,
		// Snug and Trail.
		foreach (var b in new[] { "Button01Street", "Button02Touring", "Button03Snug", "Button04Trail" })
			s.Send("send " + b + " OnClick");
		s.Send("send GallaVo DialogFormSubmit");
	}

	/// <summary>
	/// Each order waits here as a .json with a .obj of the same name until the uploader sends it
	/// and the folder is empty.
	/// </summary>
	static string Queue(Session s) { return s.Pdp + "/gallavo_offline"; }

	[Fact]
	public void GallaVoLoginRefusesAWrongPasswordAndSavesTheToken()
	{
		using (var s = new Session(settings: Sprint)) {
			File.WriteAllText(s.Pdp + "/gallavo.dat", "");
			s.ToScanner();
			Assert.True(Active("GallaVo/BellIcon"));
			GallaVoLogin(s, "wrong");
			s.Until(() => Active("GallaVo/TDSprintError"), what: "the error");
			// The failed login leaves the token file as it was, empty.
			Assert.Equal("", File.ReadAllText(s.Pdp + "/gallavo.dat"));
			s.Send("type GallaVo/TDSprintPassword secret");
			s.Send("send GallaVo Login");
			s.Until(() => Active("GallaVo/Form01"), what: "the order form");
			Assert.False(Active("GallaVo/TDSForm"));
			string token = File.ReadAllText(s.Pdp + "/gallavo.dat");
			// The token the program saved must be the one the service recorded for the successful
			// login.
			Assert.Contains(Session.Recorded("3dsprint/tokens.jsonl"), l => l.Contains("\"ok\": true, \"token\": \"" + token + "\""));
		}
	}

	[Fact]
	public void GallaVoOrderFormNamesTheMissingRequiredField()
	{
		using (var s = new Session()) {
			// A non-empty token file lets the form be filled without signing in first.
			File.WriteAllText(s.Pdp + "/gallavo.dat", "token");
			s.ToScanner();
			s.Send("send GallaVo DialogLogin");
			FillForm1(s, "Ann Rider");
			s.Send("send GallaVo DialogForm1Save");
			// The message is matched exactly, two spaces included; form 1 stays open and form 2
			// does not show.
			Assert.Contains("Required:  Zip", s.Look("GallaVo/Form1Error"));
			Assert.True(Active("GallaVo/Form01"));
			Assert.False(Active("GallaVo/Form02"));
		}
	}

	[Fact]
	public void GallaVoOrderSubmitQueuesTheOrderAndTheHeadModel()
	{
		// A token the service doesn't know: the queue keeps the files.
		using (var s = Model("", "token")) {
			// No account settings here, so the service knows no token and the queued files stay
			// for the checks below.
			Order(s, "Ann Rider");
			Assert.True(Active("GallaVo/FormFinnish"));
			Assert.False(Active("GallaVo/Form02"));
			// Single: exactly one order is queued, and the .obj beside it shares its name and
			// starts with a vertex line.
			string json = Directory.GetFiles(Queue(s), "*.json").Single();
			string order = File.ReadAllText(json);
			foreach (var v in new[] { "\"Customer Number\":\"C42\"", "\"Name\":\"Ann Rider\"", "\"Zip\":\"12345\"", "\"TypeOfRiding\":\"Street\"",
				"\"Pavement\":\"Touring\"", "\"TypeOfFit\":\"Snug\"", "\"Dirt\":\"Trail\"", "\"APIToken\":\"token\"" })
				Assert.Contains(v, order);
			Assert.StartsWith("v ", File.ReadAllText(Path.ChangeExtension(json, ".obj")));
		}
	}

	// Until the queue uploader has sent the order and emptied the queue; the model the service stored.
	static string Uploaded(Session s, string name)
	{
		s.Until(() => Directory.GetFiles(Queue(s)).Length == 0, what: "the queue upload");
		Assert.Contains("C42 scan has been uploaded", s.Look("SocialMessageText"));
		// Single needs exactly one stored model with this name; the fresh name of each case makes
		// that hold over records that outlive the session.
		return Session.Recorded("3dsprint/models.jsonl").Single(l => l.Contains("\"Name\": \"" + name + "\""));
	}

	/// <summary>
	/// The one folder record with this name, and its id read from the digits after "id": .
	/// </summary>
	static int FolderId(string name) { return int.Parse(Regex.Match(Session.Recorded("3dsprint/folders.jsonl").Single(l => l.Contains("\"name\": \"" + name + "\"")), "\"id\": (\\d+)").Groups[1].Value); }

	[Fact]
	public void GallaVoQueueCreatesTheCustomersFolderAndUploads()
	{
		string name = "Rider " + Guid.NewGuid().ToString("N");
		using (var s = Model(Sprint, "")) {
			GallaVoLogin(s, "secret");
			s.Until(() => Active("GallaVo/Form01"), what: "the login");
			Order(s, name);
			var model = Uploaded(s, name);
			// The comma after the id keeps folder 12 from matching a parent_id of 123.
			Assert.Contains("\"parent_id\": " + FolderId(name) + ",", model);
			// named by the customer number and the 24-hour time of the upload
			string at = Regex.Match(model, "\"name\": \"C42-(\\d{8}-\\d{6})\\.obj\"").Groups[1].Value;
			// The captured stamp is eight date digits, a dash and six time digits; read as local
			// time it must lie within five minutes of now.
			Assert.True(Math.Abs((DateTime.ParseExact(at, "yyyyMMdd-HHmmss", null) - DateTime.Now).TotalMinutes) < 5, at);
			// The token sent with the order is not kept in the stored model, while the form's
			// answers are.
			Assert.DoesNotContain("APIToken", model);
			Assert.Contains("\"TypeOfRiding\": \"Street\"", model);
		}
	}

	[Fact]
	public void GallaVoQueueUploadsIntoTheCustomersExistingFolder()
	{
		string name = "Rider " + Guid.NewGuid().ToString("N");
		using (var s = Model(Sprint, "")) {
			GallaVoLogin(s, "secret");
			s.Until(() => Active("GallaVo/Form01"), what: "the login");
			// The account already has the customer's folder.
			using (var web = new WebClient())
				web.UploadValues("https://api.3dsprint.com/api/v1/folders?api_token=" + File.ReadAllText(s.Pdp + "/gallavo.dat"), new NameValueCollection { { "name", name } });
			// The folder is made through the service's folders call with the saved token before
			// any order, and its id is read before the upload.
			int folder = FolderId(name);
			Order(s, name);
			Assert.Contains("\"parent_id\": " + folder + ",", Uploaded(s, name));
			// Single would throw on a second folder with this name, so this also shows the upload
			// made no new one.
			Assert.Equal(folder, FolderId(name));
		}
	}
}
