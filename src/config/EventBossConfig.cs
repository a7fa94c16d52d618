/*
 * Event boss data: a shared background and an ordered list of bosses. Each boss has a name, a
 * sector, XP, and weak references to its command group and image. The config concatenates every
 * boss's two references in list order.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using aldetor.transaction;
using aldetor.transaction.db;
using aldetor.config;
using aldetor.statemachine;

namespace aldetor.config
{
    [System.Serializable]
    public class EventBossEntry : IHasWeakReference
    {
        public LocalizableTextProperty Name;
        public int Sector;
        public int XP;
        public WeakCommandGroupReference BossGroup;
        public WeakSpriteReference BossImage;
        public List<IWeakReference> GetWeakReferences()
        {
            var list = new List<IWeakReference>();
            list.Add(BossGroup);
            list.Add(BossImage);
            return list;
        }
    }
    [CreateAssetMenu(menuName = "AldeTor/Event/Event Boss")]
    public class EventBossConfig : ScriptableObject, IHasWeakReference
    {
        public LevelBackgroundConfig Background;
        public List<EventBossEntry> Bosses = new List<EventBossEntry>();
        /// <summary>
        /// Context-menu action that sets DontExport on every boss name.
        /// </summary>
        [ContextMenu("Dont Export Loca!")]
        public void MarkLocaNonExport()
        {
            for(var i = 0; i < Bosses.Count; i++)
            {
                Bosses[i].Name.DontExport = true;
            }
        }

        /// <summary>
        /// Progress is 1-based and clamped, so progress 0 gives the first boss and any progress
        /// past the count gives the last. The list must not be empty.
        /// </summary>
        public EventBossEntry GetBossentry(int _progress)
        {
            var sub = _progress-1;
            sub = Mathf.Clamp(sub, 0, Bosses.Count-1);
            return Bosses[sub];
        }

        public List<IWeakReference> GetWeakReferences()
        {
            List<IWeakReference> result = new List<IWeakReference>();
            foreach(EventBossEntry boss in Bosses)
            {
                result.AddRange(boss.GetWeakReferences());
            }
            return result;
        }
    }
}
