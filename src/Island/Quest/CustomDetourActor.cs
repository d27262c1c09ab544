/*
 * Moves a character on the scene's Recast/Detour crowd toward a target object. ResetNavMeshQuery
 * must be called to add an agent to the crowd before anything else works. Until then, Update,
 * UpdateParams and GetNextPosition see agentId -1 and do nothing, or return the current position.
 * Each frame, Update sends a new move request only when the target has moved. The class never
 * moves its own transform: the caller reads GetNextPosition and applies it. Stop and OnDestroy
 * take the agent out of the crowd, and the static Actors list tracks every live instance.
 */
using UnityEngine;
using System.Collections.Generic;

using RecastNavCSharp;
using RecastNavCSharp.Crowd;

namespace Island.Quest {
	public class CustomDetourActor : MyMonoBehaviour {
		/// <summary>
		/// Each instance is added in Awake and removed in OnDestroy.
		/// </summary>
		public static readonly List<CustomDetourActor> Actors = new List<CustomDetourActor>();

		RecastNavMeshQuery query;

		Vector3 targetPos;

		float speed = 6f;
		float radius = 1f;

		/// <summary>
		/// -1 means the actor has no agent in the crowd.
		/// </summary>
		int agentId = -1;

		public GameObject Target { get; set; }

		/// <summary>
		/// Setting Speed or Radius also updates the live agent, if there is one.
		/// </summary>
		public float Speed { get {
				return speed;
			} set {
				speed = value; 
				UpdateParams ();
			} }

		public float Radius { get {
				return radius;
			} set {
				radius = value; 
				UpdateParams ();
			} }

		protected override void Awake () {
			base.Awake ();
			Actors.Add (this);
		}

		public void ResetNavMeshQuery() {
			var q = FindObjectOfType<RecastNavMeshQuery> ();
			if (q != null) {
				var crowdParams = new CrowdAgentParams {
					Radius = Radius,
					Height = 2f,
					MaxAcceleration = 8f,
					MaxSpeed = Speed,
					CollisionQueryRange = 7.2f,
					PathOptimizationRange = 18f,
					ObstacleAvoidanceType = 3,
					SeparationWeight = 2f,
				};

				// The agent starts at the current position. agentId is overwritten, so call Stop
				// before calling this again.
				agentId = q.Crowd.AddAgent (new float[] { cachedTransform.position.x, cachedTransform.position.y, cachedTransform.position.z }, crowdParams);
				query = q;
				// A new agent has no move target yet, so the next Update must request one.
				targetPos = new Vector3 (float.NaN, float.NaN, float.NaN);
			} else {
				Debug.LogError ("Scene does not have a Nav Mesh Query, one must be added.");
			}
		}

		public void Stop() {
			if (agentId != -1 && query != null) {
				query.Crowd.RemoveAgent (agentId);
			}
			agentId = -1;
		}

		public Vector3 GetNextPosition() {
			if (query == null || agentId == -1) {
				return cachedTransform.position;
			}

			var agent = query.Crowd.GetAgent (agentId);
			var pos = agent.npos;

			return new Vector3 (pos [0], pos [1], pos [2]);
		}


		void Update() {
			if (query == null || agentId == -1) {
				return;
			}

			if(Target == null) {
				// With no target, the agent is only made inactive and keeps its slot in the crowd.
				query.Crowd.GetAgent (agentId).Active = false;
				return;
			}
			query.Crowd.GetAgent (agentId).Active = true;

			var pos = Target.transform.position;

			// targetPos starts as NaN, so this check fails on the first frame and a path is
			// requested.
			if (targetPos == pos) {
				// 経路更新が必要無いならそのまま
				return;
			}

			long targetRef = 0L;
			var nearest = new float[3];
			// Half-sizes of the box in which the nearest navmesh polygon is searched around the
			// target, 4 units in height and 2 across.
			var extents = new float[] {2f, 4f, 2f};

			query._navMeshQuery.FindNearestPoly (new float[] { pos.x, pos.y, pos.z }, extents, query.filter, ref targetRef, ref nearest);
			query.Crowd.RequestMoveTarget (agentId, targetRef, nearest);

			targetPos = Target.transform.position;
		}

		void UpdateParams() {
			if (query == null || agentId == -1) {
				return;
			}

			var agent = query.Crowd.GetAgent (agentId);
			agent.Param.MaxSpeed = Speed;
			agent.Param.Radius = Radius;
		}

		void OnDestroy() {
			Actors.Remove (this);
			Stop ();
		}
	}
}
