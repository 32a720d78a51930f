namespace MoreMountains.CorgiEngine
{
	/// <summary>
	/// A line of the scene table (SceneConfigs.csv) that GameManager reads at Start
	/// </summary>
	public struct SceneConfig
	{
		public string sceneName;
		public float zoneLevel;
		public string worldMapZoneName;
	}
}
