/*
 * Base for UI elements that a tutorial can find, highlight and gate. It registers with
 * TutorialManager by TutorialId and, at Start, hides itself unless its Activation conditions hold;
 * ActivateUI shows it later. As a pooling-aware object it clears its highlight and registration on
 * release and restores the id set in the inspector. Reset registers it again when it is reused.
 */
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	[RequireComponent(typeof(CanvasGroup))]
	public class TutorialAwareUI : MonoBehaviour, IPoolingAware
	{
		public Highlight HighlightObject;

		public string TutorialId;

		private CanvasGroup canvasGroupComp;

		private Button buttonUIComp;

		private bool disableHighlightOnClick;

		/// <summary>
		/// Id captured in Awake and restored on release, so a pooled instance goes back to its
		/// inspector-set id rather than any id set at run time.
		/// </summary>
		private string predefinedTutorialId;

		private bool isActivated;

		public aldetor.conditions.GameConditionList Activation;

		public bool IsActivated
		{
			get
			{
				return this.isActivated;
			}
		}

		protected void Awake()
		{
			this.canvasGroupComp = base.GetComponent<CanvasGroup>();
			this.buttonUIComp = base.GetComponent<Button>();
			if (this.TutorialId != null)
			{
				this.predefinedTutorialId = this.TutorialId;
			}
		}

		protected void Start()
		{
			TutorialManager.Instance.RegisterUI(this);
			// Hiding sets alpha to 0 and disables the Button; the element stays active and
			// registered.
			if (!this.Activation.Evaluate(null))
			{
				this.canvasGroupComp.alpha = 0f;
				if (this.buttonUIComp != null)
				{
					this.buttonUIComp.enabled = false;
				}
				this.isActivated = false;
			}
			else
			{
				this.isActivated = true;
			}
		}

		public void SetTutorialId(string _id)
		{
			TutorialManager.Instance.UnregisteUI(this);
			this.TutorialId = _id;
			TutorialManager.Instance.RegisterUI(this);
		}

		public virtual void onObjectReleased(GameObject _releasedObject)
		{
			this.SetHighlight(false, false);
			TutorialManager.Instance.UnregisteUI(this);
			// When Awake captured no id, the id is left empty.
			this.TutorialId = string.Empty;
			if (this.predefinedTutorialId != null)
			{
				this.TutorialId = this.predefinedTutorialId;
			}
		}

		/// <summary>
		/// Clears the pending click-to-unhighlight flag and registers again; alpha and isActivated
		/// are left as they are.
		/// </summary>
		public virtual void Reset()
		{
			this.disableHighlightOnClick = false;
			TutorialManager.Instance.RegisterUI(this);
		}

		protected void OnDestroy()
		{
			this.SetHighlight(false, false);
			TutorialManager.Instance.UnregisteUI(this);
		}

		/// <summary>
		/// Called by subclasses on a click; removes the highlight only when it was set with
		/// _disableOnClick true.
		/// </summary>
		protected void onInternalClick()
		{
			if (this.disableHighlightOnClick)
			{
				this.disableHighlightOnClick = false;
				this.SetHighlight(false, false);
			}
		}

		/// <summary>
		/// Turning a highlight off leaves disableHighlightOnClick unchanged, and nothing happens at
		/// all without a HighlightObject.
		/// </summary>
		public void SetHighlight(bool _val, bool _disableOnClick)
		{
			if (this.HighlightObject != null)
			{
				this.HighlightObject.SetHighlight(_val);
				if (_val)
				{
					this.disableHighlightOnClick = _disableOnClick;
				}
			}
		}

		public void ActivateUI()
		{
			this.canvasGroupComp.alpha = 1f;
			if (this.buttonUIComp != null)
			{
				this.buttonUIComp.enabled = true;
			}
			this.isActivated = true;
		}
	}
}
