/*
 * Asset of tuning values for gameplay, bouncing, the platform, balls, scoring, the camera and the
 * revive flow, read elsewhere through its public fields. Two reflection helpers rewrite these
 * fields, either all at once or one by name. This lets one instance be overwritten from another
 * instance or from name and value pairs.
 */
namespace ObroVik{
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[CreateAssetMenu (fileName = "General/GeneralParams", menuName = "BounceIt/General Data", order = 1)]
public class ScriptableGeneralData :ScriptableObject {
	
	[Header("Main")]
	public bool godMode = false;
	public float gameSpeed = 1.0f;
	public float attachGameSpeed = 0.85f;
	public float tutorialAttachGameSpeed = 0.2f;
	public float ftueGraceGameSpeed = .5f;
	public float ftueGraceGameSpeedIncrease = .1f;
	public bool platformDecelerates = true;
	public bool showTragectory = true;
	public bool useSidesShrink = false;
	public float shrinkDelaySeconds = 0f;

	[Header("FTUE")]
	public int graceBounces = 5;
	public int tutorialBounceRounds = 1;
	public FloatRange tutorialBallSpeed = new FloatRange(0,10);
	
	[Header("trajectory")]
	public int runBouncesBeforeDecay = 5;
	public int decayPercentPerBounce = 10;
	public int finalDecay = 40;
	public float trajectoryBuildTime = .5f;

	[Header("Bounce")]
	public float perfectZone = 0.5f;
	public FloatRange vyNormalBounce = new FloatRange(30f, 200f);
	public FloatRange vyPerfectBounce = new FloatRange(36f, 200f);
	public float  yVelocityDec = 10f;
	public  FloatRange yVelocityAdd = new FloatRange(0.1f, 4.5f);
	public FloatRange xVelocityRange = new FloatRange(4f, 5.5f);
				
	[Header("Platform")]
	public float platformCenterWidth = 2;
	public FloatRange platformSideWidth = new FloatRange(1f, 2f);
	public float sideBreakSize = 0.4f;
	public float shrinkDurationSeconds = 30f;
	public int perfectBouncesBeforeHeal = 3;
	public float sidesHealSize = 0.2f;
	public float platformMaxAngle = -20f;
	public float platformMaxSpeed = 15f;
	public float platformTutorialMaxSpeed = 5f;
	public float platformTimeToMaxSpeed = 0.75f;
	public float platformTimeToMinSpeed = 0.5f;
	public Vector2 platformGameplayPosition = new Vector2(0.4f, 0.11f);
	[DebugHide]public float platformSizeY = 0.75f;
	
	
	[Header("Balls")]	
	public float ballGravityScale = 1;																					

	[DebugHide]public float maxTrailTime = 0.5f;
	[DebugHide]public float maxPerfectTrailTime = 1f;

	public Vector2 minVelocityScale = new Vector2(1.1f, 0.8f);
	public Vector2 maxVelocityScale = new Vector2(0.8f, 1.1f);

	[DebugHide] public Vector2 ballStartVelocity = new Vector2(0,-1);
	[DebugHide] public FloatRange velocityMagnitudeRange = new FloatRange(3f, 16f);

	public float maxPlatformSpeedAddition = 4.5f;


	[Header("Scoring")]

	public float scoreLinesOffset = 16f;
	/// <summary>
	/// ScoreLineManager places the first line at scoreLinesOffset and adds this interval before
	/// each further line, with the interval itself growing by the increment below.
	/// </summary>
	public float scoreLineInterval = 2.0f;
	public float scoreLineIntervalIncrement = 0.5f;
	/// <summary>
	/// ScoreLineManager creates one score line per entry, and each entry's value becomes that
	/// line's score.
	/// </summary>
	[SerializeField]
	public List<int> scoreLineValues = new List<int>();

	public int perfectBouncesForCombo =3;
	
	public int comboScoreFactor = 10 ;

	public int spectrumHeightOnPerfectBounce = 5;
	public int spectrumHeightOnNormalBounce = 3;


	[Header("Camera and BG")]
	public FloatRange cameraSpeedRange = new FloatRange(0f, 50f);
	[DebugHide]public bool showBG = true;
	[DebugHide]public float cameraStartZoomoutY = 0.7f;
	public float cameraMaxZoomoutY = 1.0f;
	public float cameraMaxZoomoutZ = -2000.0f;
	public float cameraMaxZoomoutCameraYchange = 3.0f;

	[Header("Flow")]
	[DebugHide]public int allowedRevives = 1;
	public int reviveCounterSeconds = 10;
	public int reviveMinScoreRequirement = 10;
	public int reviveBestScorePercentageRequirement = 40;
	
	public void CopyFrom(ScriptableGeneralData otherData){
		// Type.GetFields() returns the public fields, so each one is copied. Reference values such
		// as the scoreLineValues list end up shared with otherData rather than duplicated.
		foreach (var field in GetType().GetFields()){
			field.SetValue(this,field.GetValue(otherData));
		}
	}

	public void SetField(string name, object value){
		
		// Sets every public field whose name matches exactly. An unknown name changes nothing, and
		// a value of the wrong type makes FieldInfo.SetValue throw.
		foreach (var field in GetType().GetFields()){
			if (field.Name == name){
				field.SetValue(this,value);
			}
		}
	}
}

}
