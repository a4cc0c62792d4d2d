/*
 * Sits beside a tk2dTextMesh and sets it up for the current font setup. Start runs its setup once,
 * guarded by initCompleted: it rescales the text by 4 divided by SystemFontMultiplier, picks a
 * font and optionally loads a fixed localized string. ApplyCurrentFont chooses among big, shadowed
 * and unshadowed fonts, with big taking priority. When the font changes, it shifts the transform
 * by the difference between the old and new per-font y offsets, which are tracked in
 * currentYOffset. SetShadow and SetBig change a flag and re-apply; before Start has run,
 * re-applying does nothing.
 */
using UnityEngine;

public class CustomTextMesh : MonoBehaviour
{
    [SerializeField]
    private bool useShadowedFont = true;

    [SerializeField]
    private bool useBigFont;

    [SerializeField]
    private bool useStaticLocalization;

    [SerializeField]
    private LocalizationManager.Entries staticLocalizationEntry;

    /// <summary>
    /// Fetched in Awake, so it is available to other scripts before Start has run.
    /// </summary>
    private tk2dTextMesh textMeshComponent;

    public tk2dTextMesh TextMeshComponent
    {
        get
        {
            return textMeshComponent;
        }
    }

    /// <summary>
    /// Serialized, so a copy made with Instantiate carries an offset that is already built into its
    /// position.
    /// </summary>
    [SerializeField]
    private float currentYOffset;

    /// <summary>
    /// Serialized, so an instantiated copy of an object that has already started skips the scaling
    /// and font setup, and its scale is not multiplied a second time.
    /// </summary>
    [SerializeField]
    private bool initCompleted;

    private void Awake()
    {
        textMeshComponent = GetComponent<tk2dTextMesh>();
    }

    private void Start()
    {
        if (!initCompleted)
        {
            initCompleted = true;

            // For example, a SystemFontMultiplier of 2 doubles the scale and halves the line
            // spacing.
            textMeshComponent.scale *= 4f / MainManager.Instance.SystemFontMultiplier;
            textMeshComponent.LineSpacing /= 4f / MainManager.Instance.SystemFontMultiplier;

            ApplyCurrentFont();

            if (useStaticLocalization)
            {
                textMeshComponent.text = MainManager.Instance.GlobalLocalization.GetEntry(staticLocalizationEntry);
            }
        }
    }

    public void ApplyCurrentFont()
    {
        if (initCompleted)
        {
            FontsManager fontsManager = MainManager.Instance.GlobalFonts;

            if (useBigFont)
            {
                // Only a real font change moves the text, so repeated calls do not build up
                // vertical shifts. For example, going from an offset of 0.1 to 0.3 moves it up by
                // a net 0.2.
                if (textMeshComponent.font != fontsManager.CurrentBigFont)
                {
                    textMeshComponent.font = fontsManager.CurrentBigFont;

                    //subtract old yOffset
                    this.transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y - currentYOffset, transform.localPosition.z);
                    currentYOffset = fontsManager.CurrentBigFontYOffset;
                    //add new yOffset
                    this.transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + currentYOffset, transform.localPosition.z);
                }
            }
            else if (useShadowedFont)
            {
                if (textMeshComponent.font != fontsManager.CurrentNormalFont)
                {
                    textMeshComponent.font = fontsManager.CurrentNormalFont;

                    //subtract old yOffset
                    this.transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y - currentYOffset, transform.localPosition.z);
                    currentYOffset = fontsManager.CurrentNormalFontYOffset;
                    //add new yOffset
                    this.transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + currentYOffset, transform.localPosition.z);
                }
            }
            else
            {
                if (textMeshComponent.font != fontsManager.CurrentNoShadowFont)
                {
                    textMeshComponent.font = fontsManager.CurrentNoShadowFont;

                    //subtract old yOffset
                    this.transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y - currentYOffset, transform.localPosition.z);
                    currentYOffset = fontsManager.CurrentNoShadowFontYOffset;
                    //add new yOffset
                    this.transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + currentYOffset, transform.localPosition.z);
                }
            }

            // Commit runs on every call, even when the font was already current.
            textMeshComponent.Commit();
        }
    }

    public void SetShadow(bool shadowed)
    {
        this.useShadowedFont = shadowed;
        ApplyCurrentFont();
    }

    public void SetBig(bool big)
    {
        useBigFont = big;
        ApplyCurrentFont();
    }
}
