/*
 * Draws a standalone preview of a launch arc with a LineRenderer, which is hidden at start and
 * toggled on demand. The angle is the bounceDirection object's z rotation plus 90 degrees, the
 * speed is bounceForce, and gravity is a fixed 9.8. CreateTrajectory samples resolution + 1 points
 * up to where the arc returns to launch height, and UpdateTrajectory copies them into the line.
 */
using UnityEngine;


namespace ObroVik
{
    public class BounceDirection : MonoBehaviour
    {

        public float bounceForce = 1;
        private float bounceAngle = 10;

        private Vector3[] positions;
        private int resolution = 50;
        private float theta;
        public GameObject bounceDirection;


        void Start()
        {
            GetComponent<LineRenderer>().enabled = false;
        }

        public void UpdateTrajectory()
        {
            LineRenderer lr = GetComponent<LineRenderer>();

            positions = CreateTrajectory();


            Debug.Log("StartPoint= [" + positions[0].x.ToString() + "," + positions[0].y.ToString() + " ] EndPoint= [" + positions[resolution].x.ToString() + "," + positions[resolution].y.ToString() + " ] ");

            lr.SetVertexCount(resolution + 1);

            for (int i = 0; i <= resolution; i++)
            {
                lr.SetPosition(i, positions[i]);
            }
        }

        private Vector3[] CreateTrajectory()
        {
            // Adding 90 degrees turns a rotation of 0 into straight up. For example, a z rotation
            // of 315 gives 405°, which acts as a 45-degree launch.
            bounceAngle = bounceDirection.transform.eulerAngles.z + 90;
            Debug.Log("bounceAngle=" + bounceAngle);

            float xThrow = transform.position.x;  // from
            float yThrow = transform.position.y;  // from 
            float yLand = transform.position.y;   // to

            float ANG = bounceAngle * Mathf.Deg2Rad;     // tetta in radians
            float G = 9.8f;   // gravity
            float V = bounceForce;         // speed

            float CosAng = Mathf.Cos(ANG);
            float SinAng = Mathf.Sin(ANG);
            float TanAng = Mathf.Tan(ANG);

            float y0 = yThrow - yLand;     // height
            // Landing at launch height makes y0 zero, so D is V²·sin(2θ)/G. For example,
            // bounceForce 7 at 45° gives 49/9.8 = 5 units.
            float D = V * CosAng / G * (V * SinAng + Mathf.Sqrt(V * V * SinAng * SinAng + 2 * G * y0));   // length of trajectory along X


            float yMax = -1000; // for limit range

            Debug.Log("resolution=" + resolution + " xThrow=" + xThrow + " yThrow=" + yThrow + " yLand=" + yLand + " bounceDeg=" + bounceAngle + " ANG=" + ANG + " V=" + V + " D=" + D);

            positions = new Vector3[resolution + 1];
            Quaternion q = Quaternion.AngleAxis(theta, Vector3.forward);

            // Samples are evenly spaced in x, so point 0 is the launch point and the last point is
            // the landing point.
            var dx = D / resolution;
            float x = 0;
            float y = 0;


            for (int i = 0; i <= resolution; i++)
            {
                y = y0 + x * TanAng - G * x * x / (2 * V * V * CosAng * CosAng);

                // Points are placed at z = −1 regardless of this object's depth.
                positions[i] = new Vector3(xThrow + x, yLand + y, -1);
                positions[i] = q * positions[i];

                x = x + dx;

                if (y > yMax)
                {
                    yMax = y;
                }

            }

            Debug.Log("resolution=" + resolution + " xThrow=" + xThrow + " yThrow=" + yThrow + " yLand=" + yLand + " ANG=" + ANG + " V=" + V + " D=" + D + " yMax=" + yMax);

            return positions;
        }

        public void ShowHideTrajectory()
        {
            LineRenderer lr = GetComponent<LineRenderer>();
            // Flips visibility without recomputing points, so showing the line displays whatever
            // UpdateTrajectory last wrote.
            lr.enabled = !lr.enabled;
        }
    }
}
