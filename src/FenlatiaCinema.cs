/*
 * Builds a row of video tiles from an online catalogue and falls back to videos already on the
 * device. Awake creates the tile list and the videos folder, starts the camera intro and calls
 * LoadVideoScenery. That hooks the shared XMLLoader's events and runs LoaderSequence, which
 * fetches a JSON list of categories, then each category's entries, then each entry's XML info one
 * at a time. A tile is cloned for every entry whose info parses. If a catalogue request fails, or
 * every entry fails, LoaderSequenceOffline rebuilds the tiles from PlayerPrefs records, which
 * RefreshOfflineVideoList rewrites after each download.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using CapeVideoDLC;
using net.cape.videodlc.common;
using net.cape.videodlc.model;
using net.cape.crosspromotion.model;
using System.Xml.Linq;
using MiniJSON;

public class FenlatiaCinema : MonoBehaviour {
	public const float VIDEODLC_VERSION = 1.01f;
	public const bool DEBUGLOG = true;

	/// <summary>
	/// One catalogue entry: the HeaderText of its category, the entry's Id, the info URL built from
	/// that Id, and the parsed XML info once a load succeeds.
	/// </summary>
	public class VideoInfoItem
	{
		public string headerTxt;
		public string guid;
		public string dataUrl;
		public VideoItemParser data;
	}

	string videoDir;
	Color bgColor = Color.black;
	
	FullScreenMovieControlMode controlMode = FullScreenMovieControlMode.CancelOnInput;
	FullScreenMovieScalingMode scalingMode = FullScreenMovieScalingMode.AspectFill;
	private string videoFile;
	[SerializeField]
	public CameraPositionManager camPosMan;
	[SerializeField]
	public	FlashMovieClip cinemabg;
	[SerializeField]
	public	FlashMovieClip screenBG;
	[SerializeField]
	public	FlashMovieClip darkener;
	[SerializeField]
	public	FlashMovieClip loadingItem;

	[SerializeField]
	public VideoItem videoItem;
	[SerializeField]
	public VideoPreviewHolder videoPreviewHolder;

	/// <summary>
	/// Shared by every entry load, so entries are requested one after another. LoaderSequence waits
	/// on isLoadingVideoInfo, which both handlers clear, and HandleOnError sets
	/// isLoadingVideoInfoError.
	/// </summary>
	XMLLoader configLoader;
	bool isLoadingVideoInfo;
	bool isLoadingVideoInfoError;

	/// <summary>
	/// Order sets each tile's x position in OrganizeVideoItems and its PlayerPrefs index in
	/// RefreshOfflineVideoList.
	/// </summary>
	List<VideoItem> videos;	
	
	/// <summary>
	/// The handlers are subscribed before the coroutine starts, so they are in place for the first
	/// LoadResource call.
	/// </summary>
	void LoadVideoScenery()
	{
		configLoader = GetComponent<XMLLoader>();
		configLoader.OnResourceLoaded += HandleOnResourceLoaded;
		configLoader.OnError += HandleOnError;
		
		bool online = true;

		if(online)
		{
			StartCoroutine(LoaderSequence());
		}
		else
		{
			StartCoroutine(LoaderSequenceOffline());
		}
	}
	

	/// <summary>
	/// Clearing isLoadingVideoInfo ends LoaderSequence's wait, and the error flag then ends that
	/// entry's retries at once.
	/// </summary>
	void HandleOnError (object sender, EventArgs e)
	{
		Debug.LogError("VBIDEODLC err: "+(e==null?"null":e.ToString()));
		isLoadingVideoInfoError = true;
		isLoadingVideoInfo = false;
	}

	/// <summary>
	/// Ends the wait. LoaderSequence then reads configLoader.XDocument itself to build the
	/// VideoItemParser.
	/// </summary>
	void HandleOnResourceLoaded (object sender, EventArgs e)
	{
		ParseVideoItemConfig(configLoader.XDocument);
		isLoadingVideoInfo = false;
	}

	void ParseVideoItemConfig(XDocument config)
	{
		Debug.Log("[VideoDLC] ParseConfig "+config);
		
	}

	
	int dbgskip = 0;

	/// <summary>
	/// Runs in stages, each polled once per frame: the category list, each category's content, then
	/// the XML info for every collected entry. Tiles are added and laid out as each entry succeeds.
	/// </summary>
	IEnumerator LoaderSequence()
	{
		loadingItem.gameObject.SetActive(true);

		string listurl = string.Empty;
		string vidInfoUrl = string.Empty;

		if(CrossPromotionController.Instance == null)
		{
			//Just testingdata here...
			listurl = "https://wwwsecure.lego.com/services/contentpromotionapi";
			vidInfoUrl = "https://wwwsecure.lego.com/mediaplayer/api/video.xml/";
		}
		else
		{
			ConfigParser cp = CrossPromotionController.Instance.GetConfigParser();
			EndPoints ep = cp.GetEndPoints();
			listurl = ep.GetElementValue("contentpromotion");
	
			vidInfoUrl = ep.GetElementValue("videourls");
			// Entry info is loaded through XMLLoader, so a configured JSON address is switched to
			// its XML form.
			vidInfoUrl = vidInfoUrl.Replace(".json",".xml");
		}

		
		// The same query path is appended whether the base came from the test values or from the
		// configured endpoints.
		listurl += "/api/v1/contentpromotion/Video/com.lego.fenlatia.trains/AndroidTablet/6.0.0/?languageVersion=en-us";
		Debug.Log("Got the listurl: "+listurl);

		WWW wwwload = new WWW(listurl);

		while(!wwwload.isDone)
		{
			yield return null;
		}

		// A failed catalogue request, or a failed per-category request below, falls back to offline.
		if ( wwwload.error != null)
		{
			Debug.Log("configuration load error "+wwwload.error);
			StartCoroutine(LoaderSequenceOffline());
			yield break;
		}

		Debug.Log("Got the daata: "+wwwload.text);
		// Expects an object whose "PromotionLists" array holds objects with "HeaderText" and
		// "Uri". Each Uri returns an object whose "Content" array holds entries with an "Id".
		var catalogue = (Dictionary<string, object> )Json.Deserialize(wwwload.text);
		var promotionLists = (List<object>)catalogue["PromotionLists"];
		Debug.Log("des: "+promotionLists.Count);

		List<VideoInfoItem> allvideos = new List<VideoInfoItem>();
		foreach(Dictionary<string, object> vidCat in promotionLists)
		{
			Debug.Log("vidCat "+vidCat["HeaderText"]);
			Debug.Log("url: "+vidCat["Uri"]);
			string videoListUrl = (string)vidCat["Uri"];
			wwwload = new WWW(videoListUrl);
			while(!wwwload.isDone)
				yield return null;
			if ( wwwload.error != null)
			{
				Debug.Log("configuration load error "+wwwload.error);
				StartCoroutine(LoaderSequenceOffline());
				yield break;
			}
			Debug.Log("Got the listdata: "+vidCat["HeaderText"]+" "+wwwload.text);
			
			var vidlistdata = (Dictionary<string, object> )Json.Deserialize(wwwload.text);
			var vlist = (List<object>)vidlistdata["Content"];
			foreach(Dictionary<string, object> entry in vlist)
			{
				VideoInfoItem vii = new VideoInfoItem();
				vii.headerTxt = (string)vidCat["HeaderText"];
				vii.guid = (string)entry["Id"];
				// For example, an Id of "abc" gives vidInfoUrl followed by "/abc".
				vii.dataUrl = vidInfoUrl+"/"+vii.guid;

				allvideos.Add(vii);
				Debug.Log("OB: "+entry["Id"]+"  url: "+vii.dataUrl);
			}
		}
	
		yield return null;
	
		Debug.Log("Configuration was successfully loaded - now load all videos");
		// Stays true only if no entry gets through the retry loop without an error.
		bool allfailed = true;
		foreach(VideoInfoItem vi in allvideos)
		{
			bool retry = true;
			int retrycount = 0;
			// Up to 10 attempts per item. A 40 s timeout or a reply with no preview URL triggers a
			// retry; a loader error stops at once, and a 10th failed attempt marks the item failed.
			while(retry && retrycount <10)
			{
				retry = false;
				retrycount++;
				isLoadingVideoInfo = true;
				// Both flags are reset for each attempt, so an error from an earlier attempt or
				// entry does not carry over.
				isLoadingVideoInfoError = false;
				configLoader.LoadResource(vi.dataUrl);

				// Counts the seconds since the request, summing Time.deltaTime over the frames
				// waited.
				float tim = 0;
				while(isLoadingVideoInfo)
				{
					yield return null;
					tim += Time.deltaTime;
					if(tim>40)
					{
						Debug.Log("TIMEOUT... retry");
						retry = true;
						isLoadingVideoInfoError = retrycount>=10;
						break;
					}
				}

				if(isLoadingVideoInfoError)
				{
					break;
				}
				
				if(!retry)
				{
					// A parsed reply with no preview URL counts as unusable, because the tile
					// needs that URL for its preview image.
					vi.data = new VideoItemParser(configLoader.XDocument.Root);
					if(vi.data.ImagePreviewUrl == null)
					{
						retry = retrycount<10;
						if(!retry)
						{
							isLoadingVideoInfoError = true;
						}
						Debug.LogWarning("Resourceloader returned garbage from: "+vi.dataUrl);
					}
				}
			}

			if(!isLoadingVideoInfoError)
			{
				// Frame 0 is the normal screen background. LoaderSequenceOffline shows frame 1
				// when it finds no videos.
				screenBG.gotoAndStop(0);
				// Uses the high-quality Mp4 URL. The layout is redone after each tile, so tiles
				// appear while later entries are still loading.
				AddMovieToCatalog(vi, vi.data.GetVideoFormatUrl("Mp4","High"), vi.data.ImagePreviewUrl);
				OrganizeVideoItems();
				
				Debug.Log("Got the config: "+vi.data.ImagePreviewUrl);
				
				allfailed = false;
			}
			else
			{
				Debug.Log("Could not load url "+vi.dataUrl);
			}
		}
		
		// LoaderSequenceOffline hides loadingItem itself when it finishes.
		if(allfailed)
		{
			StartCoroutine(LoaderSequenceOffline());
			yield break;
		}



		loadingItem.gameObject.SetActive(false);
		
		// Runs only after at least one entry loaded online, so stored files are checked against a
		// fresh list.
		RemoveUnwantedLocalFiles();
	}
	
	/// <summary>
	/// Clones the hidden template tile as a sibling of it, so OrganizeVideoItems positions all
	/// tiles in the same parent space. It also wires the tile's events back to this class.
	/// </summary>
	void AddMovieToCatalog(VideoInfoItem vii, string urlVideo, string urlPreview)
	{
		GameObject cpy = (GameObject)GameObject.Instantiate(videoItem.gameObject);
		VideoItem vi = cpy.GetComponent<VideoItem>();
		vi.gameObject.SetActive(true);
		vi.transform.localPosition = Vector3.zero;
		vi.videoInfo = vii;
		vi.videoUrl = urlVideo;
		// Keeps the text after the last "/": ".../clips/a.mp4" gives "a.mp4". A URL with no "/"
		// gives LastIndexOf -1, so the whole string is kept.
		vi.lclFilename = urlVideo.Substring(urlVideo.LastIndexOf("/")+1);
		Debug.Log("lclfilename: "+vi.lclFilename);
		vi.pictureUrl = urlPreview;
		vi.lclPreviewFilename = urlPreview.Substring(urlPreview.LastIndexOf("/")+1);
		vi.transform.parent = videoItem.transform.parent;
		videoPreviewHolder.AddVideoItem(vi);
		
		vi.OnPlay += HandleOnPlay;
		vi.OnPlayEnd += HandleOnPlayEnd;
		vi.OnVideoDownloaded += HandleOnVideoDownloaded;
		videos.Add(vi);
	}
	
	/// <summary>
	/// Reads the count from "VideoDLCnumVideos", then the "VideoDLC{n}Video", "VideoDLC{n}Preview"
	/// and "VideoDLC{n}IsDownloaded" keys. A tile is made only when the record is marked downloaded
	/// and the file is in the videos folder. These tiles have no videoInfo and empty URLs. It waits
	/// one frame after each tile.
	/// </summary>
	IEnumerator LoaderSequenceOffline()
	{
		Debug.Log("Load offline videos");
		int numOffline = PlayerPrefs.GetInt("VideoDLCnumVideos", 0);

		int numPresented = 0;
		
		for(int n=0;n<numOffline;n++)
		{  
			
			string lclFile = PlayerPrefs.GetString("VideoDLC"+n+"Video", string.Empty);
			string lclPreview = PlayerPrefs.GetString("VideoDLC"+n+"Preview", string.Empty);
			bool isDownloaded = PlayerPrefs.GetInt("VideoDLC"+n+"IsDownloaded", 0) == 1;
	
			if(!isDownloaded)
				continue;

			string fullpath = string.Empty;
			fullpath = Application.persistentDataPath + "/videos";
			// Skips rather than stops, so each record re-checks the folder.
			if (!Directory.Exists(fullpath)) continue;
			fullpath = fullpath + "/" + lclFile;
			
			if(File.Exists(fullpath))
			{
				numPresented ++;
				GameObject cpy = (GameObject)GameObject.Instantiate(videoItem.gameObject);
				VideoItem vi = cpy.GetComponent<VideoItem>();
				vi.gameObject.SetActive(true);
				vi.transform.localPosition = Vector3.zero;
				vi.videoInfo = null;
				vi.videoUrl = string.Empty;
				vi.lclFilename = lclFile;
				
				Debug.Log("lclfilename: "+vi.lclFilename);
				vi.pictureUrl = string.Empty;
				vi.lclPreviewFilename = lclPreview;
				
				vi.transform.parent = videoItem.transform.parent;
				videoPreviewHolder.AddVideoItem(vi);
				
				vi.OnPlay += HandleOnPlay;
				vi.OnPlayEnd += HandleOnPlayEnd;
				vi.OnVideoDownloaded += HandleOnVideoDownloaded;
								
				videos.Add(vi);
				yield return null;
			}
		}
		
		OrganizeVideoItems();
		
		Debug.Log("Num videos found: "+numPresented);
		// With no usable local videos, the background switches to frame 1.
		if(numPresented==0)
		{
			screenBG.gotoAndStop(1);
		}
		
		loadingItem.gameObject.SetActive(false);
		
	}

	/// <summary>
	/// Rewrites records 0 to count-1 in list order, then stores the count. Readers stop at the
	/// count, so records left over from a longer earlier list are not read.
	/// </summary>
	void RefreshOfflineVideoList()
	{
		int numPresented = 0;
		foreach(VideoItem vid in videos)
		{
			PlayerPrefs.SetString("VideoDLC"+numPresented+"Video", vid.lclFilename);
			PlayerPrefs.SetString("VideoDLC"+numPresented+"Preview", vid.lclPreviewFilename);
			PlayerPrefs.SetString("VideoDLC"+numPresented+"HeaderTxt", vid.videoInfo.headerTxt);
			PlayerPrefs.SetInt("VideoDLC"+numPresented+"IsDownloaded", vid.IsVideoIsDownloaded()?1:0);
			numPresented ++;
			Debug.Log("Writing offlinevideoinfo "+vid.lclFilename);
		}
		PlayerPrefs.SetInt("VideoDLCnumVideos", numPresented);
	}
	
	
	
	/// <summary>
	/// Deletes the video and preview files of every stored record whose preview filename matches no
	/// current tile. Matching is by preview name only.
	/// </summary>
	void RemoveUnwantedLocalFiles()
	{
		string path;
		path = Application.persistentDataPath + "/videos";
		
		if( !Directory.Exists(path) )
			return;
		
		int numOffline = PlayerPrefs.GetInt("VideoDLCnumVideos", 0);
		for(int n=0;n<numOffline;n++)
		{  
			
			string lclFile = PlayerPrefs.GetString("VideoDLC"+n+"Video", string.Empty);
			string lclPreview = PlayerPrefs.GetString("VideoDLC"+n+"Preview", string.Empty);
			bool hasPreview = false;
			foreach(VideoItem vi in videos)
			{
				
				if(vi.lclPreviewFilename == lclPreview)
				{
					hasPreview = true;
					break;
				}
			}
			
			if(!hasPreview)
			{
				string filePath = path+"/"+lclFile;
				if(File.Exists(filePath))
				{
					File.Delete(filePath);
				}
				
				filePath = path+"/"+lclPreview;

				if(File.Exists(filePath))
				{
					File.Delete(filePath);	
				}

			}
			
			
		}
		
		
	}
	
	/// <summary>
	/// Rewrites the records so a newly downloaded video can be found in offline mode.
	/// </summary>
	void HandleOnVideoDownloaded(Touchable t)
	{
		RefreshOfflineVideoList();
	}

	/// <summary>
	/// Brightens the scene at half the frame rate used for darkening.
	/// </summary>
	void HandleOnPlayEnd (Touchable t)
	{
		darkener.framerate = 15;
		darkener.play("golight");	
	}

	void HandleOnPlay (Touchable t)
	{
		darkener.framerate = 30;
		darkener.play("godark");

		// The cast assumes only VideoItem tiles raise OnPlay. Analytics are logged only for online
		// tiles, since offline tiles have a null videoInfo.
		VideoItem tvi = t as VideoItem;
		if(tvi.videoInfo!=null)
		{
			CapeAnalytics.LogEvent("VideoDLC play "+tvi.videoInfo.headerTxt);
		}
	
	}
	
	/// <summary>
	/// Places tiles 860 apart along x, so the third tile sits at 1720. The loading indicator goes
	/// 400 left of the next free slot: with three tiles, pos.x is 2580 and the indicator sits at
	/// 2180.
	/// </summary>
	void OrganizeVideoItems()
	{
		Vector3 pos = Vector3.zero;
		float space = 860;
		foreach(VideoItem vi in videos)
		{
			vi.transform.localPosition = pos;
			pos.x += space;
		}
		loadingItem.transform.localPosition = pos + Vector3.right*(-400f);
		
		videoItem.gameObject.SetActive(false);
	}
	
	void Awake()
	{
		// The list must exist before either loader coroutine adds tiles to it.
		videos = new List<VideoItem>();
		videoItem.gameObject.SetActive(false);
		
		videoDir = Application.persistentDataPath+"/videos/";
		if(!Directory.Exists(videoDir))
		{
			Directory.CreateDirectory(Application.persistentDataPath+"/videos/");
		}
		
		StartCoroutine(IntroSeq());
		
		LoadVideoScenery();
		
		CapeAnalytics.LogEvent("VideoDLC activated");
	}

	/// <summary>
	/// Waits two frames, sets the camera to "start" with 0, then moves it to "playmovie" with 4.
	/// After one second it starts the cinema background.
	/// </summary>
	IEnumerator IntroSeq()
	{
	
		yield return null;
		yield return null;
		
		camPosMan.MoveCameraToPosition("start",0);
		camPosMan.MoveCameraToPosition("playmovie", 4);
		
		yield return new WaitForSeconds(1);
		
		cinemabg.play();
	}






	public void Reset()
	{
	}
}
