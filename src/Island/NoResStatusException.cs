/*
 * Parameterless exception with a fixed message reporting an invalid server response.
 */
using UnityEngine;

namespace Island
{
	public class NoResStatusException : System.Exception
	{
		public NoResStatusException() : base("不正なレスポンスです") {}
	}
}
