/*
 * Immutable key describing a statistic request, compared by value so it works in equality checks
 * and hashed collections. The two-argument constructor uses no order modifier and a limit of
 * int.MaxValue, while a default instance has IsSet false.
 */
using System;

namespace TeldeTix.SessionStatistics
{
	public struct StatisticParameter : IEquatable<StatisticParameter>
	{
		public readonly StatisticType Type;
		public readonly StatisticMethod Method;
		public readonly StatisticOrderModifier OrderModifier;
		public readonly int Limit;
		public readonly bool IsSet;
		
		public StatisticParameter(StatisticType type, StatisticMethod method)
		{
			this.Type = type;
			this.Method = method;
			this.OrderModifier = StatisticOrderModifier.None;
			this.Limit = int.MaxValue;
			this.IsSet = true;
		}
		
		public StatisticParameter(StatisticType type, StatisticMethod method, StatisticOrderModifier orderModifier, int limit)
		{
			this.Type = type;
			this.Method = method;
			this.OrderModifier = orderModifier;
			this.Limit = limit;
			this.IsSet = true;
		}
		
		public override bool Equals( object obj )
		{
			if ( obj == null )
				return false;
			if ( !(obj is StatisticParameter) )
				return false;
			
			StatisticParameter other = (StatisticParameter) obj;
			return Equals( other );
		}
		
		public bool Equals( StatisticParameter p )
		{
			// IsSet is left out, so only the four descriptive fields decide equality.
			return ( this.Type == p.Type && this.Method == p.Method && (this.OrderModifier == p.OrderModifier && this.Limit == p.Limit));
		}
		
		public override int GetHashCode()
		{
			// XORs the same four fields that Equals compares, so equal parameters always hash
			// alike.
			return (int)Type ^ (int)Method ^ (int)OrderModifier ^ Limit;
		}
		
		public static bool operator==( StatisticParameter a, StatisticParameter b )
		{
			return a.Equals(b);
		}

		public static bool operator!=( StatisticParameter a, StatisticParameter b )
		{
			return !a.Equals(b);
		}
	}
}
