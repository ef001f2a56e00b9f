/*
 * Wraps a value that may still be pending: a default instance is in neither state, CreatePending
 * marks it pending, and assigning a T converts it to a complete result.
 */
using UnityEngine;
using TeldeTix.Biofeedback;

namespace TeldeTix
{
	public struct RequestResult<T>
	{
		private T value;
		
		private State state;
		
		public static RequestResult<T> CreatePending()
		{
			RequestResult<T> result = new RequestResult<T>();
			result.state = State.Pending;
			return result;
		}
		
		public bool IsPending { get{return state == State.Pending;} }
		public bool IsComplete { get{return state == State.Complete;} }
		
		public override string ToString ()
		{
			if ( IsComplete )
				return value.ToString();
			else if ( IsPending )
				return "<pending>";
			else
				return "<nothing>";
		}
		
		/// <summary>
		/// Returns the stored value whatever the state, so a pending result yields default(T).
		/// </summary>
		public static implicit operator T(RequestResult<T> param)
		{
			return param.value;
		}
		
		public static implicit operator RequestResult<T>(T param)
		{
			RequestResult<T> result = new RequestResult<T>();
			result.value = param;
			result.state = State.Complete;
			return result;
		}
		
		private enum State
		{
			None,
			Pending,
			Complete,
		}
	}
}
