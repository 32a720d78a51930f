// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement.*): scene loads go through
// the stand-in SceneManager, asset references load blank placeholders at once; handles report status, result and Completed.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    internal sealed class AddressableOperation<T>
    {
        internal T Result;
        internal AsyncOperationStatus Status;
        internal bool IsDone;
        internal Action<AsyncOperationHandle<T>> Completed;

        internal void Complete(T result, AsyncOperationStatus status)
        {
            Result = result;
            Status = status;
            IsDone = true;
            var callbacks = Completed;
            Completed = null;
            callbacks?.Invoke(new AsyncOperationHandle<T> { m_Op = this });
        }
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal AddressableOperation<TObject> m_Op;

        public bool IsDone => m_Op != null && m_Op.IsDone;
        public TObject Result => m_Op != null ? m_Op.Result : default;
        public AsyncOperationStatus Status => m_Op != null ? m_Op.Status : AsyncOperationStatus.None;

        // A handler added once the operation is done is called at once.
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                if (m_Op == null || value == null) return;
                if (m_Op.IsDone) value(this);
                else m_Op.Completed += value;
            }
            remove
            {
                if (m_Op != null) m_Op.Completed -= value;
            }
        }

        // Asset loads are done when they are made, so this only gives the result back.
        public TObject WaitForCompletion() => Result;
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        internal string m_Name;
        internal AsyncOperation m_Load;

        public Scene Scene => SceneManager.GetSceneByName(m_Name);

        // Lets a scene loaded without activation finish loading (at the end of the frame).
        public AsyncOperation ActivateAsync()
        {
            if (m_Load != null) m_Load.allowSceneActivation = true;
            return m_Load;
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        // Scene loads made without activation: done once the SceneManager has them ready.
        static readonly List<Func<bool>> waiting = new List<Func<bool>>();

        static Addressables()
        {
            EngineLoop.AfterUpdate.Add(() => waiting.RemoveAll(check => check()));
            EngineLoop.ResetHooks.Add(() => waiting.Clear());
        }

        // Every scene name is taken as an addressable scene; a load with no name fails.
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single,
            bool activateOnLoad = true, int priority = 100)
        {
            var op = new AddressableOperation<SceneInstance>();
            string name = key?.ToString();
            if (string.IsNullOrEmpty(name))
            {
                Debug.LogError("Addressables: no scene to load for the key.");
                op.Complete(default, AsyncOperationStatus.Failed);
                return new AsyncOperationHandle<SceneInstance> { m_Op = op };
            }
            var load = SceneManager.LoadSceneAsync(name, loadMode);
            load.priority = priority;
            load.allowSceneActivation = activateOnLoad;
            var instance = new SceneInstance { m_Name = name, m_Load = load };
            if (activateOnLoad) load.completed += _ => op.Complete(instance, AsyncOperationStatus.Succeeded);
            else
                waiting.Add(() =>
                {
                    if (load.progress < 0.9f && !load.isDone) return false;
                    op.Complete(instance, AsyncOperationStatus.Succeeded);
                    return true;
                });
            return new AsyncOperationHandle<SceneInstance> { m_Op = op };
        }
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField] string m_AssetGUID = "";
        [NonSerialized] internal Object m_Asset;

        public AssetReference() { }
        public AssetReference(string guid) { m_AssetGUID = guid ?? ""; }

        public string AssetGUID => m_AssetGUID;

        /// <summary>
        /// Real Addressables also releases the load handle and its reference count here; this stub
        /// only drops its own placeholder.
        /// </summary>
        public void ReleaseAsset() => m_Asset = null;
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }

        // A blank placeholder of the asset's type, named after the reference (a sprite's texture too), kept until released.
        public AsyncOperationHandle<TObject> LoadAssetAsync()
        {
            var op = new AddressableOperation<TObject>();
            // A second load gives back the kept placeholder, unlike Addressables, which logs an
            // error when an already loaded reference is loaded again.
            if (!(m_Asset is TObject asset))
            {
                try
                {
                    // Nothing is read for the GUID here, while Addressables loads the stored asset
                    // through its catalog. The handle is also already done on return, where a real
                    // load finishes later.
                    asset = typeof(ScriptableObject).IsAssignableFrom(typeof(TObject))
                        ? (TObject)(Object)ScriptableObject.CreateInstance(typeof(TObject))
                        : (TObject)Activator.CreateInstance(typeof(TObject), true);
                    asset.name = AssetGUID;
                    if (asset is Sprite sprite) sprite.texture.name = AssetGUID;
                    m_Asset = asset;
                }
                catch (MissingMethodException)
                {
                    Debug.LogError($"Addressables: no placeholder can be made for a {typeof(TObject).Name}.");
                    op.Complete(null, AsyncOperationStatus.Failed);
                    return new AsyncOperationHandle<TObject> { m_Op = op };
                }
            }
            op.Complete(asset, AsyncOperationStatus.Succeeded);
            return new AsyncOperationHandle<TObject> { m_Op = op };
        }
    }
}
