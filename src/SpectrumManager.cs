/*
 * Builds a row of spectrum lines from a prefab, spreads them evenly around this transform, and on
 * a timer pushes new values into every line. While playing, it also shifts this transform by a
 * parallax offset that follows horizontal camera movement. Start sizes and fills the row; Update
 * then refreshes values and moves the parent. Indication requests only set flags, which the next
 * refresh turns into max or centre values plus a burst of fast refreshes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// manages all line positions and values
namespace ObroVik
{
    public class SpectrumManager : TTBehaviour
    {
    	int activeLines = 20;
    	float lineIinterval = 2;
    	public Transform cameraTransform;
    	List<SpectrumLine> lines = new List<SpectrumLine>();
    	int numTiles = 1;
    	Vector3 startPosition;
    	public GameObject spectrumLinePrefab;
        public float spectrumWidth = 40;
        public float paralaxSpeed = 0.5f;

        bool perfectIndicationRequired = false;
        bool normalIndiationRequired = false;

        public GameObject bgNormalGO;
        public GameObject bgComboGO;

        int lastIndex = 0;
        float firstPositionX;
        float nextXForLineReposition;

        float basicSpectrumDelay = 0.1f;
        float lightSpectrumDelay = 0.2f;

        SpectrumLine firstLine;
        float prevCameraX;
        float paralaxOffset;
        float paralaxIntervalReset;

        bool lightMode = false;

        DateTime nextChangeTime;

        int remainingQuickRounds = 0;

        public void SetLightMode() {
            lightMode = true;
        }

        // Use this for initialization
        void Start()
    	{
    		startPosition = transform.position;
            nextChangeTime = DateTime.Now;

    		// The prefab's line width is the spacing between neighbouring lines.
    		lineIinterval = spectrumLinePrefab.GetComponent<SpectrumLine>().Width;
    		numTiles = spectrumLinePrefab.GetComponent<SpectrumLine>().NumTiles + 1;

            // Example: spectrumWidth 40 and width 2 give 20 lines, starting at -20, so they sit at
            // -20, -18 … 18, centred on the parent; the cast truncates, so width 3 gives 13.
            activeLines = (int)(spectrumWidth / lineIinterval);
            firstPositionX = lineIinterval * activeLines * -0.5f;

    		for (int i = 1; i < activeLines + 1; i++)
    		{
    			CreateAndPlaceSpectrumLine();
    		}

            perfectIndicationRequired = false;
            normalIndiationRequired = false;

            // SetLineValues reads the quick-round counts from this line, so Start needs at least
            // one line; with zero activeLines First() throws.
            firstLine = lines.First();

            InitPositions();
    		SetLineValues();

            // The parallax jump distance is five line widths, for example 10 when the width is 2.
            paralaxIntervalReset = lineIinterval * 5;
            // Seeding the previous camera x keeps the first frame from counting the camera's whole
            // position as movement.
            prevCameraX = cameraTransform.position.x;

            Debug.Log("Paralax: speed=" + paralaxSpeed + " reset=" + paralaxIntervalReset + " lineIinterval=" + lineIinterval);
        }
        
        public void CreateAndPlaceSpectrumLine()
    	{
            lastIndex++;
    		GameObject go = Instantiate(spectrumLinePrefab, Vector3.zero, Quaternion.identity);
    		go.transform.SetParent(transform, false);

    		SpectrumLine line = go.GetComponent<SpectrumLine>();
    		line.Initialize(lastIndex);
            lines.Add(line);
    	}

    	public void InitPositions()
    	{
            // Keeps lastIndex equal to the number of lines created.
            lastIndex = activeLines;
            int i = 0;
            foreach (var line in lines)
            {
                float newPosX = firstPositionX + (i * lineIinterval);
                line.Reposition(newPosX);
                i++;
            }
    	}

    	// Update is called once per frame
    	void Update()
    	{
            // The refresh runs before the IsPlaying check, so line values keep changing outside a
            // run.
            if (DateTime.Now >= nextChangeTime)
            {
                SetLineValues();

                float nextDelay = lightMode ? lightSpectrumDelay : basicSpectrumDelay;

                // Example: a perfect indication sets 3 quick rounds; this refresh drops it to 2
                // and waits 0.02 s, and the next two random refreshes also wait 0.02 s before the
                // normal delay returns.
                if (remainingQuickRounds > 0)
                {
                    nextDelay = 0.02f; // QUICK
                    remainingQuickRounds--;
                }

                nextChangeTime = DateTime.Now.AddSeconds(nextDelay);
                // Clearing the flags after each refresh means one request shapes exactly one
                // refresh.
                perfectIndicationRequired = false;
                normalIndiationRequired = false;
            }

            if (!IsPlaying())
            {
                return;
            }

            // Calc paralax
            float cameraMoveX = cameraTransform.position.x - prevCameraX;

            if (cameraMoveX != 0)
            {
                // Example: the camera moves 4 with paralaxSpeed 0.5, so the parent moves 2 and the
                // offset grows by 2.
                float newParalaxMove = cameraMoveX * paralaxSpeed;
                paralaxOffset += newParalaxMove;

                Vector3 position = transform.position;

		        // Once the accumulated offset reaches the reset distance, the parent jumps an
		        // extra reset distance and the offset drops by it; a leftward offset never
		        // triggers this jump.
		        if (paralaxOffset >= paralaxIntervalReset)
                {
                    position.x += newParalaxMove;
                    position.x += paralaxIntervalReset;
                    paralaxOffset -= paralaxIntervalReset;
                }
                else
                {
                    position.x += newParalaxMove;
                }
                transform.position = position;
            }
            // Updated on every playing frame, so each frame measures only its own camera movement.
            prevCameraX = cameraTransform.position.x;
        }

        private void SetLineValues()
        {
            if (perfectIndicationRequired)
            {
                foreach (var item in lines)
                {
                    item.SetMaxValue();
                }
                // The quick-round count comes from the first line and is consumed by Update right
                // after this call.
                remainingQuickRounds = firstLine.PerfectIndicationQuickRounds;
            }
            else if (normalIndiationRequired)
            {
                foreach (var item in lines)
                {
                    item.SetCenterValue();
                }
                remainingQuickRounds = firstLine.NormalIndicationQuickRounds;
            }
            else
            {
                foreach (var item in lines)
                {
                    item.SetRandomValue();
                }
            }
        }

        public override void OnRunEnter()
    	{
            // Clears leftover quick rounds and parallax state, and re-seeds the camera x so
            // movement before the run is not applied.
            remainingQuickRounds = 0;
            SetLineValues();
            paralaxOffset = 0;
            prevCameraX = cameraTransform.position.x;
        }

        public override void OnRunExit()
    	{
            // Undoes all parallax movement made during the run.
            transform.position = startPosition;
        }

        public void SetComboMode(bool isCombo)
        {
            foreach (var item in lines)
            {
                item.SetComboMode(isCombo);
            }
            // Either background object may be unassigned; the null checks skip it.
            if(bgNormalGO != null) bgNormalGO.SetActive(!isCombo);
            if(bgComboGO != null) bgComboGO.SetActive(isCombo);
        }

        public void RequirePerfectIndication()
        {
            // In light mode indication requests are ignored, so values stay random.
            if (!lightMode)
            {
                perfectIndicationRequired = true;
            }
        }

        public void RequireNormalIndication()
        {
            if (!lightMode)
            {
                normalIndiationRequired = true;
            }
        }
    }
}
