/*
 * Drives a two-wheeled body along a line by moving its LineFollower wheels itself each update. The
 * front wheel advances by speed, and the back wheel is pinned to it and pulled back by the wheel
 * spacing. The body turns toward the back-to-front direction and is placed from the front wheel.
 * When a wheel reports the end of its line, TurnCar flips the sprite and reverses travel.
 */
using UnityEngine;
using MibeMex.Utils;


namespace MibeMex.Kumo{
	public class Vehicle : GarbeRix {
		public LineFollower wheelFront;
		public LineFollower wheelBack;

		public GameObject car_Renderer;
		public GameObject wheelFront_Renderer;
		public GameObject wheelBack_Renderer;

		public float wheelRadius;
		public float speed;
		float _distanceBetweenWheels;

		Vector3 _frontWheelLocalPosition;

		float speedDirection = 1.0f;

		float _anglePerMeters = 1;

		void Awake(){
			if(wheelFront == null || wheelBack == null){
				Debug.LogError("Vehicle: wheel not set");
				enabled = false;
				return;
			}
			// The followers are disabled so that only this class moves them.
			wheelFront.enabled = false;
			wheelBack.enabled = false;

			_frontWheelLocalPosition = wheelFront.transform.localPosition;

			// Degrees of wheel spin per unit travelled: a radius of 0.5 gives a circumference of
			// about 3.14, so about 114.6 degrees per unit.
			_anglePerMeters = 360/(wheelRadius*2*Mathf.PI); // 2*pi*R

			 wheelFront.endOfLine += TurnCar;
			 wheelBack.endOfLine += TurnCar;
			 _updateMode = UpdateMode.AllQuater;
		}

		protected override void DelayStart(){
			_distanceBetweenWheels = Vector3.Distance(wheelFront.transform.position,wheelBack.transform.position);

			//ANGLE
			wheelFront.Attached();
			wheelBack.Attached();
			wheelFront.Move(_distanceBetweenWheels); // Move front of _distanceBetweenWheels , back will be attached

			base.DelayStart();
		}
		

		 protected override void MyUpdate() {
			wheelFront.Move(speed*Time.deltaTime*speedDirection);
			// The back wheel takes the front's spot and segment and then moves back by the
			// spacing, which keeps the gap measured along the line.
			wheelBack.ForcePosition(wheelFront.position,wheelFront.segment); 
			wheelBack.Move(-_distanceBetweenWheels);

			Vector2 difference = wheelFront.transform.position - wheelBack.transform.position;
			float targetZRotation = Mathf.Atan2(difference.y, difference.x) * Mathf.Rad2Deg;

			float orientation = Mathf.DeltaAngle(transform.eulerAngles.z,targetZRotation);
			Vector3 tmpPos = wheelFront.transform.position; 
			Vector3 tmpPosB = wheelBack.transform.position; 

			// Squaring the angle gap makes the turn rate grow with misalignment: 10 degrees off
			// turns at 50 degrees per second, and 2 degrees off turns at 2.
			orientation = orientation * orientation / 2;
			transform.eulerAngles = new Vector3(0,0,Mathf.MoveTowardsAngle(transform.eulerAngles.z,targetZRotation,orientation*Time.deltaTime));
			// The body is placed so the front wheel's local offset, rotated by the body's own
			// angle, lands on the front wheel's saved point.
			transform.position = tmpPos - (transform.rotation*_frontWheelLocalPosition);
			// The wheel positions saved before the body moved are written back, so the body's move
			// and turn leave them where the line put them.
			wheelFront.transform.position = tmpPos;
			wheelBack.transform.position = tmpPosB;
			wheelFront.speed = speed*speedDirection;
			wheelBack.speed = speed*speedDirection;
			
			wheelFront.EndOfLine();
			wheelBack.EndOfLine();

			if(wheelFront_Renderer != null){
				// The negated direction makes forward travel spin the sprite clockwise, by
				// _anglePerMeters times this frame's distance.
				wheelFront_Renderer.transform.eulerAngles = new Vector3(0,0,wheelFront_Renderer.transform.eulerAngles.z + _anglePerMeters*speed*Time.deltaTime*-speedDirection);

			}
			if(wheelBack_Renderer != null){
				wheelBack_Renderer.transform.eulerAngles = new Vector3(0,0,wheelBack_Renderer.transform.eulerAngles.z + _anglePerMeters*speed*Time.deltaTime*-speedDirection);

			}

		}
		
		void OnDrawGizmosSelected() {
			if(wheelFront_Renderer != null && wheelBack_Renderer != null){
				Gizmos.color = Color.green;
				if(wheelFront_Renderer != null){
					Gizmos.DrawWireSphere(wheelFront_Renderer.transform.position,wheelRadius);

				}
				if(wheelBack_Renderer != null){
					Gizmos.DrawWireSphere(wheelBack_Renderer.transform.position,wheelRadius);

				}
			}
		}

		public void TurnCar(){
			car_Renderer.transform.localScale = new Vector3(-car_Renderer.transform.localScale.x,car_Renderer.transform.localScale.y,car_Renderer.transform.localScale.z);
			speedDirection *= -1;
		}
	}
}
