/*
 * Bundles a screen with its serialized data, config object and back-button action.
 */
using UnityEngine;
using System;

namespace aldetor.ui
{
	public class ScreenStackEntry
	{
		public IScreen screen;
		public SerializableData serializedData;
		public object config;
		public Action backButtonCallback;
	}
}
