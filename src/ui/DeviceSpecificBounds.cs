/*
 * Insets this RectTransform vertically by the device config's margins, if a config exists.
 */
using UnityEngine;
using aldetor.config;

namespace aldetor.ui
{
	public class DeviceSpecificBounds : MonoBehaviour
	{

		// Use this for initialization
		void Start()
		{
			DeviceSpecificConfig config = DeviceSpecificConfigManager.Instance.CurrentConfig;
			if( config != null )
			{
				RectTransform trafo = GetComponent<RectTransform>();
				// A top margin of 44 gives offsetMax.y = -44, moving the top edge down.
				trafo.offsetMax = new Vector2( trafo.offsetMax.x, config.GetMarginTop() * -1.0f );
				trafo.offsetMin = new Vector2( trafo.offsetMin.x, config.GetMarginBottom() * 1.0f );
			}
		}


	}
}
