// The three scenes, built as a Unity scene load would: objects under inactive roots, with the components,
// names, paths and tags the scripts use, fields filled, then the roots activated so Awake runs with the
// fields set. Only what the fill pass (Fill) can't infer is made here by hand.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnitySense;

namespace Syrevex.Start
{
	public static class Scenes
	{
		static List<GameObject> roots;
		static Dictionary<string, GameObject> named;
		static List<Component> made;
		static HashSet<Component> given;
		static GameObject shell;

		// The first scene: StartUpChecks sets the language and loads SplashScreen.
		public static void StartUp() {
			Begin();
			Obj(null, "StartUpChecks", typeof(StartUpChecks));
			End();
		}

		// A blank movie on the RawImage; SplashScreenView loads UnitySense after it.
		public static void SplashScreen() {
			Begin();
			Obj(null, "SplashScreen", typeof(SplashScreenView)).GetComponent<RawImage>().texture = new MovieTexture();
			End();
		}

		public static void UnitySense() {
			Begin();
			// Awake and Start run in the order of creation: ApplicationView (whose Awake makes ScanApplication and the
			// settings folder, and whose Start hands ScanApplication on) comes before the singletons that use them.
			var root = Obj(null, "UserInterface/UI Root", typeof(UIRoot), typeof(PixelPerfectDPIScaler), typeof(DisplayInfo), typeof(FPSDisplay));
			named["uiRoot"] = root;
			root.GetComponent<PixelPerfectDPIScaler>().uiRoots = new[] { root.GetComponent<UIRoot>() };
			UICamera.fallThrough = root;
			Obj(root, "Camera", typeof(Camera), typeof(UICamera)).GetComponent<Camera>().orthographic = true;
			Obj(root, "3DView", typeof(UIWidget));

			shell = Obj(root, "ApplicationShellInterface", typeof(ApplicationView), typeof(HelpCenterKeyPress));
			var app = shell.GetComponent<ApplicationView>();
			app.localizationLanguages = Localization.knownLanguages;
			app.localizationFonts = new Font[app.localizationLanguages.Length];
			// Japanese labels take their own font (UILocalizeFont).
			for (int i = 0; i < app.localizationFonts.Length; i++)
				if (app.localizationLanguages[i] == "Japanese") app.localizationFonts[i] = new Font { name = "JapaneseFont" };
			Obj(shell, "TopToolbarPanel/TopToolBar", typeof(UIWidget));
			Named(shell, "TopToolbarPanel");
			var bar = Named(shell, "MessagePanel/MessageBar", typeof(UIWidget), typeof(ApplicationMsgBar));
			Named(shell, "MessagePanel");
			var text = Obj(bar, "MessageLabel", typeof(UILabel), typeof(UILocalize));
			bar.GetComponent<ApplicationMsgBar>().msgLabel = text.GetComponent<UILabel>();
			bar.GetComponent<ApplicationMsgBar>().msgLocalize = text.GetComponent<UILocalize>();
			Add(text, typeof(UILocalizeFont));
			Hide(Named(shell, "modalWaitPanel", typeof(ModalWaitEffect)));

			var scanner = Named(shell, "scanner", typeof(ScannerView));
			var scan = Named(scanner, "startScanButton", typeof(UIButton), typeof(UISprite));
			named["scanButton"] = scan;
			EventDelegate.Set(scan.GetComponent<UIButton>().onClick, scanner.GetComponent<ScannerView>().StartScanSelected);
			var mesh = Named(shell, "meshEditor", typeof(MeshView));
			Hide(Named(mesh, "saveFileLayer", typeof(SaveFileView)));
			Hide(Named(mesh, "cubifyLoginDialog", typeof(CubifyLogin)));
			Hide(Named(mesh, "facebookShareDialog", typeof(FacebookShareDialogWin)));
			Hide(Named(mesh, "sketchfabAuthDialog", typeof(SketchfabLoginDialogWin))).GetComponent<SketchfabLoginDialogWin>().meshView = mesh;
			Named(mesh, "undoRedoToolbar/undoButton", typeof(UIButton));
			Named(mesh, "undoRedoToolbar/redoButton", typeof(UIButton));

			Hide(Named(shell, "galleryLayer", typeof(GalleryView)));
			Obj(shell, "galleryLayer/ButtonBar/SaveControls/SaveFileInputField", typeof(UIInput));
			EventDelegate.Set(Named(shell, "galleryButton", typeof(UIButton)).GetComponent<UIButton>().onClick, app.OnOpenGalleryView);
			Named(shell, "helpButton");
			Named(shell, "settingsButton");
			Named(shell, "accountButton");
			Named(shell, "trackAssistIndicator/trackAssistIndicatorActive");
			Named(shell, "trackAssistIndicator/trackAssistIndicatorInactive");
			Named(shell, "trackAssistIndicator");
			Hide(Named(shell, "settingsMenu", typeof(SettingsMenuView))).tag = "MenuSettings";
			// The portrait toggle sits in the row that SettingsMenuView hides unless the camera is an F250 or PRIMESENSE.
			// (Added outside `made`, so that it is not taken for the scene's single ToggleButton.)
			var portrait = Named(shell, "settingsMenu/portraitToggleObject/displayPortraitToggle");
			portrait.AddComponent<ToggleButton>();
			Kit(portrait, "");
			Named(shell, "settingsMenu/portraitToggleObject");
			var adv = Hide(Named(shell, "advancedSettingsDialog", typeof(AdvancedSettingsDialog))).GetComponent<AdvancedSettingsDialog>();
			EventDelegate.Set(Named(adv.gameObject, "resolutionSlider", typeof(UISlider)).GetComponent<UISlider>().onChange, adv.OnChangeResolution);
			EventDelegate.Set(Named(adv.gameObject, "objectSizeSlider", typeof(UISlider)).GetComponent<UISlider>().onChange, adv.OnChangeScanVolume);
			EventDelegate.Set(Named(adv.gameObject, "countDownSlider", typeof(UISlider)).GetComponent<UISlider>().onChange, adv.OnChangeCountDownTime);
			Hide(Named(shell, "helpMenu", typeof(HelpMenuView))).tag = "MenuHelp";
			Hide(Named(shell, "aboutDialog", typeof(AboutDialogView)));
			Hide(Named(shell, "languageSelectorDialog", typeof(UIPopupList), typeof(LanguageSelection)));
			Hide(Named(shell, "accountMenu", typeof(AccountMenuView))).tag = "AccountMenu";

			// The help centre's main menu and its pages are siblings: each hides itself and shows the next.
			var help = Hide(Named(shell, "helpCenterWindow", typeof(HelpCenterMainMenu)));
			named["helpCenterDialog"] = named["helpCenterMainMenu"] = help;
			var tips = Hide(Named(shell, "scanningTipsPage", typeof(SlideshowNavigation)));
			var tour = Hide(Named(shell, "userInterfacePage", typeof(SlideshowNavigation)));
			Slides(tips, help, tour);
			Slides(tour, tips, help);
			Hide(Named(shell, "tutorialVideoPage", typeof(VideoDialog)));
			// Beside the shell, so that neither dialog's DialogDismissed reaches the other.
			var intro = Hide(Obj(root, "IntroVideoDialog", typeof(IntroVideoDialogView)));
			Dismiss(intro, intro);

			Obj(null, "Analytics", typeof(Analytics));
			Obj(null, "Activation", typeof(Activation));
			Obj(null, "Social", typeof(Social));
			Obj(null, "SocialDialog", typeof(SocialDialog));
			Obj(null, "SocialMediaManager", typeof(SocialMediaManager));
			var updates = Obj(null, "UpdateManager", typeof(UpdateManager));
			var updateDialog = named["UpdateManagerDialog"] = Hide(Named(updates, "UpdateDialog"));
			foreach (var view in new[] { "CheckingInterface", "PromptInterface", "LatestVersionInterface", "DownloadInterface" }) Hide(Named(updateDialog, view));
			Named(updateDialog, "PromptInterface/DialogCurrentVersionText", typeof(UILabel));
			Named(updateDialog, "PromptInterface/DialogNewVersionText", typeof(UILabel));
			Named(updateDialog, "DownloadInterface/downloadPercent", typeof(UILabel));
			Obj(null, "GallaVo", typeof(GallaVo));
			// The project's play-mode checks, one at a time: the scan's start disables the gallery button.
			var checks = Environment.GetEnvironmentVariable("SYREVEX_PLAYMODE_TESTS");
			if (checks == "scan")
				Obj(null, "PlayModeTests", typeof(TestScanScript));
			if (checks == "gallery")
				Obj(null, "PlayModeTests", typeof(UnitySenseTest.TestGalleryScript));
			End();
		}

