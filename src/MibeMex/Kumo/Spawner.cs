/*
 * Spawns a prefab under root, reusing pooled instances before creating new ones. New instances get
 * their SpriteRenderers offset in sorting order and copy this object's LineFollower line. They
 * also have AddToPool subscribed to their AutoDestroy PoolOnDeath event, which queues them for
 * reuse. When limitSpawnQuantity is set and the limit is reached, a sound plays instead of a
 * spawn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using MibeMex.Utils;

namespace MibeMex.Kumo{

	public class Spawner : MonoBehaviour
	{
		public GameObject toSpawn;
		public GameObject root;
		public GameObject fakeRoot;
		Queue<GameObject> old;

		public int limit;
		public bool limitSpawnQuantity;

		public AudioClip soundAboveLimit;

		public int increaseSpriteSortingOrder = 0;
		int _sortingOrder = 0;

		int _qt;


		private void Awake() {
			old = new Queue<GameObject>();
		}

		public void SpawnObject () {
			// Spawning is allowed while _qt < limit, so a limit of 3 allows three spawns. _qt is
			// only incremented here.
			if(!limitSpawnQuantity || _qt < limit)
			{
				
				GameObject spawned;
				if(old.Count == 0){
					 spawned = GameObject.Instantiate(GetObjectToSpawn(),root.transform);


					// The offset accumulates with each new instance: with
					// increaseSpriteSortingOrder 2 the first gets +2 and the second +4, while
					// pooled reuses keep the offset they already have.
					_sortingOrder += increaseSpriteSortingOrder;
					spawned.transform.RecusiveAction(ch =>{
						var spriteRenderer = ch.GetComponent<SpriteRenderer>();
						if(spriteRenderer){
							spriteRenderer.sortingOrder += _sortingOrder;
						}
						// Returning true makes RecusiveAction descend into every child.
						return true;
					});

					var ad = spawned.GetComponent<AutoDestroy>();
					if(ad!=null){
						ad.PoolOnDeath += AddToPool;
					}
					var myFollower = GetComponent<LineFollower>();
					var spawnedFollower = spawned.GetComponent<LineFollower>();

					if(myFollower != null && spawnedFollower != null){
						spawnedFollower.line = myFollower.line;
					} 

				}else{
					// Pooled objects skip the sorting, event and line setup, which they received
					// when they were created.
					spawned = old.Dequeue();
					spawned.SetActive(true);
				}

				if(fakeRoot != null){
					spawned.transform.position = fakeRoot.transform.position;
				}

				spawned.transform.LookOriginTransform();
				if(limitSpawnQuantity)
				 	_qt++;
			 }else{
		 		GlobalSoundEmmiter.PlaySound(soundAboveLimit,transform.position,1);
			 }
		}

		public void AddToPool(GameObject obj){
			old.Enqueue(obj);
		}

		protected virtual GameObject GetObjectToSpawn(){
			return toSpawn;
		}
	}
}
