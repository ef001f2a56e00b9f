/*
 * Downloads asset bundles by URL through a persistent singleton component and hands out request
 * objects that callers poll for progress, state and result. Each bundle's bookkeeping lives in a
 * dictionary keyed by URL. The first request for a bundle starts a download and a GetAssets
 * coroutine. Later requests made while it loads are queued on shared pending lists. Once the
 * bundle's manifest object is read, the coroutine resolves the queue and marks the bundle Ready,
 * translating asset names through the manifest into the bundle's internal names before loading.
 */
using System.Collections.Generic;
using UnityEngine;

public class AssetBundleManager : MonoBehaviour
{
	/// <summary>
	/// Name of the GameObject inside each bundle whose AssetBundleManifest component lists the
	/// bundle's assets; a bundle without it is marked Invalid.
	/// </summary>
	public const string ManifestAssetName = "Manifest";

	/// <summary>
	/// Splits a full asset path at its first occurrence into bundle URL and asset name, e.g.
	/// "bundles/a.unity3d?Hero" gives bundle "bundles/a.unity3d" and asset "Hero"; paths without it
	/// use CurrentWorkingBundleURL.
	/// </summary>
	public const char AssetPathSeparator = '?';

	private static AssetBundleManager		instance = null;
	private static GameObject 				instanceObject = null;
	
	/// <summary>
	/// Per-bundle bookkeeping stored by value in loadedBundles, so any change to state or the
	/// bundle fields must be written back into the dictionary. The two pending lists are shared
	/// references, which lets requests queued through one copy be seen by the coroutine's copy.
	/// </summary>
	private struct AssetBundleMetaData 
	{
		public enum State { Invalid, Loading, Ready }
	
		public string[]																		containedAssets;
		/// <summary>
		/// Maps manifest asset names to the internal names "asset1", "asset2" and so on used to
		/// load from the bundle.
		/// </summary>
		public Dictionary<string,string>													indexReference;
		public AssetBundle	 																assetBundle;
		public List<AssetBundleAssetRequestResultImpl>										pendingAssets;
		public List<AssetBundleContentsRequestResult>										pendingContentRequests;
		public State																		state;
		/// <summary>
		/// Download in flight; set to null once the bundle is Ready.
		/// </summary>
		public WWW 																			bundleDownLoad;
	}

	/// <summary>
	/// Creates a persistent GameObject with this component on first use. Unity runs Awake inside
	/// AddComponent, which already records the instance, and the assignments after it store the
	/// same values.
	/// </summary>
	public static AssetBundleManager Instance
	{
		get
		{
			if(instanceObject == null)
			{
				GameObject instanceObj = new GameObject("AssetBundleManager Instance");
				DontDestroyOnLoad(instanceObj);
				
				instance = instanceObj.AddComponent(typeof(AssetBundleManager)) as AssetBundleManager;
				instanceObject = instanceObj;
			}
			
			return instance;
		}
	}
	
	/// <summary>
	/// Keeps the first instance, whether placed in a scene or created by Instance, and removes only
	/// the component of any later one, leaving its GameObject alive.
	/// </summary>
	private void Awake()
	{
		if(instanceObject == null)
		{
			instanceObject = gameObject;
			DontDestroyOnLoad(instanceObject);
			instance = this;
			return;
		}
		
		Debug.Log("Destroying duplicated AssetBundleManager object");
		Destroy(this);
	}

	/// <summary>
	/// Ends every queued request after a failed load: asset requests lose their download and,
	/// having no Request, report Invalid; content requests are set Invalid explicitly. The lists
	/// are cleared so a later retry starts with an empty queue.
	/// </summary>
	private static void FailPending(AssetBundleMetaData md)
	{
		for(int i = 0; i < md.pendingAssets.Count; i++)
			md.pendingAssets[i].AssetBundleDownload = null;
		md.pendingAssets.Clear();

		for(int i = 0; i < md.pendingContentRequests.Count; i++)
		{
			md.pendingContentRequests[i].SetState(AssetBundleRequest.AssetBundleRequestState.Invalid);
			md.pendingContentRequests[i].AssetBundleDownload = null;
		}
		md.pendingContentRequests.Clear();
	}



