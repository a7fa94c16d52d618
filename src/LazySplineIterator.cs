/*
 * Moves a point along a Catmull-Rom curve through the support points by distance travelled, and
 * reports the point's position and facing. The constructor sums straight distances between support
 * points into ApproxLength and builds segment 0. Increase steps through the sampled points of the
 * current segment. When those run out, it fetches the next segment through getSplineSegment, which
 * computes each segment once and keeps it. Segment i runs from support point i to i+1, and sample
 * distances chain into absolute path positions. With loopIdx set, three extra segments lead back
 * to support point loopIdx, and the walk then continues at segment loopIdx+1 without end.
 */
using System;
using System.Collections.Generic;
using aldetor.util;
using UnityEngine;

namespace aldetor
{
    /**
     * A wrapper class around catmull-rom spline segments.
     * 
     * Real spline segments are often long because the player is flying
     * a very long time. So we need a way to calculate these segments
     * only one part at a time for memory management reasons.
     * 
     * This iterator will increase over the spline one
     * segment after the other, lazily-calculating every segment.
     * After that, it will have calculated a position and rotation 
     * for the camera to use.
     */
    public class LazySplineIterator
    {
        public float ApproxLength
        {
            get { return approxLength; }
        }

        /// <summary>
        /// Absolute distance travelled; in loop mode it is reduced each time the walk wraps, so it
        /// is not a running total of Increase calls.
        /// </summary>
        public float DistanceOnPath
        {
            get { return distanceOnPath; }
        }

        /// <summary>
        /// Set when an open path runs out of segments, or at construction with fewer than two
        /// support points.
        /// </summary>
        public bool EndReached
        {
            get { return endReached; }
        }

        public Vector3 Position
        {
            get { return pos; }
        }

        public Quaternion Rotation
        {
            get { return rotation; }
        }

        private readonly List<Vector3> supportPoints;
        
        /// <summary>
        /// Support point index the path returns to after the last point; a negative value means an
        /// open path.
        /// </summary>
        private readonly int loopIdx;
        /// <summary>
        /// Target spacing of samples: each segment's chord is split into ceil(chord /
        /// segmentLength) steps.
        /// </summary>
        private readonly float segmentLength;
        private readonly float tau;

        /// <summary>
        /// One slot per segment index 0..Count, filled on first use and never cleared.
        /// </summary>
        private readonly CachedSplineSegment[] segmentCache;
        private CachedSplineSegment currentSegment;
        /// <summary>
        /// Index of the sample inside currentSegment that the position lies at or after, not a
        /// segment index.
        /// </summary>
        private int currentSegmentIdx;

        private readonly float approxLength;

        private float distanceOnPath;

        private bool endReached;
        private Vector3 pos;
        private Quaternion rotation;

        public LazySplineIterator(List<Vector3> _supportPoints, int _loopIdx = -1,
            float _segmentLength = 1f, float _tau = 0.5f)
        {
            supportPoints = _supportPoints;
            loopIdx = _loopIdx;
            segmentLength = _segmentLength;
            tau = _tau;
            
            // With fewer than two points no segment can be built; the return comes before the
            // cache is allocated, so Position and Rotation keep their defaults.
            if (_supportPoints.Count < 2)
            {
                // impossible to calculate segments
                endReached = true;
                return;
            }
            
            segmentCache = new CachedSplineSegment[_supportPoints.Count + 1];
            currentSegment = getSplineSegment(0);

            // Chord sum only, so curvature is ignored; in loop mode the closing chord from the
            // last point to loopIdx is added once.
            approxLength = 0;
            for (var i = 0; i < supportPoints.Count - 1; ++i)
            {
                approxLength += (supportPoints[i] - supportPoints[i + 1]).magnitude;
            }
            if (loopIdx >= 0 && loopIdx < supportPoints.Count)
            {
                approxLength += (supportPoints[supportPoints.Count - 1] - supportPoints[loopIdx]).magnitude;
            }

            // Falls back to the first chord's direction if segment 0 produced no samples.
            if (currentSegment.Points.Count > 0)
            {
                pos = currentSegment.Points[0].Point;
                rotation = Quaternion.LookRotation(currentSegment.Points[0].Derivative, Vector3.up);
            }
            else
            {
                pos = _supportPoints[0];
                rotation = Quaternion.LookRotation(supportPoints[1] - supportPoints[0], Vector3.up);
            }
        }

