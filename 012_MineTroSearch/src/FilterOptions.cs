using System;

namespace MineTro.Search
{
    /*
     * FilterOptions
     * What a filter hands out; by default only what the user can see.
     */
    [Flags]
    public enum FilterOptions
    {
        None = 0,
        IncludeHidden = 1,
        // The older map model's name for the same option.
        IncludeHiddenBranchesAndGraphics = IncludeHidden
    }
}
