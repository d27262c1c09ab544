/*
 * Parameterless exception with a fixed message reporting a mismatch with server data.
 */
using UnityEngine;

namespace Island
{
	public class ContraryException : System.Exception
	{
		public ContraryException() : base("サーバーと情報の齟齬が発生しました") {}
	}
}
