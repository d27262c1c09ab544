/*
 * Drives a follow camera: a rig transform stays on the tracked Player while its child camera sits
 * behind it at a distance set by the zoom rate. LateUpdate runs a timed position animation, then
 * yaw tracking, then zoom easing, and does nothing until ChangeTrackingTarget supplies a
 * character. The yaw is aimed beside a locked-on target, nudged toward the character's movement,
 * or eased back to its facing.
 */
using System.Linq;
using UnityEngine;

namespace Island.Quest
{
	public class TrackingCamera : MonoBehaviour
	{
		private const float DefaultZoomRate = 0.8f;

		private const float MaxZoomInRate = 2;
		private const float MaxZoomOutRate = 0.5f;

		private readonly Quaternion DefaultCameraRotation = Quaternion.Euler(16.0f, 0.001f, 0);
		private const float DefaultCameraDistance = 5.0f;
		private float currentZoomRate = DefaultZoomRate;
		private Vector3 defaultCameraPosition;

		public delegate void OnMoveHandler();

		public delegate void OnRotationHandler(Quaternion rotation);

		public event OnRotationHandler OnRotation;
		public static TrackingCamera Instance { get; private set; }

		private Player character;
		private Transform myTransform;
		private Transform cameraTransform;
		private Camera cameraComponent;

		private ObjectBase lockOnTarget;
		private bool resetFlag;
		private bool manualRotateFlag;

		// Position Animation
		private bool positionAnimationFlag = false;
		private bool positionAnimationKeepPosition;
		private float positionAnimationDuration = 1.5f;
		private float positionAnimationElapsedTime = 0.0f;
		private Vector3 positionAnimationStartPosition = Vector3.zero;
		private Vector3 positionAnimationDestinationPosition = Vector3.zero;
		private OnMoveHandler positionAnimationCallback;

		public Camera Camera
		{
			get { return cameraComponent; }
		}

		public Transform Transform
		{
			get { return myTransform; }
		}

		/// <summary>
		/// Zoom implied by the camera's present distance: distance 6.25 gives 5 / 6.25 = 0.8. At
		/// distance zero the division is infinite and the requested zoom is returned instead.
		/// </summary>
		private float realZoomRate
		{
			get
			{
				float realrate = DefaultCameraDistance / cameraTransform.localPosition.magnitude;
				return float.IsInfinity(realrate) ? currentZoomRate : realrate;
			}
		}

		private void Awake()
		{
			Instance = this;
			myTransform = transform;

			cameraComponent = myTransform.Find("GameObject/Camera").GetComponent<Camera>();
			cameraTransform = cameraComponent.transform;

			defaultCameraPosition = cameraComponent.transform.localPosition;
		}

		private void LateUpdate()
		{
			if (character == null)
			{
				return;
			}

			UpdatePositionAnimation();
			UpdateAutoTracking();
			UpdateCameraZoom();
		}

