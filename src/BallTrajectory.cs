/*
 * Predicts the ball's projectile flight from its current position and velocity and draws it with a
 * LineRenderer. UpdateTrajectory calls TrajectoryData.Init to solve range and landing point, and
 * CreateTrajectoryPoints samples a hit arc and a longer miss arc. FixedUpdate then reveals the
 * line step by step through BuildTrajectory, after which trigger markers select a red, yellow or
 * green look. EraseTrajectory, driven by a sample index from outside, fades the travelled part by
 * rewriting the alpha keys of the three colour gradients. A per-run decay percentage shortens the
 * visible part and, once past finalDecay, deactivates the preview until the next run.
 */
using UnityEngine;


namespace ObroVik
{
    public class BallTrajectory : TTBehaviour
    {
        /// <summary>
        /// Holds the closed-form projectile solution for one launch. Init must run before any field
        /// is read, because every value is derived from the position, velocity and gravity it
        /// receives.
        /// </summary>
        public class TrajectoryData
        {
            private Vector3 startPosition;
            private Vector3 startVelocity;

            public Vector3 hitPosition = Vector3.zero;

            public float xThrow;  // from
            public float yThrow;  // from 
            public float yLand;   // to
            public float yLandDecayed;   // to decayed 
            public float yLandMissed;     // to Missed

            public float ANG;     // tetta in radians
            public float V;
            public float G;
            public float CosAng;
            public float SinAng;
            public float TanAng;

            public float Dhit;   // length of trajectory along X
            public float DhitDecayed;   // length of trajectory decayed along X
            public float Dmiss;   // length of trajectory Miss along X

            public float y0;     // height of platform
            public float y0hit;     // height of platform
            public float y0hitDecayed;     // height of platform decayed
            public float y0miss;     // height of platform

            public Vector3 finalV;
            public float Lhit;
            public float Lmiss;

            /// <summary>
            /// The landing height is the launch height, so y0 and y0hit are 0 and Dhit reduces to
            /// V²·sin(2θ)/G. For example, V=10, θ=45° and G=5 give 10·0.707/5·(7.07+7.07) ≈ 20.
            /// </summary>
            public void Init(Vector3 _startPosition, Vector3 _startVelocity, int decayValue, float gFactor)
            {
                startPosition = _startPosition;
                startVelocity = _startVelocity;

                xThrow = startPosition.x;
                yThrow = startPosition.y;
                yLand = startPosition.y;
                
                G = gFactor;

                // The angle comes from the velocity's slope, so it is measured from the x axis.
                // The range formulas below pair it with the magnitude V.
                ANG = Mathf.Atan(startVelocity.y / startVelocity.x);
                V = startVelocity.magnitude;
                CosAng = Mathf.Cos(ANG);
                SinAng = Mathf.Sin(ANG);
                TanAng = Mathf.Tan(ANG);

                yLandDecayed = yLand;
                // The miss landing sits 15 units below launch height, which gives the longer arc
                // used for the red preview.
                yLandMissed = yLand - 15.0f;
                if (decayValue > 0)
                {
                    // hmax is the peak height above launch, V²·sin²θ/(2G). Each decay percent
                    // raises the decayed landing height by 0.5% of it, which shortens DhitDecayed.
                    // For example, hmax 10 and decayValue 20 lift it by 1 unit.
                    var hmax = (V*V * SinAng * SinAng * 0.5f) / G;
                    yLandDecayed = yLand + hmax * decayValue * 0.005f;
                }

                y0 = yThrow - yLand;
                y0hit = yThrow - yLand;
                y0hitDecayed = yThrow - yLandDecayed;
                y0miss = yThrow - yLandMissed;


                // Range of a projectile landing y0 below its launch point: D = V·cosθ/G·(V·sinθ +
                // √(V²sin²θ + 2G·y0)).
                Dhit = V * CosAng / G * (V * SinAng +
                         Mathf.Sqrt(V * V * SinAng * SinAng + 2 * G * y0hit));

                DhitDecayed = V * CosAng / G * (V * SinAng +
                         Mathf.Sqrt(V * V * SinAng * SinAng + 2 * G * y0hitDecayed));

                Dmiss = V * CosAng / G * (V * SinAng +
                         Mathf.Sqrt(V * V * SinAng * SinAng + 2 * G * y0miss));


                // Mirrors the launch velocity's vertical part, which is the velocity on returning
                // to launch height.
                finalV = new Vector3(V * CosAng, -V * SinAng, 0);
                // Arc length of the flight back to launch height: V²/(2G)·(2sinθ +
                // cos²θ·ln((1+sinθ)/(1−sinθ))), with 1−sin²θ standing for cos²θ.
                Lhit = V*V / (2 * G) * (2 * SinAng + (1 - SinAng*SinAng)*Mathf.Log((1+SinAng)/(1-SinAng))); 

                // The landing point uses the undecayed range and keeps the launch z.
                hitPosition = new Vector3(startPosition.x + Dhit, yLand, startPosition.z);
            }
        };

