/*
 * Shows one video as a tappable tile. Start copies the preview material for this tile, hooks touch
 * events and loads the preview image from the videos folder, or downloads and caches it. A short
 * tap calls VideoPlayRequested. That plays a cached file, or downloads it first, saves it, raises
 * OnVideoDownloaded and then plays. PlayVideoFile hides the button, raises OnPlay, zooms the
 * camera, plays the movie full screen and then raises OnPlayEnd. state moves from eUnknown through
 * eVideoDownloading and ePlaying to eReadyToPlay, and a failed download returns to eUnknown.
 */
using UnityEngine;
using System.Collections;

using CapeVideoDLC;
using System.IO;

public class VideoItem : Touchable {

	public enum eVideoItemState
	{
		eUnknown,
		eReadyToLoad,
		ePreviewLoaded,
		eVideoDownloading,
		eReadyToPlay,
		ePlaying
	}
	
	/// <summary>
	/// VideoPlayRequested acts only in eUnknown or eReadyToPlay, so taps while downloading or
	/// playing are ignored.
	/// </summary>
	public eVideoItemState state;
	
	public FenlatiaCinema.VideoInfoItem videoInfo;
	
	public string videoUrl;
	public string lclFilename;
	public string lclPreviewFilename;
	public string pictureUrl;
	public string videoDescription;
	
	public	FlashMovieClip videoButton;
	public	FlashMovieClip progressMeter;
	public	MeshRenderer previewplane;
	WWW dataStream;
	
	
	/// <summary>
	/// Touch-down position and time, checked at touch-up to tell a tap from a drag.
	/// </summary>
	Vector3 dpos;
	float dtime;
	/// <summary>
	/// The button's resting scale, enlarged while pressed and restored on release.
	/// </summary>
	Vector3 dscl = Vector3.one;
	
	public int planeDestinationRenderQueue = 2300; //Should be higher than all ui elements

	bool cancelledVideo = false;
	
	protected override void Start ()
	{
		base.Start();
		// Copying the material keeps this tile's render queue and preview texture from changing
		// other tiles that share the asset.
		previewplane.sharedMaterial = new Material(previewplane.sharedMaterial);
		previewplane.sharedMaterial.renderQueue = planeDestinationRenderQueue;
		
		Touchable t = GetComponent<Touchable>();
		t.OnTouchDown += HandleOnTouchDown;
		t.OnTouchUp += HandleOnTouchUp;
		dscl = videoButton.transform.localScale;
		
		StartCoroutine(LoadPreview());
	}
	
	
	public event TouchableEventHandler OnPlay;
	public event TouchableEventHandler OnPlayEnd;
	
