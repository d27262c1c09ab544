using UnityEngine;

namespace Island.Tutorial
{
	/// <summary>
	/// A camera placement: world position and Euler angles.
	/// </summary>
	public class PosRot
	{
		public Vector3 position;
		public Vector3 eulerangles;

		public PosRot()
		{
		}

		public PosRot(Vector3 position, Vector3 eulerangles)
		{
			this.position = position;
			this.eulerangles = eulerangles;
		}
	}
}
