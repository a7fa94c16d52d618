/*
 * Drives a TextIterator on a UI Text, advancing one step per Intervall seconds of frame time and
 * raising IteratorEnded once the text is exhausted.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	[RequireComponent(typeof(Text))]
	public class TextIteratorBehaviour : MonoBehaviour
	{
		public float Intervall = 0.01f;

		private Text textComp;

		private TextIterator textIterator;

		private float timeElapsed;

		public event Action IteratorEnded;

		private void Awake()
		{
			this.textComp = base.GetComponent<Text>();
			this.textComp.text = string.Empty;
		}

		public void SetText(string _text)
		{
			this.textIterator = new TextIterator(_text);
			this.timeElapsed = 0f;
		}

		private void Update()
		{
			if (this.textIterator != null)
			{
				this.timeElapsed += Time.deltaTime;
				// Catches up with several steps when a frame lasts longer than Intervall; for
				// example, a deltaTime of 0.035 with an Intervall of 0.01 runs three steps and
				// carries 0.005 over.
				while (this.timeElapsed >= this.Intervall)
				{
					this.textIterator.next();
					this.timeElapsed -= this.Intervall;
				}
				this.textComp.text = this.textIterator.Current;
				if (this.textIterator.EndReached)
				{
					// The iterator is cleared before the event, so a handler that calls SetText
					// starts a new iterator that is not then nulled.
					this.textIterator = null;
					if (this.IteratorEnded != null)
					{
						this.IteratorEnded();
					}
				}
			}
		}
	}
}
