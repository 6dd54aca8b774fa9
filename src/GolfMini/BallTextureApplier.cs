/*
 * Applies a coating-specific material to the ball. Each coating's material is loaded from
 * Resources on first use and cached. A copy of it gets the optional texture and is assigned to the
 * ball's renderer.
 */
using System;
using UnityEngine;
using Talletra.Logging;

namespace GolfMini
{
	public class BallTextureApplier
	{
		private Material _krMaterial;
		private Material _klMaterial;
		private Material _kxMaterial;
		private Material _clickerMaterial;

		public BallTextureApplier ()
		{

		}

		public void UpdateBall (GameObject ball, Texture ballTexture, BallCoating coating)
		{
			using (Logger.Current.Section ("BallTextureApplier.UpdateBall()")) {

				Material material;

				switch (coating) {
				case BallCoating.KR:
					if (_krMaterial == null) {
						_krMaterial = Resources.Load<Material> ("ball-materials/ball-kr-material");
					}

					material = _krMaterial;
					break;
				case BallCoating.KX:
					if (_kxMaterial == null) {
						_kxMaterial = Resources.Load<Material> ("ball-materials/ball-kx-material");
					}

					material = _kxMaterial;
					break;
				case BallCoating.KL:
					if (_klMaterial == null) {
						_klMaterial = Resources.Load<Material> ("ball-materials/ball-kl-material");
					}

					material = _klMaterial;
					break;
				case BallCoating.Clicker:
					if (_clickerMaterial == null) {
						_clickerMaterial = Resources.Load<Material> ("ball-materials/ball-clicker-material");
					}

					material = _clickerMaterial;
					break;
				default:
					// Coatings without a case throw instead of leaving the ball's material
					// unchanged.
					throw new NotImplementedException (coating.ToString () + " coating is not implemented");
				}


				// Copying keeps the texture change off the cached material that later calls reuse.
				material = new Material (material);
				if (ballTexture != null) {
					material.mainTexture = ballTexture;
				}

				ball.renderer.material = material;

			}
		}

	}

}
