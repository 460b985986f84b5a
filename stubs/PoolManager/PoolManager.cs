// Stand-in for PoolManager's PoolManager: the spawn pools of the scene by name.
using System.Collections.Generic;

namespace PathologicalGames
{
	public static class PoolManager
	{
		public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
	}

	public class SpawnPoolsDict : Dictionary<string, SpawnPool>
	{
	}
}
