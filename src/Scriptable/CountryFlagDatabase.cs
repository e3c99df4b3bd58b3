/*
 * Asset mapping each ClusterType to a flag sprite, with separate arrays for flags with and without
 * a border. Each getter builds its dictionary from its array on the first call and reuses it
 * afterwards, so later edits to an array are not picked up by a cache that is already built.
 * Lookups pass the eu flag as the fallback for clusters with no entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Scriptable
{
    [CreateAssetMenu(menuName = "Flag DB")]
    public class CountryFlagDatabase : ScriptableObject
    {
        [Serializable]
        public class FlagEntry
        {
            [HideInInspector]
            public string Name;
            
            public ClusterType Cluster;
            public Sprite FlagSprite;
        }

        [HideInInspector]
        public string Name;
        
        [SerializeField] private FlagEntry[] _flagsWithBorder;
        [SerializeField] private FlagEntry[] _flagsWithoutBorder;

        private Dictionary<ClusterType, Sprite> _borderCache = null;
        private Dictionary<ClusterType, Sprite> _withoutBorderCache = null;

        public Sprite GetFlagWithBorder(ClusterType cluster)
        {
            if (_borderCache == null)
            {
                _borderCache = new Dictionary<ClusterType, Sprite>();
                foreach (FlagEntry entry in _flagsWithBorder)
                {
                    // Add throws on a duplicate cluster, so each cluster may appear only once per
                    // array.
                    _borderCache.Add(entry.Cluster, entry.FlagSprite);
                }
            }
            
            // The eu lookup is evaluated before GetOrDefault runs. The indexer therefore throws
            // KeyNotFoundException whenever the array has no eu entry, even for clusters that are
            // present.
            return _borderCache.GetOrDefault(cluster, _borderCache[ClusterType.eu]);
        }
        
        public Sprite GetFlagWithoutBorder(ClusterType cluster)
        {
            if (_withoutBorderCache == null)
            {
                _withoutBorderCache = new Dictionary<ClusterType, Sprite>();
                foreach (FlagEntry entry in _flagsWithoutBorder)
                {
                    _withoutBorderCache.Add(entry.Cluster, entry.FlagSprite);
                }
            }
            
            // As with the bordered lookup, this array also needs an eu entry.
            return _withoutBorderCache.GetOrDefault(cluster, _withoutBorderCache[ClusterType.eu]);
        }
    }
}
