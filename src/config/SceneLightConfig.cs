/*
 * Serializable light setting with a light type, a color and an intensity that the Inspector limits
 * to 0 to 4.
 */
using System;
using UnityEngine;

namespace aldetor.config
{
	[Serializable]
	public class SceneLightConfig
	{
		public SceneLightType Type;
		public Color Color;
		[Range( 0, 4 )]
		public float Intensity;
	}
}