	public abstract class AssetBundleRequest 
	{
		public enum AssetBundleRequestState { Invalid, Processing, Ready, }

		public abstract float 															Progress		{ get; }
		public abstract AssetBundleRequestState    										State			{ get; }
	}

	public abstract class AssetBundleRequestResult<T> : AssetBundleRequest
	{
		public abstract T					     										ResultValue		{ get; }
	}

	/// <summary>
	/// Holds progress and state as plain fields that the manager sets directly.
	/// </summary>
	private abstract class AssetBundleRequestResultImpl<T> : AssetBundleRequestResult<T> 
	{
		protected float        												progress		= 0.0f;
		protected AssetBundleRequestState      								state			= AssetBundleRequestState.Invalid;

		public override float 												Progress 		{ get { return progress; } }
		public override AssetBundleRequestState      						State  			{ get { return state; }}


		public void SetProgress(float newProgress) {
			this.progress = newProgress;
		}


		public void SetState(AssetBundleRequestState newState) {
			this.state = newState;
		}
	}

	/// <summary>
	/// Asset request whose state is derived from which of its two handles is set: only the download
	/// while the bundle loads, only the Unity request once loading from the bundle starts, and
	/// neither when it failed.
	/// </summary>
	private class AssetBundleAssetRequestResultImpl : AssetBundleRequestResult<Object>
	{
		protected UnityEngine.AssetBundleRequest 							assetBundleRequest 			= null;
		protected WWW 														assetBundleDownload 		= null;
		protected string													assetPath 					= string.Empty;

		
		public 	AssetBundleAssetRequestResultImpl(UnityEngine.AssetBundleRequest _assetBundleRequest)
		{
			this.assetBundleRequest = _assetBundleRequest;
		}


		public AssetBundleAssetRequestResultImpl(WWW _assetBundleDownload, string _assetPath)
		{
			
			this.assetPath = _assetPath;
			this.assetBundleDownload = _assetBundleDownload;
		}

		public string																AssetPath				{ get { return this.assetPath; } private set {} }
		public UnityEngine.AssetBundleRequest  										Request 				{ get { return this.assetBundleRequest; } set { this.assetBundleRequest = value; } }
		public WWW  																AssetBundleDownload		{ get { return this.assetBundleDownload; } set { this.assetBundleDownload = value; }} 
		/// <summary>
		/// Null until the Unity load request has finished.
		/// </summary>
		public override Object 														ResultValue				{ get	{ return 	(this.assetBundleRequest != null && this.assetBundleRequest.isDone) ?	this.assetBundleRequest.asset
																																						: 	null;
																											}
																	}	

		public 	AssetBundleAssetRequestResultImpl() {}


		/// <summary>
		/// Splits the bar in halves: download progress is clamped to 0 to 0.5, and load progress,
		/// while the download is still referenced, to 0.5 to 1. For example a download at 0.8
		/// reports 0.5, and a load at 0.2 reports 0.5 until State clears the download.
		/// </summary>
		public override float Progress 
		{ 
			get 
			{  
				float p = 0.0f;

				if(this.assetBundleRequest != null)
				{
					if(this.assetBundleDownload != null)
						p = Mathf.Clamp(this.assetBundleRequest.progress, 0.5f, 1.0f);
					else
						p = this.assetBundleRequest.progress;
				}
				else if(this.assetBundleDownload != null)
				{
					p = Mathf.Clamp(this.assetBundleDownload.progress, 0.0f, 0.5f);
				}

				return p;
			} 
		}

		/// <summary>
		/// Reading this when the load is done also drops the download reference, so Progress
		/// afterwards reports the raw load progress.
		/// </summary>
		public override AssetBundleRequestState State 
		{ 
			get 
			{ 
				AssetBundleRequestState s = AssetBundleRequestState.Invalid;

				if(this.assetBundleRequest != null) 
				{
					if(this.assetBundleRequest.isDone)
					{
						s = AssetBundleRequestState.Ready;
						this.assetBundleDownload = null;
					}
					else
					{
						s = AssetBundleRequestState.Processing;
					}
				}
				else if(this.assetBundleDownload != null)
				{
					s = AssetBundleRequestState.Processing;
				}

				return s;
			}
		}
	}

