using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	/// <summary>
	/// Loading bar of the start and sync scenes. SimProgress shows a text and lets the bar run
	/// from where it stands to the given progress over the given time, so steps that come in
	/// bursts still fill it smoothly.
	/// </summary>
	public class LoadingBar : MonoBehaviour
	{
		public Text Label;

		/// <summary>
		/// Its fillAmount shows the progress (0..1).
		/// </summary>
		public Image Bar;

		private float progress;
		private float targetProgress;
		// Progress per second towards targetProgress.
		private float speed;

		/// <summary>
		/// _progress is 0..1; a _duration of 0 or less sets it at once. A new call starts from the
		/// value shown at that moment.
		/// </summary>
		public void SimProgress( string _text, float _progress, float _duration )
		{
			if( Label != null )
			{
				Label.text = _text;
			}

			targetProgress = Mathf.Clamp01( _progress );
			if( _duration <= 0f )
			{
				progress = targetProgress;
				speed = 0f;
			}
			else
			{
				speed = Mathf.Abs( targetProgress - progress ) / _duration;
			}
			updateBar();
		}

		void Update()
		{
			if( progress != targetProgress )
			{
				float step = speed * Time.deltaTime;
				if( Mathf.Abs( targetProgress - progress ) <= step )
				{
					progress = targetProgress;
				}
				else if( targetProgress > progress )
				{
					progress += step;
				}
				else
				{
					progress -= step;
				}
				updateBar();
			}
		}

		private void updateBar()
		{
			if( Bar != null )
			{
				Bar.fillAmount = progress;
			}
		}
	}
}
