/*
 * Spawns decorative units into the home scene and scripts their movement with coroutines. setup
 * subscribes to the training-finished event, creates a coroutine host if none was assigned, and
 * starts slowSpawnUnits, which goes through a snapshot of unitsToSpawn and randomly spawns ground
 * troops, vehicles and sometimes a spy drone. Every unit is created through SpawnAmbientUnit,
 * which caps counts per item id, places the unit at a random road end and records it in spawned,
 * so that RemoveUnit and cleanup can destroy it. unitsToSpawn and dictionaryOfStaticProperties
 * must be set before setup is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.States.Helper
{
	class AmbientUnitSpawner
	{
		/// <summary>
		/// Used twice: slowSpawnUnits clamps requested counts to it, and SpawnAmbientUnit refuses
		/// only once the counter is greater than it, so up to 11 units of one id can appear
		/// (counter values 0 through 10).
		/// </summary>
		private const int MAX_FOR_TYPE_OF_UNIT = 10;
		/// <summary>
		/// Counts spawns per item id for this spawner's lifetime; neither RemoveUnit nor cleanup
		/// decrements or clears it.
		/// </summary>
		private Dictionary<string, int> _unitsActuallySpawned = new Dictionary<string, int>();
		public MonoBehaviour _controlHomeStateSpawning;
		private float timeToWaitBetweenUnitTypes = 0.75f;

		/// <summary>
		/// Live instances owned by this spawner; cleanup destroys all of them and RemoveUnit drops
		/// one.
		/// </summary>
		private List<ItemInstance> spawned = new List<ItemInstance>();

		public void setup()
		{
			Inspectable.OnUnitFinishedTraining += OnUnitFinishedTraining;
			// This class is not a MonoBehaviour and cannot run coroutines itself, so a host object
			// is created when none was supplied.
			if (_controlHomeStateSpawning == null)
			{
				GameObject ambientSpawnerCoroutineHandler = new GameObject("FOR_AMBIENT_UNIT_SPAWNING");

				_controlHomeStateSpawning = ambientSpawnerCoroutineHandler.AddComponent<AmbientSpawnerCoroutineHandler>();
			}
			_controlHomeStateSpawning.StartCoroutine(slowSpawnUnits());
		}

		public void cleanup()
		{
			Inspectable.OnUnitFinishedTraining -= OnUnitFinishedTraining;
			_controlHomeStateSpawning.StopAllCoroutines();
			foreach(var item in spawned)
			{
				Object.Destroy(item.gameObject);
			}
			// The host is destroyed even when it was assigned from outside.
			Object.Destroy(_controlHomeStateSpawning.gameObject);
			spawned.Clear();
		}

		public Dictionary<string, SerializableInt> unitsToSpawn
		{
			get;
			set;
		}

		public Dictionary<string, ItemStaticProperties> dictionaryOfStaticProperties
		{
			get;
			set;
		}

		public IEnumerator slowSpawnUnits()
		{
			// Iterates over a copy, because changing a dictionary during foreach throws, and
			// unitsToSpawn could change during the waits.
			var originalUnitsToSpawn = new Dictionary<string, SerializableInt>(unitsToSpawn);
			foreach (KeyValuePair<string, SerializableInt> kvp in originalUnitsToSpawn)
			{
				// The delay also runs before the first type and before types that are later
				// skipped.
				yield return new WaitForSeconds(timeToWaitBetweenUnitTypes);
				ItemStaticProperties unitProps;
				if (!dictionaryOfStaticProperties.TryGetValue(kvp.Key, out unitProps))
					continue;
				
				if (Util.HasTag(unitProps.itemTags, ItemTags.Unit)) 
				{
					// For example, a request of 25 becomes 10 and a negative request becomes 0.
					int count = UnityEngine.Mathf.Clamp(kvp.Value, 0, MAX_FOR_TYPE_OF_UNIT);
					if (count == 0)
						continue;

					if (Util.HasTag(unitProps.itemTags, ItemTags.GroundTroop)) 
					{
						// Each troop has a 20% chance to spawn, so a count of 10 gives about 2
						// wanderers on average.
						for (int i = 0; i < count; i++)
						{
							if (Random.value < 0.2f) 
							{
								Mobile ambientUnit = SpawnAmbientUnit (unitProps, ArmyName.Defenders);
								if (ambientUnit != null)
									ambientUnit.StartCoroutine (WanderAround (ambientUnit));
							}
                        }
					}
					// let's not have as many ground vehicles.
					else if (Util.HasTag(unitProps.itemTags, ItemTags.Vehicle)) 
					{
						// At most one vehicle spawns per type, with probability log10(1+count):
						// count 1 gives about 0.30, and count 9 or more always spawns. The speed
						// factor is 1 + count*0.2, so a count of 10 gives 3.
						if (Random.value < UnityEngine.Mathf.Log10(1 + count)) 
						{
							Mobile ambientUnit = SpawnAmbientUnit (unitProps, ArmyName.Defenders);
							if (ambientUnit != null)
								ambientUnit.StartCoroutine (DriveAround (ambientUnit, 1 + count * 0.2f));
						}   
					}
				}
			}

			// After all types are done, there is a 5% chance of a single spy drone on the Invaders
			// side.
			if (Random.value < 0.05f) 
			{
				Mobile ambientUnit = SpawnAmbientUnit (Model.hardcodedGUIDs.getSpyDroneProperty (), ArmyName.Invaders);
				if (ambientUnit != null)
					ambientUnit.StartCoroutine (SneakAround (ambientUnit));
			}   
		}

		/// <summary>
		/// Computes a spawn point beside the training building from its footprint, then spawns and
		/// starts a movement routine chosen by the unit's tag. Units with none of the three tags
		/// are ignored.
		/// </summary>
		void OnUnitFinishedTraining(Inspectable inspectable, ItemStaticProperties unitProps)
		{            
			
			Vector3 pos = inspectable.transform.position;
			Placeable p = inspectable.gameObject.GetComponent<Placeable>();

			if (p != null) 
			{
				// Unmirrored buildings offset by half their width along x. Mirrored buildings
				// offset by their full width along x plus half their length along z.
				if (!p.mirrored) 
				{
					pos += Vector3.right * (p.gridWidth / 2);
				} 
				else 
				{
					pos += Vector3.right * p.gridWidth + Vector3.forward * (p.gridLength / 2);
				}
			}
            

			if (Util.HasTag (unitProps.itemTags, ItemTags.GroundTroop)) {
				Mobile ambientUnit = SpawnAmbientUnit (unitProps, ArmyName.Defenders);
				if (ambientUnit != null) {
					ambientUnit.StartCoroutine (WanderAround (ambientUnit, pos));

					Effects fx = ambientUnit.GetComponent<Effects> ();
					if (fx != null)
						fx.PlayComplete ();
				}
			} else if (Util.HasTag (unitProps.itemTags, ItemTags.Vehicle)) {

				Mobile ambientUnit = SpawnAmbientUnit (unitProps, ArmyName.Defenders);
				if (ambientUnit != null) {
					ambientUnit.StartCoroutine (DriveAway (ambientUnit, pos));

					Effects fx = ambientUnit.GetComponent<Effects> ();
					if (fx != null)
						fx.PlayComplete ();
				}
			}
			else if (Util.HasTag (unitProps.itemTags, ItemTags.Aircraft)) {
				Mobile ambientUnit = SpawnAmbientUnit (unitProps, ArmyName.Defenders);
				if (ambientUnit != null) {
					ambientUnit.StartCoroutine (FlyAway (ambientUnit, pos));

					Effects fx = ambientUnit.GetComponent<Effects> ();
					if (fx != null)
						fx.PlayComplete ();
				}
			}
		}

		void RemoveUnit(ItemInstance item)
		{
			spawned.Remove(item);
			Object.Destroy(item.gameObject);
		}

		/// <summary>
		/// Returns null when the cap is reached, when instance creation fails, or when the instance
		/// lacks a Mobile component; in the last case the instance is still tracked in spawned.
		/// RoadEnds must be non-empty for the index to be valid.
		/// </summary>
		public Mobile SpawnAmbientUnit(ItemStaticProperties itemType, ArmyName army = ArmyName.Defenders) 
		{
			if (!_unitsActuallySpawned.ContainsKey(itemType.itemId))
				_unitsActuallySpawned.Add(itemType.itemId, 0);
			
			if (_unitsActuallySpawned[itemType.itemId] > MAX_FOR_TYPE_OF_UNIT)
			{
				return null;
			}
			else
				_unitsActuallySpawned[itemType.itemId] += 1;

			Mobile ambientUnit = null;

			ItemInstance instance = ItemInstanceManager.Instance.CreateInstanceFromStaticProperties(itemType, null, army, false);
			if (instance != null)
			{
				spawned.Add(instance);
				int i = Random.Range (0, TileTerrain.Instance.RoadEnds.Count);
				TileTerrain.Road road = TileTerrain.Instance.RoadEnds [i];
				instance.transform.position = road.position;
				ambientUnit = instance.gameObject.GetComponent<Mobile> ();
			}
			return ambientUnit;
		}

		/// <summary>
		/// Maps Random.insideUnitCircle's x,y onto the ground plane's x,z with y = 0; callers scale
		/// it by 20, giving points within radius 20 of the origin.
		/// </summary>
		Vector3 RandomPosition() 
		{
			Vector3 pos = Random.insideUnitCircle;
			pos.z = pos.y;
			pos.y = 0;
			return pos;
		}

		/// <summary>
		/// Given a start, the unit is placed there and sent to a random point without a tile check.
		/// Otherwise it is teleported to a free point. It then picks a new free destination every
		/// 0–30 s until the unit is destroyed.
		/// </summary>
		public IEnumerator WanderAround(Mobile unit, Vector3? start = null)
		{
			if (start != null) 
			{
				unit.transform.position = start.Value;
				unit.SetDestination(RandomPosition() * 20);
			} 
			else 
			{
				Vector3 pos;
				GridTile tile;
				do 
				{
					pos = RandomPosition() * 20;
				} 
				while (GridSpace.Instance.TryGetGridTile(pos, out tile) && tile.obj != null);
				unit.transform.position = pos;
			}

			while (unit != null) 
			{
				yield return new WaitForSeconds(Random.value * 30);
				Vector3 pos;
				GridTile tile;
				do 
				{
					pos = RandomPosition() * 20;
				} 
				while (GridSpace.Instance.TryGetGridTile(pos, out tile) && tile.obj != null);
				unit.SetDestination(pos);
			}
		}

		/// <summary>
		/// Walks to a random point, polling every 3 s until it arrives. It then heads for a random
		/// road end, polling every 10 s, and is removed once it gets there.
		/// </summary>
		public IEnumerator SneakAround(Mobile unit)
		{
			var pathIn = new List<Vector3> { RandomPosition() * 20 }; 
			unit.SetPath(pathIn, false, 0, null, false);

			while (unit.HasPath()) 
				yield return new WaitForSeconds(3);

			var pathOut = new List<Vector3> (); 
			int i = Random.Range (0, TileTerrain.Instance.RoadEnds.Count);
			pathOut.Add (TileTerrain.Instance.RoadEnds [i].position);
			unit.SetPath(pathOut, false, 0, null, false);
			while (unit.HasPath()) 
				yield return new WaitForSeconds(10);

			RemoveUnit (unit.me);
		}

		/// <summary>
		/// Appears at the building, waits 4 s, then flies to a random road end and is removed.
		/// </summary>
		public IEnumerator FlyAway(Mobile unit, Vector3 position)
		{
			unit.transform.position = position;

			yield return new WaitForSeconds(4);

			var pathOut = new List<Vector3> (); 
			int i = Random.Range (0, TileTerrain.Instance.RoadEnds.Count);
			pathOut.Add (TileTerrain.Instance.RoadEnds [i].position);
			unit.SetPath(pathOut, false, 0, null, false);
			while (unit.HasPath()) 
				yield return new WaitForSeconds(10);

			RemoveUnit (unit.me);
		}

		/// <summary>
		/// Both paths are built before moving: first to the road center, then a random chain of
		/// outward links until a road with no outward links is reached. The unit is removed after
		/// the outward path.
		/// </summary>
		public IEnumerator DriveAway(Mobile unit, Vector3 position)
		{
			TileTerrain.Road start = TileTerrain.Instance.RoadCenter;
			unit.transform.position = position;
			var dest = start;
			var pathIn = new List<Vector3> (); 
			var pathOut = new List<Vector3> (); 
			pathIn.Add (dest.position);
			while (dest.outward.Count > 0) 
			{
				int i = Random.Range (0, dest.outward.Count);
				dest = dest.outward [i];
				pathOut.Add (dest.position);
			}
			unit.SetPath(pathIn, false, 0, null, false);
			while (unit.HasPath()) 
				yield return new WaitForSeconds(10);

			unit.SetPath(pathOut, false, 0, null, false);
			while (unit.HasPath()) 
				yield return new WaitForSeconds(10);

			RemoveUnit (unit.me);
		}


		/// <summary>
		/// First waits 0 to 10/frequency s. Each cycle teleports the unit to a random road end,
		/// follows inward links to the chain's end, then follows random outward links. For example,
		/// frequency 3 gives an initial wait of up to 3.3 s and polls the outbound leg every 33.3
		/// s. The unit is never removed.
		/// </summary>
		public IEnumerator DriveAround(Mobile unit, float frequency = 1)
		{
			float wait = Random.value * 10 / frequency;
			yield return new WaitForSeconds(wait);
			while(unit != null)
			{
				int i = Random.Range (0, TileTerrain.Instance.RoadEnds.Count);
				TileTerrain.Road start = TileTerrain.Instance.RoadEnds [i];
				unit.transform.position = start.position;
				var dest = start;
				var pathIn = new List<Vector3> (); 
				var pathOut = new List<Vector3> (); 
				while (dest.inward != null) 
				{
					dest = dest.inward;
					pathIn.Add (dest.position);
				}
				while (dest.outward.Count > 0) 
				{
					int j = Random.Range (0, dest.outward.Count);
					dest = dest.outward [j];
					pathOut.Add (dest.position);
				}
				unit.SetPath(pathIn, false, 0, null, false);
				while (unit.HasPath()) 
					yield return new WaitForSeconds(10);

				unit.SetPath(pathOut, false, 0, null, false);
				while (unit.HasPath()) 
					yield return new WaitForSeconds(100 / frequency);
			}
		}
	}
}
