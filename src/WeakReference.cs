/*
 * Serializable references that keep an asset's GUID and a Resources-relative path instead of a
 * direct object link, and load the asset only when asked through Resources.Load or
 * Resources.LoadAsync. Concrete subclasses pin T to specific asset types. Two of them also write
 * their fields to a SerializableData stream and rebuild themselves from it, so each From must read
 * exactly what the matching SerializeTo pushed, in the same order. NormalizePath turns an asset
 * path into the form the Resources loaders take.
 */
using UnityEngine;
using System;

using SCommandGroup = aldetor.statemachine.CommandGroup;

namespace aldetor 
{
    [Serializable]
    public class WeakReference<T> : IWeakReference where T : UnityEngine.Object
    {
        [SerializeField]
        private string guid;

        [SerializeField]
        protected string path;

        // This is just for serialization
        public WeakReference() { }

        public WeakReference(string _guid, string _path)
        {
            guid = _guid;
            path = _path;
        }
        
        /// <summary>
        /// Example: "Assets/Game/Resources/Sprites/hero.png" loses its extension to become
        /// "Assets/Game/Resources/Sprites/hero", then everything through "/Resources/" is cut,
        /// giving "Sprites/hero".
        /// </summary>
        public static string NormalizePath(string _assetPath) 
        {
            // Strip extension
            string res = _assetPath;
            int idx = res.LastIndexOf(".");
            if (idx >= 0)
            {
                res = res.Substring(0, idx);
            }
            
            // Strip beginning up to /Resources/
            int idx_res = res.IndexOf("/Resources/");
            if (idx_res >= 0) 
            {
                // 11 is the length of "/Resources/", so the result starts right after that
                // segment.
                res = res.Substring(idx_res+11);
                return res;
            }
            else
            {
                // Without a "/Resources/" segment the untouched input comes back, extension
                // included, not the stripped string.
                return _assetPath;
            }
        }

        /// <summary>
        /// Always reports false and leaves guid and path as they are.
        /// </summary>
        public bool UpdatePath()
        {
            return false;
        }

        public string Path
        {
            get { return path; }
        }

        /// <summary>
        /// Only path decides this; a reference with a guid but an empty path counts as unassigned.
        /// </summary>
        public bool IsAssigned
        {
            get { return !string.IsNullOrEmpty(path); }
        }

        /// <summary>
        /// Loads synchronously on every call with no caching; Resources.Load yields null when
        /// nothing of type T sits at path.
        /// </summary>
        public T Get() 
        {
            return Resources.Load<T>(path);
        }

        public UnityEngine.Object LoadSync()
        {
            return Resources.Load<T>(path);
        }

        /// <summary>
        /// The loaded asset is available from the request's asset property once the request is
        /// done.
        /// </summary>
        public ResourceRequest LoadAsync()
        {
            return Resources.LoadAsync<T>(path);
        }

        public string GetGUID() 
        {
            return guid;
        }
    }

    [Serializable]
    public class WeakMaterialReference : WeakReference<Material>
    {
        public WeakMaterialReference() : base() { }
    }

    [Serializable]
    public class WeakSpriteReference : WeakReference<Sprite>
    {
        public WeakSpriteReference() : base() { }
    }

    [Serializable]
    public class WeakCommandGroupReference : WeakReference<SCommandGroup>
    {
        public WeakCommandGroupReference() : base() { }
            
        public WeakCommandGroupReference(string _guid, string _path) : base(_guid, _path) { }

        /// <summary>
        /// Writes guid then path; From reads them back in that same order.
        /// </summary>
        public void SerializeTo(SerializableData _data)
        {
            _data.PushString(GetGUID());
            _data.PushString(path);
        }

        /// <summary>
        /// Consumes exactly two strings from the stream's current read position.
        /// </summary>
        public static WeakCommandGroupReference From(SerializableData _data)
        {
            string guid = _data.ReadString();
            string path = _data.ReadString();
            return new WeakCommandGroupReference(guid, path);
        }
    }

    [Serializable]
    public class WeakPrefetchableReference : WeakReference<Prefetchable>
    {
        [SerializeField]
        protected string prefetchableId;

        public WeakPrefetchableReference() : base() { }

        public WeakPrefetchableReference(string _guid, string _path, string _prefetchabldId) : base(_guid, _path)
        {
            prefetchableId = _prefetchabldId;
        }

        public string PrefetchableId 
        {
            get { return prefetchableId; }
        }

        /// <summary>
        /// Writes guid, path, then the prefetchable id, matching the three reads in From.
        /// </summary>
        public void SerializeTo(SerializableData _data)
        {
            _data.PushString(GetGUID());
            _data.PushString(path);
            _data.PushString(PrefetchableId);
        }

        public static WeakPrefetchableReference From(SerializableData _data)
        {
            string guid = _data.ReadString();
            string path = _data.ReadString();
            string prefetchableId = _data.ReadString();
            return new WeakPrefetchableReference(guid, path, prefetchableId);
        }
    }

    [Serializable]
    public class WeakScrollingBackgroundReference : WeakReference<ScrollingBackground>
    {
        public WeakScrollingBackgroundReference() : base() { }
    }
}
