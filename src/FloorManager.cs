/*
 * Builds a floor out of FloorLine prefab copies and scrolls it with a parallax effect as the
 * camera moves. StartPassive runs once. It creates the lines and lays them out in a row centred on
 * linesParent. From then on, Update moves the whole parent rather than each line. The queue holds
 * the lines in left-to-right order, and RepositionLastLine keeps that order by moving the front
 * line to the far end. StartPassive reads PerformanceLevelController.isLightMode, so that flag
 * must be set before it runs. Update does nothing until StartPassive has finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ObroVik
{

    public class FloorManager : TTBehaviour
    {
        /// <summary>
        /// Queue order matches the order of positions along x: the front line is the leftmost.
        /// </summary>
        private Queue<FloorLine> lines = new Queue<FloorLine>();
        public float floorWidth = 40f;
        private int activeLines = 20;
        private float lineIinterval = 2f;

        /// <summary>
        /// Starts as true so that the first InitPositions call lays the lines out.
        /// </summary>
        private bool landmarksMovedInLastRun = true;

        public float paralaxSpeed = 0.5f;

        private Vector3 startPosition;

        public GameObject floorLineNormalPrefab;
        public GameObject floorLineLightPrefab;
        private GameObject floorLinePrefab;

        public Transform cameraTransform;
        public Transform normalLightsTransform;
        public Transform comboLightsTransform;
        private Vector3 normalLightsStartPosition;
        private Vector3 comboLightsStartPosition;

        private int lastIndex;
        private float firstPositionX;

        /// <summary>
        /// Set to one line width when a run starts.
        /// </summary>
        private float nextXForLineReposition;

        public Transform linesParent;
        
        private float prevCameraX;
        /// <summary>
        /// Floor movement accumulated since the last jump; it is compared with
        /// paralaxIntervalReset.
        /// </summary>
        private float paralaxOffset;

        private float paralaxIntervalReset;

        private bool isInitialized = false;

        bool lightMode;
        private bool floorCreated;

        public void StartPassive()
        {
            if (floorCreated == false)
            {
                floorCreated = true;
                
                lightMode = PerformanceLevelController.isLightMode;
                floorLinePrefab = (lightMode ? floorLineLightPrefab : floorLineNormalPrefab);
        
                startPosition = linesParent.position;
                // The spacing between lines equals one line's width, so neighbouring lines touch
                // edge to edge.
                lineIinterval = floorLinePrefab.GetComponent<FloorLine>().Width;
                // The division is truncated, so for example a width of 40 and an interval of 3
                // give 13 lines.
                activeLines = (int)(floorWidth / lineIinterval);
                Debug.Log(string.Concat(new object[]
                {
                    "Creating floor: width=",
                    floorWidth,
                    " lines=",
                    activeLines,
                    " interval=",
                    lineIinterval
                }));

                // The row is centred on zero: 20 lines with an interval of 2 give a first x of
                // -20, so the lines sit at -20, -18, up to 18.
                this.firstPositionX = (activeLines * this.lineIinterval) * -0.5f;
                for (int index = 1; index < (this.activeLines + 1); index++)
                {
                    this.CreateAndPlaceFloorLine();
                }
                this.InitPositions();

                this.normalLightsStartPosition = this.normalLightsTransform.position;
                this.comboLightsStartPosition = this.comboLightsTransform.position;

                // The jump size is one line width in light mode and five line widths otherwise.
                this.paralaxIntervalReset = (lightMode ? this.lineIinterval : this.lineIinterval * 5);

                // Taking the camera x here means the first Update measures only real camera
                // movement.
                this.prevCameraX = this.cameraTransform.position.x;

                Debug.Log(string.Concat(
                    new object[]
                    {
                        "Paralax: speed=",
                        this.paralaxSpeed,
                        " reset=",
                        this.paralaxIntervalReset,
                        " lineIinterval=",
                        this.lineIinterval
                    }));

                this.isInitialized = true;
            }

        }

        private void Update()
        {
            if (!this.isInitialized || !this.IsPlaying())
            {
                return;
            }

            //move with the camera, to be always in front
            Vector3 newLightsPosition = this.normalLightsTransform.position;
            newLightsPosition.x =this.cameraTransform.position.x;
            this.normalLightsTransform.position = newLightsPosition;

            newLightsPosition = this.comboLightsTransform.position;
            newLightsPosition.x =this.cameraTransform.position.x;
            this.comboLightsTransform.position = newLightsPosition;

            //Reposition by camera movement
            var visible_movement = this.cameraTransform.position.x - this.prevCameraX;

            // Any movement above a small negative tolerance counts, so forward motion scrolls the
            // floor. prevCameraX is still updated below, so backward motion is dropped rather than
            // saved up.
            if (visible_movement > (-0.005))
            {
                var floor_movement = visible_movement * this.paralaxSpeed;
                this.paralaxOffset += floor_movement;
                var floorline_position = this.linesParent.position;
                // The floor scrolls at paralaxSpeed and also jumps ahead by paralaxIntervalReset
                // each time the accumulated offset reaches it. With a speed of 0.5 and a reset of
                // 10, 20 units of camera movement give 10 units of scroll plus one 10-unit jump,
                // so on average the floor keeps pace with the camera.
                if (this.paralaxOffset >= this.paralaxIntervalReset)
                {
                    floorline_position.x += floor_movement;
                    floorline_position.x += this.paralaxIntervalReset;
                    this.paralaxOffset -= this.paralaxIntervalReset;
                }
                else
                {
                    floorline_position.x += floor_movement;
                }
                this.linesParent.position = floorline_position;
            }

            this.prevCameraX = this.cameraTransform.position.x;
        }

        public void CreateAndPlaceFloorLine()
        {
            // Indices continue from the current count; InitPositions later sets lastIndex back to
            // activeLines.
            this.lastIndex++;
            GameObject lineGO = Instantiate(floorLinePrefab, Vector3.zero, Quaternion.identity);
            // Passing false keeps the zero local placement under linesParent; the actual x comes
            // later from Reposition.
            lineGO.transform.SetParent(this.linesParent, false);
            FloorLine line = lineGO.GetComponent<FloorLine>();
            line.Initialize(this.lastIndex, this);
            this.lines.Enqueue(line);
        }

        /// <summary>
        /// Takes the line at the front of the queue and moves it forward by the full floor length,
        /// which puts it right after the current back line. For example, with 20 lines of width 2,
        /// x -20 becomes 20. The line then goes to the back of the queue.
        /// </summary>
        public void RepositionLastLine()
        {
            // Marks the layout as changed so the next InitPositions rebuilds it.
            this.landmarksMovedInLastRun = true;
            FloorLine lastLine = this.lines.Dequeue();
            this.lines.Enqueue(lastLine);
            var line_position_x = lastLine.transform.localPosition.x + (this.activeLines * this.lineIinterval);
            lastLine.Reposition(line_position_x);
        }

        

        
        /// <summary>
        /// Puts every line back into its starting slot, but only if a line was moved since the last
        /// layout. The queue is emptied into a list and refilled in the same order, so the i-th
        /// line lands at firstPositionX + i * lineIinterval.
        /// </summary>
        public void InitPositions()
        {
            this.lastIndex = this.activeLines;
            if (this.landmarksMovedInLastRun)
            {
                List<FloorLine> linesInOrder = new List<FloorLine>();
                while(lines.Count > 0)
                {
                    linesInOrder.Add(lines.Dequeue());
                }
                int i = 0;
                foreach(FloorLine floorLine in linesInOrder)
                {
                    lines.Enqueue(floorLine);
                    float position  = this.firstPositionX + i * this.lineIinterval;
                    floorLine.Reposition(position);
                    i++;
                }
                linesInOrder.Clear();
            }
            this.landmarksMovedInLastRun = false;
        }

        public override void OnRunEnter()
        {
            this.InitPositions();
            // Resetting the offset and the camera reference stops the camera jump between runs
            // from being read as movement.
            this.nextXForLineReposition = this.lineIinterval;
            this.paralaxOffset = 0f;
            this.prevCameraX = this.cameraTransform.position.x;
        }

        public override void OnRunExit()
        {
            // Restores the parent and both light groups to where they were at StartPassive, then
            // lays the lines out again.
            this.linesParent.position = this.startPosition;
            this.normalLightsTransform.position = this.normalLightsStartPosition;
            this.comboLightsTransform.position = this.comboLightsStartPosition;
            this.InitPositions();
           
        }

        /// <summary>
        /// Tells every line about the combo state and shows exactly one of the two light groups.
        /// </summary>
        public void SetComboMode(bool isCombo)
        {
            foreach(FloorLine floorLine in lines)
            {
                floorLine.SetComboMode(isCombo);
            }

            this.normalLightsTransform.gameObject.SetActive(!isCombo);
            this.comboLightsTransform.gameObject.SetActive(isCombo);
        }

    }

}