		static void Begin() {
			roots = new List<GameObject>();
			made = new List<Component>();
			named = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
		}

		// Fills the fields of every script in the scene (and of the scripts that adds), then activates the roots.
		static void End() {
			given = new HashSet<Component>(made);
			var done = new HashSet<Component>();
			for (List<Component> todo; (todo = made.Where(c => c.GetType().Assembly == typeof(Scenes).Assembly && done.Add(c)).ToList()).Count > 0; )
				foreach (var c in todo) Fill((MonoBehaviour)c);
			foreach (var r in roots) r.SetActive(true);
		}

		// As Unity serialises: null strings and arrays become empty. A null GameObject field gets the object
		// of that name in the scene (one per name, shared by all fields of that name) or a new child of that
		// name; a null component field gets the scene's single given instance of a project type, or such an
		// object carrying the component.
		static void Fill(MonoBehaviour c) {
			for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					var type = f.FieldType;
					if (f.GetValue(c) != null || !f.IsPublic && !f.GetCustomAttributes(false).Any(a => a.GetType().Name == "SerializeField")) continue;
					if (type == typeof(string)) f.SetValue(c, "");
					else if (type.IsArray) f.SetValue(c, Array.CreateInstance(type.GetElementType(), 0));
					else if (type == typeof(GameObject)) f.SetValue(c, Child(c, f.Name, null));
					else if (typeof(Component).IsAssignableFrom(type)) f.SetValue(c, Single(type) ?? Child(c, f.Name, type).GetComponent(type));
				}
		}

