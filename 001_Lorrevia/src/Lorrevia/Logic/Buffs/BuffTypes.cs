/*
 * Three buff kinds: SetValue, Additive and Multiplicative, numbered 0 to 2.
 */
namespace Lorrevia.Logic.Buffs
{
	public enum BuffTypes
	{
		SetValue,
		Additive,
		Multiplicative
	}
}