	/// <summary>
	/// Result of LoadBundle, giving the bundle's asset names from its manifest.
	/// </summary>
	private class AssetBundleContentsRequestResult : AssetBundleRequestResultImpl<string[]> 
	{
		protected string[] containedAssets;
		protected WWW bundleDownload;

		public AssetBundleContentsRequestResult(WWW _bundleDownload)
		{
			this.bundleDownload = _bundleDownload;
		}

		public AssetBundleContentsRequestResult() {}

		public void SetResult(string[] result) { this.containedAssets = result; }

		public override string[]  ResultValue { get { return this.containedAssets; } }

		/// <summary>
		/// While downloading, progress is capped at 0.9, so the bar only reaches 1 when the
		/// coroutine sets it after reading the manifest.
		/// </summary>
		public override float Progress 
		{ 
			get 
			{  
				float p = base.Progress;

				if(bundleDownload != null)
					p = Mathf.Clamp(bundleDownload.progress, 0.0f, 0.9f);

				return p;
			} 
		}

		public WWW  													AssetBundleDownload		{ get { return this.bundleDownload; } set { this.bundleDownload = value; }} 
	}

	#region PrivateMembers
	private Dictionary<string,AssetBundleMetaData> 						loadedBundles										= new Dictionary<string, AssetBundleMetaData>();
	private string          											currentWorkingBundleURL								= string.Empty;
	#endregion

	/// <summary>
	/// Returns a request for the bundle's asset names. It starts a download if the bundle is
	/// unknown or failed before, queues on the running download if loading, or answers at once if
	/// Ready.
	/// </summary>
	public AssetBundleRequestResult<string[]> LoadBundle(string bundleURL) 
	{
		AssetBundleContentsRequestResult res 	= null;
		AssetBundleMetaData bundleData;

		bool notLoaded = !loadedBundles.TryGetValue(bundleURL, out bundleData);

		if(notLoaded || bundleData.state == AssetBundleMetaData.State.Invalid) 
		{
			if(notLoaded)
			{
				bundleData = new AssetBundleMetaData();

				bundleData.state		= AssetBundleMetaData.State.Invalid;
				bundleData.pendingAssets = new List<AssetBundleAssetRequestResultImpl>();
				bundleData.pendingContentRequests = new List<AssetBundleContentsRequestResult>();
			}

			// A failed bundle keeps its entry and pending lists and gets a fresh download here, so
			// retries reuse the same queue.
			bundleData.bundleDownLoad		= new WWW(bundleURL);

			res = new AssetBundleContentsRequestResult(bundleData.bundleDownLoad);
			res.SetState(AssetBundleRequest.AssetBundleRequestState.Processing);
			
			bundleData.pendingContentRequests.Add(res);

			// Written back before the coroutine starts because bundleData is a copy.
			loadedBundles[bundleURL] = bundleData;

			StartCoroutine(GetAssets(bundleData));
		}
		else if(bundleData.state == AssetBundleMetaData.State.Loading)
		{
			res = new AssetBundleContentsRequestResult(bundleData.bundleDownLoad);
			res.SetState(AssetBundleRequest.AssetBundleRequestState.Processing);

			bundleData.pendingContentRequests.Add(res);
		}
		else if(bundleData.state == AssetBundleMetaData.State.Ready)
		{
			res = new AssetBundleContentsRequestResult();
			res.SetState(AssetBundleRequest.AssetBundleRequestState.Ready);
			res.SetProgress(1.0f);
			res.SetResult(bundleData.containedAssets);
		}

		if(res == null)
			res = new AssetBundleContentsRequestResult();

		return res;
	}

