/*
 * Stores a path as bezier nodes in local space and flattens it into sample points whose distance
 * is the length to the next point. Each Line joins the static lists, _allLine always and
 * _globalLine when addToGlobalLine is set, kept current on enable and disable. Other code finds a
 * line by name in _allLine or by nearest sample, then reads world positions by segment index and
 * fraction. TryMerge appends other global lines whose ends lie near this line's last point.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MibeMex.Utils
{
    public class Line : MonoBehaviour
    {
        [System.Serializable]
		public class SmallNode {
			public Vector3 position;
			public float distance;
            
            public SmallNode(Vector3 p) {
				position = p;
				distance = -1;
			}

			public void SetLength(float magnitude) {
				distance = magnitude;
				
			}
		}

		/// <summary>
		/// Within this class only BreakDown reads the mode, to choose between curve sampling and
		/// straight segments.
		/// </summary>
		public enum EMode {
			Free, Symmetrical, TagentNext, TagentPrev, TagentFull
		}

		[System.Serializable]
		public class Node {
			public EMode mode;
			public Vector3 position;
			public Vector3 tangentLeft;
			public Vector3 tangentRight;

			[System.NonSerialized]
			public Transform parent;

			[System.NonSerialized]
			public bool isInit;
			[System.NonSerialized]
			public Line parentObj;

			[System.NonSerialized]
			public float lengthToNext;
			[System.NonSerialized]
			public float lengthPercent;
			[System.NonSerialized]
			public float startPosition;


			public Node() { }
			/// <summary>
			/// Copy that maps the position through one transform and the tangents through another
			/// as points; runtime fields keep their defaults.
			/// </summary>
			public Node(Node from, Transform offsetPosition, Transform offsetTangent) {
				this.mode = from.mode;
				position = offsetPosition.TransformPoint(from.position);
				tangentLeft = offsetTangent.TransformPoint(from.tangentLeft);
				tangentRight = offsetTangent.TransformPoint(from.tangentRight);
			}
			/// <summary>
			/// Copies only the serialized fields; runtime fields start over.
			/// </summary>
			public Node(Node from) {
				this.mode = from.mode;
				position = from.position;
				tangentLeft = from.tangentLeft;
				tangentRight = from.tangentRight;
			}

		}

		/// <summary>
		/// Tangents are absolute control points, not offsets, because GetBezierPositionAt weights
		/// them directly.
		/// </summary>
		[SerializeField]
		public List<Node> nodes;
        [SerializeField]
        private int breakPrecision = 25;
        
        [SerializeField]
        public bool addToGlobalLine = true;

        [System.NonSerialized]
        public Color curveColor = Color.white;
        /// <summary>
        /// Rebuilt by BreakDown in Awake; TryMerge can lengthen it, and it is emptied on a line
        /// merged into another.
        /// </summary>
        public List<SmallNode> _breakNodes;
        private float totalSize;

        public bool isLooping;
        /// <summary>
        /// These static lists are not cleared in this class, so they carry over until lines disable
        /// themselves.
        /// </summary>
        public static List<Line> _globalLine = null;
		public static List<Line> _allLine;
        /// <summary>
        /// Set on a line emptied by MergeLines to the line that took its points.
        /// </summary>
        private Line replaceBy;

        public bool keepCurveAlwaysVisible = true;
        /// <summary>
        /// Counts sample points, not segments: n points form n-1 segments.
        /// </summary>
        public int segementCount {
            get
            {
                return _breakNodes != null ? _breakNodes.Count : 0;
            }
        }

        // Use this for initialization
        void Awake()
        {
            if (nodes == null)
                nodes = new List<Node>();
            BreakDown();

			if (_globalLine == null)
				_globalLine = new List<Line>();
			if(_allLine == null)
				_allLine = new List<Line>();

            if (addToGlobalLine)
                _globalLine.Add(this);
            _allLine.Add(this);
        }

        private void OnEnable()
        {
            // Awake has registered it on the first enable; a later one registers it again.
            if (addToGlobalLine && !_globalLine.Contains(this))
                _globalLine.Add(this);
            if (!_allLine.Contains(this))
                _allLine.Add(this);
        }

        private void OnDisable()
        {
            if (addToGlobalLine)
                _globalLine.Remove(this);
            _allLine.Remove(this);
        }

        /// <summary>
        /// Joins other global lines to this line's end. A line whose start, or whose end after its
        /// points are reversed, lies within 0.5 units of this line's last point has its points
        /// appended here.
        /// </summary>
        public void TryMerge() {

            if (addToGlobalLine)
            {
            
                for (int f = 0; f < _globalLine.Count; f++) {
                    // This skips itself and lines already emptied by an earlier merge, which keeps
                    // the rescan finite.
                    if (_globalLine[f] != this && _globalLine[f]._breakNodes.Count > 1 && _breakNodes.Count > 1 ) {
                        float maxDistance = 0.25f;
                        Vector3 endPointA = transform.TransformPoint( _breakNodes[_breakNodes.Count - 1].position);
                        Vector3 endStartB = _globalLine[f].transform.TransformPoint(_globalLine[f]._breakNodes[0].position);
                        Vector3 endEndB = _globalLine[f].transform.TransformPoint(_globalLine[f]._breakNodes[_globalLine[f]._breakNodes.Count - 1].position);

                        bool actif = false;

                        // maxDistance is compared with a squared length, so the limit is a
                        // distance of 0.5.
                        if (Vector3.SqrMagnitude(endPointA - endStartB) < maxDistance)
                        {
                            actif = true;
                        }
                        else if (Vector3.SqrMagnitude(endPointA - endEndB) < maxDistance) {
                            // Reversing makes the matching end come first; the lengths then move
                            // back one step because each length belongs to the segment after its
                            // point, and the new last point ends the line.
                            _globalLine[f]._breakNodes.Reverse();
                            for (int y = 0; y < _globalLine[f]._breakNodes.Count - 1; y++) {
                                _globalLine[f]._breakNodes[y].SetLength( _globalLine[f]._breakNodes[y + 1].distance);
                            }
                            _globalLine[f]._breakNodes[_globalLine[f]._breakNodes.Count - 1].SetLength(-1);
                            actif = true;
                        }
                        if (actif) {
                            MergeLines(this, _globalLine[f]);
                            // After the loop increment f is 0 again, so every line is checked
                            // against the new end point.
                            f = -1;
                        } 
                    }
                }
            }
        }

        /// <summary>
        /// Converts B's points into A's local space and gives A's last point B's first length,
        /// which is close because the two ends lie within 0.5. It drops B's first point as a near
        /// duplicate of A's end, appends the rest, and leaves B empty with replaceBy set to A.
        /// </summary>
        static void MergeLines(Line A, Line B) {
            for (int y = 0; y < B._breakNodes.Count; y++) {
                SmallNode node = B._breakNodes[y];
                node.position = A.transform.InverseTransformPoint(B.transform.TransformPoint(node.position));
            }
            A._breakNodes[A._breakNodes.Count - 1].SetLength( B._breakNodes[0].distance);
            B._breakNodes.RemoveAt(0);
            A._breakNodes.AddRange(B._breakNodes);
            B._breakNodes = new List<SmallNode>();

            B.replaceBy = A;


        }

        /// <summary>
        /// Rebuilds the samples from the nodes. A curve pair steps t from 0 by 1/breakPrecision to
        /// just past 1, and clamping turns any overshoot into the end point. The next pair's first
        /// sample falls on that same node, so consecutive pairs share a zero-length segment.
        /// </summary>
        public void BreakDown()
        {
            _breakNodes = new List<SmallNode>();

            // A null node skips both pairs it belongs to, and fewer than two nodes leave the list
            // empty.
            for (int i = 0; i < nodes.Count - 1; i++)
            {
                if (nodes[i] != null && nodes[i + 1] != null)
                {
                    // Free, Symmetrical and TagentPrev are sampled as curves; the other modes add
                    // only the node's own position, and the last pair the final node's too.
                    if (nodes[i].mode == EMode.Free || nodes[i].mode == EMode.Symmetrical || nodes[i].mode == EMode.TagentPrev) {

                        for (float y = 0; y <= 1f+ 1f / breakPrecision; y += 1f / breakPrecision)
                        {


                            _breakNodes.Add(new SmallNode(GetBezierPositionAt(nodes[i].position,
                                                                nodes[i].tangentRight,
                                                                nodes[i + 1].tangentLeft,
                                                                nodes[i + 1].position,
                                                                y)));

                            // Each new point sets the length of the point before it, so only the
                            // last point keeps -1.
                            if (_breakNodes.Count > 1)
                            {
                                _breakNodes[_breakNodes.Count - 2].SetLength(( _breakNodes[_breakNodes.Count - 2].position - _breakNodes[_breakNodes.Count - 1].position).magnitude);

                            }
                        }
                    }
                    else {
                            _breakNodes.Add(new SmallNode(nodes[i].position));

                            if (_breakNodes.Count > 1) {
                                _breakNodes[_breakNodes.Count - 2].SetLength( ( _breakNodes[_breakNodes.Count - 2].position - _breakNodes[_breakNodes.Count - 1].position).magnitude);
                            
                                }
                            // Only the final pair adds its end node; on earlier straight pairs the
                            // next pair begins with it.
                            if (i == nodes.Count - 2) {
                                _breakNodes.Add(new SmallNode(nodes[i + 1].position));
                                _breakNodes[_breakNodes.Count - 2].SetLength( ( _breakNodes[_breakNodes.Count - 2].position - _breakNodes[_breakNodes.Count - 1].position).magnitude);
                            }
                    
                    }
                }
            }
        }

        /// <summary>
        /// Cubic bezier from nodeA to nodeB, pulled toward tangentA and then tangentB.
        /// </summary>
        Vector3 GetBezierPositionAt(Vector3 nodeA, Vector3 tangentA, Vector3 tangentB, Vector3 nodeB, float dist)
        {
            // Clamping maps BreakDown's overshooting last step onto the end node.
            dist = Mathf.Clamp01(dist);
            float u = 1 - dist;

            // At dist 0.5 the four weights are 1/8, 3/8, 3/8 and 1/8.
            return u * u * u * nodeA + 3 * u * u * dist * tangentA + 3 * u * dist * dist * tangentB + dist * dist * dist * nodeB;
        }

        /// <summary>
        /// Index past the last segment returns the end of the final segment; a negative index
        /// returns the start of the line. A line of one point gives that point, an empty one its
        /// origin.
        /// </summary>
        public Vector3 GetWorldPosition(float progressionInSegment, int segmentID)
        {
            if (_breakNodes.Count < 2)
                return transform.TransformPoint(_breakNodes.Count > 0 ? _breakNodes[0].position : Vector3.zero);
            if (segmentID >= _breakNodes.Count - 1)
            {
                return GetWorldPosition(1, _breakNodes.Count - 2);
            }
            if (segmentID < 0) {
                return GetWorldPosition(0, 0);
            }
            // Interpolates in local space before converting. Vector3.Lerp clamps the fraction to
            // 0..1, so segment 2 at 0.25 lies a quarter of the way from point 2 to point 3.
            return transform.TransformPoint(Vector3.Lerp(_breakNodes[segmentID].position, _breakNodes[segmentID + 1].position, progressionInSegment));
        }

        public float WorldPositionToSegment(Vector3 position)
        {
            return -1;
        }

        public Line realRef {
            get
            {
                return replaceBy != null ? replaceBy : null;
            }
        }

        /// <summary>
        /// Returns the squared world distance to the nearest sample and its index as segmentID; an
        /// empty line returns float.MaxValue with segmentID -1. The index can be the last point,
        /// which GetWorldPosition maps to the end of the final segment.
        /// </summary>
        public float FindClosestPosition(Vector3 worldPosition, out int segmentID, out float positionOnSegement)
        {
            segmentID = -1;
            positionOnSegement = 0;
            float dist = float.MaxValue;
            for (int i = 0; i < _breakNodes.Count; i++)
            {
                float d = Vector3.SqrMagnitude(worldPosition - transform.TransformPoint(_breakNodes[i].position));

                if (d < dist)
                {
                    dist = d;
                    segmentID = i;
                }
            }

            return dist;
        }
        /// <summary>
        /// Searches only _globalLine and keeps the earlier line on ties, then runs the search again
        /// on the winner to fill the out values.
        /// </summary>
        public static Line FindClosestLine(Vector3 worldPosition, out int segmentID, out float positionOnSegement)
        {
            Line closestLine = null;
            segmentID = -1;
            positionOnSegement = 0;
            if (_globalLine != null)
            {
                float dist = float.MaxValue;

                for (int i = 0; i < _globalLine.Count; i++)
                {
                    int aSegmentID; float aPositionOnSegment;
                    float d = _globalLine[i].FindClosestPosition(worldPosition, out aSegmentID, out aPositionOnSegment);

                    if (d < dist)
                    {
                        dist = d;
                        closestLine = _globalLine[i];
                    }

                }
            }

            // closestLine stays null when there are no global lines or all of them are empty.
            if (closestLine != null)
                closestLine.FindClosestPosition(worldPosition, out segmentID, out positionOnSegement);
            return closestLine;
        }
        



    }
}
