/*
 * Names the two languages whose text tables LocalizationManager holds.
 */
namespace Metin2Launcher.Localization
{
    internal enum Language
    {
        Turkish,
        English,
    }
}