        /// <summary>
        /// Picks four support point indices p0..p3 for segment _idx; the curve runs from p1 to p2,
        /// and p0 and p3 shape the tangents. Segment 0 repeats point 0 as p0, and Min clamps
        /// indices to the last point near the end of an open path. For a loop of N points, segment
        /// N-2 uses loopIdx as p3, segment N-1 runs from the last point to loopIdx, and segment N
        /// runs from loopIdx to loopIdx+1 so that its end meets segment loopIdx+1.
        /// </summary>
        private CachedSplineSegment calculateSplineSegment(int _idx)
        {
            var segment = new CachedSplineSegment();
            segment.Index = _idx;

            var lastSupPoint = supportPoints.Count - 1;
            int[] points;

            // case for the beginning of the spline
            if (_idx == 0)
            {
                points = new[] { 0, 0, 1, Mathf.Min(2, lastSupPoint) };
            }
            // lazy loop where we add the first supportpoint(s) at the end
            else if (loopIdx >= 0 && _idx == supportPoints.Count - 2)
            {
                points = new[] { _idx - 1, _idx, _idx + 1, loopIdx };
            }
            else if (loopIdx >= 0 && _idx == supportPoints.Count - 1)
            {
                points = new[] { _idx - 1, _idx, loopIdx, loopIdx + 1 };
            }
            else if (loopIdx >= 0 && _idx == supportPoints.Count)
            {
                points = new[] { _idx - 1, loopIdx, loopIdx + 1, loopIdx + 2 };
            }
            else
            {
                points = new[] { _idx - 1, _idx, Mathf.Min(_idx + 1, lastSupPoint), Mathf.Min(_idx + 2, lastSupPoint) };
            }

            // the main points for the segment - the curve will go from p1 to p2
            var p0 = supportPoints[points[0]];
            var p1 = supportPoints[points[1]];
            var p2 = supportPoints[points[2]];
            var p3 = supportPoints[points[3]];

            // Example: a chord of 2.5 with segmentLength 1 gives a divider of 3, so t takes 0,
            // 1/3, 2/3 and 1, and the segment holds 4 samples.
            var pointDistance = (p2 - p1).magnitude;
            var segmentDivider = Mathf.Ceil(pointDistance / segmentLength);
            var distanceFromStart = 0f;

            // add final positions
            for (var i = 0; i <= segmentDivider; ++i)
            {
                var vec = CatmullRom.Calc(p0, p1, p2, p3, i * 1f / segmentDivider, tau);
                var deriv = CatmullRom.CalcDerivative(p0, p1, p2, p3, i * 1f / segmentDivider, tau);

                SplinePoint point;
                point.Point = vec;
                point.Derivative = deriv;

                // Sums straight distances between consecutive samples, approximating arc length
                // from the segment start; the first sample gets 0.
                if (segment.Points.Count > 0)
                {
                    distanceFromStart += (segment.Points[segment.Points.Count - 1].Point - vec).magnitude;
                }
                point.LengthOnSpline = distanceFromStart;
                segment.Points.Add(point);
            }

            if (_idx == 0)
            {
                segment.StartPosition = 0;
            }
            else
            {
                // Requesting segment _idx-1 computes and caches every earlier segment not yet
                // built, so EndPosition values chain into absolute distances from the start of
                // segment 0.
                segment.StartPosition = getSplineSegment(_idx - 1).EndPosition;
            }
            segment.EndPosition = segment.StartPosition + distanceFromStart;

            return segment;
        }

        /// <summary>
        /// Memoizes calculateSplineSegment; _idx must lie in 0..Count, the size of the cache minus
        /// one.
        /// </summary>
        private CachedSplineSegment getSplineSegment(int _idx)
        {
            if (segmentCache[_idx] != null)
            {
                return segmentCache[_idx];
            }

            var segment = calculateSplineSegment(_idx);
            segmentCache[_idx] = segment;

            return segment;
        }

