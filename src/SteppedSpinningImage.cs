/*
 * Spins the attached Image around Z in steps of 360/Steps degrees, taking one step whenever more
 * than UpdateInterval real seconds have passed, unaffected by time scale, and turning the other
 * way when Reverse is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class SteppedSpinningImage : MonoBehaviour
{
    public int Steps;
    public float UpdateInterval;  // in secs, should be at least 1/60
    public bool Reverse;

    Image _image;


    private float _lastExecution;



    private void Start()
    {
        _image = GetComponent<Image>();
        _lastExecution = Time.realtimeSinceStartup;
    }

    private void Update()
    {
        float nowTime = Time.realtimeSinceStartup;
        if (nowTime - _lastExecution > UpdateInterval)
        {
            Vector3 rotationAngles = _image.transform.rotation.eulerAngles;
            // Integer division: Steps 8 gives 45 degrees, but Steps 7 gives 51, so seven steps
            // turn 357 degrees.
            int increase = 360 / Steps;
            if (Reverse)
            {
                increase = -increase;
            }
            rotationAngles = rotationAngles.ChangeZ(rotationAngles.z + increase);
            _image.transform.rotation = Quaternion.Euler(rotationAngles);
            _lastExecution = nowTime;
        }
    }
}
