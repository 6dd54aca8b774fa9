/*
 * Observable, mutable view of the ball in play. The constructor and UpdateTo copy a BallProperties
 * into per-field observables, while ConnectToPreferencesDevBall switches to a dev ball whose
 * physics values follow GamePlayPreferences. The _isDevBall flag decides which source wins:
 * preference changes are pushed through propagatePrefChange only while it is set, and UpdateTo
 * clears it before copying. Each bulk update ends in a single WasUpdated event.
 */
using System;
using Talletra;
using Talletra.PubSub;

namespace GolfMini
{
	public class LiveBallProperties
	{
		/// <summary>
		/// Starts as an empty delegate, so WasUpdated() can be invoked without a null check when
		/// nobody has subscribed.
		/// </summary>
		public event Action WasUpdated = delegate {};
	
		/// <summary>
		/// Stops the preference observables from being subscribed more than once; it stays true for
		/// the object's lifetime.
		/// </summary>
		private bool _alreadyConnectedToPrefs;
		/// <summary>
		/// True only between ConnectToPreferencesDevBall and the next UpdateTo; the
		/// preference-change handlers read it.
		/// </summary>
		private bool _isDevBall;

		/// <summary>
		/// Each observable is labelled with its property name; ResourcesTexture256Path, Speed and
		/// Shore are not carried over.
		/// </summary>
		public LiveBallProperties (BallProperties initial)
		{
			Id = new ObjectObservable<int>(initial.Id, "Id");
			Name = new ObjectObservable<string>(initial.Name, "Name");
			Coating = new ObjectObservable<BallCoating>(initial.Coating, "Coating");
			TextureImageId = new ObjectObservable<int>(initial.TextureImageId, "TextureImageId");
			ThumbnailTextureImageId = new ObjectObservable<int>(initial.ThumbnailTextureImageId, "ThumbnailTextureImageId");
			ResourcesTexturePath = new ObjectObservable<string>(initial.ResourcesTexturePath, "ResourcesTexturePath");

			ThresholdForSpinLossOnBounce = new ObjectObservable<float>(initial.ThresholdForSpinLossOnBounce, "ThresholdForSpinLossOnBounce");
			SpinLossOnBounce = new ObjectObservable<float>(initial.SpinLossOnBounce, "SpinLossOnBounce");
			YSpinLossOnBounce = new ObjectObservable<float>(initial.YSpinLossOnBounce, "YSpinLossOnBounce");
			SpeedRestitutionAfterSpinLoss = new ObjectObservable<float>(initial.SpeedRestitutionAfterSpinLoss, "SpeedRestitutionAfterSpinLoss");

			Bounciness = new ObjectObservable<float>(initial.Bounciness, "Bounciness");
			BounceEnergyLoss = new ObjectObservable<float>(initial.BounceEnergyLoss, "BounceEnergyLoss");
			SpinDrag = new ObjectObservable<float>(initial.SpinDrag, "SpinDrag");
			Grip = new ObjectObservable<float>(initial.Grip, "Grip");

			GroundDragStartThreshold = new ObjectObservable<float>(initial.GroundDragStartThreshold, "GroundDragStartThreshold");
			MinGroundDrag = new ObjectObservable<float>(initial.MinGroundDrag, "MinGroundDrag");
			MaxGroundDrag = new ObjectObservable<float>(initial.MaxGroundDrag, "MaxGroundDrag");

			AngularGroundDragStartThreshold = new ObjectObservable<float>(initial.AngularGroundDragStartThreshold, "AngularGroundDragStartThreshold");
			MinAngularGroundDrag = new ObjectObservable<float>(initial.MinAngularGroundDrag, "MinAngularGroundDrag");
			MaxAngularGroundDrag = new ObjectObservable<float>(initial.MaxAngularGroundDrag, "MaxAngularGroundDrag");
		
		}