        /// <summary>
        /// Length of the hit arc as a fraction of the miss arc. EraseTrajectory scales the red fade
        /// point by it, because red draws the miss arc while progress is measured along the hit
        /// arc.
        /// </summary>
        public float hitToMissRatio = 1;
        /// <summary>
        /// Static, so all instances share one value and the last one to recolour sets it.
        /// </summary>
        public static TragectoryColor color;

        public Vector3[] positionsHit;
        public Vector3[] positionsMiss;
        /// <summary>
        /// Cumulative arc length up to each sampled point, with index 0 at 0. EraseTrajectory
        /// divides these by the total length to get gradient times.
        /// </summary>
        private float[] distancesHit;
        private float[] distancesMiss;
        private float totalLengthHit;
        private float totalLengthMiss;


        private TrajectoryData trajectory = new TrajectoryData();
        private float theta;

        /// <summary>
        /// Number of segments; each arc holds resolution + 1 points.
        /// </summary>
        private int resolution = 50;


        /// <summary>
        /// Cleared once decay passes finalDecay and set again only in OnRunEnter, which keeps the
        /// preview hidden for the rest of the run.
        /// </summary>
        private bool isActive = true;

        private Quaternion q;

        public Rigidbody2D rb;
        public SpriteRenderer hitMarker;
        public Tutorial tutorial;

        private Vector3 initVelocity;
        private LineRenderer lr;

        private float gFactor;


        public Transform platformFinder;

        public Gradient greenGradient;
        public Gradient yellowGradient;
        public Gradient redGradient;
        public Gradient buildupGradient;

        private bool isDecayActive = false;
        /// <summary>
        /// Percentage of the far end of the line made invisible. It grows by decayPercentPerBounce
        /// per qualifying update and returns to 0 on run entry.
        /// </summary>
        private int decayValue = 0;
        [SerializeField]
        public Transform rightEdgeMarker;

        /// <summary>
        /// Keys reused by the reveal: opaque at 0, then transparent from the moving edge up to the
        /// decay bound.
        /// </summary>
        GradientAlphaKey[] trajectoryAlphaKeys = new GradientAlphaKey[3];
        float indexFixFactor = 1f / 51;

        [SerializeField]
        public Material materialForLightMode;
        bool isLightMode = false;
        bool buildTrajectoryActive = false;
        bool isBuildRed = false;
        int trajectoryBuildFrame = 0;
        int trajectoryBuildTotalFrames = 0;
        float trajectoryBuildPercentFactor = 0;
        bool eraseTrajectoryActive = false;
        bool eraseReachedDecay = false;

        /// <summary>
        /// Scratch keys for erasing: a transparent start, then three keys copied from the gradient
        /// being rewritten.
        /// </summary>
        GradientAlphaKey[] gak = new GradientAlphaKey[4];


        /// <summary>
        /// Set and cleared by overlaps with tagged marker colliders. Green wins over yellow when
        /// recolouring.
        /// </summary>
        bool yellowMarkerActive;
        bool greenMarkerActive;

        public enum TragectoryColor
        {
            Red,
            Yellow,
            Green
        };

        public void SetLightMode()
        {
            isLightMode = true;
        }

