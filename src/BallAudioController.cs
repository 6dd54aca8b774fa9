/*
 * Plays the golf ball's sound effects: a rolling loop whose volume follows the ball's speed every
 * frame, plus one-shot sounds for the putt, the ball dropping into the hole and the ball hitting
 * borders, obstacles or track pieces. Init must run before the first Update, because it finds the
 * four child audio sources by name and registers every event handler through the flow builder.
 * Each handler sets a clip and volume on a source and then plays it. Every volume comes from
 * calculateSpeedRelativeVolume and is scaled by the SFX volume preference. Track hits are heard
 * only after the ground detector has reported the ball leaving the ground since the previous track
 * hit.
 */
using UnityEngine;
using Talletra.Flows;

public class BallAudioController : MonoBehaviour {

	public AudioClip BallInHoleDirectClip; 
	public AudioClip BallInHoleRotationClip; 
	public AudioClip BallRollMediumClip; 
	public AudioClip PuttClip; 
	public AudioClip BorderClip; 
	public AudioClip TrackClip; 

	private AudioSource _rollAudioSource;
	private AudioSource _puttAudioSource;
	private AudioSource _trackCollisionAudioSource;
	
	private BallOnGroundDetector _ballOnGroundDetector;
	private AudioClip _currentRollClip;
	private float _timeOfLastHeardTrackCollision;
	private float _timeOfLastBorderCollision;
	private AudioSource _borderCollisionAudioSource;
	private GolfMini.AudioPreferences _prefs;
	/// <summary>
	/// Set when the ground detector reports the ball leaving the ground and cleared on every track
	/// hit, so a ball resting on or sliding along a track stays silent.
	/// </summary>
	private bool _ballLeftGroundSinceLastCollision;
	
	public void Init(BallOnGroundDetector ballOnGroundDetector, LevelController levelController, ISpeedProcessor clubBaseSpeedProcessor, IFlowBuilder f, IGameObjectSubject ball, IGameObjectSubject hole, IGameObjectSubject club, GameObject[] laneBordersAndObstacles, GameObject[] trackObjects, GolfMini.AudioPreferences prefs) {
		_ballOnGroundDetector = ballOnGroundDetector;
		_prefs = prefs;

		_rollAudioSource = gameObject.GetDescendantWithName("roll audio source").GetComponent<AudioSource>();
		_puttAudioSource = gameObject.GetDescendantWithName("putt audio source").GetComponent<AudioSource>();
		_trackCollisionAudioSource = gameObject.GetDescendantWithName("track collision audio source").GetComponent<AudioSource>();
		_borderCollisionAudioSource = gameObject.GetDescendantWithName("border collision audio source").GetComponent<AudioSource>();

		_rollAudioSource.clip = BallRollMediumClip;
		
		if (hole != null) {
			f.When(ball)
				.GetsIn(hole)
				.Do(() => {
					// Random.Range with int bounds excludes the upper bound, so this picks either
					// clip with equal chance; each clip gets its own volume factor.
					if (Random.Range(0, 2) == 0) {
						audio.clip = BallInHoleDirectClip;
						audio.volume = 0.6f * prefs.SFXVolume.Value;
					} else {
						audio.clip = BallInHoleRotationClip;
						audio.volume = 0.45f * prefs.SFXVolume.Value;
					}
					audio.Play(); 
				})
				.Execute();
		}
		
		f.When(ball)
			.Stops()
			.Do(() => {
				// Stops the object's own audio source, which the hole and putt sounds also use.
				audio.Stop(); 
			})
			.Execute();
		
		f.When(club)
			.Hits(ball)
			.ForTheFirstTimeSince(ball)
			.Stopped()
			.Do(() => {
				
				audio.clip = PuttClip;
				
				float? currentClubVelocity = clubBaseSpeedProcessor.GetCurrentVelocity();
				
				// With no velocity reading the putt clip is assigned but not played.
				if (currentClubVelocity != null) {
					
					float speed = (float)currentClubVelocity;
					
					audio.volume = calculateSpeedRelativeVolume(speed, 0.01f, 0.2f, 0.3f, 6.5f) * prefs.SFXVolume.Value;
					
					audio.Play();
				}
			})
			.Execute();
		
		const float frontalImpactImportance = 0.9f;
		
		foreach (var obj in laneBordersAndObstacles) {
			// Declared inside the loop so each object's handler captures its own variable; the And
			// predicate stores the collision and always passes, so Do can read it.
			Collision lastCollision = null;
			
			f.When(ball)
				.Hits(obj.Talletra())
				.And(collision => {
					lastCollision = collision;
					return true;
				})
				.Do(() => {
					float timeNow = Time.time;
					if (timeNow - _timeOfLastBorderCollision > 0.1f) { //to avoid multiple sounds
						playCollisionSound(frontalImpactImportance, lastCollision, BorderClip, _borderCollisionAudioSource);
					}
					// The timestamp moves on every hit, even a muted one, so a burst of hits less
					// than 0.1 s apart gives only the first sound.
					_timeOfLastBorderCollision = timeNow;
				})
				.Execute();
		}
		
		foreach (var obj in trackObjects) {
			Collision lastCollision = null;
			
			f.When(ball)
				.Hits(obj.Talletra())
				.And(collision => {
					lastCollision = collision;
					return true;
				})
				.Do(() => {
					float timeNow = Time.time;
					
					if (timeNow - _timeOfLastHeardTrackCollision > 0.1f && _ballLeftGroundSinceLastCollision) { //to avoid multiple sounds
						playCollisionSound(frontalImpactImportance, lastCollision, TrackClip, _trackCollisionAudioSource);
						// Unlike borders, only a heard hit moves the timestamp.
						_timeOfLastHeardTrackCollision = timeNow;
					}
					_ballLeftGroundSinceLastCollision = false;
				})
				.Execute();
		}
		
		f.When(_ballOnGroundDetector.BallIsOnGroundChanged)
			.Do(() => {
				if (!_ballOnGroundDetector.IsBallOnTheGround) {
					_ballLeftGroundSinceLastCollision = true;
				}
			})
			.Execute();
	}

