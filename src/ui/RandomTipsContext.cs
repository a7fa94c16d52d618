using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using aldetor.config;

namespace aldetor.ui
{
	public class RandomTipsContext : MonoBehaviour
	{
		public Text TextLabel;
		public List<LocalizableTextProperty> Tips = new List<LocalizableTextProperty>();

		// Use this for initialization
		void Start()
		{
			// has to be Unity random!!!
			int index = UnityEngine.Random.Range( 0, Tips.Count );
			TextLabel.text = Tips[index].LocalizedText;
		}


	}
}
