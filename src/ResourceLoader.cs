using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using TeldeTix.Project;
using Color = UnityEngine.Color;
using String = System.String;

/// <summary>
/// This class is responsible for the management of the resource loading, ex: bundles, resources...
/// </summary>
public class ResourceLoader : MonoBehaviour
{
    public const bool LoadAssetsOnDemand = true;

    public const bool EditorModeUsesBundles = false;

    public const bool NonEditorModeUsesBundles = false;

    // Directory names of the bundles.
    private const string bundlesDirectoryName = "Packages";

    // base-path in assets
    private const string sourceAssetBaseDirectory = "Assets/ImagePackages";

    public enum State
    {
        Initial,
        LoadingContentList,
        LoadingAssets,
        Ready,
        Empty,
        Invalid
    }

    /// <summary>
    /// The current state of the ResourceLoader, (not to be confused with the state of an asset loader.
    /// </summary>
    protected State nLoadBundleState = State.Empty;

    /// <summary>
    /// A flag to signal that the loading process should be started
    /// </summary>
    protected bool bTryLoad;

		// Return value from the order to load the content list
    protected AssetBundleManager.AssetBundleRequestResult<string[]> bundleLoadContentList;

    // Return value from the order to load an asset.
    protected AssetBundleManager.AssetBundleRequestResult<Object> bundleLoadAsset;

    // List of all asset paths in the bundle.
    protected List<string> list = new List<string>();

    // Actual content of the bundle.
    protected List<Object> resources = new List<Object>();

    // This is an index of asset paths (key in the dictionary) that map to entries in the actual content of the asset
    // bundle (value in the dictionary).
    protected Dictionary<string, Object> dictionary = new Dictionary<string, Object>();

    /// <summary>
    /// index of the asset being loaded/processed now.
    /// </summary>
    protected int nCurrentLoadingAsset;

    // GUIStyles
    protected GUIStyle fontStylePercents;
    protected GUIStyle fontStyleAssets;

    // Logo Asset
    protected Texture logo;

    protected IDictionary<Version, string> resourceBundlesNames = new Dictionary<Version, string>()
	{
		{ Version.Alive, "Default.unity3d" }
	};

		private static ResourceLoader instance;

    private static GameObject instanceObject;

    protected ResourceLoader()
    {
    }

    ///
    /// A singleton accessor for the ResourceLoader
    ///
    ///
    public static ResourceLoader Instance
    {
        get
        {
            if (instanceObject == null)
            {
                var newObject = new GameObject("ResourceLoader Instance");
                DontDestroyOnLoad(newObject);
                instance = newObject.AddComponent(typeof(ResourceLoader)) as ResourceLoader;
                instanceObject = newObject;
            }
            return instance;
        }
    }

		private void Awake()
    {
        if (instanceObject == null)
        {
            instanceObject = gameObject;
            DontDestroyOnLoad(instanceObject);
            instance = this;
        }
        else
        {
            Debug.Log("Destroying duplicated ResourceLoader object");
            Destroy(this);
        }
    }

    private void Start()
    {
        fontStylePercents = new GUIStyle();
        fontStylePercents.font = Resources.Load("Fonts/DIN 10") as Font;
        fontStylePercents.wordWrap = false;
        fontStylePercents.normal.textColor = new Color(0.25f, 0.25f, 0.25f, 1.0f);
        fontStylePercents.clipping = TextClipping.Overflow;
        fontStylePercents.alignment = TextAnchor.MiddleCenter;

        fontStyleAssets = new GUIStyle();
        fontStyleAssets.font = Resources.Load("Fonts/DIN 10") as Font;
        fontStyleAssets.wordWrap = false;
        fontStyleAssets.normal.textColor = new Color(0.2f, 0.2f, 0.2f, 1.0f);
        fontStyleAssets.clipping = TextClipping.Overflow;
        fontStyleAssets.alignment = TextAnchor.MiddleLeft;
    }

