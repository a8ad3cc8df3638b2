/*
 * One horizontal score band that its manager places and scales. It awards its score once when a
 * Ball-tagged collider enters it during play, then stays on until TurnOff. Its look comes from
 * four child objects and a text colour, both chosen by the combo and on flags.
 */
namespace ObroVik{
using UnityEngine;
using UnityEngine.UI;

public class ScoreLine : TTBehaviour {

	public string id;
	public int index = 1;
	public int score = 1;
	private ScoreLineManager manager;
	private bool isCombo;
	private bool isOn;

	public Text scoreText;
	public GameObject normalOnGO;
	public GameObject normalOffGO;
	public GameObject comboOnGO;
	public GameObject comboOffGO;

	public Color noramlFontColor;
	public Color comboFontColor;


	// Initialize
	public void Initialize(int _index, ScoreLineManager _manager,int _score,float height)
	{
		index = _index; 
		id = "ScoreLine" + index;
		this.name = id;
		manager = _manager;
		score = _score;
		scoreText.text = score.ToString();
		Vector3 scoreLinePos = transform.localPosition;
		scoreLinePos.y = height;
		transform.localPosition = scoreLinePos;
		// Higher lines grow larger and shift their text left: index 2 gives scale 1.2 and moves
		// the text 2 units left.
		var scale = 1 + index * 0.1f;
		transform.localScale = new Vector2(scale,scale);
		Vector3 scoreTextPos = scoreText.transform.localPosition;
		scoreTextPos.x -= 1.0f * index;
		scoreText.transform.localPosition = scoreTextPos;

	}

	public void SetState(bool _isCombo,bool _isOn)
	{
		isCombo = _isCombo;
		isOn = _isOn;
		// Exactly one of the four state objects is active for any pair of flags.
		normalOnGO.SetActive(!isCombo && isOn);
		normalOffGO.SetActive(!isCombo && !isOn);
		comboOnGO.SetActive(isCombo && isOn);
		comboOffGO.SetActive(isCombo && !isOn);

		scoreText.color = !isCombo ? noramlFontColor : comboFontColor;
	}

	void OnTriggerEnter2D (Collider2D col) {
		// The isOn check lets each line score only once until it is turned off again.
		if(IsPlaying() && col.gameObject.tag == "Ball" && !isOn){
			SetState(isCombo,true); 
			GiveScore(score); // give score
			PlaySound(SoundId.score_line);

			if (gameFlow.runMaxScoreLineIndex < index)
			{
				gameFlow.runMaxScoreLineIndex = index;
			}

			if (score == 512)
			{
				statisticsManager.CountStat("Line512Reached");
			}
		}
	}

	public void TurnOff()
	{
		if (isOn)
		{
			SetState(isCombo,false);
		}
	}

	public void SetComboMode(bool _isCombo)
	{
		if (isCombo != _isCombo)
		{
			SetState(_isCombo,isOn);
		}
	}
}
}