        void Start()
        {
            lr = GetComponent<LineRenderer>();
            lr.enabled = false;
            // Computed once at start, so later changes to gravity scale or mass do not reach the
            // prediction.
            gFactor = dataHolder.generalData.ballGravityScale * rb.mass * 0.49f * 0.98f * 0.98f * 0.98f;
            q = Quaternion.AngleAxis(theta, Vector3.forward);
            hitMarker.gameObject.SetActive(false);
        }

        void FixedUpdate()
        {
            if (IsPlaying())
            {
                if (isActive)
                {

                    // An empty miss array means no prediction has been sampled yet, so there is
                    // nothing to reveal or recolour.
                    if (positionsMiss.Length == 0)
                        return;
                    // The reveal runs first. Only after BuildTrajectory hands over does the
                    // marker-driven recolouring take over each fixed step.
                    if (buildTrajectoryActive)
                    {
                        BuildTrajectory();
                    }
                    else
                    {
                        SetTrajectoryColorAfterChagne();
                    }
                }
            }
        }

        /// <summary>
        /// Recolours the line from the marker flags in the order green, then yellow, then red,
        /// narrowing the line's end for weaker states. The hit marker is shown only while there is
        /// no decay. Leaving red reloads the hit arc, because red shows the miss arc.
        /// </summary>
        private void SetTrajectoryColorAfterChagne(bool updateTutorial = true)
        {

            if (!isActive)
            {
                lr.enabled = false;
            }

            if (greenMarkerActive)
            {
                if (color == TragectoryColor.Red)
                {
                    SetPositionsHit();
                }
                lr.colorGradient = greenGradient;
                color = TragectoryColor.Green;
                lr.endWidth = 0.2f;
                hitMarker.color = Color.green;
                hitMarker.gameObject.SetActive(decayValue == 0);
                // EraseTrajectory passes false, so only the fixed-step update reports the platform
                // position to the tutorial.
                if (Tutorial.IsActive && updateTutorial)
                {
                    tutorial.PlatformInPosition();
                }
            }
            else if (yellowMarkerActive)
            {
                if (color == TragectoryColor.Red)
                {
                    SetPositionsHit();
                }
                lr.colorGradient = yellowGradient;
                color = TragectoryColor.Yellow;
                lr.endWidth = 0.1f;
                hitMarker.color = Color.yellow;
                hitMarker.gameObject.SetActive(decayValue == 0);
            }
            else
            {
                lr.colorGradient = redGradient;
                color = TragectoryColor.Red;
                SetPositionsMiss();
                lr.endWidth = 0.05f;
                hitMarker.gameObject.SetActive(false);
            }

            if (!isActive)
            {
                lr.enabled = false;
            }
        }

        /// <summary>
        /// Prepares the reveal. The step count is trajectoryBuildTime divided by the fixed
        /// timestep: for example, 0.5 s at 0.02 s gives 25 steps, so the edge advances 0.04 of the
        /// line per step.
        /// </summary>
        private void InitBuildTrajectory()
        {
            trajectoryBuildFrame = 0;
            // A build time shorter than one fixed step gives a count of 0 and an infinite factor,
            // so the first BuildTrajectory step ends the reveal.
            trajectoryBuildTotalFrames = (int)(dataHolder.generalData.trajectoryBuildTime / Time.fixedDeltaTime);
            trajectoryBuildPercentFactor = 1 / ((float)trajectoryBuildTotalFrames);

            trajectoryAlphaKeys[0].alpha = 1;
            trajectoryAlphaKeys[0].time = 0;

            trajectoryAlphaKeys[1].alpha = 0;
            trajectoryAlphaKeys[1].time = 0.01f;

            trajectoryAlphaKeys[2].alpha = 0;
            // The last key sits at the decay bound; for example, decayValue 30 puts it at 0.7.
            trajectoryAlphaKeys[2].time = 1.0f - (decayValue * 0.01f);

            // Colours come from red or yellow, whichever arc UpdateTrajectory chose.
            Gradient gradientToCopy = (isBuildRed) ? redGradient : yellowGradient;
            buildupGradient.SetKeys(gradientToCopy.colorKeys, trajectoryAlphaKeys);
            lr.colorGradient = buildupGradient;
            buildTrajectoryActive = true;
        }

