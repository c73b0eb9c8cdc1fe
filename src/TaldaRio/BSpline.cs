/*
 * Holds a chain of four-point curve segments in one flat control-point array, where every third
 * point is a joint shared by two neighbouring segments. Each joint has a mode that limits how the
 * two handles around it may move. SetControlPoint and SetControlPointMode change the arrays and
 * then call EnforceMode to constrain the handle opposite the edit. When Loop is on, the first and
 * last joints are kept as one point with one mode. GetPoint and GetVelocity turn a global t in
 * [0,1] into a segment and a local t, evaluate that segment with BSplineUtils, and map the result
 * through the object's transform.
 */
using System;

using UnityEngine;
using UnityEngine.Serialization;

namespace TaldaRio
{
    public class BSpline : MonoBehaviour
    {
        /// <summary>
        /// Free leaves both handles alone; Aligned points the enforced handle straight away from
        /// the fixed one but keeps its own length; Mirrored makes it the exact reflection of the
        /// fixed handle through the joint.
        /// </summary>
        public enum BSplineMode
        {
            Free,
            Aligned,
            Mirrored
        }

        /// <summary>
        /// Layout is 3n+1 points for n segments. Indices divisible by 3 are joints, and 3k-1 and
        /// 3k+1 are the handles around joint k. Segment k uses points 3k to 3k+3.
        /// </summary>
        [SerializeField]
        private Vector3[] points;

        /// <summary>
        /// One entry per joint, so the length is CurveCount + 1. A point's mode slot is (index + 1)
        /// / 3, so indices 2, 3 and 4 all share slot 1.
        /// </summary>
        [SerializeField]
        private BSplineMode[] modes;

        [SerializeField]
        private Boolean loop;

        [SerializeField]
        private bool showDirections;

        public const float DEFAULT_SIZE = 100;

        /// <summary>
        /// Kept at CurveCount entries by AddCurve, RemoveCurve and Reset; GetChunks returns 1 for
        /// any index outside it.
        /// </summary>
        public int[] ChunksPerCurve;

        public bool ShowDirections
        {
            get { return showDirections; }
            set { showDirections = value; }
        }

        public bool Loop
        {
            get
            {
                return loop;
            }
            // Turning the loop on copies the first joint's mode to the last slot.
            // SetControlPoint(0, points[0]) has a zero delta, so it only copies point 0 onto the
            // last point and runs EnforceMode(0).
            set
            {
                loop = value;
                if (value == true)
                {
                    modes[modes.Length - 1] = modes[0];
                    SetControlPoint(0, points[0]);
                }
            }
        }

        public int ControlPointCount
        {
            get
            {
                return points.Length;
            }
        }

        public Vector3 GetControlPoint(int index)
        {
            return points[index];
        }

        /// <summary>
        /// A moved joint carries its handles along by the same delta. For example, moving joint 3
        /// from (0,0,0) to (1,0,0) shifts points 2 and 4 by (1,0,0). In loop mode, index 0 and the
        /// last index are the same joint, so moving either one writes both and shifts the handles
        /// on both sides of the seam. Outside the loop, the end joints only have one neighbour.
        /// </summary>
        public void SetControlPoint(int index, Vector3 point)
        {
            if (index % 3 == 0)
            {
                Vector3 delta = point - points[index];

                if (loop)
                {
                    if (index == 0)
                    {
                        points[1] += delta;
                        points[points.Length - 2] += delta;
                        points[points.Length - 1] = point;
                    }
                    else if (index == points.Length - 1)
                    {
                        points[0] = point;
                        points[1] += delta;
                        points[index - 1] += delta;
                    }
                    else
                    {
                        points[index - 1] += delta;
                        points[index + 1] += delta;
                    }
                }
                else
                {
                    if (index > 0)
                    {
                        points[index - 1] += delta;
                    }

                    if (index + 1 < points.Length)
                    {
                        points[index + 1] += delta;
                    }
                }
            }
            points[index] = point;
            EnforceMode(index);
        }

        /// <summary>
        /// Returns the mode of the joint that owns this point, whether it is the joint or one of
        /// its handles.
        /// </summary>
        public BSplineMode GetControlPointMode(int index)
        {
            return modes[(index + 1) / 3];
        }