        /// <summary>
        /// Adds _distance, then walks forward to the pair of samples that brackets the new
        /// distance, moving into later segments as needed.
        /// </summary>
        public void Increase(float _distance)
        {
            distanceOnPath += _distance;

            var newSegment = false;
            // The outer loop repeats until a sample beyond distanceOnPath is found; the inner loop
            // advances currentSegmentIdx past every sample at or before that distance.
            while (!newSegment)
            {
                // while we can still go in current segment
                while (currentSegmentIdx + 1 < currentSegment.Points.Count)
                {
                    // if we are now in next point, we can handle it as new segment
                    if (currentSegment.StartPosition + currentSegment.Points[currentSegmentIdx + 1].LengthOnSpline > distanceOnPath)
                    {
                        newSegment = true;
                        break;
                    }
                    currentSegmentIdx++;
                }

                if (newSegment)
                {
                    break;
                }

                // if we are at the end of the segment, get the new segment
                if (currentSegmentIdx >= currentSegment.Points.Count - 1)
                {
                    // All samples of this segment are used up, so the next segment by number is
                    // chosen.
                    var newSegmentIdx = currentSegment.Index + 1;
                    if (loopIdx >= 0)
                    {
                        // Segment N stands in for segment loopIdx, so the walk resumes at
                        // loopIdx+1 and distance shifts back by the gap. Example: if segment N
                        // ends at 120 and segment loopIdx+1 starts at 30, a distance of 121
                        // becomes 31.
                        if (newSegmentIdx >= supportPoints.Count + 1)
                        {
                            // in the middle, so we have to skip all points with the first supportpoint
                            var middleSegment = getSplineSegment(loopIdx + 1);
                            var segmentPosReduction = currentSegment.EndPosition - middleSegment.StartPosition;
                            
                            // move distance from first segment to second
                            distanceOnPath -= segmentPosReduction;

                            currentSegment = middleSegment;
                        }
                        else
                        {
                            currentSegment = getSplineSegment(newSegmentIdx);
                        }
                    }
                    else if (newSegmentIdx < supportPoints.Count)
                    {
                        currentSegment = getSplineSegment(newSegmentIdx);
                    }
                    else
                    {
                        // An open path ends here; the early return leaves Position and Rotation at
                        // their last values.
                        endReached = true;
                        return;
                    }
                    currentSegmentIdx = 0;
                }
            }
            
            // Example: samples at absolute distances 10 and 10.8 with distanceOnPath 10.2 give
            // lerp 0.25; Vector3.Lerp clamps t to the range 0 to 1.
            var startDist = currentSegment.StartPosition + currentSegment.Points[currentSegmentIdx].LengthOnSpline;
            var endDist = currentSegment.StartPosition + currentSegment.Points[currentSegmentIdx + 1].LengthOnSpline;
            var lerp = (distanceOnPath - startDist) / (endDist - startDist);
            
            pos = Vector3.Lerp(
                currentSegment.Points[currentSegmentIdx].Point,
                currentSegment.Points[currentSegmentIdx + 1].Point, lerp);
            var npos = Vector3.Lerp(
                currentSegment.Points[currentSegmentIdx].Derivative,
                currentSegment.Points[currentSegmentIdx + 1].Derivative, lerp);
            // Facing follows the interpolated curve derivative, with world up as the reference.
            rotation = Quaternion.LookRotation(npos, Vector3.up);
        }

        /// <summary>
        /// Samples of one segment plus its absolute start and end distances; Index is the segment
        /// number that Increase adds one to.
        /// </summary>
        public class CachedSplineSegment
        {
            public List<SplinePoint> Points = new List<SplinePoint>();
            public int Index;
            
            public float StartPosition;
            public float EndPosition;

            public CachedSplineSegment()
            {
            }
        }
        
        /// <summary>
        /// LengthOnSpline is measured from the segment start; the absolute distance is
        /// StartPosition plus LengthOnSpline, as Increase computes it.
        /// </summary>
        public struct SplinePoint
        {
            public Vector3 Point;
            public Vector3 Derivative;

            // length of whole curve from the beginning to this point
            public float LengthOnSpline;
        }
    }
}
