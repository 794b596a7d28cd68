// Stand-in for Unity's Addressables: an AssetReference loads nothing here unless the host gave it an asset; the handle completes at once.
using System;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }
    public struct AsyncOperationHandle<TObject>
    {
        internal TObject m_Result;
        internal bool m_Set;
        public TObject Result => m_Result;
        public bool IsDone => true;
        public AsyncOperationStatus Status => m_Result != null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
        public float PercentComplete => 1f;
        /// <summary>Raised at once when a handler is added (the load is already over).</summary>
        public event Action<AsyncOperationHandle<TObject>> Completed { add { value?.Invoke(this); } remove { } }
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    [Serializable]
    public class AssetReference
    {
        public string m_AssetGUID;
        /// <summary>The asset this reference gives (set by the host; null when the asset is not present).</summary>
        public Object Asset { get; set; }
        public AssetReference() { }
        public AssetReference(string guid) { m_AssetGUID = guid; }
        public string AssetGUID => m_AssetGUID;
        public bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(m_AssetGUID);
        public AsyncOperationHandle<TObject> LoadAssetAsync<TObject>() => new AsyncOperationHandle<TObject> { m_Result = Asset is TObject t ? t : default, m_Set = true };
        public void ReleaseAsset() { }
    }
}
