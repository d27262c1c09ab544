/*
 * Exposes this object's transform and its inspector-set NavPointId as an IPlaceholder place.
 */
using UnityEngine;

[RequireComponent(typeof(NavMeshObstacle))]
public class NavTargetPoint : MonoBehaviour, IPlaceholder
{
	public int NavPointId;

	public Transform Transform
	{
		get{ return this.transform; }
	}

	public int Place
	{
		get{ return NavPointId; }
	}
}
