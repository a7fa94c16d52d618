using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	/// <summary>
	/// Shows the capacity of the player's active shield. The shields find it with
	/// FindObjectOfType, so it stays active itself and only shows or hides Container.
	/// </summary>
	public class PlayerShieldUI : MonoBehaviour
	{
		/// <summary>
		/// Shown while a shield is bound; optional.
		/// </summary>
		public GameObject Container;

		/// <summary>
		/// Its fillAmount shows the remaining capacity (0..1); optional.
		/// </summary>
		public Image Bar;

		private IShield shield;

		void Awake()
		{
			updateUI();
		}

		/// <summary>
		/// Replaces any shield bound before.
		/// </summary>
		public void Bind( IShield _shield )
		{
			shield = _shield;
			updateUI();
		}

		public void Unbind()
		{
			shield = null;
			updateUI();
		}

		void Update()
		{
			// Polled, because not every shield raises CapacityUsed when it absorbs damage.
			if( shield != null )
			{
				updateUI();
			}
		}

		private void updateUI()
		{
			if( Container != null )
			{
				Container.SetActive( shield != null );
			}

			if( Bar != null && shield != null )
			{
				float percentage = shield.CapacityPercentage;
				// A shield whose capacity was never set reports NaN.
				if( float.IsNaN( percentage ) )
				{
					percentage = 0f;
				}
				Bar.fillAmount = percentage;
			}
		}
	}
}