		public ObjectObservable<int> Id {get;set;}
		public ObjectObservable<string> Name {get;set;}
		public ObjectObservable<BallCoating> Coating {get;set;}
		public ObjectObservable<int> TextureImageId {get;set;}
		public ObjectObservable<int> ThumbnailTextureImageId {get;set;}
		public ObjectObservable<string> ResourcesTexturePath {get;set;}

		public ObjectObservable<float> ThresholdForSpinLossOnBounce {get;set;}
		public ObjectObservable<float> SpinLossOnBounce {get;set;}
		public ObjectObservable<float> YSpinLossOnBounce {get;set;}
		public ObjectObservable<float> SpeedRestitutionAfterSpinLoss {get;set;}
		public ObjectObservable<float> Bounciness {get;set;}
		public ObjectObservable<float> BounceEnergyLoss {get;set;}
		public ObjectObservable<float> SpinDrag {get;set;}
		public ObjectObservable<float> Grip {get;set;}

		public ObjectObservable<float> GroundDragStartThreshold {get;set;}
		public ObjectObservable<float> MinGroundDrag {get;set;}
		public ObjectObservable<float> MaxGroundDrag {get;set;}

		public ObjectObservable<float> AngularGroundDragStartThreshold {get;set;}
		public ObjectObservable<float> MinAngularGroundDrag {get;set;}
		public ObjectObservable<float> MaxAngularGroundDrag {get;set;}

		/// <summary>
		/// Replaces every mirrored value with newBall's and fires WasUpdated once at the end, so
		/// WasUpdated listeners see the complete new ball.
		/// </summary>
		public void UpdateTo(BallProperties newBall)
		{
			// Cleared before the Sets, so preference changes that fire later no longer overwrite
			// the chosen ball's values; the subscriptions themselves stay in place.
			_isDevBall = false;

			Id.Set(newBall.Id);
			Name.Set(newBall.Name);
			Coating.Set(newBall.Coating);
			TextureImageId.Set(newBall.TextureImageId);
			ThumbnailTextureImageId.Set(newBall.ThumbnailTextureImageId);
			ResourcesTexturePath.Set(newBall.ResourcesTexturePath);
		
			ThresholdForSpinLossOnBounce.Set(newBall.ThresholdForSpinLossOnBounce);
			SpinLossOnBounce.Set(newBall.SpinLossOnBounce);
			YSpinLossOnBounce.Set(newBall.YSpinLossOnBounce);
			SpeedRestitutionAfterSpinLoss.Set(newBall.SpeedRestitutionAfterSpinLoss);
			Bounciness.Set(newBall.Bounciness);
			BounceEnergyLoss.Set(newBall.BounceEnergyLoss);
			SpinDrag.Set(newBall.SpinDrag);
			Grip.Set(newBall.Grip);

			GroundDragStartThreshold.Set(newBall.GroundDragStartThreshold);
			MinGroundDrag.Set(newBall.MinGroundDrag);
			MaxGroundDrag.Set(newBall.MaxGroundDrag);

			AngularGroundDragStartThreshold.Set(newBall.AngularGroundDragStartThreshold);
			MinAngularGroundDrag.Set(newBall.MinAngularGroundDrag);
			MaxAngularGroundDrag.Set(newBall.MaxAngularGroundDrag);

			WasUpdated();
		}

