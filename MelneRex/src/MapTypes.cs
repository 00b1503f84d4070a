namespace MelneRex
{
    /// <summary>
    /// Set of constants defining mapping providers
    /// </summary>
    public enum MapTypes
    {
        /// <summary>
        /// Google Maps
        /// </summary>
        Google = 0,
        /// <summary>
        /// Bing (MS) Maps
        /// </summary>
        Bing,
        /// <summary>
        /// Yahoo! Maps
        /// </summary>
        Yahoo,
        /// <summary>
        /// Rand-McNally Maps
        /// </summary>
        RandMcNally
    }
}