        /// <summary>
        /// Moves the transparent edge forward by trajectoryBuildPercentFactor of the gradient each
        /// fixed step. When it reaches the decay bound, it hands over to the full gradient and
        /// starts erasing.
        /// </summary>
        private void BuildTrajectory()
        {
            trajectoryBuildFrame++;

            // A full undecayed reveal takes trajectoryBuildTotalFrames fixed steps.
            trajectoryAlphaKeys[1].time = trajectoryBuildFrame * trajectoryBuildPercentFactor;
            // With decayValue 30 and a 0.04 step, the edge reaches the 0.7 bound on frame 18, at
            // 0.72.
            bool endFull = trajectoryAlphaKeys[1].time >= (1.0f - (decayValue * 0.01f));
            Gradient gradientToCopy = (isBuildRed) ? redGradient : yellowGradient;
            buildupGradient.SetKeys(gradientToCopy.colorKeys, trajectoryAlphaKeys);
            lr.colorGradient = buildupGradient;

            if (endFull)
            {
                // The gradients get the decay alpha before one is assigned, so the handed-over
                // line fades at the bound where the reveal stopped.
                SetAlphaDecay();
                buildTrajectoryActive = false;
                lr.colorGradient = (isBuildRed) ? redGradient : yellowGradient;
                // Erasing may now run, and clearing eraseReachedDecay lets EraseTrajectory accept
                // indices again.
                eraseTrajectoryActive = true;
                eraseReachedDecay = false;
            }

        }

        /// <summary>
        /// Keeps the four erase keys in order, pushing the third key up to the erase point when the
        /// point passes it. With decay, the third key stays 0.001 before the transparent bound, and
        /// the earlier keys are pulled back 0.001 each as needed. When erasing reaches that bound,
        /// the whole line turns transparent and erasing stops; at or beyond finalDecay the preview
        /// is also deactivated.
        /// </summary>
        private void SafeCheckAlphaKeys()
        {
            // ! never overlap time
            if (gak[2].time < gak[1].time)
            {
                gak[2].time = gak[1].time;
            }
            if (decayValue > 0)     // if decayed
            {
                if (gak[2].time >= gak[3].time)
                {
                    gak[2].time = gak[3].time - 0.001f;
                    eraseReachedDecay = true;
                    gak[0].alpha = 0.0f;
                    gak[1].alpha = 0.0f;
                    gak[2].alpha = 0.0f;
                    gak[3].alpha = 0.0f;

                    if (decayValue >= dataHolder.generalData.finalDecay)
                    {
                        isActive = false;
                        HideTrajectory();
                    }
                }
                if (gak[1].time >= gak[2].time)
                {
                    gak[1].time = gak[2].time - 0.001f;
                }
                if (gak[0].time >= gak[1].time)
                {
                    gak[0].time = gak[1].time - 0.001f;
                }
            }
        }

