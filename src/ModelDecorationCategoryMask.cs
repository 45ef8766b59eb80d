using System;

/// <summary>
/// Categories of optional model decorations, combined as a mask.
/// </summary>
[Flags]
public enum ModelDecorationCategoryMask
{
	Effects = 1,
}
