namespace AI.Localization
{
    /// <summary>
    /// Localization of the scan agent's texts, handed to every scan processor.
    /// </summary>
    public interface ILocalizationService
    {
    }
}
