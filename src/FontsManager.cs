/*
 * Holds the tk2d fonts for normal, no-shadow and big text, each with a vertical offset, chosen by
 * the active language. ReloadFonts maps the language to a font type and loads the three fonts from
 * Resources only when that type differs from the current one. Repeated calls for languages that
 * share a type therefore do nothing. The constructor starts at NotSet, so the first call always
 * loads.
 */
using UnityEngine;


public class FontsManager
{
    public enum FontTypes
    {
        NotSet,
        Normal,
        Chinese
    }


    public FontTypes CurrentFontType { get; private set; }
    public tk2dFontData CurrentNormalFont { get; private set; }
    public float CurrentNormalFontYOffset { get; private set; }
    public tk2dFontData CurrentNoShadowFont { get; private set; }
    public float CurrentNoShadowFontYOffset { get; private set; }
    public tk2dFontData CurrentBigFont { get; private set; }
    public float CurrentBigFontYOffset { get; private set; }


    public FontsManager()
    {
        CurrentFontType = FontTypes.NotSet;
    }

    
    /// <summary>
    /// Paths join a base name with MainManager.Instance.SystemFontMultiplier; a multiplier of 2
    /// with the Normal type loads "Toolkit2dLoadable/font2 data". If no asset exists at a path,
    /// Resources.Load returns null and that property becomes null.
    /// </summary>
    public void ReloadFonts(LocalizationManager.Languages language)
    {
        FontTypes requiredFontType = GetFontTypeForLanguage(language);

        if (CurrentFontType != requiredFontType)
        {
            CurrentFontType = requiredFontType;

            int systemFontMultiplier = MainManager.Instance.SystemFontMultiplier;
            switch (CurrentFontType) 
            {
                // GetFontTypeForLanguage never returns NotSet, so this case is never reached from
                // ReloadFonts and would leave the fonts untouched.
                case FontTypes.NotSet:
                    break;
                
                case FontTypes.Normal:
                    CurrentNormalFont = Resources.Load<tk2dFontData>("Toolkit2dLoadable/font" + systemFontMultiplier + " data");
                    CurrentNormalFontYOffset = 0;
                    CurrentNoShadowFont = Resources.Load<tk2dFontData>("Toolkit2dLoadable/fontNoShadow" + systemFontMultiplier + " data");
                    CurrentNoShadowFontYOffset = 0;
                    CurrentBigFont = Resources.Load<tk2dFontData>("Toolkit2dLoadable/fontBig" + systemFontMultiplier + " data");
                    CurrentBigFontYOffset = 0;
                    break;
                
                case FontTypes.Chinese:
                    CurrentNormalFont = Resources.Load<tk2dFontData>("Toolkit2dLoadable/chfont" + systemFontMultiplier + "data");
                    // Only the Chinese fonts carry nonzero y offsets; the Normal case sets all
                    // three to 0.
                    CurrentNormalFontYOffset = 0.035f;
                    CurrentNoShadowFont = Resources.Load<tk2dFontData>("Toolkit2dLoadable/chfontnosh" + systemFontMultiplier + "data");
                    CurrentNoShadowFontYOffset = 0.05f;
                    CurrentBigFont = Resources.Load<tk2dFontData>("Toolkit2dLoadable/chfontbig" + systemFontMultiplier + "data");
                    CurrentBigFontYOffset = -0.035f;
                    break;
            }
        }
    }

    /// <summary>
    /// Chinese is the only language with its own font type; every other language maps to Normal.
    /// </summary>
    private FontTypes GetFontTypeForLanguage(LocalizationManager.Languages language)
    {
        switch (language)
        {
            case LocalizationManager.Languages.Chinese:
                return FontTypes.Chinese;
            default:
                return FontTypes.Normal;
        }
    }
}
