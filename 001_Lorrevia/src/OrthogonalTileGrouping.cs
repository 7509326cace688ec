/*
 * Bit flags for side neighbours: B 1, L 2, R 4, T 8; All, 15, combines them.
 */
using System;
[Flags]
public enum OrthogonalTileGrouping
{
	None = 0,
	B = 1,
	L = 2,
	LB = 3,
	R = 4,
	RB = 5,
	RL = 6,
	RLB = 7,
	T = 8,
	TB = 9,
	TL = 10,
	TLB = 11,
	TR = 12,
	TRB = 13,
	TRL = 14,
	All = 15
}