		private void UpdateAutoTracking()
		{
			var destination = character.Position;
			if (lockOnTarget)
			{
				//타겐 락온
				resetFlag = false;
				var myPosition = character.Position;
				var d = Mathf.Sqrt(Mathf.Pow(lockOnTarget.TargetPoint.Position.x - myPosition.x, 2) + Mathf.Pow(lockOnTarget.TargetPoint.Position.z - myPosition.z, 2));
				var offsetAngle = (12 * Mathf.Deg2Rad);
				var visualDistance = DefaultCameraDistance / realZoomRate;
				// Yaw offset that keeps the target beside the character, using the horizontal
				// distance d. At zoom 1 (distance 5) and d = 10, 5 * sin 12° / 10 is about 0.104;
				// asin of that is about 6°, plus 12° gives about 18°. Capping the ratio at 1 keeps
				// asin defined, so at small d the angle tops out at 102°.
				var angle = Mathf.Asin(Mathf.Min(visualDistance * Mathf.Sin(offsetAngle) / d, 1)) + offsetAngle;
				var targetQuaternion = Quaternion.LookRotation(lockOnTarget.TargetPoint.Position - character.Position) * Quaternion.Euler(0, angle * Mathf.Rad2Deg, 0);
				// Only the yaw is kept, so the rig does not pitch toward a target at another
				// height. The rig then moves 15% of the way each frame.
				targetQuaternion.eulerAngles = new Vector3(0, targetQuaternion.eulerAngles.y, 0);
				myTransform.rotation = Quaternion.Slerp(myTransform.rotation, targetQuaternion, 0.15f);
				var targetCameraRotation = DefaultCameraRotation * Quaternion.Euler(0, -offsetAngle * Mathf.Rad2Deg, 0);
				targetCameraRotation.eulerAngles = new Vector3(DefaultCameraRotation.eulerAngles.x, targetCameraRotation.eulerAngles.y, 0);
				cameraTransform.localRotation = Quaternion.Slerp(cameraTransform.localRotation, targetCameraRotation, 0.35f);
				myTransform.position = destination;
				if (OnRotation != null)
				{
					OnRotation(myTransform.rotation);
				}
				return;
			}

			//수동 카메라 회전
			if (myTransform.position != destination)
			{
				resetFlag = false;
				// Rotate sets this flag. On the next frame the character moves, the rig only
				// follows its position and skips the automatic turn.
				if (manualRotateFlag)
				{
					manualRotateFlag = false;
					myTransform.position = destination;
				}
				else
				{
					var direction = destination - myTransform.position;
					var targetDirection = myTransform.forward;

					// dot and cross of the rig's forward and the movement direction in the XZ
					// plane, so atan2 gives the signed angle between them in radians.
					var dot = (targetDirection.x * direction.x) + (targetDirection.z * direction.z);
					var cross = (targetDirection.x * direction.z) - (direction.x * targetDirection.z);
					var angle = Mathf.Atan2(cross, dot);
					var theta = Mathf.Abs(angle);

					// Beyond 90° the angle is mirrored with its sign kept, so 150° becomes 30° and
					// moving back toward the camera does not swing it round.
					if (90 < theta * Mathf.Rad2Deg)
					{
						angle = (180 - theta * Mathf.Rad2Deg) * (angle / theta) * Mathf.Deg2Rad;
						theta = Mathf.Abs(angle);
					}

					if (theta == 0)
					{
						myTransform.position = destination;
					}
					else
					{
						// Turn by at most 18°, opposite in sign to the angle: an angle of 10° asks
						// for -10°, and 40° asks for -18°.
						var y = -Mathf.Min(18 * Mathf.Deg2Rad, theta) * (angle / theta) * Mathf.Rad2Deg;
						var progress = Easing.EaseInQuad(Mathf.Min(theta, 90 * Mathf.Deg2Rad), 0, 0.3f, 90 * Mathf.Deg2Rad);
						myTransform.rotation = Quaternion.Slerp(myTransform.rotation, myTransform.rotation * Quaternion.Euler(0, y, 0), progress);
						myTransform.position = destination;
						if (OnRotation != null)
						{
							OnRotation(myTransform.rotation);
						}
					}
				}
			}
			else if (resetFlag)
			{
				//스틱 해제
				var characterRotation = character.Rotation;
				// Eases 13% each frame back to the character's facing. The flag clears once the
				// two rotations compare equal, or earlier if the character moves or a target is
				// locked.
				myTransform.rotation = Quaternion.Slerp(myTransform.rotation, characterRotation, 0.13f);
				if (myTransform.rotation == character.Rotation)
				{
					resetFlag = false;
				}
			}

			cameraTransform.localRotation = Quaternion.Slerp(cameraTransform.localRotation, DefaultCameraRotation, 0.2f);
		}

		private void UpdatePositionAnimation()
		{
			if (!positionAnimationFlag)
			{
				return;
			}

			positionAnimationElapsedTime += Time.deltaTime;
			// A duration of 1.5 s with 0.75 s elapsed gives progress 0.5, halfway along. With a
			// zero duration progress is never below 1, so the rig jumps straight to the
			// destination.
			var progress = positionAnimationElapsedTime / positionAnimationDuration;
			var isAnimation = progress < 1.0f;
			var animationDestination = isAnimation ? Vector3.Lerp(positionAnimationStartPosition, positionAnimationDestinationPosition, progress) : positionAnimationDestinationPosition;
			myTransform.position = animationDestination;

			// The callback fires once and is then cleared; the MoveTo overloads pass an empty
			// lambda so that this branch is reached. With keepPosition the flag stays set and the
			// rig is held at the destination.
			if (!isAnimation && positionAnimationCallback != null)
			{
				positionAnimationCallback();
				positionAnimationCallback = null;
				if (!positionAnimationKeepPosition)
				{
					positionAnimationFlag = false;
				}
			}
		}

		private void UpdateCameraZoom()
		{
			// Closes 10% of the gap to the requested zoom each frame and sets the camera distance
			// to 5 / zoom. From 0.8 toward 1.0 the zoom becomes 0.82, a distance of about 6.10.
			var newZoomRate = Mathf.Lerp(realZoomRate, currentZoomRate, 0.1f);
			var newMagnitude = DefaultCameraDistance / newZoomRate;
			cameraTransform.localPosition = defaultCameraPosition.normalized * newMagnitude;
		}

		private void MoveTo(Vector3 destination, float duration, bool keepPosition, OnMoveHandler callback)
		{
			positionAnimationFlag = true;
			positionAnimationKeepPosition = keepPosition;
			positionAnimationStartPosition = myTransform.position;
			positionAnimationDestinationPosition = destination;
			positionAnimationDuration = duration;
			positionAnimationElapsedTime = 0.0f;
			positionAnimationCallback = callback;
		}

		private void MoveTo(Vector3 destination, float duration, bool keepPosition)
		{
			MoveTo(destination, duration, keepPosition, () => { });
		}

		private void MoveToDefaultPosition(float duration, OnMoveHandler callback)
		{
			MoveTo(character.Position, duration, false, callback);
		}

		private void MoveToDefaultPosition()
		{
			MoveTo(character.Position, 0.0f, false, () => { });
		}