		static Component Single(Type type) {
			var found = given.Where(type.IsInstanceOfType).ToList();
			return found.Count == 1 && type.Assembly == typeof(Scenes).Assembly ? found[0] : null;
		}

		// The object a field names; a new one for a GameObject field starts hidden, as the code shows it.
		static GameObject Child(Component owner, string name, Type type) {
			GameObject go;
			if (named.TryGetValue(name, out go)) return type == null || go.GetComponent(type) ? go : Add(go, type);
			go = Named(owner.gameObject, name, type == null ? Type.EmptyTypes : new[] { type });
			Kit(go, name);
			return type == null ? Hide(go) : go;
		}

		// What the code needs on or under an object that a field names.
		static void Kit(GameObject go, string name) {
			switch (name.ToLowerInvariant()) {
			case "confirmdeletedialoglayer": case "savedialoglayer": case "confirmlosechangesdialoglayer": case "confirmoverwritedialoglayer":
				foreach (var b in new[] { "Yes", "No", "Save", "Cancel" }) Obj(go, "Window/" + b + "Button", typeof(UIButton));
				Obj(go, "Window/SaveFileInputField", typeof(UIInput));
				Dismiss(go, shell);
				break;
			case "startscanbutton": case "scansettingsbutton": Add(go, typeof(UIButton), typeof(UISprite)); break;
			case "undobutton": case "redobutton": Add(go, typeof(UIButton)); break;
			case "countone": Add(go, typeof(UILabel)); break;
			case "modalbackground": Add(go, typeof(UISprite)); break;
			case "label": case "sublabel": Add(go, typeof(UILocalizeFont)); break;
			case "socialmessagetext": Add(go, typeof(UILocalize)); break;
			case "sharetoolbar": Add(go, typeof(UIWidget)); break;
			case "facebookuploaddialog": Add(go, typeof(FacebookUploadDialog)); break;
			case "cubifyuploaddialog": Add(go, typeof(CubifyUpload)); break;
			case "colorcontrolslayer": Obj(go, "BrightnessSlider", typeof(UISlider)); Obj(go, "ContrastSlider", typeof(UISlider)); break;
			case "introvideor200": case "introvideof250": Add(go, typeof(UITexture), typeof(AudioSource)).GetComponent<UITexture>().mainTexture = new MovieTexture(); break;
			case "mfilelabeltemplate":
				Add(go, typeof(UISprite), typeof(FileLabel)).GetComponent<FileLabel>().uiLabelComponent = Obj(go, "FileNameLabel", typeof(UILabel)).GetComponent<UILabel>();
				Obj(go, "ThumbnailTexture", typeof(UITexture));
				break;
			}
			if (name.StartsWith("Button0")) Add(go, typeof(UISprite), typeof(GallaVoDialog));
			var toggle = go.GetComponent<ToggleButton>();
			if (toggle) {
				toggle.toggleOnButton = Obj(go, "ToggleOnButton", typeof(UIButton));
				toggle.toggleOffButton = Obj(go, "ToggleOffButton", typeof(UIButton));
				toggle.toggleLabel = Obj(go, "ToggleLabel", typeof(UILabel));
				toggle.toggleOnButtonScript = toggle.toggleOnButton.GetComponent<UIButton>();
				toggle.toggleOffButtonScript = toggle.toggleOffButton.GetComponent<UIButton>();
				toggle.toggleLabelScript = toggle.toggleLabel.GetComponent<UILabel>();
			}
		}

