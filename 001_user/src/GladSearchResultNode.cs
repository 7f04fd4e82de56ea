namespace user
{
    /// <summary>One search hit; the admin search pages bind an empty list of them to clear their results.</summary>
    public class GladSearchResultNode
    {
    }
}
