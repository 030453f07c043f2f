/*
 * Holds a 2D line through two points and finds the foot of the perpendicular from a point,
 * optionally kept within the segment. SetLine derives direction, normal, slope and intercept,
 * which the queries reuse.
 */
using UnityEngine;

namespace MibeMex.Tools
{
	[System.Serializable]
	public class Segment
	{
		Vector2 seg1,seg2;
		Vector2 n,v; 
		float a,b; // y = ax+b
		

		public Segment(Vector2 p1,Vector2 p2)
		{
			SetLine(p1,p2);
		}

		public Vector2 Normal {get{return n;}}
		public Vector2 Vector {get{return v;}}



		public void SetLine(Vector2 p1, Vector2 p2){
			seg1 = p1;
			seg2 = p2;
			ComputeData();
		}

		void ComputeData ()
		{
			v = new Vector2(seg2.x-seg1.x,seg2.y-seg1.y);
			n = new Vector2(v.y,-v.x);
			// A vertical line has no finite slope, so a becomes 0; Shortest_Intersection tells it
			// apart from a horizontal line by the x difference, giving (seg1.x, point.y) for
			// vertical and (point.x, b) for horizontal.
			a = (seg2.x - seg1.x) == 0 ? 0 : ( (seg2.y - seg1.y) / (seg2.x - seg1.x) );
			b = seg1.y - (a*seg1.x);
			
		}

		public float Size(){
			return Vector3.Distance(seg1,seg2);
		}

		public float Shortest_Distance(Vector2 point,bool isSegment = false){
			Vector2 intersection = Shortest_Intersection(point,isSegment);
			return Mathf.Sqrt(Mathf.Pow(intersection.x - point.x,2)+Mathf.Pow(intersection.y - point.y,2));
		}

		public Vector2 Shortest_Intersection(Vector2 point,bool isSegment = false){ 
			Vector2 intersection;
			//Intersection between perpendicular and the line
			//y2 = f2x+g2 , y1 = f1x+g1
			float f2 = (point.x + n.x - point.x) == 0 ? 0 : (point.y + n.y - point.y) / (point.x + n.x - point.x);
			float g2 = point.y - f2*point.x; 
			//y2 = ax+b , y1 = f1x+g1

			if(a == 0 && (seg2.x - seg1.x) == 0){ // diff for zero
				intersection.x = (f2 == 0) ? seg1.x : ( b - g2 ) / f2 ;
				intersection.y = g2;
			}else if(f2 == 0){
				intersection.x = (a == 0) ? point.x : ( g2 - b ) / a; 
				intersection.y = b;		
			}else{
				intersection.x = ( g2 - b ) / ( a - f2 ) ;
				intersection.y = a * ( ( g2 - b ) / ( a - f2 ) ) + b;
			}

			if(isSegment){
				// Each coordinate is clamped separately into the range spanned by the endpoints.
				intersection.x = (intersection.x > Mathf.Max(seg2.x,seg1.x)) ? Mathf.Max(seg2.x,seg1.x) : ((intersection.x < Mathf.Min(seg2.x,seg1.x)) ? Mathf.Min(seg2.x,seg1.x) :intersection.x);
				intersection.y = (intersection.y > Mathf.Max(seg2.y,seg1.y)) ? Mathf.Max(seg2.y,seg1.y) : ((intersection.y < Mathf.Min(seg2.y,seg1.y)) ? Mathf.Min(seg2.y,seg1.y) :intersection.y);
			}
			return intersection;
		}


	}
}