        /// <summary>
        /// Makes the line transparent up to the arc-length fraction of the given sample; for
        /// example, index 25 on a symmetric 50-segment arc gives 0.5. Each gradient gets a
        /// transparent key 0.005 before the erase point, followed by its own last three keys. It
        /// acts only between the end of the reveal and the moment erasing reaches the decay bound,
        /// and UpdateTrajectory disables it again.
        /// </summary>
        public void EraseTrajectory(int index)
        {
            if (eraseTrajectoryActive && !eraseReachedDecay)
            {
                gak = new GradientAlphaKey[4];

                // index is between 0 and resolution
                var ratio = distancesHit[index] / totalLengthHit;
                var ratioMiss = distancesMiss[index] / totalLengthMiss;

                // After one erase pass a gradient holds four keys, the first being the transparent
                // start, so the copy skips that key. With the three keys from SetAlphaDecay, it
                // starts at 0.
                int redStart = (redGradient.alphaKeys.Length == 4) ? 1 : 0;

                gak[0] = new GradientAlphaKey(0.0f, 0.0f);
                // The erase point takes the copied key's alpha. The alpha-0 key just before it
                // makes everything earlier transparent.
                gak[1] = redGradient.alphaKeys[redStart];       // red gradient !
                gak[2] = redGradient.alphaKeys[1 + redStart];
                gak[3] = redGradient.alphaKeys[2 + redStart];


                // Red draws the longer miss arc, so its fade point is scaled down. For example, a
                // hit length of 20 and a miss length of 40 give a ratio of 0.5, which puts the hit
                // arc's midpoint at 0.25 of the red line.
                gak[1].time = ratio * hitToMissRatio;          // red gradient !
                gak[0].time = gak[1].time - 0.005f;
                SafeCheckAlphaKeys();
                redGradient.SetKeys(redGradient.colorKeys, gak);


                int yellowStart = (yellowGradient.alphaKeys.Length == 4) ? 1 : 0;

                gak[1] = yellowGradient.alphaKeys[yellowStart];
                gak[2] = yellowGradient.alphaKeys[1 + yellowStart];
                gak[3] = yellowGradient.alphaKeys[2 + yellowStart];

                gak[1].time = ratio;                    //yellow gradient !
                gak[0].time = gak[1].time - 0.005f;
                SafeCheckAlphaKeys();
                yellowGradient.SetKeys(yellowGradient.colorKeys, gak);


                int greenStart = (greenGradient.alphaKeys.Length == 4) ? 1 : 0;
                gak[1] = greenGradient.alphaKeys[greenStart];
                gak[2] = greenGradient.alphaKeys[1 + greenStart];
                gak[3] = greenGradient.alphaKeys[2 + greenStart];

                gak[1].time = ratio;                    //green gradient !
                gak[0].time = gak[1].time - 0.005f;
                SafeCheckAlphaKeys();
                greenGradient.SetKeys(greenGradient.colorKeys, gak);

                // Assigns the current colour gradient again, so the line renderer receives the
                // rewritten keys, and skips the tutorial notice.
                SetTrajectoryColorAfterChagne(false);

            }
            
        }

        /// <summary>
        /// Makes all three colour gradients fully opaque from start to end; used while there is no
        /// decay.
        /// </summary>
        void SetAlphaDefault()
        {
            GradientAlphaKey[] gak = new GradientAlphaKey[2];
            gak[0].alpha = 1;
            gak[0].time = 0;
            gak[1].alpha = 1;
            gak[1].time = 1;


            greenGradient.SetKeys(greenGradient.colorKeys, gak);
            yellowGradient.SetKeys(yellowGradient.colorKeys, gak);
            redGradient.SetKeys(redGradient.colorKeys, gak);

        }

        /// <summary>
        /// Opaque up to 0.1 before the bound, then fading to transparent at (100 − decayValue)%.
        /// For example, decayValue 30 keeps full alpha up to 0.6 and reaches zero at 0.7.
        /// </summary>
        void SetAlphaDecay()
        {
            GradientAlphaKey[] gak = new GradientAlphaKey[3];
            float bound = (100 - decayValue) * 0.01f;
            gak[0].alpha = 1;
            gak[0].time = 0;
            gak[1].alpha = 1;
            gak[1].time = bound - 0.1f;
            gak[2].alpha = 0;
            gak[2].time = bound;


            greenGradient.SetKeys(greenGradient.colorKeys, gak);
            yellowGradient.SetKeys(yellowGradient.colorKeys, gak);
            redGradient.SetKeys(redGradient.colorKeys, gak);
        }

