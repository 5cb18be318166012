namespace AI.Localization
{
    /// <summary>
    /// The console keeps its texts as written, so there is nothing to load for either argument.
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        public LocalizationService(string culture, string resourcesPath)
        {
        }
    }
}
