/*
 * Inspector-created asset that pairs a localized title and text with a condition list deciding
 * whether the notification may fire.
 */
using System;
using UnityEngine;
using aldetor.conditions;
using Object = UnityEngine.Object;

namespace aldetor
{
	[CreateAssetMenu(menuName = "AldeTor/Local Notification")]
	public class LocalNotificationConfig : ScriptableObject
	{
		[SerializeField]
		private config.LocalizableTextProperty title;
		[SerializeField]
		private config.LocalizableTextProperty text;

		[SerializeField]
		private GameConditionList conditions = new GameConditionList();

		public bool CanTrigger
		{
			// Evaluated again with a null argument on every read; the result is not cached.
			get { return conditions.Evaluate(null); }
		}

		public string Title
		{
			get { return title.LocalizedText; }
		}

		public string Text
		{
			get { return text.LocalizedText; }
		}
	}
}