		/// <summary>
		/// Turns this object into the dev ball, with a fixed identity and texture and physics taken
		/// from prefs. TextureImageId and ThumbnailTextureImageId keep their previous values.
		/// </summary>
		public void ConnectToPreferencesDevBall (GamePlayPreferences prefs)
		{
			Id.Set(0);
			Name.Set("DevBall");
			_isDevBall = true;

			ResourcesTexturePath.Set("ball-textures/dev");
			Coating.Set(BallCoating.KR);

			// Only the first call subscribes, to the prefs object passed then. Later calls, even
			// with another prefs object, copy the current values below and rely on the existing
			// subscriptions for later changes.
			if (!_alreadyConnectedToPrefs) {
				_alreadyConnectedToPrefs = true;
				// Each handler goes through propagatePrefChange, which drops the change unless the
				// dev ball is active.
				prefs.AngularGroundDragStartThreshold.OnChange(x => propagatePrefChange(x, AngularGroundDragStartThreshold), true);
				prefs.BallBounciness.OnChange(x => propagatePrefChange(x, Bounciness), true);
				prefs.BallBounceEnergyLoss.OnChange(x => propagatePrefChange(x, BounceEnergyLoss), true);
				prefs.BallSpinDrag.OnChange(x => propagatePrefChange(x, SpinDrag), true);
				prefs.BallGrip.OnChange(x => propagatePrefChange(x, Grip), true);
				prefs.GroundDragStartThreshold.OnChange(x => propagatePrefChange(x, GroundDragStartThreshold), true);
				prefs.MaxAngularGroundDrag.OnChange(x => propagatePrefChange(x, MaxAngularGroundDrag), true);
				prefs.MaxGroundDrag.OnChange(x => propagatePrefChange(x, MaxGroundDrag), true);
				prefs.MinAngularGroundDrag.OnChange(x => propagatePrefChange(x, MinAngularGroundDrag), true);
				prefs.MinGroundDrag.OnChange(x => propagatePrefChange(x, MinGroundDrag), true);

				// The four bounce-spin values are wired the same way; with the ten above, these
				// are all fourteen physics observables the dev ball takes from prefs.
				prefs.ThresholdForSpinLossOnBounce.OnChange(x => propagatePrefChange(x, ThresholdForSpinLossOnBounce), true);
				prefs.SpinLossOnBounce.OnChange(x => propagatePrefChange(x, SpinLossOnBounce), true);
				prefs.YSpinLossOnBounce.OnChange(x => propagatePrefChange(x, YSpinLossOnBounce), true);
				prefs.SpeedRestitutionAfterSpinLoss.OnChange(x => propagatePrefChange(x, SpeedRestitutionAfterSpinLoss), true);
			} else {
				// A later call takes the preference values again, over those UpdateTo gave.
				AngularGroundDragStartThreshold.Set(prefs.AngularGroundDragStartThreshold.Value);
				Bounciness.Set(prefs.BallBounciness.Value);
				BounceEnergyLoss.Set(prefs.BallBounceEnergyLoss.Value);
				SpinDrag.Set(prefs.BallSpinDrag.Value);
				Grip.Set(prefs.BallGrip.Value);
				GroundDragStartThreshold.Set(prefs.GroundDragStartThreshold.Value);
				MaxAngularGroundDrag.Set(prefs.MaxAngularGroundDrag.Value);
				MaxGroundDrag.Set(prefs.MaxGroundDrag.Value);
				MinAngularGroundDrag.Set(prefs.MinAngularGroundDrag.Value);
				MinGroundDrag.Set(prefs.MinGroundDrag.Value);

				ThresholdForSpinLossOnBounce.Set(prefs.ThresholdForSpinLossOnBounce.Value);
				SpinLossOnBounce.Set(prefs.SpinLossOnBounce.Value);
				YSpinLossOnBounce.Set(prefs.YSpinLossOnBounce.Value);
				SpeedRestitutionAfterSpinLoss.Set(prefs.SpeedRestitutionAfterSpinLoss.Value);
			}

			// Fires on every call, once the identity and any copied physics values are in place.
			WasUpdated();
		}

		/// <summary>
		/// Shared handler for all preference subscriptions. Example: after UpdateTo, a change to
		/// prefs.BallGrip is dropped and Grip keeps the selected ball's value; after a later
		/// ConnectToPreferencesDevBall, the next change is set on Grip and WasUpdated fires once
		/// for that change.
		/// </summary>
		private void propagatePrefChange<T>(T value, ObjectObservable<T> ballProp)
		{
			if (_isDevBall) {
				ballProp.Set(value);
				WasUpdated();
			}
		}
	}
}