        /// <summary>
        /// Recomputes the prediction from the ball's current state and restarts the reveal. Decay
        /// begins once the total BouncesAfterTutorial stat reaches graceBounces. After that, each
        /// call adds decayPercentPerBounce while the run's Bounces stat exceeds
        /// runBouncesBeforeDecay.
        /// </summary>
        public void UpdateTrajectory()
        {
            if (dataHolder.generalData.showTragectory == false || isActive == false)
                return;

            if (isDecayActive == false)
            {
                // Once set, decay stays enabled; nothing in this class clears isDecayActive.
                if (GetStatValueTotal("BouncesAfterTutorial") >= dataHolder.generalData.graceBounces)
                {
                    isDecayActive = true;
                }
            }

            if (isDecayActive)
            {
                if (GetStatValueInRun("Bounces") > dataHolder.generalData.runBouncesBeforeDecay)
                {
                    // For example, with 10 per bounce, the first qualifying call sets decay to 10
                    // and the next to 20.
                    decayValue += dataHolder.generalData.decayPercentPerBounce;
                }

                // Deactivates only when strictly above finalDecay. Reaching it exactly is handled
                // in SafeCheckAlphaKeys once erasing meets the decay bound.
                if (decayValue > dataHolder.generalData.finalDecay)
                {
                    isActive = false;
                    HideTrajectory();
                    return;
                }
            }

            // Hides the old line and marker before sampling. The line is enabled again below, and
            // the marker by the later colour update.
            HideTrajectory();
            // The arcs are computed in world space from this object's position, so it is moved to
            // the ball first.
            transform.position = rb.transform.position;

            trajectory.Init(transform.position, rb.velocity, 0, gFactor);

            CreateTrajectoryPoints();

            

            
            // The platform finder and hit marker go to the undecayed landing point, and the
            // tutorial receives its x.
            platformFinder.position = trajectory.hitPosition;
            hitMarker.transform.position = platformFinder.position;


            tutorial.decelerateStopX = hitMarker.transform.position.x;

            if (decayValue == 0)
            {
                SetAlphaDefault();
            }
            else
            {
                SetAlphaDecay();
            }

            // to avoid blink, when ball is passing through marker and tragectory is red
            if (hitMarker.transform.position.x >= rightEdgeMarker.position.x)
            {
                lr.colorGradient = redGradient;
                color = TragectoryColor.Red;
                isBuildRed = true;
                SetPositionsMiss();
            }
            else
            {
                lr.colorGradient = yellowGradient;
                color = TragectoryColor.Yellow;
                isBuildRed = false;
                SetPositionsHit();
            }

            Debug.Log("=== isBuildRed=" + isBuildRed + 
                      " hitMarker=" + hitMarker.transform.position.x.ToString("F2") +
                      " rightEdgeMarker=" + rightEdgeMarker.position.x.ToString("F2"));


            // Must follow the colour choice, because the reveal copies colours from the gradient
            // chosen by isBuildRed.
            InitBuildTrajectory();
Debug.Log("lr enabled");
            if (isActive == true)
            {
                lr.enabled = true;
            }

            // Erasing waits until the new reveal has finished.
            eraseTrajectoryActive = false;

        }

        private void SetPositionsHit()
        {
            // Writes all resolution + 1 samples; CreateTrajectoryPoints sizes both arrays to
            // match.
            lr.SetVertexCount(resolution + 1);

            for (int i = 0; i <= resolution; i++)
            {
                lr.SetPosition(i, positionsHit[i]);
            }
        }

        private void SetPositionsMiss()
        {
            lr.SetVertexCount(resolution + 1);

            for (int i = 0; i <= resolution; i++)
            {
                lr.SetPosition(i, positionsMiss[i]);
            }
        }