	public event TouchableEventHandler OnVideoDownloaded;
	
	
	IEnumerator LoadPreview()
	{
		string fullpath = Application.persistentDataPath + "/videos";
		if ( !Directory.Exists(fullpath) )
		{
			Directory.CreateDirectory(fullpath);
			Debug.Log("Previewloader created video path");
		}
		fullpath = fullpath + "/" + lclPreviewFilename;
		if(File.Exists(fullpath))
		{
			Debug.Log("Load offline previewfile: "+fullpath);
			// LoadImage resizes the 4x4 placeholder to the decoded image.
			Texture2D newTex = new Texture2D(4,4, TextureFormat.PVRTC_RGBA4, false);
			byte[] picdata = File.ReadAllBytes(fullpath);
			newTex.LoadImage(picdata);
			previewplane.sharedMaterial.mainTexture = newTex;
		}
		else
		{
			Debug.Log("------------ VideoItem > "+pictureUrl+"");
			WWW www = new WWW(pictureUrl);
			
			while(!www.isDone)
			{
				yield return null;
			}
			
			// A failed response is neither shown nor cached, so the next start asks for it again.
			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.LogError("------------ VideoItem  on error occurred> "+ www.error);
				yield break;
			}
			
			Texture2D newTex = new Texture2D(4,4, TextureFormat.PVRTC_RGBA4, false);
			www.LoadImageIntoTexture(newTex);
			previewplane.sharedMaterial.mainTexture = newTex;
			Debug.Log("Write preview to : "+fullpath);
			// Caches the downloaded bytes under lclPreviewFilename, so the next start loads them
			// from disk.
			FileStream fs = new FileStream(fullpath, FileMode.Create);
			fs.Write(www.bytes, 0, www.bytes.Length);
			fs.Close();
		}
	}
	
	
	void HandleOnTouchDown (Touchable t)
	{
		dpos = t.transform.position;
		dtime = Time.time;
		
		videoButton.transform.localScale = dscl*1.2f;
	}
	
	void HandleOnTouchUp (Touchable t, bool hasbeendragging)
	{
		
		Vector3 dragDistance = (t.transform.position - dpos);
		// A tap moves under 20 units, or under 40 within 0.3 s. A 30-unit move in 0.2 s plays; the
		// same move in 0.5 s does not.
		if(dragDistance.magnitude<20 || (dragDistance.magnitude<40 && (Time.time-dtime)<.3f)  )
		{
			VideoPlayRequested();
		}
		videoButton.transform.localScale = dscl;
	}
	
	void Update()
	{
		switch(state)
		{
		case eVideoItemState.eUnknown:
			break;
		case eVideoItemState.eReadyToLoad:
			break;
		}
	}
	
	public bool IsVideoIsDownloaded()
	{
		string fullpath = string.Empty;
		fullpath = Application.persistentDataPath + "/videos";
		if(!Directory.Exists(fullpath))
			return false;
		
		fullpath = fullpath + "/" + lclFilename;
		if (File.Exists(fullpath))
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// PlayVideoFile checks the flag one frame after it starts. A cancel made during a download
	/// therefore stops playback once the download ends.
	/// </summary>
	public void CancelVideoPlayback()
	{
		cancelledVideo = true;
	}
	
	void VideoPlayRequested()
	{
		cancelledVideo = false;
		//Play the video.
		string fullpath = string.Empty;
		// eUnknown plays the cached file or downloads it. eReadyToPlay plays the file directly
		// without checking that it exists.
		switch(state)
		{
		case eVideoItemState.eUnknown:
			fullpath = Application.persistentDataPath + "/videos";
			if ( !Directory.Exists(fullpath) )
			{
				
				Directory.CreateDirectory(fullpath);
				Debug.Log("Created video path");
			}
			fullpath = fullpath + "/" + lclFilename;
			if (File.Exists(fullpath))
			{		
				StartCoroutine(PlayVideoFile(fullpath));
			}
			else
			{
				StartCoroutine(DownloadVideoFile(fullpath));
			}
			break;
		case eVideoItemState.eReadyToPlay:
			fullpath = Application.persistentDataPath + "/videos";
			fullpath = fullpath + "/" + lclFilename;
			StartCoroutine(PlayVideoFile(fullpath));
			break;
		}
	}
	
	
	/// <summary>
	/// Waits one frame so a cancel can take effect, then plays. The 0.3 s wait lets the "playzoom"
	/// camera move run before the movie starts.
	/// </summary>
	IEnumerator PlayVideoFile(string fullpath)
	
	{
		yield return null;
		if(cancelledVideo)
		{
			Debug.Log("Cancelled videoplayback "+fullpath);
			videoButton.gotoAndStop(0);
			videoButton.visible = true;
			videoButton.MeshNeedsUpdate();
			state = VideoItem.eVideoItemState.eUnknown;
			yield break;
		}
		
		Debug.Log("Play the vidfile "+fullpath);
		videoButton.visible = false;
		videoButton.MeshNeedsUpdate();
		state = VideoItem.eVideoItemState.ePlaying;
		
		if(OnPlay!=null)
		{
			OnPlay(this);
		}
		CameraPositionManager.instance.MoveCameraToPosition("playzoom",.3f);
		yield return new WaitForSeconds( 0.3f );
		
		// Unity pauses while the full-screen movie plays, so the lines after this run once it has
		// ended or been cancelled.
		Handheld.PlayFullScreenMovie(fullpath, Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);
		CameraPositionManager.instance.MoveCameraToPosition("playmovie",1);
		yield return new WaitForSeconds( 0.6f );
		
		if(OnPlayEnd!=null)
		{
			OnPlayEnd(this);
		}
		
		videoButton.gotoAndStop(0);
		videoButton.visible = true;
		videoButton.MeshNeedsUpdate();
		state = VideoItem.eVideoItemState.eReadyToPlay;
	}
	
	
	IEnumerator DownloadVideoFile(string destinationFile)
	{
		
		Debug.Log("Start download of video "+videoUrl);
		dataStream = new WWW(videoUrl);
		state = eVideoItemState.eVideoDownloading;
		if ( dataStream != null )
		{
			videoButton.gotoAndStop(1);
			// Stops on completion or error. The progress meter frame is numFrames times progress:
			// 100 frames at 0.42 gives frame 42.
			while ( !dataStream.isDone && dataStream.error == null )
			{
				progressMeter.gotoAndStop( (int)(progressMeter.numFrames * dataStream.progress) );
				yield return null;			
			}
			
			
			if(dataStream.isDone && dataStream.error == null)
			{
				FileStream fs = new FileStream(destinationFile, FileMode.Create);
				fs.Write(dataStream.bytes, 0, dataStream.bytes.Length);
				fs.Close();
				if(OnVideoDownloaded!=null)
				{
					OnVideoDownloaded(this);
				}
				
				StartCoroutine(PlayVideoFile(destinationFile));
			}
			else
			{
				// Frame 3 marks a failed download, and ReturnToUnknownState resets the tile three
				// seconds later so it can be tapped again.
				videoButton.gotoAndStop(3);
				Debug.LogError("Error downloading movie "+videoUrl);
				StartCoroutine(ReturnToUnknownState());
			}
			dataStream.Dispose();
			
		}
		else
		{
			Debug.LogError("No datastream! "+videoUrl);
		}
		
		
	}
	
	
	IEnumerator ReturnToUnknownState()
	{
		yield return new WaitForSeconds(3);
		state = VideoItem.eVideoItemState.eUnknown;
		videoButton.gotoAndStop(0);
	}
	
}
