/*
 * Playlist entries that load their clip from an asset bundle on demand: MakeCurrent starts one
 * asynchronous load by asset path, Ready reports when that request has finished, and Clip casts
 * the loaded object to T and caches it.
 */
using System;

using UnityEngine;

public abstract class AdvancedPlaylist<T> : Playlist<T> where T : class
{
    public class Entry : Playlist<T>.Entry
    {
        protected string assetPath = string.Empty;
        protected AssetBundleManager.AssetBundleRequestResult<UnityEngine.Object> assetLoadRequestResult;
        protected T clip;

        public Entry(string _assetPath)
        {
            assetPath = _assetPath;
        }

        public virtual void MakeCurrent()
        {
            if (assetLoadRequestResult == null)
            {
                assetLoadRequestResult = AssetBundleManager.Instance.LoadAssetAsync(assetPath);
            }
        }

        public override bool Ready
        {
            get
            {
                return (assetLoadRequestResult != null) &&
                       (assetLoadRequestResult.State == AssetBundleManager.AssetBundleRequest.AssetBundleRequestState.Ready);
            }
        }

        public override T Clip
        {
            get
            {
                // Clip stays null while the load is pending or when the loaded object is not a T.
                // After one successful cast, the cached clip is returned without touching the
                // request again.
                if (clip == null && Ready)
                {
                    if (assetLoadRequestResult.ResultValue is T)
                    {
                        clip = assetLoadRequestResult.ResultValue as T;
                    }
                }
                return clip;
            }
        }
    }
}
