using System;

/// <summary>
/// Categories of optional model decorations, combined as a mask.
/// </summary>
[Flags]
public enum ModelDecorationCategoryMask
{
	None = 0,
	Effects = 1,
	All = ~0,
}
