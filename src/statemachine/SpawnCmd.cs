/*
 * Spawns an instance of a prefab and hands it to the context with SetGameObject, then finishes at
 * once. The prefab is named by a weak reference that is resolved through AssetCache, and the
 * instance is taken from PooledObjectManager. GetWeakReferences exposes that single reference.
 * Three data versions are read: older data either discards a direct object or lacks the weapon
 * flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.statemachine
{
    public class SpawnCmd : IStateCmd, IHasWeakReference
    {
        public event Action Finished;
        public StateCmdType Type { get { return StateCmdType.Spawn; } }

        public WeakPrefetchableReference PrefabReference = new WeakPrefetchableReference();
        public bool ActivateWeapons = true;

        private StateMachineContext ctx;

        public void SetContext(StateMachineContext _ctx)
        {
            ctx = _ctx;
        }

        public void OnEnter()
        {
            Prefetchable prefab = AssetCache.Instance.GetObject<Prefetchable>(PrefabReference);
            // Taken from the pool at the origin with identity rotation.
            GameObject obj = PooledObjectManager.Instance.GetObject(prefab, Vector3.zero, Quaternion.identity);
            // The second argument is always false here, and ActivateWeapons is passed as the
            // third.
            ctx.SetGameObject(obj, false, ActivateWeapons);
            if (Finished != null) Finished();
        }

        public void OnUpdate(float _dt)
        {

        }

        public void OnKill()
        {
            
        }

        public void OnDrawGizmo(Transform _transform, bool _selected)
        {
        }

        public SerializableData Serialize()
        {
            // The current layout is version 3: the type, the prefab reference's own data, then
            // ActivateWeapons.
            SerializableData data = new SerializableData(3);
            data.PushInt((int)Type);
            PrefabReference.SerializeTo(data);
            data.PushBool(ActivateWeapons);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            // Version 1 stored a direct object, which is read and discarded, leaving
            // PrefabReference as it was. Version 2 has a reference but no flag, so ActivateWeapons
            // keeps its default of true. Only version 3 reads both fields.
            if (_data.Version == 1) _data.ReadGameObject();
            if (_data.Version == 2) PrefabReference = WeakPrefetchableReference.From(_data);
            if(_data.Version == 3)
            {
                PrefabReference = WeakPrefetchableReference.From(_data);
                ActivateWeapons = _data.ReadBool();
            }
        }

        public IStateCmd Clone()
        {
            return new SpawnCmd()
            {
                PrefabReference = PrefabReference,
                ActivateWeapons = ActivateWeapons
            };
        }

        public List<IWeakReference> GetWeakReferences()
        {
            // Builds a new one-item list on each call.
            List<IWeakReference> list = new List<IWeakReference>();
            list.Add(PrefabReference);
            return list;
        }
    }
}
