using UnityEngine;

public struct DragonProjectileTrajectoryData
{
	// Properties

	public Vector2 Velocity0 { get; set; }
	public float T { get; set; }

	// Public methods

	public override string ToString()
	{
		return string.Format("[DragonProjectileTrajectoryData: Velocity0={0}, T={1}]", Velocity0, T);
	}

	// Static methods

	public static DragonProjectileTrajectoryData CalculateBasedOnY(float x0, float y0, float xf, float yf, bool arrowMode)
	{
		var velocity0 = new Vector2();
		var t = 0f;

		var gravity = 5f;
		
		// vertical
		float tDistanceProgress = Mathf.Clamp(Mathf.Abs(xf - x0) / (MainManager.Instance.GlobalCameraRect.size.x * 0.66f), 0f, 1f); // less with closer shots
		// Farther shots get a higher starting y velocity, and the distance factor is capped at
		// 0.66 of the camera width. With a positive gravity term, the normal shot starts between
		// -6 and -1.
		velocity0.y = -6f + 5f * tDistanceProgress;
		
		if(arrowMode)
		{
			// Arrows launch upward, between 2 and 7, under stronger gravity.
			gravity = 15f;
			velocity0.y = 2f + 5f * tDistanceProgress;
		}
		
		// horizontal
		float dx = Mathf.Abs(xf - x0);
		
		// for y ---
		// y(t) = y0 + v0y * t + 1/2 * gravity * t^2
		
		// solve for:
		// yf = y0 + v0y * t + 1/2 * gravity * t^2
		
		// 0 = y0 + v0y * t + 1/2 * gravity * t^2 - yf
		
		// resolvent for:
		// a * x * x + b * x + c = 0:
		
		float a = -0.5f * gravity;
		float b = velocity0.y;
		float c = y0 - yf;
		
		float d = b * b - 4 * a * c;
		// Compares approximately, so a near-zero discriminant counts as a single root.
		int dCompare = Utils.CompareFloatApprox(d, 0);
		
		if(dCompare == 0)
		{
			t = Mathf.Abs(-b / (2f * a));
			velocity0.x = dx / t;
		}
		else if(dCompare > 0)
		{
			// pick the largest
			
			t = Mathf.Abs((-b - Mathf.Sqrt(d)) / (2f * a));
			velocity0.x = dx / t;
		}
		else // no solution
		{
			// No real root: yf is never reached, so a fixed speed is used and T stays 0.
			velocity0.x = 8;
		}
		
		return new DragonProjectileTrajectoryData() { Velocity0 = velocity0, T = t };
	}
	
	
	public static DragonProjectileTrajectoryData CalculateBasedOnX(float x0, float y0, float xf, float yf, bool arrowMode)
	{
		var velocity0 = new Vector2();
		var t = 0f;
				
		var gravity = 6f;		
		
		// horizontal
		velocity0.x = 8f;
		if(arrowMode) gravity = 12f;
		
		float dx = Mathf.Abs(xf - x0);		
		// A horizontal speed of 8 fixes the flight time. dx = 4 gives t = 0.5. If x0 equals xf, t
		// is 0 and the division below gives an infinite or undefined v0y.
		t = dx / velocity0.x;
		
		// for y ---
		// y(t) = y0 + v0y * t + 1/2 * gravity * t^2
		
		// solve for:
		// yf = y0 + v0y * t + 1/2 * gravity * t^2

		// yf - y0 - v0y * t - 1/2 * gravity * t^2 = 0	
				
		// -(y0 - 1/2 * gravity * t^2 - yf) / t = v0y
		
		velocity0.y = -(y0 - 0.5f * gravity * t * t - yf) / t;
		
		return new DragonProjectileTrajectoryData() { Velocity0 = velocity0, T = t };
	}
}
