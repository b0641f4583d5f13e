/*
 * Holds hide flags that keep objects uneditable and out of saves.
 */
using UnityEngine;

namespace live2d.Euclid {
	internal struct Config {
		public const HideFlags DontSave = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
		public const HideFlags hideFlags =
			HideFlags.NotEditable |
		DontSave;
	}
}
