/*
 * Exception raised by PostCoroutine when the device reports no network reachability.
 */
using UnityEngine;

namespace Island
{
	public class CanNotReachableException : System.Exception
	{
		public CanNotReachableException() : base("接続が確立できません") {}
	}
}
