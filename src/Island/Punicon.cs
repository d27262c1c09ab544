/*
 * Shows a circle under the first finger that is not on NGUI UI, pulls its rim toward the finger
 * while dragging, and turns the drag into an input vector for GetInput. Update picks and tracks
 * one fingerId and calls TouchStart, TouchMove and TouchEnd; the Gesture handlers feed the same
 * three methods. CreateMesh caches the rest shape in defaults (rim only) and defaultsWithCenter
 * (the full layout). GetEffectedVertices builds each bent frame from those caches. On release, a
 * UniRx timer snaps the stretched tip back before the circle is hidden. Touches are ignored until
 * Enable's coroutine sets isEnabled a frame later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UniRx;

namespace Island {
	public class Punicon : MonoBehaviour {
		/// <summary>
		/// World-space radius of the rest circle, and also the drag distance below which no input
		/// or stretch is produced.
		/// </summary>
		const float Radius = 0.7f;
		/// <summary>
		/// Number of rim vertices; the mesh has one more for the center.
		/// </summary>
		const int Vertex = 120;
		GameObject go;
		Transform trans;
		MeshFilter meshFilter;
		/// <summary>
		/// Rest rim vertices without the center, so index k here is mesh vertex k + 1 while the
		/// center sits at 0.
		/// </summary>
		Vector3[] defaults;
		Vector3[] defaultsWithCenter;
		Camera cam;
		/// <summary>
		/// Position of the center vertex in the mesh array, used to re-insert it after rim-only
		/// edits.
		/// </summary>
		int centerIndex;

		Vector2 lastTouchPosition;
		Vector3 lastInput;

		float screenWidth;
		float screenHeight;
		IDisposable touchEndDisposable;

		bool isEnabled;

		/// <summary>
		/// Expects a Camera on this object and a child "GameObject/circle" carrying a MeshFilter.
		/// </summary>
		void Awake() {
			cam = GetComponent<Camera>();
			go = transform.Find("GameObject/circle").gameObject;
			trans = go.transform;
			meshFilter = go.GetComponent<MeshFilter>();
			meshFilter.mesh = CreateMesh();
			// Only the center vertex is zero, since rim vertices lie at Radius, so the scan ends
			// with centerIndex 0.
			var vertCnt = meshFilter.mesh.vertices.Count();
			for(int i = 0; i < vertCnt; i++) {
				if(meshFilter.mesh.vertices[i] == Vector3.zero) centerIndex = i;
			}
			go.SetActive(false);
			// orthographicSize is half the view height in world units, e.g. size 5 at 16:9 gives a
			// height of 10 and a width of about 17.8.
			var _aspect = (float)Screen.width/ (float)Screen.height;
			screenWidth = cam.orthographicSize * 2 * _aspect;
			screenHeight = cam.orthographicSize * 2;
		}

		Mesh CreateMesh() {
			// 3 degrees between rim vertices.
			var angle = 360f / Vertex;
			var mesh = new Mesh();

			var vertices = new Vector3[Vertex + 1];
			var normals = new Vector3[Vertex + 1];
			var uv = new Vector2[Vertex + 1];
			var triangles = new int[Vertex * 3];

			vertices[0] = Vector3.zero;
			normals[0] = -Vector3.forward;
			uv[0] = Vector2.one / 2f;
			for(int i = 0; i < Vertex; i++) {
				// Starting at 90 degrees puts rim vertex 1 at the top, and the rim then runs
				// counterclockwise.
				var angleTheta = (angle * i + 90) * Mathf.Deg2Rad;
				vertices[i + 1] = Mathf.Cos(angleTheta) * Vector3.right + Mathf.Sin(angleTheta) * Vector3.up;
				triangles[3 * i] = 0;
				triangles[3 * i + 1] = i + 1;
				// The last triangle wraps back to rim vertex 1 to close the fan.
				triangles[3 * i + 2] = i == Vertex - 1? 1 : i + 2;
				normals[i + 1] = -Vector3.forward;
				// The UV is taken while the vertex is still on the unit circle, mapping [-1,1] to
				// [0,1], before the vertex is scaled by Radius.
				uv[i + 1] = ((Vector2)vertices[i + 1] + Vector2.one) / 2f;
				vertices[i + 1] *= Radius;
			}
			mesh.vertices = vertices;
			mesh.triangles = triangles;
			mesh.normals = normals;
			mesh.uv = uv;

			mesh.RecalculateBounds();
			// The recalculated normals replace the ones assigned above.
			mesh.RecalculateNormals();

			defaultsWithCenter = mesh.vertices.ToArray();
			defaults = mesh.vertices.Where(v => v != Vector3.zero).ToArray();

			return mesh;
		}


		int fingerId;
		bool touchStart;
		int previousTouchCount;
		Vector3 touch_position;
		void Update () {
			if(!isEnabled) return;
			// A new touch is only looked for when the touch count grows, and the loop takes the
			// first touch whose position matches no touch UICamera reports.
			if(!touchStart) {
				//check touch start
				if(previousTouchCount < Input.touchCount) {//new touch is occured
					var uiTouchesPositions = GetUITouches().Select(t => t.pos).ToArray();//uiで反応しているタッチ
					foreach(var touch in Input.touches) {
						if(uiTouchesPositions.Length == 0 || uiTouchesPositions.All(t => t != touch.position)) {//タッチがuiで反応していない
							fingerId = touch.fingerId;
							touchStart = true;
							previousTouchCount = Input.touchCount;
							previousFingerIds = GetTouchingFingerIds();
							TouchStart(touch.position);
							break;
						}
					}
				}
				previousTouchCount = Input.touchCount;
			} else {//while touching
				// When the count changes but fingers remain, the tracked finger ends only if its
				// id was present last frame and is now gone.
				if(touchStart) {//touch is start
					if (Input.touchCount != previousTouchCount) {
						if (Input.touchCount == 0) {//誰も触ってないなら
							touchStart = false;
							fingerId = 0;
							previousTouchCount = 0;
							TouchEnd ();
							return;
						} else {//誰か一人のfingerIdでのタッチが終わっているかどうかを判断する必要あり
							currentFingerIds = GetTouchingFingerIds ();

							foreach (var prev_fid in previousFingerIds) {
								if (!currentFingerIds.Contains (prev_fid)) {
									if(prev_fid == fingerId) {//逆なので原因不明だが対応した
										touchStart = false;
										fingerId = 0;
										previousTouchCount = 0;
										TouchEnd ();
										return;
									}
								}
							}
						}
					}
					Touch touch;
					touch = new Touch();
					// If the tracked finger is not found, touch keeps its default value.
					foreach (var t in Input.touches) {
						if(t.fingerId == fingerId) {
							touch = t;
							break;
						}
					}

					TouchMove(touch.position);

					previousFingerIds = GetTouchingFingerIds();
					previousTouchCount = Input.touchCount;
				}
			}
		}

		IEnumerable<int> previousFingerIds, currentFingerIds;
		IEnumerable<int> GetTouchingFingerIds() {
			return Input.touches.Select(o=> o.fingerId);
		}

		UICamera.MouseOrTouch[] GetUITouches() {
			var touches = new UICamera.MouseOrTouch[UICamera.touchCount];
			for(int i = 0; i < touches.Length; i++)
				touches[i] = UICamera.GetTouch(i);
			return touches;
		}

		void OnTouchStart(Gesture gesture) {
			if(!isEnabled) return;
			TouchStart(gesture.position);
		}

		void OnTouchMove(Gesture gesture) {
			if(!isEnabled) return;
			TouchMove(gesture.position);
		}

		void OnTouchEnd(Gesture gesture) {
			if(!isEnabled) return;
			TouchEnd();
		}

		void TouchStart(Vector2 screenPosition) {
			// Cancels a snap-back still running from the previous release, so its completion
			// cannot hide the new circle.
			if(touchEndDisposable != null) touchEndDisposable.Dispose();
			go.SetActive(true);

			var screenToP = cam.ScreenToWorldPoint(screenPosition);
			screenToP.z = 0;
			trans.position = screenToP;
			
			var verts = defaults.ToList();
			// Rebuilds the mesh layout by putting the center back into the rim-only list at
			// centerIndex.
			verts.Insert(centerIndex, Vector3.zero);
			meshFilter.mesh.vertices = verts.ToArray();
			meshFilter.mesh.RecalculateBounds();
		}

		void TouchMove(Vector2 screenPosition) {
			lastTouchPosition = screenPosition;
			var startP = trans.position;
			var screenToP = cam.ScreenToWorldPoint(screenPosition);
			screenToP.z = 0;
			// Local position of the finger relative to the circle center; the bending works in
			// this space.
			var lp = trans.InverseTransformPoint(screenToP);//local position

			var distance = Vector3.Distance(startP, screenToP);

			//入力機構の計算
			var minInput = Radius;
			// The full input range is 60% of the shorter view side, e.g. 6 world units for a
			// 10-unit view height.
			var maxInput = Mathf.Min(screenWidth, screenHeight) * 0.6f;

			if(minInput < distance) {
				var clampedInputMagnitude = Util.Range(distance, minInput, maxInput);
				// Rescales the magnitude returned by Util.Range so minInput maps to 0 and maxInput
				// to 1, e.g. distance 3.35 with min 0.7 and max 6 gives 0.5; the direction is the
				// local drag direction.
				var resolatedInputMagnitude = (clampedInputMagnitude - minInput) / (maxInput - minInput);
				lastInput = lp.normalized * resolatedInputMagnitude;
			} else {
				lastInput = Vector3.zero;
			}

			var vertices = Radius < distance? GetEffectedVertices(lp) : defaultsWithCenter;
			ApplyVertices(vertices);
		
		}
		/// <summary>
		/// Uses the last TouchMove position, because the end event itself carries no position.
		/// </summary>
		void TouchEnd () {
			var screenToP = cam.ScreenToWorldPoint(lastTouchPosition);
			screenToP.z = 0;
			var start = trans.InverseTransformPoint(screenToP);
			var index = GetNearByVertexIndex(start);
			// The tip returns to the rest position of the rim vertex nearest the release point.
			var end = defaults[index];
			var distance = Vector3.Distance(trans.position, screenToP);

			if(Radius < distance) {
				// Time accumulates each frame through Scan, and the stream stops after 0.5 s; the
				// tip eases from the finger to the rim over the first 0.2 s and then stays put
				// until the completion handler resets the mesh and hides the circle.
				touchEndDisposable = Observable.EveryUpdate().Select(_ => Time.deltaTime).Scan((t1, t2) => t1 + t2).TakeWhile(t => t < 0.5f).Subscribe(
					t => {
						var lp = Vector3.Lerp(start, end, Easing.EaseInBack(Mathf.Min(t, 0.2f), 0, 1, 0.2f));
						var vertices = GetEffectedVertices(lp);
						ApplyVertices(vertices);
					},
					() => {
						ApplyVertices(defaultsWithCenter);
						go.SetActive(false);
					}
				);
			} else {
				ApplyVertices(defaultsWithCenter);
				go.SetActive(false);
			}
			
			lastInput = Vector3.zero;
		}

		/// <summary>
		/// Bounds are recalculated because the bent shape can reach beyond the rest circle.
		/// </summary>
		void ApplyVertices(Vector3[] vertices) {
			meshFilter.mesh.vertices = vertices;
			meshFilter.mesh.RecalculateBounds();
		}

		/// <summary>
		/// Linear search over the rest rim; the result indexes defaults, not the mesh, and is -1
		/// only when defaults is empty.
		/// </summary>
		int GetNearByVertexIndex(Vector3 lp) {
			int retIndex = -1;
			float minDist = float.MaxValue;
			for(int i = 0; i < defaults.Length; i++) {
				var dist = Vector3.Distance(defaults[i], lp);
				if(dist < minDist) {
					retIndex = i;
					minDist = dist;
				}
			}
			return retIndex;
		}

		Vector3[] GetEffectedVertices(Vector3 lp) {
			// Starts from the current mesh with the center removed, so the indices match defaults.
			var vertices = meshFilter.mesh.vertices.Where(v => v != Vector3.zero).ToArray();
			var nearIndex = GetNearByVertexIndex(lp);
			// Offset that moves the nearest rim vertex exactly onto lp.
			var diff = lp - defaults[nearIndex];
			var s2nextDefault = defaults[GetNextIndex(nearIndex, 2)] + diff;
			var s2preDefault = defaults[GetNextIndex(nearIndex, -2)] + diff;
			
			for(int i = 0; i < vertices.Length; i++) {
				// Circular index distance from the nearest vertex, e.g. with 120 vertices, indices
				// 118 and 2 are 4 apart.
				var theta = Mathf.Abs(nearIndex - i);
				theta = Mathf.Min(theta, vertices.Length - theta);
				if(i == nearIndex) vertices[i] = defaults[i] + diff;
				else if(theta == 1 || theta == 2) vertices[i] = defaults[i];
				else {
					// ratio falls from 1 next to the tip to 0 at the opposite side, e.g. theta 30
					// gives 0.5 before EaseInExpo.
					var ratio = 1f - theta / ((float)vertices.Length / 2f);
					var easedRatio = Easing.EaseInExpo(ratio, 0, 1, 1);

					// True when the shorter way from nearIndex to i runs backward, so that side is
					// pulled toward the vertex two steps back and the other side toward the vertex
					// two steps ahead.
					if((i < nearIndex && nearIndex - i < vertices.Length - (nearIndex - i)) || (nearIndex <= i && (nearIndex + vertices.Length) - i <= i - nearIndex)) {
						vertices[i] = Vector3.Lerp(defaults[i], s2preDefault, easedRatio);
					} else {
						vertices[i] = Vector3.Lerp(defaults[i], s2nextDefault, easedRatio);
					}
				}
			}

			// The ±1 and ±2 neighbours, reset to rest above, are placed on a Catmull-Rom curve
			// from the vertex three steps away (t 0) to lp (t 1), at 0.8 and 0.5 so the closer
			// neighbour lies nearer the tip.
			vertices[GetNextIndex(nearIndex, 1)] = CatmullRom(vertices[GetNextIndex(nearIndex, 4)], vertices[GetNextIndex(nearIndex, 3)], lp, vertices[GetNextIndex(nearIndex, -3)], 0.8f);
			vertices[GetNextIndex(nearIndex, -1)] = CatmullRom(vertices[GetNextIndex(nearIndex, -4)], vertices[GetNextIndex(nearIndex, -3)], lp, vertices[GetNextIndex(nearIndex, 3)], 0.8f);
			vertices[GetNextIndex(nearIndex, 2)] = CatmullRom(vertices[GetNextIndex(nearIndex, 4)], vertices[GetNextIndex(nearIndex, 3)], lp, vertices[GetNextIndex(nearIndex, -3)], 0.5f);
			vertices[GetNextIndex(nearIndex, -2)] = CatmullRom(vertices[GetNextIndex(nearIndex, -4)], vertices[GetNextIndex(nearIndex, -3)], lp, vertices[GetNextIndex(nearIndex, 3)], 0.5f);

			var vertexList = vertices.ToList();
			vertexList.Insert(centerIndex, Vector3.zero);
			return vertexList.ToArray();
		}

		/// <summary>
		/// Cubic Hermite form with tangents (p2 - p0)/2 and (p3 - p1)/2, returning p1 at t = 0 and
		/// p2 at t = 1.
		/// </summary>
		Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) {
			var m1 = (p2 - p0) / 2;
			var m2 = (p3 - p1) / 2;
			return (2 * p1 - 2 * p2 + m1 + m2) * Mathf.Pow(t, 3) + (-3 * p1 + 3 * p2 - 2 * m1 - m2) * Mathf.Pow(t, 2) + m1 * t + p1;
		}

		/// <summary>
		/// Wraps an index around the rim once, e.g. 119 + 2 gives 1 and 1 - 3 gives 118; it relies
		/// on |delta| being below defaults.Length.
		/// </summary>
		int GetNextIndex(int baseIndex, int _delta) {
			var delta = Mathf.Abs(_delta);
			if (0 < _delta) {
				return (baseIndex + delta < defaults.Length) ? baseIndex + delta : baseIndex + delta - defaults.Length;
			} else if (_delta < 0) {
				return (delta <= baseIndex) ? baseIndex - delta : defaults.Length + baseIndex - delta;
			} else {
				return baseIndex;
			}
		}

		public Vector3 GetInput() {
			// The mirrored x is written back into lastInput before it is returned.
			lastInput.x = -lastInput.x;
			return lastInput;
		}

		public void Enable() {
			// Started by name so Disable can stop it with StopCoroutine by the same name.
			StartCoroutine("EnableCoroutine");
		}

		IEnumerator EnableCoroutine() {
			// isEnabled turns true only on the next frame, so Update and the Gesture handlers
			// still ignore input during the frame Enable is called.
			yield return null;
			isEnabled = true;
		}

		/// <summary>
		/// Resets the mesh, visibility, tracking state and input at once, and cancels a pending
		/// Enable.
		/// </summary>
		public void Disable() {
			StopCoroutine("EnableCoroutine");
			isEnabled = false;
			ApplyVertices(defaultsWithCenter);
			go.SetActive(false);
			touchStart = false;
			previousTouchCount = 0;
			lastInput = Vector3.zero;
		}

		void OnDestroy() {
			// Stops a running snap-back subscription so it no longer updates the mesh after
			// destruction.
			if(touchEndDisposable != null) touchEndDisposable.Dispose();
		}
	}
}