    private void Update()
    {
        bool isEditor = Application.isEditor;
        nLoadBundleState = State.Ready;

        // load the assets?
        switch(nLoadBundleState)
        {
            case State.Initial:
                list.Clear();
                resources.Clear();

                Debug.Log("Loading bundle content list");
                bundleLoadContentList = AssetBundleManager.Instance.LoadBundle( resourceBundlesNames[ Config.CurrentVersion.Value ] );
                nLoadBundleState = State.LoadingContentList;
                break;

            case State.LoadingContentList:

                if( bundleLoadContentList != null )
                {
                    if( bundleLoadContentList.State == AssetBundleManager.AssetBundleRequest.AssetBundleRequestState.Ready )
                    {
                        Debug.Log("bundle content list is loaded");

                        AssetBundleManager.Instance.CurrentWorkingBundleURL = resourceBundlesNames[Config.CurrentVersion.Value];

                        string sLog = "";
                        if( bundleLoadContentList.ResultValue == null || bundleLoadContentList.ResultValue.Length == 0 )
                        {
                            sLog = "This bundle contains no assets.";
                        }
                        else
                        {
                            sLog = "This bundle contains " + bundleLoadContentList.ResultValue.Length.ToString() + " assets.";

                            foreach( string sAsset in bundleLoadContentList.ResultValue )
                            {
                                list.Add( sAsset );
                            }
                        }

                        Debug.Log( sLog );

                        nLoadBundleState = State.LoadingAssets;

                        nCurrentLoadingAsset = 0;

                        Debug.Log("Loading assets from bundle");

                        if(list.Count > 0)
                        {
							nLoadBundleState = State.Ready;
                        }
                        else
                        {
                            Debug.LogError( "Bundle is empty: no assets loaded!");

                            nLoadBundleState = State.Empty;
                        }
                    }
                    else if(bundleLoadContentList.State == AssetBundleManager.AssetBundleRequest.AssetBundleRequestState.Invalid)
                    {
                        Debug.LogError("Failed to load skin for the " + Config.CurrentVersion.Value + " version");
                        nLoadBundleState = State.Invalid;
                    }
                }
                break;

            case State.LoadingAssets:

                // ignore if list is empty
                if( list.Count > 0 )
                {
                    // flag set told the state machine that the previous asset has been completely been processed,
                    // either loaded successfully or not...
                    bool bAssetPreviouslyProcessed = false;

                    // a loading request was previously launched?
                    if( bundleLoadAsset != null )
                    {
                        // both success adn failed flag into the "assset previously processed" category...
                        if( bundleLoadAsset.State == AssetBundleManager.AssetBundleRequest.AssetBundleRequestState.Ready )
                        {
                            resources.Add(bundleLoadAsset.ResultValue);
                            dictionary.Add(list [nCurrentLoadingAsset], bundleLoadAsset.ResultValue);

                            bAssetPreviouslyProcessed = true;

                            if(!(bundleLoadAsset.ResultValue is Texture))
                            {
                                Debug.LogError("Loaded asset (" + list[nCurrentLoadingAsset] + ") is NOT texture");
                            }
                        }
                        else if(bundleLoadAsset.State != AssetBundleManager.AssetBundleRequest.AssetBundleRequestState.Processing)
                        {
                            Debug.LogError("AdobeBundleManager return code is " + bundleLoadAsset.State);
                            bAssetPreviouslyProcessed = true;
                        }
                    }

                    // assets is loade
                    if(bAssetPreviouslyProcessed && nCurrentLoadingAsset == (list.Count - 1))
                    {
                        Debug.Log("Completing loading assets.");

                        nLoadBundleState = State.Ready;
                    }
                    else
                        // launch a new load?
                    if(bAssetPreviouslyProcessed)
                    {
                        nCurrentLoadingAsset++;

                        bundleLoadAsset = AssetBundleManager.Instance.LoadAssetAsync(list[nCurrentLoadingAsset]);
                    }
                }
                break;
        }

        // Get essential assets early on:
        if( logo == null && IsLoaded() )
        {
            logo = (Texture)Get("gui/MainMenu/MMSVLogo2");
        }
    }

		public bool IsLoaded()
    {
        return (Application.isEditor) || (!Application.isEditor && (nLoadBundleState == State.Ready));
    }

    public State state { get { return nLoadBundleState; } }

    /// <summary>
    /// Standard OnGUI update function.  Issue calls to IMGUI API here.
    /// </summary>
    private void OnGUI()
    {
        TeldeTix.Screen.GUI.LoadPixelMatrix();

        int nNumTotalAssets = list.Count;
        int nScreenWidth = TeldeTix.Screen.Width;
        int nScreenHeight = TeldeTix.Screen.Height;

        // Draw background.
        if( nLoadBundleState != State.Empty && !IsLoaded() )
        {
            Texture2D background = new Texture2D(1, 1);
            background.SetPixel(0, 0, Color.white);
            background.Apply();

            GUI.DrawTexture(new Rect(0, 0, TeldeTix.Screen.Width, TeldeTix.Screen.Height),
                background);
        }

        float fRatio = 0.0f;
        if( nNumTotalAssets > 0 )
        {
            fRatio = (float)resources.Count / (float)nNumTotalAssets;
        }
	}

    public Object Get(string _path)
    {
        Object ret = null;

        bool isEditor = Application.isEditor;
        #if UNITY_EDITOR
        string sCurrentVersionDirectory = Path.Combine(sourceAssetBaseDirectory + Path.AltDirectorySeparatorChar, Config.Current.SourceAssetDirectory);

        // take care of png, jpg and psd?
        string _filename = Path.Combine( sCurrentVersionDirectory + Path.AltDirectorySeparatorChar, _path );
        ret = Resources.LoadAssetAtPath( Path.ChangeExtension( _filename,"png"), typeof(Object) );
        if( ret == null )
        {
            ret = Resources.LoadAssetAtPath( Path.ChangeExtension( _filename,"psd"), typeof(Object) );
            if( ret == null )
                ret = Resources.LoadAssetAtPath( Path.ChangeExtension( _filename,"jpg"), typeof(Object) );
        }
		#endif
        // Standard load
        if( ret == null )
        {
            ret = Resources.Load( _path );
        }

        return ret;
    }

    protected bool CalculateFullPaths() { return false; }
}
