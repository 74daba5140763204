/*
 * Holds a user id and token that cannot change after construction.
 */
using System;

namespace Misalio
{
	public class Session
	{
		public readonly String userId;
		public readonly String token;
		
		public Session(String userId, String token)
		{
			this.userId = userId;
			this.token = token;
		}
	}
}