        public void SetControlPointMode(int index, BSplineMode mode)
        {
            // In loop mode slot 0 and the last slot describe the same joint, so both are written
            // to keep them equal.
            int modeIndex = (index + 1) / 3;
            modes[modeIndex] = mode;
            if (loop)
            {
                if (modeIndex == 0)
                {
                    modes[modes.Length - 1] = mode;
                }
                else if (modeIndex == modes.Length - 1)
                {
                    modes[0] = mode;
                }
            }
            EnforceMode(index);
        }

        /// <summary>
        /// Returns early for Free joints and, outside a loop, for the two end joints, which have
        /// only one handle. Otherwise the handle on the edited side stays fixed and the handle on
        /// the other side is recomputed. Editing the joint itself counts as the left side. Indices
        /// past either end wrap across the loop seam, to Length-2 or to 1. Example: joint at
        /// (10,0,0) with the fixed handle at (8,0,0) gives a tangent of (2,0,0), so Mirrored sets
        /// the other handle to (12,0,0). If that handle was 5 away, Aligned sets it to (15,0,0).
        /// </summary>
        private void EnforceMode(int index)
        {
            int modeIndex = (index + 1) / 3;
            BSplineMode mode = modes[modeIndex];
            if (mode == BSplineMode.Free || !loop && (modeIndex == 0 || modeIndex == modes.Length - 1))
            {
                return;
            }

            int middleIndex = modeIndex * 3;
            int fixedIndex, enforcedIndex;
            if (index <= middleIndex)
            {
                fixedIndex = middleIndex - 1;
                if (fixedIndex < 0)
                {
                    fixedIndex = points.Length - 2;
                }
                enforcedIndex = middleIndex + 1;
                if (enforcedIndex >= points.Length)
                {
                    enforcedIndex = 1;
                }
            }
            else
            {
                fixedIndex = middleIndex + 1;
                if (fixedIndex >= points.Length)
                {
                    fixedIndex = 1;
                }
                enforcedIndex = middleIndex - 1;
                if (enforcedIndex < 0)
                {
                    enforcedIndex = points.Length - 2;
                }
            }

            Vector3 middle = points[middleIndex];
            Vector3 enforcedTangent = middle - points[fixedIndex];
            if (mode == BSplineMode.Aligned)
            {
                enforcedTangent = enforcedTangent.normalized * Vector3.Distance(middle, points[enforcedIndex]);
            }
            points[enforcedIndex] = middle + enforcedTangent;
        }

        public int CurveCount
        {
            get
            {
                // Integer division of the joint-sharing layout, e.g. 7 points gives 2 segments.
                return (points.Length - 1) / 3;
            }
        }

        /// <summary>
        /// Returns the global t range covered by one segment. Example: with 3 segments, curve 1
        /// gives (1/3, 2/3). The clamp admits curve == CurveCount, which gives (1, 1) through the
        /// Min. With four points or fewer, the whole range (0, 1) is returned.
        /// </summary>
        public Pair<float, float> GetCurveTime(int curve)
        {
            if (points.Length <= 4)
            {
                return new Pair<float, float>(0, 1);
            }

            int curveCount = CurveCount;
            curve = Mathf.Clamp(curve, 0, curveCount);
            float singlePartTime = 1f / curveCount;

            float curvedPartTime = curve * singlePartTime;

            return new Pair<float, float>(Mathf.Max(0, curvedPartTime), Mathf.Min(1f, curvedPartTime + singlePartTime));
        }

        public Pair<float, float> GetCurveTime(int startCurve, int endCurve)
        {
            return new Pair<float, float>(Mathf.Max(0, GetCurveTime(startCurve).First), Mathf.Min(1f, GetCurveTime(endCurve).Second));
        }

