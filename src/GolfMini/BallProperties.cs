/*
 * Plain data holder for one ball's identity, texture references, coating and physics tuning
 * numbers; LiveBallProperties copies these values into observables in its constructor and in
 * UpdateTo.
 */
namespace GolfMini
{
	public class BallProperties
	{
		public BallProperties ()
		{	
		}

		public int Id {get;set;}
		public string Name {get;set;}
		public int TextureImageId {get;set;}
		public int ThumbnailTextureImageId {get;set;}
		public string ResourcesTexturePath {get;set;}
		public string ResourcesTexture256Path {get;set;}
		public BallCoating Coating {get;set;}

		public float ThresholdForSpinLossOnBounce {get;set;}
		public float SpinLossOnBounce {get;set;}

		public float YSpinLossOnBounce {get;set;}
		public float SpeedRestitutionAfterSpinLoss {get;set;}

		public float Bounciness {get;set;}
		public float BounceEnergyLoss {get;set;}
		public float SpinDrag {get;set;}
		public float Grip {get;set;}

		/// <summary>
		/// Speed and Shore, like ResourcesTexture256Path, are not copied by LiveBallProperties, so
		/// they reach only code that reads this object directly.
		/// </summary>
		public float Speed {get;set;}
		public float Shore {get;set;}

		public float GroundDragStartThreshold {get;set;}
		public float MinGroundDrag {get;set;}
		public float MaxGroundDrag {get;set;}

		public float AngularGroundDragStartThreshold {get;set;}
		public float MinAngularGroundDrag {get;set;}
		public float MaxAngularGroundDrag {get;set;}
	}
}
