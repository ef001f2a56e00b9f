/*
 * Clone contract where the caller picks a return type derived from T.
 */
using System;

namespace TeldeTix
{
	public interface ICloneable<T>
	{
		TClone Clone<TClone> () where TClone : T;
	}
}
