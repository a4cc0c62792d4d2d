/*
 * Shows the frame rate in the top-right corner as the rounded average of 20 per-frame samples.
 */
using UnityEngine;

public class FPSText : MonoBehaviour
{

    private tk2dTextMesh textMesh;
    private int framesSkipped;
    private float accumulatedFPS;

    void Awake()
    {
        textMesh = GetComponent<tk2dTextMesh>();
    }

    void Start()
    {
		framesSkipped = 0;
		accumulatedFPS = 0f;

        transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMax - Constants.UI.UIScreenOffset, MainManager.Instance.GlobalCameraRect.yMax - Constants.UI.UIScreenOffset, transform.position.z);
    }
	
    void LateUpdate()
    {
        framesSkipped++;
		// Uses unscaled delta time, so changes to Time.timeScale do not affect the readout.
		accumulatedFPS += 1f / Time.unscaledDeltaTime;
        // Every 20th frame the text is set to the mean and the sums reset. For example, samples
        // summing to 1200 display 60.
        if (framesSkipped >= 20)
		{
            textMesh.text = Mathf.RoundToInt(accumulatedFPS / framesSkipped).ToString();
			framesSkipped = 0;
			accumulatedFPS = 0f;
		}
	}

}
