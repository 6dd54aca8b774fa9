/*
 * Records where a rigidbody object has been and how fast it moved, sampling on fixed steps. Every
 * frame it redraws those samples as one-frame debug lines: a path, small axis crosses and scaled
 * velocity vectors. The component disables itself in Awake, so sampling and drawing happen only
 * once something enables it. Pressing R drops all samples.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameObjectTrajectoryDebugger : MonoBehaviour {

	private struct VelocityStruct 
	{
		public Vector3 Position;
		public Vector3 Velocity;
	}

	private int _updateCount = 0;
	private List<Vector3> _sampledPositions = new List<Vector3>(10000);
	private List<VelocityStruct> _sampledVelocities = new List<VelocityStruct>(10000);

	private Vector3 _previousPosition;

	public bool ShowTrajectoryLine = true;
	public int UpdateFrequency = 1;

	public bool ShowPositionCrosses = false;

	public bool ShowVelocities = false;
	public float VelocitiesScale = 0.1f;

	public Color LineColor = Color.white;
	public Color CrossesColor = Color.blue;
	public Color VelocitiesColor = Color.red;

	void Awake () 
	{
		enabled = false;
	}

	void FixedUpdate()
	{
		_updateCount++;

		// UpdateFrequency must be at least 1. With 3, samples are taken on steps 3, 6, 9 and so
		// on.
		if (_updateCount % this.UpdateFrequency == 0)
		{
            // Unmoved samples are skipped, so a resting object adds nothing. Because the previous
            // position starts at the origin, a first sample exactly there is skipped too.
            if (transform.position != _previousPosition)
            {
                _sampledPositions.Add(transform.position);
                _sampledVelocities.Add(new VelocityStruct(){ Position = transform.position, Velocity = this.rigidbody.velocity});
            }

			_previousPosition = transform.position;
		}
	}

	void Update () 
	{
		
        if (ShowTrajectoryLine || ShowPositionCrosses)
        {
            Vector3 lastPosition = Vector3.zero;

            for (int i = 0; i < _sampledPositions.Count; i++)
            {
                Vector3 currentPosition = _sampledPositions[i];

                //show position crosses
                if (ShowPositionCrosses)
                {
                    float crossScale = 0.015f;

                    Debug.DrawLine(currentPosition.ChangeX(currentPosition.x - crossScale), currentPosition.ChangeX(currentPosition.x + crossScale), CrossesColor);
                    Debug.DrawLine(currentPosition.ChangeY(currentPosition.y - crossScale), currentPosition.ChangeY(currentPosition.y + crossScale), CrossesColor);
                    Debug.DrawLine(currentPosition.ChangeZ(currentPosition.z - crossScale), currentPosition.ChangeZ(currentPosition.z + crossScale), CrossesColor);
                }

                //show trajectory line
                if (ShowTrajectoryLine)
                {
                    if (i > 0)
                    {
                        float distance = (currentPosition - lastPosition).magnitude;
                        // Consecutive samples 0.1 units or more apart are left unconnected.
                        if (distance < 0.1f)
                        {
                            Debug.DrawLine(lastPosition, currentPosition, LineColor);
                        }
                    }

                    lastPosition = currentPosition;
                }
            }
        }

		if (ShowVelocities)
		{
			foreach (var velocityStruct in _sampledVelocities)
			{
				Debug.DrawLine(velocityStruct.Position, velocityStruct.Position + velocityStruct.Velocity * this.VelocitiesScale, VelocitiesColor);
			}
		}

		if (Input.GetKeyDown(KeyCode.R))
		{
			clear();
		}
	}

	private void clear()
	{
		_sampledPositions.Clear();
		_sampledVelocities.Clear();
	}
}
