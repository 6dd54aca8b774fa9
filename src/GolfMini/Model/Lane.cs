/*
 * Lane data plus nullable per-lane overrides of swing and camera settings, which stay null when
 * the lane sets none. Teeing off is square unless set otherwise, and DisplayName translates
 * TranslationKey on each read.
 */
namespace GolfMini.Model
{
	public class Lane
	{
		public Lane() {
			IsSquareTeeingOff = true;
		}

		public Course Course {get;set;}

		public string SceneName {get;set;}
		public string ThumbnailPath {get;set;}
		public string TranslationKey {get;set;}
		public string DisplayName { get { 
				return Translation.Get(TranslationKey); 
			} 
		}
		public LaneType Type {get;set;}

		public bool IsSquareTeeingOff {get;set;}

		// Changes the velocity computed by the swipe on this lane
		public float? SwingSpeedOverride {get;set;}

		public float? MaxSwingDistanceOverride {get;set;}

		public float? MaxSwingSpeedOverride {get;set;}

		public bool? ChangeCameraHeightOverride {get;set;}

		public float? FollowFarThresholdOverride {get;set;}

		public float? FollowHeightOverride {get;set;}
	}
}
