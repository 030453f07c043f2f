/*
 * Makes every fifth newly instantiated object, with the default of 4, a random pick from
 * toSpawnRandom.
 */
using UnityEngine;

namespace MibeMex.Kumo{
	public class SpawnerList : Spawner {
		public GameObject[] toSpawnRandom;
		int it;
			public int timeBetweenRandomSpawn = 4;

		
		protected override GameObject GetObjectToSpawn ()
		{
			if(it++ < timeBetweenRandomSpawn){
				return toSpawn;
			}
			it =0;
			return toSpawnRandom.GetRandom();
		}
	}
}
