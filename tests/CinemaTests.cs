/*
 * Runs the cinema scene against a local HTTP server that each test fills with a generated
 * catalogue, and checks the tile layout, downloads, saved files and PlayerPrefs entries. A test
 * usually calls Serve to fill files and start the listener thread, then Start to point the
 * settings at that server and start the scene. It then calls RunUntil, which steps the engine
 * until a condition holds. Answer counts every requested path in hits, so a test can tell how
 * often a file was fetched. Dispose closes the server, clears the static engine and puts back the
 * two static paths that Start changed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class CinemaTests : IDisposable {

	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets its own folder with a fresh
	/// name.
	/// </summary>
	readonly string dir = Path.Combine(Path.GetTempPath(), "cinema_" + Guid.NewGuid().ToString("N"));
	/// <summary>
	/// Keyed by URL path. Serve fills it before the listener thread starts, and the thread reads it
	/// afterwards; the offline test removes one entry while the thread is already running.
	/// </summary>
	readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
	/// <summary>
	/// Written by the listener thread and read by the test thread, hence the concurrent dictionary.
	/// </summary>
	readonly ConcurrentDictionary<string, int> hits = new ConcurrentDictionary<string, int>();
	readonly string url = "http://127.0.0.1:" + FreePort() + "/";
	/// <summary>
	/// Saved here so that Dispose can restore both statics after Start has overwritten them.
	/// </summary>
	readonly string oldSettings = CrossPromotionController.SettingsPath, oldDataPath = Application.persistentDataPath;
	HttpListener http;

	/// <summary>
	/// Binding port 0 lets the system choose an unused port, and stopping the listener again leaves
	/// that port for HttpListener.
	/// </summary>
	static int FreePort(){
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	// The content server: a catalogue whose first video is in one category and the rest in
	// another. "nopreview" has no preview URL in its XML; "broken" has no preview or video file.
	void Serve(params string[] ids){
		// Worked example: Serve("v1", "v2", "v3") puts v1 alone in Cat0 (lists/0.json) and v2 and
		// v3 in Cat1 (lists/1.json). catalogue.json then names both list URLs.
		string cats = "";
		for(int c = 0; c < 2; c++){
			IEnumerable<string> inCat = c == 0 ? ids.Take(1) : ids.Skip(1);
			cats += (c > 0 ? "," : "") + "{\"HeaderText\":\"Cat" + c + "\",\"Uri\":\"" + url + "lists/" + c + ".json\"}";
			files["/lists/" + c + ".json"] = Encoding.UTF8.GetBytes("{\"Content\":[" + string.Join(",", inCat.Select(id => "{\"Id\":\"" + id + "\"}")) + "]}");
		}
		files["/catalogue.json"] = Encoding.UTF8.GetBytes("{\"PromotionLists\":[" + cats + "]}");
		foreach(string id in ids){
			// An empty preview string leaves the preview element out of the XML entirely.
			string preview = id == "nopreview" ? "" : "<preview>" + url + "previews/" + id + ".png</preview>";
			files["/video.xml/" + id] = Encoding.UTF8.GetBytes("<video>" + preview + "<format name=\"Mp4\" quality=\"High\">" + url + "videos/" + id + ".mp4</format></video>");
			if(id == "broken")
				continue;
			files["/previews/" + id + ".png"] = Encoding.UTF8.GetBytes("png " + id);
			// Each video is 20000 bytes, every byte equal to the id's length, for example 2 for
			// "v1". A test can compare these bytes with the saved file.
			files["/videos/" + id + ".mp4"] = Enumerable.Repeat((byte)id.Length, 20000).ToArray();
		}
		http = new HttpListener();
		http.Prefixes.Add(url);
		http.Start();
		// A background thread does not keep the test process alive if it is never stopped.
		new Thread(Answer) { IsBackground = true }.Start();
	}

	// Videos are sent in slow pieces, so a download spans frames.
	void Answer(){
		// When Dispose closes the listener, GetContext throws, and the catch below ends the thread
		// without failing the test.
		try {
			while(true){
				HttpListenerContext ctx = http.GetContext();
				string path = ctx.Request.Url.AbsolutePath;
				// The hit is counted before the lookup, so requests that get a 404 are counted as
				// well; the failed-download test relies on this for the preview it cannot fetch.
				hits.AddOrUpdate(path, 1, (k, n) => n + 1);
				if(path.StartsWith("/video.xml/"))
					Thread.Sleep(20);
				byte[] body;
				if(!files.TryGetValue(path, out body)){
					ctx.Response.StatusCode = 404;
					ctx.Response.Close();
					continue;
				}
				ctx.Response.ContentLength64 = body.Length;
				// A video of 20000 bytes goes out in five writes of 4000 bytes with 40 ms between
				// them, so the download lasts at least 160 ms. That is many engine steps at
				// RunUntil's pace.
				for(int i = 0; i < body.Length; i += 4000){
					ctx.Response.OutputStream.Write(body, i, Math.Min(4000, body.Length - i));
					ctx.Response.OutputStream.Flush();
					if(path.StartsWith("/videos/"))
						Thread.Sleep(40);
				}
				ctx.Response.Close();
			}
		} catch(Exception) {
		}
	}

	public void Dispose(){
		if(http != null)
			http.Close();
		Engine.Clear();
		CrossPromotionController.SettingsPath = oldSettings;
		Application.persistentDataPath = oldDataPath;
		// Removes the videos folder and the PlayerPrefs file, which Start placed under dir by
		// changing persistentDataPath.
		Directory.Delete(dir, true);
	}

	void Start(){
		// Creating dir/videos also creates dir. Saved paths point into this folder once
		// persistentDataPath is set below.
		Directory.CreateDirectory(dir + "/videos");
		string settings = dir + "/crosspromotion.xml";
		File.WriteAllText(settings, "<crosspromotion><endpoints><endpoint name=\"contentpromotion\">" + url + "catalogue.json?</endpoint><endpoint name=\"videourls\">" + url + "video.json</endpoint></endpoints></crosspromotion>");
		CrossPromotionController.SettingsPath = settings;
		Player.Start("CinemaScene");
		// PlayerPrefs reloads from the new path on its next read, so from here on each test reads
		// and writes its own playerprefs.txt.
		Application.persistentDataPath = dir;
	}

	/// <summary>
	/// Fails with "timed out" after 15 seconds of wall-clock time. The 2 ms sleep gives the
	/// download tasks and the server thread time to progress between steps.
	/// </summary>
	static void RunUntil(Func<bool> done){
		DateTime end = DateTime.Now.AddSeconds(15);
		while(!done()){
			Assert.True(DateTime.Now < end, "timed out");
			Engine.Step();
			Thread.Sleep(2);
		}
	}

	static VideoItem[] Tiles(){
		// Sorting by local x makes index 0 the leftmost tile, whatever order FindObjectsOfType
		// returns.
		return UnityEngine.Object.FindObjectsOfType<VideoItem>().OrderBy(t => t.transform.localPosition.x).ToArray();
	}

	static bool Loaded(){
		return GameObject.Find("Cinema") != null && GameObject.Find("loadingItem") == null;
	}

	/// <summary>
	/// Touch 0 goes down on one step and up on the next, over the tile's screen point.
	/// </summary>
	static void Tap(VideoItem tile){
		Engine.Press(0, Engine.ScreenPointOf(tile.gameObject));
		Engine.Step();
		Engine.Release(0);
		Engine.Step();
	}

	static string Saved(string file){
		return Path.Combine(Application.persistentDataPath, "videos", file);
	}

	[Fact]
	public void OnlineCatalogueLaysOutATilePerVideoAndSavesEachPreview(){
		Serve("v1", "v2", "v3");
		Start();
		RunUntil(Loaded);
		// The tiles are laid out 860 units apart, starting at 0.
		Assert.Equal(new float[] { 0, 860, 1720 }, Tiles().Select(t => t.transform.localPosition.x));
		// v3 is the last preview in the catalogue, and the test waits for its file before
		// comparing all three with the served bytes.
		RunUntil(() => File.Exists(Saved("v3.png")));
		foreach(string id in new[] { "v1", "v2", "v3" })
			Assert.Equal(files["/previews/" + id + ".png"], File.ReadAllBytes(Saved(id + ".png")));
	}

	[Fact]
	public void TappedTileDownloadsWithProgressSavesListsAndPlaysThenPlaysTheSavedFile(){
		Serve("v1", "v2");
		Start();
		RunUntil(Loaded);
		Engine.Run(5);
		VideoItem tile = Tiles()[0];
		Assert.Same(tile.transform, tile.progressMeter.transform.parent);
		Tap(tile);
		int meter = 0;
		RunUntil(() => {
			meter = Math.Max(meter, (int)tile.progressMeter.curFrame);
			return tile.state == VideoItem.eVideoItemState.eReadyToPlay;
		});
		Assert.True(meter > 0);
		Assert.Equal(files["/videos/v1.mp4"], File.ReadAllBytes(Saved("v1.mp4")));
		// Two entries are saved for the two videos in the catalogue. Entry 0 is v1 with its
		// category header and is marked as downloaded.
		Assert.Equal(2, PlayerPrefs.GetInt("VideoDLCnumVideos", 0));
		Assert.Equal("v1.mp4", PlayerPrefs.GetString("VideoDLC0Video", ""));
		Assert.Equal("v1.png", PlayerPrefs.GetString("VideoDLC0Preview", ""));
		Assert.Equal("Cat0", PlayerPrefs.GetString("VideoDLC0HeaderTxt", ""));
		Assert.Equal(1, PlayerPrefs.GetInt("VideoDLC0IsDownloaded", 0));
		// Default 1 makes this assert fail if the key is missing, so it checks that entry 1 was
		// stored as not downloaded.
		Assert.Equal(0, PlayerPrefs.GetInt("VideoDLC1IsDownloaded", 1));
		Assert.Equal(Saved("v1.mp4"), Handheld.lastMovie);

		Handheld.lastMovie = null;
		Tap(tile);
		RunUntil(() => Handheld.lastMovie != null);
		Assert.Equal(Saved("v1.mp4"), Handheld.lastMovie);
		// The second tap plays the saved file without a second request for the video.
		Assert.Equal(1, hits["/videos/v1.mp4"]);
	}

	[Fact]
	public void DraggedRowScrollsUpToTheLastTileWithoutATapAndTheNextTileCanBeTapped(){
		Serve("v1", "v2");
		Start();
		RunUntil(Loaded);
		Engine.Run(5);
		// The camera position is checked before the drag, so the later screen points are measured
		// from a known view.
		Assert.Equal(new Vector3(512, 384, -10), Camera.mainCamera.transform.position);
		VideoItem[] tiles = Tiles();
		Vector2 from = Engine.ScreenPointOf(tiles[0].gameObject);
		Engine.Press(0, from);
		Engine.Step();
		// Ten moves of 100 pixels to the left drag the row 1000 pixels in all.
		for(int i = 1; i <= 10; i++){
			Engine.Move(0, from + new Vector2(-100 * i, 0));
			Engine.Step();
		}
		Engine.Release(0);
		Engine.Step();
		// The press and release over tile 0 did not count as a tap, because the touch moved in
		// between.
		Assert.Equal(VideoItem.eVideoItemState.eUnknown, tiles[0].state);
		// Despite the long drag, tile 1 ends exactly where tile 0 started, so the scroll stops at
		// the last tile.
		Assert.Equal(from, Engine.ScreenPointOf(tiles[1].gameObject));
		Tap(tiles[1]);
		RunUntil(() => Handheld.lastMovie == Saved("v2.mp4"));
	}

	[Fact]
	public void OfflineShowsVideosDownloadedBeforeOrScreenFrameOneWhenNone(){
		// Serve is not called, so nothing answers on the port and the catalogue cannot be fetched.
		Start();
		RunUntil(Loaded);
		Assert.Empty(Tiles());
		Assert.Equal(1, (int)GameObject.Find("screenBG").GetComponent<FlashMovieClip>().curFrame);

		// Only v1 has a file. Entry 0 (v1) is marked downloaded with 1 - 0 = 1, and entry 1 (v2)
		// is marked not downloaded with 1 - 1 = 0.
		File.WriteAllText(Saved("v1.mp4"), "video");
		foreach(int n in new[] { 0, 1 }){
			PlayerPrefs.SetString("VideoDLC" + n + "Video", "v" + (n + 1) + ".mp4");
			PlayerPrefs.SetString("VideoDLC" + n + "Preview", "v" + (n + 1) + ".png");
			PlayerPrefs.SetInt("VideoDLC" + n + "IsDownloaded", 1 - n);
		}
		PlayerPrefs.SetInt("VideoDLCnumVideos", 2);
		// Start is called again without Dispose. Its earlier settings and persistentDataPath stay
		// in place, so the saved entries above are read.
		Start();
		RunUntil(Loaded);
		Assert.Equal(new[] { "v1.mp4" }, Tiles().Select(t => t.lclFilename));
		Assert.Equal(0, (int)GameObject.Find("screenBG").GetComponent<FlashMovieClip>().curFrame);

		// A category list that fails online falls back to the same offline list.
		Serve("v1", "v2");
		files.Remove("/lists/1.json");
		Start();
		RunUntil(Loaded);
		Assert.Null(Tiles().Single().videoInfo);
	}

	[Fact]
	public void OnlineLoadRemovesFilesOfVideosNoLongerInTheCatalogue(){
		Serve("v1", "v2");
		Start();
		// The files are written after Start, so they land in this test's folder, but before the
		// first engine step loads the scene.
		foreach(string f in new[] { "v1.mp4", "v1.png", "old.mp4", "old.png" })
			File.WriteAllText(Saved(f), f);
		foreach(int n in new[] { 0, 1 }){
			// Entry 1 names old, a video that Serve does not list.
			string id = n == 0 ? "v1" : "old";
			PlayerPrefs.SetString("VideoDLC" + n + "Video", id + ".mp4");
			PlayerPrefs.SetString("VideoDLC" + n + "Preview", id + ".png");
			PlayerPrefs.SetInt("VideoDLC" + n + "IsDownloaded", 1);
		}
		PlayerPrefs.SetInt("VideoDLCnumVideos", 2);
		RunUntil(Loaded);
		Assert.False(File.Exists(Saved("old.mp4")));
		Assert.False(File.Exists(Saved("old.png")));
		Assert.True(File.Exists(Saved("v1.mp4")));
	}

	[Fact]
	public void FailedDownloadShowsFrameThreeAndAfterThreeSecondsCanBeTappedAgain(){
		Serve("broken");
		Start();
		RunUntil(Loaded);
		Engine.Run(5);
		// The preview was requested, and answered with a 404 because broken has no preview file,
		// so nothing was saved.
		Assert.True(hits.ContainsKey("/previews/broken.png"));
		Assert.False(File.Exists(Saved("broken.png")));
		VideoItem tile = Tiles()[0];
		Tap(tile);
		RunUntil(() => (int)tile.videoButton.curFrame == 3);
		// 2.5 seconds after the failure, a tap still starts no new download, as the next assert
		// checks.
		Engine.Run(2.5f);
		Tap(tile);
		Assert.Equal(1, hits["/videos/broken.mp4"]);
		// About 3.1 seconds after the failure, the button is back at frame 0 and the next tap
		// fetches the video again.
		Engine.Run(0.6f);
		Assert.Equal(0, (int)tile.videoButton.curFrame);
		Tap(tile);
		RunUntil(() => hits["/videos/broken.mp4"] == 2);
	}

	[Fact]
	public void VideoWithoutPreviewUrlIsRetriedThenSkippedAndTheOthersShow(){
		Serve("v1", "nopreview", "v3");
		Start();
		RunUntil(Loaded);
		// The video XML without a preview URL is requested ten times in all before the video is
		// dropped.
		Assert.Equal(10, hits["/video.xml/nopreview"]);
		Assert.Equal(new[] { "v1.mp4", "v3.mp4" }, Tiles().Select(t => t.lclFilename));
		// The dropped video leaves no gap: v3 takes the second slot at 860.
		Assert.Equal(new float[] { 0, 860 }, Tiles().Select(t => t.transform.localPosition.x));
	}
}
