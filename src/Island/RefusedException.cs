/*
 * Holds the numeric status code of a request the server refused, with a fixed message.
 */
using UnityEngine;

namespace Island
{
	public class RefusedException : System.Exception
	{
		public int status;

		public RefusedException(int status) : base("サーバーにリクエストを拒否されました")
		{
			this.status = status;
		}
	}
}