        /// <summary>
        /// Finds the segment whose start (first true) or end (first false) lies closest to time.
        /// Ties keep the lower index because the comparison is strict. -1 marks that nothing has
        /// been picked yet. With no segments the result is 0.
        /// </summary>
        public int FitCurve(float time, bool first)
        {
            int curveCount = CurveCount;
            int bestCurve = 0;
            float bestDistance = -1f;
            for (int i = 0; i < curveCount; i++)
            {
                float curveDistance = Mathf.Abs(time - (first ? GetCurveTime(i).First : GetCurveTime(i).Second));
                if (bestDistance == -1f || curveDistance < bestDistance)
                {
                    bestDistance = curveDistance;
                    bestCurve = i;
                }
            }
            return bestCurve;
        }

        public Vector3 GetPoint(float t)
        {
            int i;

            // At t ≥ 1 the segment index would be CurveCount, which is past the last segment, so
            // the last segment is evaluated at local t 1 instead.
            if (t >= 1f)
            {
                t = 1f;
                i = points.Length - 4;
            }
            else
            {
                // Example: with 3 segments, t = 0.5 becomes 1.5. That is segment 1 with local t
                // 0.5, and i = 3 selects points 3 to 6.
                t = Mathf.Clamp01(t) * CurveCount;
                i = (int)t;
                t -= i;
                i *= 3;
            }

            return transform.TransformPoint(BSplineUtils.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], t));
        }

        public Vector3 GetVelocity(float t)
        {
            int i;

            if (t >= 1f)
            {
                t = 1f;
                i = points.Length - 4;
            }
            else
            {
                t = Mathf.Clamp01(t) * CurveCount;
                i = (int)t;
                t -= i;
                i *= 3;
            }

            // Takes the same segment lookup as GetPoint. Subtracting transform.position from the
            // transformed vector removes translation but keeps rotation and scale.
            return transform.TransformPoint(BSplineUtils.GetFirstDerivative(points[i], points[i + 1], points[i + 2], points[i + 3], t)) - transform.position;
        }

        public Vector3 GetDirection(float t)
        {
            return GetVelocity(t).normalized;
        }

        public int GetChunks(int curve)
        {
            if (curve < 0 || curve >= ChunksPerCurve.Length)
                return 1;

            return ChunksPerCurve[curve];
        }

        /// <summary>
        /// Adds three points spaced DEFAULT_SIZE apart along x from the last point, e.g. 400
        /// becomes 500, 600, 700. The new joint copies the previous mode. Index Length-4 is the old
        /// end joint, which now has handles on both sides and is constrained here. In a loop the
        /// new end is then snapped back onto point 0.
        /// </summary>
        public void AddCurve()
        {
            Vector3 point = points[points.Length - 1];
            Array.Resize(ref points, points.Length + 3);
            point.x += DEFAULT_SIZE;
            points[points.Length - 3] = point;
            point.x += DEFAULT_SIZE;
            points[points.Length - 2] = point;
            point.x += DEFAULT_SIZE;
            points[points.Length - 1] = point;

            Array.Resize(ref modes, modes.Length + 1);
            modes[modes.Length - 1] = modes[modes.Length - 2];
            EnforceMode(points.Length - 4);

            if (loop)
            {
                points[points.Length - 1] = points[0];
                modes[modes.Length - 1] = modes[0];
                EnforceMode(0);
            }

            Array.Resize(ref ChunksPerCurve, CurveCount);
        }

        public void RemoveCurve()
        {
            // At least one segment is always kept. Dropping the last three points and the last
            // mode leaves a valid 3n+1 layout.
            if (CurveCount > 1)
            {
                Array.Resize(ref points, points.Length - 3);
                Array.Resize(ref modes, modes.Length - 1);

                if (loop)
                {
                    points[points.Length - 1] = points[0];
                    modes[modes.Length - 1] = modes[0];
                    EnforceMode(0);
                }

                Array.Resize(ref ChunksPerCurve, CurveCount);
            }
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor. It builds one
        /// segment, and its two modes start as Free, the enum's zero value.
        /// </summary>
        public void Reset()
        {
            points = new Vector3[] {
                new Vector3(DEFAULT_SIZE, 10f, 0f),
                new Vector3(200f, 10f, 0f),
                new Vector3(300f, 10f, 0f),
                new Vector3(400f, 10f, 0f)
            };

            modes = new BSplineMode[2];

            Array.Resize(ref ChunksPerCurve, CurveCount);
        }
    }
}
