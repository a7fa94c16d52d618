/*
 * Single shared cache that maps screen guids to other strings, reached through a lazily created
 * static instance.
 */
using UnityEngine;
using System.Collections.Generic;
using aldetor.tracking;
using aldetor.ui;

namespace aldetor
{
    public class ScreenIdCache
    {
        static ScreenIdCache instance = null;
        Dictionary<string, string> lookup;

        public ScreenIdCache()
        {            
        }

        public static ScreenIdCache Instance
        {
            get {
                if (instance == null) {
                    instance = new ScreenIdCache();
                }
                return instance;
            }
        }
        
        public void Init()
        {
        }

        /// <summary>
        /// Returns the mapped string only when lookup is non-null and holds _guid as a key;
        /// otherwise it returns _guid unchanged, so an unmapped guid comes back as itself.
        /// </summary>
        public string Lookup(string _guid)
        {
            if (lookup != null && lookup.ContainsKey(_guid))
            {
                return lookup[_guid];
            }

            return _guid;
        }
    }
}
