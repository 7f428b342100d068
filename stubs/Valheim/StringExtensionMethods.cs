// Stand-in for the game's StringExtensionMethods (the stable string hash).
public static class StringExtensionMethods
{
    // FNV-1a over the UTF-16 code units: deterministic across runs and processes.
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261u;
            foreach (char c in str)
            {
                hash = (hash ^ c) * 16777619u;
            }
            return (int)hash;
        }
    }
}