	/// <summary>
	/// Like LoadBundle but for a single asset. An empty bundle path, or a name missing from a Ready
	/// bundle's manifest, yields a request that reports Invalid.
	/// </summary>
	public AssetBundleRequestResult<Object> LoadAssetAsync(string assetPath) 
	{
		AssetBundleAssetRequestResultImpl res = null;

		int sepIndex = assetPath.IndexOf(AssetPathSeparator);
		string	bundlePath		= currentWorkingBundleURL;

		if(sepIndex >= 0) 
		{
			bundlePath	= assetPath.Substring(0, sepIndex);
			assetPath	= assetPath.Substring(sepIndex + 1);
		}

		if(bundlePath != string.Empty) 
		{
			AssetBundleMetaData bundleData;

			bool notLoaded = !loadedBundles.TryGetValue(bundlePath, out bundleData);
			
			if(notLoaded || bundleData.state == AssetBundleMetaData.State.Invalid) 
			{
				if(notLoaded)
				{
					bundleData = new AssetBundleMetaData();
					
					bundleData.state		= AssetBundleMetaData.State.Invalid;
					bundleData.pendingAssets = new List<AssetBundleAssetRequestResultImpl>();
					bundleData.pendingContentRequests = new List<AssetBundleContentsRequestResult>();
				}

				bundleData.bundleDownLoad		= new WWW(bundlePath);
				
				res = new AssetBundleAssetRequestResultImpl(bundleData.bundleDownLoad, assetPath);
				bundleData.pendingAssets.Add(res);

				loadedBundles[bundlePath] = bundleData;
				
				StartCoroutine(GetAssets(bundleData));
			}
			else if(bundleData.state == AssetBundleMetaData.State.Loading)
			{
				// No write-back is needed because the pending list is the same object the
				// coroutine holds.
				res = new AssetBundleAssetRequestResultImpl(bundleData.bundleDownLoad, assetPath);
				bundleData.pendingAssets.Add(res);
			}
			else if(bundleData.state == AssetBundleMetaData.State.Ready)
			{
				string assetIndex;
				if(bundleData.indexReference.TryGetValue(assetPath, out assetIndex))
					res = new AssetBundleAssetRequestResultImpl(bundleData.assetBundle.LoadAsync(assetIndex, typeof(Object)));
			}
		}

		if(res == null)
			res = new AssetBundleAssetRequestResultImpl();

		return res;
	}

	/// <summary>
	/// Waits for the download, reads the manifest, then serves every queued request. The struct is
	/// received by value, so each state change is stored back under the download's URL.
	/// </summary>
	private System.Collections.IEnumerator GetAssets(AssetBundleMetaData md) 
	{
		Debug.Log("Loading bundle: " + md.bundleDownLoad.url);

		md.state = AssetBundleMetaData.State.Loading;
		loadedBundles[md.bundleDownLoad.url] = md;

		yield return md.bundleDownLoad;
	
		Debug.Log("Download complete : " + md.bundleDownLoad.url);

		AssetBundle bundle = md.bundleDownLoad.assetBundle;
		
		if(bundle != null)
		{
			GameObject gameObj = bundle.Load(ManifestAssetName) as GameObject;
			
			if(gameObj != null) 
			{ 
				AssetBundleManifest manifest = gameObj.GetComponent(typeof(AssetBundleManifest)) as AssetBundleManifest;

				if(manifest != null) 
				{
					md.assetBundle  = bundle;

					// Entry 0 is skipped and entry i maps to the bundle name "asset" + i. For
					// entries {x, a, b} this gives contained assets {a, b}, with a mapped to
					// asset1 and b to asset2. When a name repeats, the first index wins.
					md.containedAssets = new string[manifest.entries.Length - 1];
					md.indexReference = new Dictionary<string, string>();

					for(int i = 1; i < manifest.entries.Length; i++) 
					{
						md.containedAssets[i - 1] = manifest.entries[i];

						if(!md.indexReference.ContainsKey(manifest.entries[i]))
							md.indexReference.Add (manifest.entries[i], ("asset" + i));
					}

					string bundleURL = md.bundleDownLoad.url;

					// The URL is read before the download is dropped, since it supplies the
					// dictionary key.
					md.bundleDownLoad = null;
					md.state = AssetBundleMetaData.State.Ready;
					loadedBundles[bundleURL] = md;

					for(int i = 0; i < md.pendingAssets.Count; i++)
					{
						string assetIndex;

						if(md.indexReference.TryGetValue(md.pendingAssets[i].AssetPath, out assetIndex))
						{
							md.pendingAssets[i].Request = md.assetBundle.LoadAsync(assetIndex, typeof(UnityEngine.Object));
						}
						else
						{
							// Unknown asset names leave both handles null, so the request reports
							// Invalid.
							md.pendingAssets[i].Request = null;
							md.pendingAssets[i].AssetBundleDownload = null;
						}
					}
					md.pendingAssets.Clear();

					for(int i = 0; i < md.pendingContentRequests.Count; i++)
					{
						md.pendingContentRequests[i].SetState(AssetBundleManager.AssetBundleRequest.AssetBundleRequestState.Ready);
						md.pendingContentRequests[i].SetProgress(1.0f);
						md.pendingContentRequests[i].SetResult(md.containedAssets);
						md.pendingContentRequests[i].AssetBundleDownload = null;
					}
					md.pendingContentRequests.Clear();
					
					Debug.Log ((manifest.entries.Length - 1) + " assets are contain in " + bundle.name);
				}
				else 
				{
					md.state = AssetBundleMetaData.State.Invalid;
					loadedBundles[md.bundleDownLoad.url] = md;
					
					FailPending(md);
					Debug.LogError("Failed to access meta data of the bundle!");
				}
			} 
			else 
			{
				md.state = AssetBundleMetaData.State.Invalid;
				loadedBundles[md.bundleDownLoad.url] = md;

				FailPending(md);
				Debug.LogError("The downloaded bundle is missing meta data!");
			}
		}
		else 
		{
			md.state = AssetBundleMetaData.State.Invalid;
			loadedBundles[md.bundleDownLoad.url] = md;

			FailPending(md);
			Debug.LogError("URL does not address an asset bundle!");
		}
	}
	
