using System.Collections.Generic;

namespace Lorrevia.Game.Network
{
	/// <summary>
	/// A condition on one session property: the property's value compared with Value.
	/// </summary>
	public struct FindCondition
	{
		public enum Conditions
		{
			Equals,
			NotEquals,
			Greater,
			GreaterOrEqual,
			Less,
			LessOrEqual
		}

		public Conditions Condition;
		public int Value;

		public FindCondition(Conditions condition, int value)
		{
			Condition = condition;
			Value = value;
		}

		public bool Matches(int value)
		{
			switch (Condition)
			{
				case Conditions.Equals: return value == Value;
				case Conditions.NotEquals: return value != Value;
				case Conditions.Greater: return value > Value;
				case Conditions.GreaterOrEqual: return value >= Value;
				case Conditions.Less: return value < Value;
				case Conditions.LessOrEqual: return value <= Value;
			}
			return false;
		}
	}

	/// <summary>
	/// What a session search asks of the session properties: condition i applies to property i;
	/// null means any value.
	/// </summary>
	public class SessionFindProperties
	{
		private const int PropertyCount = 8;

		private FindCondition?[] conditions = new FindCondition?[PropertyCount];

		public int Count
		{
			get { return conditions.Length; }
		}

		public FindCondition? this[int index]
		{
			get { return conditions[index]; }
			set { conditions[index] = value; }
		}

		/// <summary>
		/// True when every condition holds; a property without a value fails its condition.
		/// </summary>
		public bool CheckCompatible(ISessionProperties properties)
		{
			for (int i = 0; i < conditions.Length; i++)
			{
				if (conditions[i].HasValue)
				{
					int? value = properties[i];
					if (!value.HasValue || !conditions[i].Value.Matches(value.Value))
					{
						return false;
					}
				}
			}
			return true;
		}
	}
}
