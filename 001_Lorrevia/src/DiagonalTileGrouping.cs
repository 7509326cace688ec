/*
 * Bit flags for diagonal neighbours: BL 1, BR 2, TL 4, TR 8; combined names OR them, All is 15.
 */
using System;
[Flags]
public enum DiagonalTileGrouping
{
	None = 0,
	BL = 1,
	BR = 2,
	BR_BL = 3,
	TL = 4,
	TL_BL = 5,
	TL_BR = 6,
	TL_BR_BL = 7,
	TR = 8,
	TR_BL = 9,
	TR_BR = 10,
	TR_BR_BL = 11,
	TR_TL = 12,
	TR_TL_BL = 13,
	TR_TL_BR = 14,
	All = 15
}