	private void playCollisionSound(float frontalImpactImportance, Collision lastCollision, AudioClip clip, AudioSource audioSource) {
		audioSource.clip = clip;


		// Reads contacts[0], so the collision needs at least one contact. At 0 degrees all the
		// speed counts as frontal and at 90 degrees none. Example: angle 60 and speed 3 give
		// frontal speed 1 and intensity 0.9*1 + 0.1*3 = 1.2, which gives volume 0.005 +
		// (1.2-0.1)/4*0.995 ≈ 0.279 before the preference.
		float collisionAngle = Vector3.Angle(lastCollision.contacts[0].normal, lastCollision.relativeVelocity);
		float collisionSpeed = lastCollision.relativeVelocity.magnitude;
		float frontalCollisionSpeed = ((90f - collisionAngle) / 90f) * collisionSpeed;
		float impactIntensity = frontalImpactImportance * frontalCollisionSpeed + (1f - frontalImpactImportance) * collisionSpeed;

		audioSource.volume = calculateSpeedRelativeVolume(impactIntensity, 0.005f, 1, 0.1f, 4f) * _prefs.SFXVolume.Value;

		audioSource.Play();
	}

	private void Update() {
		updateRollingAudio();
	}

	private void updateRollingAudio() {
		var ballSpeed = rigidbody.velocity.magnitude;
		// A zero time scale also counts as not rolling, so the loop is silent while time is
		// frozen.
		var shouldBeRolling = ballSpeed > 0f && _ballOnGroundDetector.IsBallOnTheGround && Time.timeScale > 0f;
		
		const float volumeCorrection = 1.6f;

		// The source is toggled only when its state differs, so the loop is not restarted every
		// frame.
		if (shouldBeRolling != _rollAudioSource.isPlaying) {
			if (shouldBeRolling) {
				_rollAudioSource.Play();
			} else {
				_rollAudioSource.Stop();
			}
		}

		if (shouldBeRolling) {
			_rollAudioSource.volume = calculateSpeedRelativeVolume(ballSpeed, 0.0005f, 0.06f, 0.7f, 2f) * volumeCorrection * _prefs.SFXVolume.Value;
		}
	}

	private float calculateSpeedRelativeVolume(float speed, float minVolume, float maxVolume, float minSpeed, float maxSpeed) {
		// Speeds below minSpeed give minVolume, and speeds above maxSpeed are capped. Example:
		// speed 2 with putt values gives x = 1.7, then 0.01 + 1.7/6.5*0.19 ≈ 0.06.
		float x = Mathf.Min(speed, maxSpeed) - minSpeed;
		if (x < 0f) x = 0f;
		return minVolume + x / maxSpeed * (maxVolume - minVolume);
	}
	
}
