using System;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
	/// <summary>
	/// A throne of GameManager.thrones: the scene it stands in, whether it has been discovered, the portal picture and the save file name key
	/// </summary>
	[Serializable]
	public class KingThrone
	{
		public string sceneName;
		public bool available;
		public Texture portalTexture;
		public string fileKey;
		public int entryPointIndex;
	}
}
