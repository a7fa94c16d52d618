/*
 * Maps each recorded event class to its UBEventType id and back, so records can be written with an
 * int id and rebuilt as the right class.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace aldetor.tracking {
	public class UBEventRegistry
	{
		static Dictionary<Type, UBEventType> type2IdLut;
		static Dictionary<UBEventType, Type> id2TypeLUT;

		/// <summary>
		/// Builds the id-to-type table by hand and derives the reverse table from it; listing one
		/// class under two ids would make Add throw during type initialization.
		/// </summary>
		static UBEventRegistry()
		{
			type2IdLut = new Dictionary<Type, UBEventType>();
			id2TypeLUT = new Dictionary<UBEventType, Type>()
			{
				{UBEventType.SessionStart, typeof(UBSessionStartEvent)},
				{UBEventType.SessionEnd, typeof(UBSessionEndEvent)},
				{UBEventType.UIClick, typeof(UBUIClickEvent)},
				{UBEventType.Tap, typeof(UBTapEvent)},
				{UBEventType.ShowScreen, typeof(UBShowScreenEvent)},
				{UBEventType.HideScreen, typeof(UBHideScreenEvent)},
				{UBEventType.TutorialEvent, typeof(UBTutorialEvent)},
				{UBEventType.BossCompleted, typeof(UBBossCompletedEvent)},
				{UBEventType.BossFailed, typeof(UBBossFailedEvent)},
				{UBEventType.FPS, typeof(UBFPSEvent)},
				{UBEventType.SessionStart_v2, typeof(UBSessionStartEvent_v2)},
			};

            type2IdLut.Clear();

			foreach( var element in id2TypeLUT){
				type2IdLut.Add(element.Value, element.Key);
			}
		}

		/// <summary>
		/// Returns UBEventType.Unknown for classes missing from the table, and UBEvent.Serialize
		/// then writes that value.
		/// </summary>
		public static UBEventType Lookup(Type _type){
		    if (type2IdLut.ContainsKey (_type)) {
				return type2IdLut [_type];
			}
		    return UBEventType.Unknown;
		}

		public static Type Lookup(UBEventType _type){
			if (id2TypeLUT.ContainsKey (_type)) {
				return id2TypeLUT [_type];
			}
            return null;
		}

		/// <summary>
		/// Casts any int to the enum without a range check; ids with no entry return null, which
		/// ends the read loop in UBEventUtil.Deserialize(byte[]).
		/// </summary>
		public static Type Lookup(int _id){
			UBEventType type = (UBEventType)_id;
            if (id2TypeLUT.ContainsKey(type))
            {
                return id2TypeLUT[((UBEventType)_id)];
            }

            return null;
		}
	}
}
