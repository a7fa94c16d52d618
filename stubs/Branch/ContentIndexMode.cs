// Stand-in for the Branch deep-link SDK's content index mode of a BranchUniversalObject.
public enum ContentIndexMode
{
    PUBLIC,
}
