/*
 * Builds one ScoreLine per configured score value at Start and stacks them with growing gaps. The
 * lines stay hidden between runs and are shown and reset on run entry. Turn-off and combo changes
 * are passed to every line. While playing, the whole stack follows the camera horizontally.
 */
namespace ObroVik{
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ScoreLineManager : TTBehaviour {

	private List<ScoreLine> lines = new List<ScoreLine>();

	public Transform cameraTransform;
	public GameObject scoreLinePrefab;

	int nextPlaceIndex;

	float interval;
	float intervalIncrement;
	float lineHeight;

	// Use this for initialization
	void Start () {
		nextPlaceIndex = 0;

		interval = dataHolder.generalData.scoreLineInterval;
		intervalIncrement = dataHolder.generalData.scoreLineIntervalIncrement;
		lineHeight = dataHolder.generalData.scoreLinesOffset ;

		for (var i = 0; i < dataHolder.generalData.scoreLineValues.Count; i++) {
			CreateAndPlaceScoreLine();
		}
	}

	void CreateAndPlaceScoreLine(){

		var scoreLine = Instantiate(scoreLinePrefab,Vector3.zero,Quaternion.identity);
        scoreLine.transform.SetParent(this.transform,false);
		ScoreLine line = scoreLine.GetComponent<ScoreLine>();
		var scoreValue = dataHolder.generalData.scoreLineValues[nextPlaceIndex];
		line.Initialize(nextPlaceIndex,this,scoreValue,lineHeight);
		// The gap grows after each line: offset 16, interval 2 and increment 0.5 give heights 16,
		// 18, 20.5 and 23.5.
		lineHeight += interval ;
		interval += intervalIncrement;
		lines.Add(line);
		// Lines stay hidden until OnRunEnter activates them.
		scoreLine.SetActive(false);
		nextPlaceIndex++;
	}

	// Update is called once per frame
	void Update () {

		if (IsPlaying()){
			Vector3 lineToCameraSpot = transform.position ;
			// Only x follows the camera; y and z keep the stack's own placement.
			lineToCameraSpot.x = cameraTransform.position.x ;
			transform.position = lineToCameraSpot;
		}
	}

	public override void OnRunEnter()
	{
		foreach (var line in lines)
		{
			line.SetState(false,false);
			line.gameObject.SetActive(true);
		}
	}

	public override void OnRunExit()
	{
		foreach (var line in lines)
		{
			line.SetState(false,false);
			line.gameObject.SetActive(false);
		}
	}

	public void TurnLinesOff()
	{
		foreach (var line in lines)
		{
			line.TurnOff();
		}
	}

	public void SetComboMode(bool isOn)
	{
		foreach (var line in lines)
		{
			line.SetComboMode(isOn);
		}

	}



}
}