		// A dialog's BackgroundSprite: a click hides the dialog and sends DialogDismissed to parent.
		static void Dismiss(GameObject dialog, GameObject parent) {
			var close = Obj(dialog, "BackgroundSprite", typeof(UISprite), typeof(CloseParentOnClick)).GetComponent<CloseParentOnClick>();
			close.ParentObject = parent;
			close.MessageName = "DialogDismissed";
		}

		static void Slides(GameObject page, GameObject previous, GameObject next) {
			var nav = page.GetComponent<SlideshowNavigation>();
			nav.mainMenuObject = named["helpCenterWindow"];
			nav.previousSlideObject = previous;
			nav.nextSlideObject = next;
		}

		// The object at path under parent (a new root, inactive until End, when parent is null), found or made,
		// with the given components.
		static GameObject Obj(GameObject parent, string path, params Type[] types) {
			var go = parent;
			foreach (var part in path.Split('/')) {
				var found = go != null ? go.transform.Find(part) : roots.Select(r => r.transform).FirstOrDefault(r => r.name == part);
				if (found != null) { go = found.gameObject; continue; }
				var child = new GameObject(part);
				if (go != null) child.transform.parent = go.transform;
				else { child.SetActive(false); roots.Add(child); }
				go = child;
			}
			return Add(go, types);
		}

		// Obj, known by its name to the fields of that name.
		static GameObject Named(GameObject parent, string path, params Type[] types) {
			var go = Obj(parent, path, types);
			named[go.name] = go;
			return go;
		}

		static GameObject Add(GameObject go, params Type[] types) {
			foreach (var t in types) if (!go.GetComponent(t)) made.Add(go.AddComponent(t));
			return go;
		}

		static GameObject Hide(GameObject go) {
			go.SetActive(false);
			return go;
		}
	}
}
