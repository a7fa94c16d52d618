/*
 * Checks which screen a screen controller is currently showing. It compares the controller's
 * current screen id with the prefetchable id held in ScreenReference, and passes the match to
 * Comp. ScreenType picks the controller; if none exists for it, Evaluate returns false. The
 * reference is also exposed as a weak reference. Version 1 data held a game object in place of the
 * reference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using aldetor.ui;


namespace aldetor.conditions
{		
	public class ScreenCondition : IGameCondition, IHasWeakReference
	{
		public ScreenController.ScreenType ScreenType = ScreenController.ScreenType.Menu;
        public WeakPrefetchableReference ScreenReference = new WeakPrefetchableReference();
        public GameConditionBooleanComparator Comp = GameConditionBooleanComparator.isTrue;
        
		public ScreenCondition()
		{
		}

        #region IGameCondition implementation

		public bool Evaluate(statemachine.StateMachineContext _ctx)
        {
			ScreenController sc = ScreenController.GetByType(this.ScreenType);

			if (sc != null)
			{
                // An empty id is turned into null. A missing reference or an empty id then matches
                // only when GetCurrentScreenId also returns null, which gives val true.
                string prefabGuid = null;
                if (this.ScreenReference != null)
                {
                    prefabGuid = this.ScreenReference.PrefetchableId;
                    if (string.IsNullOrEmpty(prefabGuid))
                        prefabGuid = null;
                }
                
				string screenPrefabid = sc.GetCurrentScreenId();

                // Plain string equality, so ids must match exactly, including case.
                bool val = prefabGuid == screenPrefabid;

                return this.Comp.eval(val);
            }

            return false;
        }

        public SerializableData Serialize()
        {
			SerializableData data = new SerializableData(2);

	        data.PushInt((int)StateObjectType.ScreenCondition);
	        data.PushInt((int)ScreenType);
	        data.PushInt((int)Comp);
            ScreenReference.SerializeTo(data);

            return data;
        }

        public void Deserialize(SerializableData _data)
        {
			if (_data.Version == 1)
			{
		        ScreenType = (ScreenController.ScreenType)_data.ReadInt();
		        // Reads and discards the stored object, so the comparator that follows is read
		        // from the right position; ScreenReference is left unchanged.
		        _data.ReadGameObject();
		        Comp = (GameConditionBooleanComparator)_data.ReadInt();
			}
			if (_data.Version == 2)
			{
				ScreenType = (ScreenController.ScreenType)_data.ReadInt();
				Comp = (GameConditionBooleanComparator)_data.ReadInt();
                this.ScreenReference = WeakPrefetchableReference.From(_data);
			}
        }

        public void RegisterEvents()
        {
        }

        public void UnregisterEvents()
        {
        }

        public List<IWeakReference> GetWeakReferences()
        {
            List<IWeakReference> refs = new List<IWeakReference>();
            refs.Add(ScreenReference);
            return refs;
        }
		#endregion
	}
}