		public void ChangeTrackingTarget(Player target)
		{
			character = target;
			myTransform.position = character.Position;

			// A point 5 units behind along the 16° default pitch lies about 1.38 up and 4.81 back.
			// It is taken into the character's local space and raised one unit, and
			// UpdateCameraZoom keeps only its direction.
			var rotateDefaultZoomPosition = Vector3.up + character.transform.InverseTransformPoint(character.Position + (DefaultCameraRotation * Vector3.back * DefaultCameraDistance));
			cameraComponent.transform.localPosition = defaultCameraPosition = rotateDefaultZoomPosition;
		}

		public void Rotate(float value)
		{
			// Ignored during lock-on, which sets the yaw itself. Each unit of value turns the rig
			// 10°.
			if (lockOnTarget == null)
			{
				manualRotateFlag = true;
				myTransform.Rotate(0.0f, 10 * value, 0.0f);
			}
		}

		public void ResetCameraRotation(bool immediate = false)
		{
			if (immediate)
			{
				if (character != null)
				{
					myTransform.rotation = character.Rotation;
				}
				else
				{
					myTransform.rotation = Quaternion.identity;
				}
			}
			else
			{
				resetFlag = true;
			}
		}

		public void ZoomIn(float deltaCameraSize)
		{
			// A higher rate brings the camera closer, at 5 / rate, so the bounds 0.5 and 2 passed
			// to Util.Range match distances 10 and 2.5. A delta of 100 shifts the rate by 0.7.
			currentZoomRate = Util.Range(currentZoomRate + deltaCameraSize * 0.007f, MaxZoomOutRate, MaxZoomInRate);
		}

		public void ZoomOut(float deltaCameraSize)
		{
			currentZoomRate = Util.Range(currentZoomRate - deltaCameraSize * 0.007f, MaxZoomOutRate, MaxZoomInRate);
		}

		public Vector3 WorldToScreenPoint(Vector3 wp)
		{
			return cameraComponent.WorldToScreenPoint(wp);
		}

		public Vector3 ScreenPositionToYZeroPosition(Vector2 screenPosition)
		{
			var ray = cameraComponent.ScreenPointToRay(screenPosition);
			// Takes the point 10 units along the ray and forces y to 0, rather than intersecting
			// the ray with the y = 0 plane.
			var position = ray.origin + (ray.direction * 10f);
			position.y = 0;

			return position;
		}

		public ObjectBase[] RaycastAllNearby(Vector2 screenPosition)
		{
			var ray = cameraComponent.ScreenPointToRay(screenPosition);
			// Sorted nearest first because RaycastAll does not guarantee an order; hits without an
			// ObjectBase are dropped.
			return
				Physics.RaycastAll(ray)
					.OrderBy(hit => hit.distance)
					.Select(hit => hit.collider.GetComponent<ObjectBase>())
					.Where(obj => obj != null)
					.ToArray();
		}

		public ObjectBase[] RaycastAllFaraway(Vector2 screenPosition)
		{
			var ray = cameraComponent.ScreenPointToRay(screenPosition);
			return
				Physics.RaycastAll(ray)
					.OrderByDescending(hit => hit.distance)
					.Select(hit => hit.collider.GetComponent<ObjectBase>())
					.Where(obj => obj != null)
					.ToArray();
		}

		public bool Raycast(string tag, Vector2 screenPosition, out RaycastHit hit)
		{
			var ray = cameraComponent.ScreenPointToRay(screenPosition);

			// Only the nearest hit is tested. A tagged collider behind another collider gives
			// false, and hit still holds the nearer one.
			if (Physics.Raycast(ray, out hit))
			{
				if (hit.collider.tag == tag)
				{
					return true;
				}
			}
			return false;
		}

		public bool RaycastThrough(string tag, Vector2 screenPosition, out RaycastHit hit)
		{
			var ray = cameraComponent.ScreenPointToRay(screenPosition);
			var hits = Physics.RaycastAll(ray);
			System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

			foreach (var h in hits)
			{
				if (h.collider.tag == tag)
				{
					hit = h;
					return true;
				}
			}
			
			hit = new RaycastHit();
			return false;
		}

		public bool RaycastHitAll(System.Collections.Generic.IEnumerable<string> tags, Vector2 screenPosition, out System.Collections.Generic.Dictionary<string, RaycastHit> hits)
		{
			hits = new System.Collections.Generic.Dictionary<string, RaycastHit>();
			var ray = cameraComponent.ScreenPointToRay(screenPosition);
			var rayhits = Physics.RaycastAll(ray);
			// The tags must be distinct, because a repeated tag makes Dictionary.Add throw. Each
			// tag keeps its first match in RaycastAll order, which is not necessarily the nearest.
			// The first tag with no hit returns false.
			foreach (var tag in tags)
			{
				var collides = rayhits.Where(h => h.collider.tag == tag);
				if (collides.Count() == 0)
				{
					return false;
				}

				hits.Add(tag, collides.FirstOrDefault());
			}

			return true;
		}

		public void LockOn(ObjectBase target)
		{
			lockOnTarget = target;
		}

		public void LockOff()
		{
			lockOnTarget = null;
		}

		void OnDestroy()
		{
			Instance = null;
		}
	}
}
