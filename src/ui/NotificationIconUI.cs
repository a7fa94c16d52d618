/*
 * A single notification icon that shows a count and plays or resets an optional clip. When its
 * button is pressed and the tutorial allows it, it raises Clicked with its configured Type.
 */
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class NotificationIconUI : MonoBehaviour
	{
		public Button Button;
		public NotificationsPanelUI.NotificationType Type;
		public AnimationClip Animation;
		public Text Counter;
		
		private Animation animationComp;
		
		public event System.Action<NotificationsPanelUI.NotificationType> Clicked;
		
		private void Awake()
		{
			animationComp = GetComponent<Animation>();
		}
		
		public void SetCount(int _count)
		{
			if (Counter != null)
				Counter.text = _count.ToString();
		}

		/// <summary>
		/// Needs both an Animation component on this object and a clip; stopping also rewinds the
		/// clip to its start.
		/// </summary>
		public void SetAnimationState(bool _val)
		{
			if (animationComp != null && Animation != null)
			{
				if (_val)
					animationComp.Play(Animation.name);
				else
				{
					animationComp.Stop();
					animationComp.Rewind();
				}
			}
		}
		
		private void Start()
		{
			Button.onClick.AddListener(onButtonClicked);
		}

		private void onButtonClicked()
		{
			if (!TutorialManager.Instance.IsButtonAllowed("Notification_UI"))
					return;

			if (Clicked != null)
				Clicked(Type);
		}
	}
}
