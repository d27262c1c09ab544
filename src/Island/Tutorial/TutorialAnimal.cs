using System;
using UnityEngine;
using DG.Tweening;
using System.Linq;
using UniRx;
using Island.Quest;

namespace Island.Tutorial
{
	/// <summary>
	/// The boar of the first tutorial quest: a model only, moved by the step's script.
	/// </summary>
	public class TutorialAnimal : MonoBehaviour
	{
		public int AnimalId { get; private set; }
		public Transform Transform { get { return transform; } }
		public Transform MeshParent { get; private set; }
		public QuestMapTile CurrentTile { get; set; }

		/// <summary>
		/// Builds the animal with the model of animal_id (e.g. 100301, the boar) under MeshParent.
		/// </summary>
		public static IObservable<TutorialAnimal> Create(int animal_id)
		{
			var go = new GameObject(typeof(TutorialAnimal).Name);
			var animal = go.AddComponent<TutorialAnimal>();
			animal.AnimalId = animal_id;
			animal.MeshParent = new GameObject("MeshParent").transform;
			animal.MeshParent.parent = go.transform;
			animal.MeshParent.ResetLocally();
			var path = "Prefabs/Quest/Objects/Animals/mod_" + animal_id;
			return Pool.CreateTempCacheFromBundle(Pool.AssetBundles.Single(m => m.name == "PrefabsQuestObjects"), path).Select(_ => {
				var model = Island.Util.InstantiateFromBundle(path);
				model.transform.parent = animal.MeshParent;
				model.transform.ResetLocally();
				return animal;
			});
		}

		/// <summary>
		/// Turns to the target and runs there in duration seconds; emits once on arrival.
		/// </summary>
		public IObservable<Unit> RunTo(Vector3 target, float duration)
		{
			var result = new ReplaySubject<Unit>();
			var direction = target - transform.position;
			direction.y = 0;
			if (direction != Vector3.zero) MeshParent.rotation = Quaternion.LookRotation(direction);
			transform.DOMove(target, duration).SetAutoKill(true).OnComplete(() => {
				result.OnNext(Unit.Default);
				result.OnCompleted();
			});
			return result;
		}
	}
}
