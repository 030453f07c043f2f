using System;
using UnityEngine;

namespace MibeMex.Utils
{
    /// <summary>
    /// Moves its object along the sampled points of a Line: segment is the index of the current piece
    /// (as Line.GetWorldPosition takes it) and position the fraction along it. While enabled it moves
    /// itself by speed, units a second, and turns round at an end.
    /// </summary>
    public class LineFollower : MonoBehaviour
    {
        public Line line;
        public float speed;
        public int segment;
        public float position;
        public GameObject rendererToReverse;

        public event Action endOfLine;

        void Update()
        {
            Move(speed * Time.deltaTime);
            if (EndOfLine())
                Rotate();
        }

        /// <summary>
        /// Takes the closest sampled point of the line, or of the line that took its points in a merge.
        /// </summary>
        public void Attached()
        {
            if (line == null)
                return;
            while (line.realRef != null)
                line = line.realRef;

            line.FindClosestPosition(transform.position, out segment, out position);
            if (segment >= line.segementCount - 1)
            {
                segment = line.segementCount - 2;
                position = 1f;
            }
            Place();
        }

        /// <summary>
        /// Moves along the line, backward when negative, stopping at an end unless the line loops.
        /// </summary>
        public void Move(float distance)
        {
            if (line == null)
                return;
            if (line.realRef != null)
                Attached();

            int last = line.segementCount - 2;
            if (last < 0)
                return;

            for (int i = 0; distance != 0f && i <= 2 * line.segementCount; i++)
            {
                float length = line._breakNodes[segment].distance;
                if (distance > 0f)
                {
                    float left = (1f - position) * length;
                    if (distance < left || (segment == last && !line.isLooping))
                    {
                        position = length > 0f ? Mathf.Min(1f, position + distance / length) : 1f;
                        break;
                    }
                    distance -= left;
                    segment = segment == last ? 0 : segment + 1;
                    position = 0f;
                }
                else
                {
                    float left = position * length;
                    if (-distance < left || (segment == 0 && !line.isLooping))
                    {
                        position = length > 0f ? Mathf.Max(0f, position + distance / length) : 0f;
                        break;
                    }
                    distance += left;
                    segment = segment == 0 ? last : segment - 1;
                    position = 1f;
                }
            }
            Place();
        }

        public void ForcePosition(float position, int segment)
        {
            this.position = position;
            this.segment = segment;
            Place();
        }

        /// <summary>
        /// Raises endOfLine when standing at the end it moves toward, on a line that does not loop.
        /// </summary>
        public bool EndOfLine()
        {
            if (line == null || line.isLooping || speed == 0f)
                return false;

            bool atEnd = speed > 0f ? segment >= line.segementCount - 2 && position >= 1f : segment <= 0 && position <= 0f;
            if (atEnd && endOfLine != null)
                endOfLine();
            return atEnd;
        }

        /// <summary>
        /// Turns round: the speed changes sign and rendererToReverse is mirrored on x.
        /// </summary>
        public void Rotate()
        {
            speed = -speed;
            if (rendererToReverse != null)
            {
                Vector3 scale = rendererToReverse.transform.localScale;
                rendererToReverse.transform.localScale = new Vector3(-scale.x, scale.y, scale.z);
            }
        }

        private void Place()
        {
            if (line.segementCount > 1)
                transform.position = line.GetWorldPosition(position, segment);
        }
    }
}
