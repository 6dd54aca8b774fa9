/*
 * Applies the ball's downloaded texture and coating to the ball object once at construction and
 * again each time the live ball properties report an update.
 */
using UnityEngine;
using Talletra.Logging;

namespace GolfMini
{
	public class LiveBallTextureApplier
	{
		LiveBallProperties _ballProps;
		GameObject _ball;
		BallTextureApplier _ballTextureApplier;
		DownloadedContentManager _downloadedContentManager;

		public LiveBallTextureApplier (
			LiveBallProperties ballProps,
			GameObject ball, 
			BallTextureApplier ballTextureApplier,
			DownloadedContentManager downloadedContentManager)
		{
			_ballProps = ballProps;
			_ball = ball;
			_ballTextureApplier = ballTextureApplier;
			_downloadedContentManager = downloadedContentManager;

			ballProps.WasUpdated += () => {UpdateBall();};
			UpdateBall();
		}

		public void UpdateBall()
		{
			using (Logger.Current.Section("UpdateBall"))
			{
			// The texture is looked up from the properties on each call, so every update uses the
			// current ball.
			_ballTextureApplier.UpdateBall (_ball, _downloadedContentManager.GetBallFullTexture (_ballProps), _ballProps.Coating.Get());
			}
		}
	}
}
