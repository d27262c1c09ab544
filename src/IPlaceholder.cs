using UnityEngine;

/// <summary>
/// A marked spot of a quest map where an object is placed.
/// </summary>
public interface IPlaceholder
{
	Transform Transform { get; }
	int Place { get; }
}