        /// <summary>
        /// Samples both arcs at evenly spaced x steps using y = y0 + x·tanθ − G·x²/(2V²cos²θ), and
        /// sums the straight segment lengths as arc length. The hit arc spans DhitDecayed. With
        /// decay, no separate miss arc is sampled; the miss fields point to the hit arrays instead.
        /// </summary>
        private void CreateTrajectoryPoints()
        {
            positionsHit = new Vector3[resolution + 1];
            distancesHit = new float[resolution + 1];
            // For example, a span of 20 over 50 segments gives 0.4 units per step.
            var dx = trajectory.DhitDecayed / resolution;
            var x = 0.0f;
            float y = 0;


            totalLengthHit = 0.0f;
            for (int i = 0; i <= resolution; i++)
            {
                y = trajectory.y0 + x * trajectory.TanAng - trajectory.G * x * x / (2 * trajectory.V * trajectory.V * trajectory.CosAng * trajectory.CosAng);

                positionsHit[i] = new Vector3(trajectory.xThrow + x, trajectory.yLand + y, transform.position.z);
                positionsHit[i] = q * positionsHit[i];

                // x advances after each point is built, so point 0 is the launch point and the
                // last point is at the full span.
                x += dx;

                // Vector2.Distance drops z, so only x and y count toward length.
                var dl = (i > 0) ? Vector2.Distance(positionsHit[i - 1], positionsHit[i]) : 0;
                totalLengthHit += dl;
                if (i == 0)
                {
                    distancesHit[i] = 0;
                }
                else
                {
                    distancesHit[i] = distancesHit[i-1] + dl;
                }
            }


            if (decayValue == 0)
            {
                positionsMiss = new Vector3[resolution + 1];
                distancesMiss = new float[resolution + 1];

                dx = trajectory.Dmiss / resolution;
                x = 0.0f;
                y = 0;
                totalLengthMiss = 0.0f;

                for (int i = 0; i <= resolution; i++)
                {
                    y = trajectory.y0 + x * trajectory.TanAng - trajectory.G * x * x / (2 * trajectory.V * trajectory.V * trajectory.CosAng * trajectory.CosAng);

                    positionsMiss[i] = new Vector3(trajectory.xThrow + x, trajectory.yLand + y, transform.position.z);
                    positionsMiss[i] = q * positionsMiss[i];

                    x += dx;

                    var dl = (i > 0) ? Vector2.Distance(positionsMiss[i - 1], positionsMiss[i]) : 0;
                    totalLengthMiss += dl;
                    if (i == 0)
                    {
                        distancesMiss[i] = 0;
                    }
                    else
                    {
                        distancesMiss[i] = distancesMiss[i - 1] + dl;
                    }
                }


                // Only computed when both arcs are sampled. For example, a hit length of 20
                // against a miss length of 40 gives 0.5.
                hitToMissRatio = (totalLengthHit / totalLengthMiss);
            }
            else
            {
                // The red line then shares the hit samples, so a ratio of 1 makes every colour
                // erase at the same fraction.
                positionsMiss = positionsHit;
                distancesMiss = distancesHit;
                totalLengthMiss = totalLengthHit;
                hitToMissRatio = 1;
            }
        }

        public void HideTrajectory()
        {
            lr.enabled = false;
            hitMarker.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns the array itself, which is replaced on each UpdateTrajectory.
        /// </summary>
        public Vector3[] GetTrajectory()
        {
            return positionsHit;
        }

        /// <summary>
        /// Before the first UpdateTrajectory this is the zero vector, because Init has not yet run.
        /// </summary>
        public Vector3 GetFinalV()
        {
            return trajectory.finalV;
        }

        /// <summary>
        /// Flags change only while playing, so a marker exited in another state keeps its flag
        /// until OnRunExit clears both.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D col)
        {

            if (IsPlaying())
            {
                if (col.gameObject.tag == "YellowTragectoryMarker")
                {
                    yellowMarkerActive = true;
                }
                else if (col.gameObject.tag == "GreenTragectoryMarker")
                {
                    greenMarkerActive = true;
                }
            }
        }

        void OnTriggerExit2D(Collider2D col)
        {
            if (IsPlaying())
            {
                if (col.gameObject.tag == "YellowTragectoryMarker")
                {
                    yellowMarkerActive = false;
                }
                else if (col.gameObject.tag == "GreenTragectoryMarker")
                {
                    greenMarkerActive = false;
                }
            }
        }

        /// <summary>
        /// Re-enables the preview and clears decay for a new run. isDecayActive is kept, so the
        /// grace check is not repeated.
        /// </summary>
        public override void OnRunEnter()
        {
            isActive = true;
            decayValue = 0;
        }

        public override void OnRunContinue()
        {
            HideTrajectory();
        }

        /// <summary>
        /// Clearing both flags makes the next recolour pick red until a marker is entered.
        /// </summary>
        public override void OnRunExit()
        {
            HideTrajectory();
            greenMarkerActive = false;
            yellowMarkerActive = false;
        }
    }
}