	/// <summary>
	/// Default bundle for asset paths without a separator; changing it to a non-empty value starts
	/// loading that bundle.
	/// </summary>
	public	string																CurrentWorkingBundleURL				{ get { return  this.currentWorkingBundleURL; } 
		set 
		{ 
			if(this.currentWorkingBundleURL != value)
			{
				this.currentWorkingBundleURL = value; 
				if(this.currentWorkingBundleURL != string.Empty)
					this.LoadBundle(this.currentWorkingBundleURL);
			}
		}
	}

	/// <summary>
	/// Synchronous variant that only returns an asset when its bundle is already Ready. Otherwise
	/// it starts or leaves the download running and returns null, so callers must call again later.
	/// </summary>
	public Object LoadAsset(string assetPath) 
	{
		Object res = null;

		int sepIndex = assetPath.IndexOf(AssetPathSeparator);
		string	bundlePath		= currentWorkingBundleURL;

		if(sepIndex >= 0) 
		{
			bundlePath	= assetPath.Substring(0, sepIndex);
			assetPath	= assetPath.Substring(sepIndex + 1);
		}

		if(bundlePath != string.Empty) 
		{
			AssetBundleMetaData bundleData;

			bool notLoaded = !loadedBundles.TryGetValue(bundlePath, out bundleData);
			
			if(notLoaded || bundleData.state == AssetBundleMetaData.State.Invalid) 
			{
				if(notLoaded)
				{
					bundleData = new AssetBundleMetaData();
					
					bundleData.state		= AssetBundleMetaData.State.Invalid;
					bundleData.pendingAssets = new List<AssetBundleAssetRequestResultImpl>();
					bundleData.pendingContentRequests = new List<AssetBundleContentsRequestResult>();
				}

				bundleData.bundleDownLoad		= new WWW(bundlePath);
				
				loadedBundles[bundlePath] = bundleData;
				
				StartCoroutine(GetAssets(bundleData));
			}
			else if(bundleData.state == AssetBundleMetaData.State.Loading)
			{

			}
			else if(bundleData.state == AssetBundleMetaData.State.Ready)
			{
				string assetIndex = string.Empty;
				if(bundleData.indexReference.TryGetValue(assetPath, out assetIndex))
					res = bundleData.assetBundle.Load(assetIndex, typeof(UnityEngine.Object));
			}
		}

		return res;
	}
}
